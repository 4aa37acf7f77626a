/*
 * Converts objects of any type to and from XML strings with XmlSerializer. Both directions go
 * through an in-memory UTF-8 byte buffer, and the two private helpers do the string and byte
 * conversion for each side.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System;

namespace Lorlerix.LD6.Infrastructure
{
    class GenericSerialisation
    {
        private static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }
        private static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
        /// <summary>
        /// Serializes obj as type T through an XmlTextWriter onto a memory stream, then decodes the
        /// buffer back to a string. Any exception during construction or serialization gives an
        /// empty string instead.
        /// </summary>
        public static String SerializeObject<T>(T obj)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(typeof(T));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(xmlTextWriter, obj);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                return UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Unlike SerializeObject, failures here are not caught, so malformed XML or a type
        /// mismatch reaches the caller as an exception.
        /// </summary>
        public static T DeserializeObject<T>(String xml)
        {

            XmlSerializer xs = new XmlSerializer(typeof(T));
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(xml));

            return (T)xs.Deserialize(memoryStream);
        }
    }
}
