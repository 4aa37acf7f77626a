/*
 * Loads firmware update descriptions for OEM cards from an XML file and finds the one for a given
 * card. ReadDataFromXmlFile streams the file with an XmlReader, building one UpdatesInfo per
 * OEM-CARD from its attributes and the SourceFile and PostInstallCommand texts inside it. Find
 * then scans the resulting list in file order and returns the first usable match. The file-taking
 * constructor ignores whether reading succeeded, so on failure the list is left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Lorlerix.LD6.Infrastructure.Firmware
{
    public class UpdatesInfoList
    {
        private List<UpdatesInfo> updatesInfoList;

        public UpdatesInfoList()
        {
            updatesInfoList = new List<UpdatesInfo>();
        }

        public UpdatesInfoList(string xmlfile)
        {
            this.updatesInfoList = new List<UpdatesInfo>();
            this.ReadDataFromXmlFile(xmlfile);
        }

        public int Count
        {
            get
            {
                return this.updatesInfoList.Count;
            }
        }

        public UpdatesInfo Find(string cardType, string cardName)
        {
            for (int i = 0; i < updatesInfoList.Count; i++)
            {
                UpdatesInfo updatesInfo = updatesInfoList[i];

                // Entries without a port number or without any source file are never returned,
                // even when type and name match.
                if (!string.IsNullOrEmpty(updatesInfo.portNumber) &&  (updatesInfo.sourceFiles.Count > 0))
                {
                    if (cardType.Contains("GNSS") )
                    {
                        //GNSS component name may contain version number on the end so don't check for exact match.
                        //Allow first 6 chars to match at least.
                        if (updatesInfo.cardType == cardType && updatesInfo.cardName.Contains(cardName.Substring(0, Math.Min(6, cardName.Length))))
                        {
                            return updatesInfo;
                        }
                    }
                    else if ((updatesInfo.cardType == cardType && updatesInfo.cardName == cardName))
                    {
                        return updatesInfo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends to the current list and returns false for a null or missing path.
        /// XmlReader.Create sits outside the try, so its errors reach the caller. Any exception
        /// while reading clears every entry, including ones from earlier calls, and returns false.
        /// </summary>
        public bool ReadDataFromXmlFile(string filepath)
        {
            if (filepath == null)
                return false;

            if (System.IO.File.Exists(filepath) == false)
                return false;

            using (XmlReader xmlreader = XmlReader.Create(filepath))
            {
                try
                {
                    UpdatesInfo u = null;
                    while (xmlreader.Read())
                    {
                        if (xmlreader.IsStartElement())
                        {
                            if (xmlreader.Name == "OEM-CARDS")
                            {
                                
                            }
                            else if (xmlreader.Name == "OEM-CARD")
                            {
                                // Absent attributes come back as null from GetAttribute. The entry
                                // is stored only when the matching OEM-CARD end tag is reached.
                                u = new UpdatesInfo();
                                u.cardType = xmlreader.GetAttribute("CardType");
                                u.cardName = xmlreader.GetAttribute("CardName");
                                u.firmwareVersion = xmlreader.GetAttribute("FirmwareVersion");
                                u.portNumber = xmlreader.GetAttribute("PortNumber");
                                u.decoderVersion = xmlreader.GetAttribute("DecoderVersion");
                            }
                            else if (xmlreader.Name == "SourceFile")
                            {
                                u.sourceFiles.Add(xmlreader.ReadString());
                            }
                            else if (xmlreader.Name == "PostInstallCommand")
                            {
                                u.postInstallCommands.Add(xmlreader.ReadString());
                            }
                        }

                        // A self-closing OEM-CARD produces no EndElement node in XmlReader, so
                        // such a card is never added; cards need an explicit end tag.
                        if ((xmlreader.NodeType == XmlNodeType.EndElement) && (xmlreader.Name == "OEM-CARD"))
                        {
                            updatesInfoList.Add(u);
                        }
                    }//while
                }
                catch (Exception)
                {
                    updatesInfoList.Clear();
                    return false;
                }
            }
            return true;
        }

        public class UpdatesInfo
        {
            public string cardType;
            public string cardName;
            public string firmwareVersion;
            public string decoderVersion;
            public string portNumber;
            public List<string> sourceFiles = new List<string>();
            public List<string> postInstallCommands = new List<string>();
        }

    }
}
