/*
 * Keeps the installed firmware and decoder versions of OEM cards and moves them to and from an XML
 * file in the OEM-CARDS/OEM-CARD layout. ReadFromXmlFile appends one VersionInfo per OEM-CARD
 * start tag, taken from its attributes, and Add appends entries in code. WriteToXmlFile writes
 * every entry back out under the same attribute names, so a written file can be read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lorlerix.LD6.Infrastructure.Firmware
{
    public class VersionInfoList
    {
        private List<VersionInfo> versionInfoList;

        public VersionInfoList()
        {
            versionInfoList = new List<VersionInfo>();
        }

        public VersionInfoList(string xmlfile)
        {
            this.versionInfoList = new List<VersionInfo>();
            ReadFromXmlFile(xmlfile);
        }

        public void Add(VersionInfo info)
        {
            versionInfoList.Add(info);
        }

        /// <summary>
        /// An out-of-range index yields a new default VersionInfo instead of throwing, so the
        /// result alone does not show that the index was missing.
        /// </summary>
        public VersionInfo this[int index]
        {
            get
            {
                if (index >= 0 && index < versionInfoList.Count)
                    return versionInfoList[index];
                else
                    return new VersionInfo();
            }
        }

        public int Count
        {
            get
            {
                return versionInfoList.Count;
            }
        }

        /// <summary>
        /// Appends to the current list; a null or missing path returns false without touching it.
        /// Errors from XmlReader.Create fall outside the try and reach the caller. An exception
        /// while reading clears all entries, including ones added earlier, and returns false.
        /// </summary>
        public bool ReadFromXmlFile(string filepath)
        {
            if (filepath == null)
                return false;

            if (System.IO.File.Exists(filepath) == false)
                return false;

            using (XmlReader xmlreader = XmlReader.Create(filepath))
            {
                try
                {
                    while (xmlreader.Read())
                    {
                        if (xmlreader.IsStartElement())
                        {
                            if (xmlreader.Name == "OEM-CARDS")
                            {

                            }
                            else if (xmlreader.Name == "OEM-CARD")
                            {
                                // Each card is stored as soon as its start tag is read, so
                                // self-closing OEM-CARD elements are kept too; absent attributes
                                // are stored as null.
                                VersionInfo info = new VersionInfo();
                                info.cardType = xmlreader.GetAttribute("CardType");
                                info.cardName = xmlreader.GetAttribute("CardName");
                                info.currentFirmwareVersion = xmlreader.GetAttribute("FirmwareVersion");
                                info.currentDecoderVersion = xmlreader.GetAttribute("DecoderVersion");
                                versionInfoList.Add(info);
                            }
                        }
                    }//while
                }
                catch
                {
                    versionInfoList.Clear();
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Replaces any file already at filepath and writes entries in list order. Any exception,
        /// from creating the writer onward, is caught and turned into a false result.
        /// </summary>
        public bool WriteToXmlFile(string filepath)
        {
            bool success = true;
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "  ";
                using (XmlWriter xmlWriter = XmlWriter.Create(filepath, settings))
                {
                    xmlWriter.WriteStartElement("OEM-CARDS");
                    foreach (VersionInfo i in versionInfoList)
                    {
                        xmlWriter.WriteStartElement("OEM-CARD");
                        xmlWriter.WriteAttributeString("CardType", i.cardType);
                        xmlWriter.WriteAttributeString("CardName", i.cardName);
                        // These attribute names match the ones ReadFromXmlFile reads, so current
                        // versions survive a write and read round trip.
                        xmlWriter.WriteAttributeString("FirmwareVersion", i.currentFirmwareVersion);
                        xmlWriter.WriteAttributeString("DecoderVersion", i.currentDecoderVersion);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                }
            }
            catch (System.Exception)
            {
                success = false;
            }

            return success;
        }

    }
}
