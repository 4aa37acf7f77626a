/*
 * Holds one free-format text message split into lines. SetFrom reads the message data as text,
 * splits it on newlines and notes whether the first line has an ampersand at index 6.
 * IsVersionFile tests the first line, and NmrLine and GetLine expose the stored lines.
 */
using System;
using System.Diagnostics;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
    public class FreeFormat : GPSInfo, ISeptentrioInfo
    {
        public static readonly string Type = "FREEFORMAT";
        /// <summary>
        /// Type is the tag that Message.SetFreeform puts on a message; Ident is the number paired
        /// with this info kind.
        /// </summary>
        public static readonly int Ident = 9999;
        public FreeFormat() : base(Type) { }

        /// <summary>
        /// Set by SetFrom; Zero clears it but leaves the stored lines in place.
        /// </summary>
        private bool isInfo;
        private string[] theArray;

        public void Zero()
        {
            isInfo = false;
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();
            try
            {
                var sep = new char[1];
                sep[0] = '\n';
                // Null data, or a first line shorter than seven characters, throws here or at the
                // index test; the catch turns either into a false result. Example: a first line
                // starting "$PolaR&" has '&' at index 6, so isInfo becomes true.
                theArray = message.Data.DirectString().Split(sep);
                if (theArray.Length < 1)
                    return false;
                if (theArray[0][6] == '&')
                {
                    isInfo = true;
                }
                else
                {
                    isInfo = false;
                }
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
            // Valid only after SetFrom has stored lines; before that theArray is null.
            return theArray.Length;
        }

        public string GetLine(int i)
        {
            return theArray[i];
        }

        public bool IsVersionFile()
        {
            string vers = @"$PolaR&: GetVersionFile ";
            if (theArray.Length < 1)
                return false;
            // The first line must match exactly, including its trailing space; a carriage return
            // left by the split is dropped first.
            return theArray[0].TrimEnd('\r') == vers;
        }
    }
}
