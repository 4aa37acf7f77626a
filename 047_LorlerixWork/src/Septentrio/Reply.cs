/*
 * Holds a command reply. SetFrom drops the first four bytes of the message data, splits the rest
 * on newlines and keeps the trimmed first line as Response. On any exception, including null data,
 * it logs the exception message, clears Response to empty and returns false.
 */
using System;
using System.Diagnostics;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
    public class Reply : GPSInfo, ISeptentrioInfo
    {
        public static readonly string Type = "REPLY";
        public static readonly int Ident = 9998;
        public Reply() : base(Type) { }

        private string[] theArray;
        private string response;

        public void Zero()
        {
            response = string.Empty;
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();
            try
            {
                Bytes bytes = message.Data;
                // Example: if the text left after the four removed bytes is "OK\r\nmore", the
                // lines are "OK\r" and "more", and Response becomes "OK".
                bytes.RemoveFront(4);
                var sep = new char[1];
                sep[0] = '\n';
                theArray = bytes.DirectString().Split(sep);
                if (theArray.Length < 1)
                    return false;
                response = theArray[0].Trim();
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Zero();
                return false;
            }
            return true;
        }

        public int NmrLine()
        {
            // Valid only after SetFrom has split the data; before that theArray is null.
            return theArray.Length;
        }

        public string GetLine(int i)
        {
            return theArray[i];
        }

        public string Response
        {
            get { return response; }
        }
    }
}
