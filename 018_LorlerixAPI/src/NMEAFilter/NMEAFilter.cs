/*
 * Splits an incoming character stream into lines and keeps bracketed UKOOA lines and '$' sentences
 * whose checksum is valid. It holds one NMEAMessage per sentence type, and that message carries
 * the latest line. Each message's newData event is wired to NotifySubscribers, so later lines of a
 * type are offered to every registered subscriber, and each subscriber filters by its own type
 * list. Three subscribers on fixed ports are created at construction, with their type lists loaded
 * from an XML file or set to defaults. A change to a subscriber's types is saved and triggers a
 * recount of which message types are still wanted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IXMETRA.Sharp;
using IXMETRA.GNSS;
using IXMETRA.IO;
using System.Xml.Serialization;
using Lorlerix.APISupport;

namespace Lorlerix.API.NMEAFilter
{
    public class NMEAFilter : IPublisher, IDisposable
    {
        /// <summary>
        /// Ports for the three output subscribers, registered in A, B, C order, so they become
        /// subscribers[0], [1] and [2].
        /// </summary>
        const int nmeaOutPortA = 0x4a48;
        const int nmeaOutPortB = 0x4a49;
        const int nmeaOutPortC = 0x4a4a;

        List<NMEAMessage> nmeaMsgs;
        public List<NMEAMessage> NmeaMsgs { get { return nmeaMsgs; } }

        List<ISubscriber> subscribers;
        /// <summary>
        /// Assigning a new list saves settings at once from the new list's types.
        /// </summary>
        public List<ISubscriber> Subscribers { get { return subscribers; } set { subscribers = value; PropertyUpdated(); } }

        ISubscriber nmeaOutSubA;
        ISubscriber nmeaOutSubB;
        ISubscriber nmeaOutSubC;

        /// <summary>
        /// Both lists stay null until the first types change. subscriber_typesChanged rebuilds them
        /// before raising masterNMEAchanged, so handlers can read them through the properties.
        /// </summary>
        List<NMEAType> toBeAdded = null;
        public List<NMEAType> MasterNMEAToBeRemoved { get { return toBeRemoved; } set { toBeRemoved = value; } }
        List<NMEAType> toBeRemoved = null;
        public List<NMEAType> MasterNMEAToBeAdded { get { return toBeAdded; } set { toBeAdded = value; } }

        /// <summary>
        /// Settings file holding one list of NMEA types per subscriber, in subscriber order.
        /// </summary>
        string filePath = "d:\\Lorlerix\\mmi\\NMEASettings.xml";
        /// <summary>
        /// Keeps partial input between ParseMsg calls, so a line split across calls is still put
        /// back together.
        /// </summary>
        NewLineDecoder decoder = new NewLineDecoder();

        #region Event for Newly Arrived NMEA data
        public event EventHandler<NMEAMessageEventHandlerArgs> newNmeaData;
        #endregion

        #region Event when master NMEA list changed
        public event EventHandler masterNMEAchanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Both lists must exist before LoadSettings, which registers subscribers and may save.
        /// </summary>
        public NMEAFilter()
        {
            subscribers = new List<ISubscriber>();
            nmeaMsgs = new List<NMEAMessage>();

            LoadSettings();
        }
        #endregion

        #region Notifier methods
        /// <summary>
        /// A repeated registration is ignored. Handlers fire in the order added: UpdateSubscriber
        /// saves settings first, then subscriber_typesChanged recomputes the message lists.
        /// </summary>
        public void RegisterSubscriber(ISubscriber subscriber)
        {
            if (!subscribers.Contains(subscriber))
            {
                subscribers.Add(subscriber);
                subscriber.typesChanged += new EventHandler(UpdateSubscriber);
                subscriber.typesChanged += new EventHandler(subscriber_typesChanged);
            }
        }
        /// <summary>
        /// A subscriber that is not registered is ignored.
        /// </summary>
        public void RemoveSubscriber(ISubscriber subscriber)
        {
            if (subscribers.Contains(subscriber))
            {
                subscribers.Remove(subscriber);
            }
        }
        public void RemoveSubscribers()
        {
            subscribers.Clear();
        }
        /// <summary>
        /// Handler attached to each NMEAMessage's newData. It passes the message to every
        /// subscriber, and each one decides by its type list whether to send it.
        /// </summary>
        public void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e)
        {
            if (subscribers != null)
                foreach (ISubscriber sub in subscribers)
                {
                    sub.UpdateSocket(e.nmeaMsg);
                }
        }
        private void UpdateSubscriber(object sender, EventArgs args)
        {
            SaveSettings();
        }
        #endregion

        #region Parse method
        /// <summary>
        /// Each character goes to the decoder; when a full line comes back, trailing CR and LF are
        /// trimmed and the line is classified. Lines starting with "[ " and ending with "]" are
        /// UKOOA, lines starting with '$' must pass CrcValid, and all others are dropped. An empty
        /// line makes ns[0] throw. The empty catch absorbs that and any processing error, so one
        /// bad line does not stop the rest of the input.
        /// </summary>
        public void ParseMsg(string message)
        {
            foreach(char c1 in message) {
                string ns = decoder.Add(c1);
                if (ns != null)
                {
                    ns = ns.TrimEnd(new char[] { '\r', '\n' });
                    try
                    {
                        if (ns.StartsWith("[ ") && ns.EndsWith("]"))
                            ProcessMessage(ns, true);
                        else if ((ns[0] == '$') && CrcValid( ns))
                            ProcessMessage(ns, false);
                    }
                    catch { }

                }
            }
        }

        /// <summary>
        /// An existing message of the same type is reparsed with the new line; otherwise a new one
        /// is created. Parse raises newData, but a new message gets its NotifySubscribers handler
        /// only after its first Parse, so only later lines of that type reach subscribers. Every
        /// unrecognised sentence maps to None and shares one message.
        /// </summary>
        public void ProcessMessage(string msg, bool ukooa)
        {
            NMEAType type;

            if (ukooa)
                type = NMEAType.UKOOA;
            else
                type = getNMEAType(msg);

            if (nmeaMsgs.Exists(x => x.Type == type))
                nmeaMsgs.Find(x => x.Type == type).Parse(msg, type);
            else
            {
                NMEAMessage tempMsg = new NMEAMessage();
                tempMsg.Parse(msg, type);
                tempMsg.newData += new EventHandler<NMEAMessageEventHandlerArgs>(NotifySubscribers);
                nmeaMsgs.Add(tempMsg);
            }
        }
        /// <summary>
        /// Takes the three characters after '$' and the two-character talker ID, so "$GPGGA,..."
        /// gives "GGA", and parses them case-insensitively as an NMEAType. A line that is too
        /// short, or a name not in the enum, gives None.
        /// </summary>
        public NMEAType getNMEAType(string msg)
        {

            NMEAType type = NMEAType.None;
            try
            {
                string msgType = msg.Substring(3, 3);
                type = (NMEAType)Enum.Parse(typeof(NMEAType), msgType, true);

                return type;
            }
            catch
            {
                return type;
            }
        }

        protected virtual void RaiseNMEAMsgEvent(NMEAType type, NMEAMessage msg)
        {
            if (newNmeaData != null)
                newNmeaData(this, new NMEAMessageEventHandlerArgs(msg));
        }
   
        #endregion


        #region NMEA Checksum check methods
        /// <summary>
        /// When '$' is first and the line ends in '*' plus two digits, the substring covers exactly
        /// the characters between '$' and '*'. Their XOR is formatted as two uppercase hex digits
        /// and compared as text, so a lowercase stored checksum fails. For example, body "AB" gives
        /// 0x41 ^ 0x42 = 0x03, so "03". Lines too short for Substring, or characters above 255,
        /// throw and return false.
        /// </summary>
        public bool CrcValid(string line)
        {
            try
            {
                string strNMEA = line.Substring(line.IndexOf("$") + 1, line.Length - 4);
                String StoredChecksum = line.Substring(line.IndexOf("*") + 1, 2);
                int calculatedChecksum = 0;

                foreach (char Character in strNMEA.ToCharArray())
                {
                    //XOR the checksum with this character's value
                    calculatedChecksum = calculatedChecksum ^ Convert.ToByte(Character);
                }
                if (calculatedChecksum.ToString("X2") == StoredChecksum)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Settings methods
        /// <summary>
        /// Both branches create and register A, B and C in that order, so subscribers[0..2] are
        /// these three. With no file, the defaults (GGA for A, ZDA for B and C) are written out.
        /// With a file, a read or format error leaves data empty, and the same defaults apply
        /// unless at least three lists were read. Lists are assigned directly, so no typesChanged
        /// fires here.
        /// </summary>
        public void LoadSettings()
        {
            if (!System.IO.File.Exists(filePath))
            {
                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);
                nmeaOutSubC = new Subscriber("nmeaC", nmeaOutPortC);

                RegisterSubscriber(nmeaOutSubA);
                RegisterSubscriber(nmeaOutSubB);
                RegisterSubscriber(nmeaOutSubC);

                nmeaOutSubA.types.Add(NMEAType.GGA);
                nmeaOutSubB.types.Add(NMEAType.ZDA);
                nmeaOutSubC.types.Add(NMEAType.ZDA);

                SaveSettings();
            }
            else
            {
                List<List<NMEAType>> data = new List<List<NMEAType>>();
                try
                {
                    XmlSerializer s = new XmlSerializer(typeof(List<List<NMEAType>>));
                    System.IO.StreamReader file = new System.IO.StreamReader(filePath);
                    data = (List<List<NMEAType>>)s.Deserialize(file);
                    file.Close();
                }
                catch { }

                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);
                nmeaOutSubC = new Subscriber("nmeaC", nmeaOutPortC);
                RegisterSubscriber(nmeaOutSubA);
                RegisterSubscriber(nmeaOutSubB);
                RegisterSubscriber(nmeaOutSubC);

                if (data != null && data.Count >= 3)
                {
                    subscribers[0].types = data[0];
                    subscribers[1].types = data[1];
                    subscribers[2].types = data[2];
                }
                else
                {
                    nmeaOutSubA.types.Add(NMEAType.GGA);
                    nmeaOutSubB.types.Add(NMEAType.ZDA);
                    nmeaOutSubC.types.Add(NMEAType.ZDA);
                }
            }
        }
        /// <summary>
        /// Copies each subscriber's types into a new list, in subscriber order, which is the layout
        /// LoadSettings reads back. The writer overwrites the file and is opened outside the try,
        /// so a failure to open it goes to the caller; only serialisation errors are caught.
        /// </summary>
        public void SaveSettings()
        {
            List<List<NMEAType>> data = new List<List<NMEAType>>();

            System.IO.StreamWriter file = new System.IO.StreamWriter(filePath);

            try
            {
                foreach (ISubscriber sub in subscribers)
                {
                    List<NMEAType> tempList = new List<NMEAType>();
                    foreach (NMEAType type in sub.types)
                        tempList.Add(type);
                    data.Add(tempList);
                }

                XmlSerializer s = new XmlSerializer(typeof(List<List<NMEAType>>));
                s.Serialize(file, data);
                file.Close();
            }
            catch (Exception)
            {
                file.Close();
            }
        }
        /// <summary>
        /// The lists are reset in place, so no typesChanged fires and nmeaMsgs is left as it is;
        /// only the file is rewritten.
        /// </summary>
        public void DefaultSettings()
        {
            nmeaOutSubA.types.Clear();
            nmeaOutSubB.types.Clear();
            nmeaOutSubC.types.Clear();
            nmeaOutSubA.types.Add(NMEAType.GGA);
            nmeaOutSubB.types.Add(NMEAType.ZDA);
            nmeaOutSubC.types.Add(NMEAType.ZDA);

            SaveSettings();
        }
        /// <summary>
        /// A missing file or a delete error is ignored, and the in-memory subscribers are
        /// unchanged.
        /// </summary>
        public void DeleteSettings()
        {
            try
            {
                System.IO.File.Delete(filePath);

            }
            catch { }
        }
        protected void PropertyUpdated()
        {
            SaveSettings();
        }
        #endregion

        /// <summary>
        /// Finds the current message types no subscriber wants (toBeRemoved) and wanted types with
        /// no message yet (toBeAdded), deletes the unwanted messages, then raises masterNMEAchanged
        /// with null args. Example: messages GGA and ZDA, with subscribers wanting ZDA and RMC,
        /// give removed [GGA] and added [RMC]. toBeAdded lists a type once per subscriber that
        /// wants it. Removal loops over the tempMessages copy because RemoveAll changes nmeaMsgs.
        /// </summary>
        private void subscriber_typesChanged(object sender, EventArgs e)
        {
            toBeRemoved = new List<NMEAType>();
            toBeAdded = new List<NMEAType>();

            List<NMEAMessage> tempMessages = new List<NMEAMessage>(nmeaMsgs);

            var tempA = subscribers[0].types;
            var tempB = subscribers[1].types;
            var tempC = subscribers[2].types;

            List<ISubscriber> tempSubs = new List<ISubscriber>();
            foreach (ISubscriber sub in subscribers)
                tempSubs.Add(sub);

            foreach (NMEAMessage msg in nmeaMsgs) //To remove from the current list
            {
                if (!tempSubs.Exists(x => x.types.Contains(msg.Type)) )
                {
                    toBeRemoved.Add(msg.Type);
                }
            }
            foreach (ISubscriber sub in tempSubs) //To add 
            {
                foreach (NMEAType type in sub.types)
                {
                    if (!nmeaMsgs.Exists(x => x.Type == type))
                    {
                        toBeAdded.Add(type);
                    }
                }
            }
            foreach (NMEAMessage msg in tempMessages) //Remove from NMEA msg list
            {
                if (toBeRemoved.Contains(msg.Type))
                {
                    nmeaMsgs.RemoveAll(x => x.Type == msg.Type);
                }
            }
            if (masterNMEAchanged != null)
                masterNMEAchanged(this, null);
        }

        private void updateMasterNMEA(List<NMEAType> toBeRemoved, List<NMEAType> toBeAdded)
        {
            if (toBeRemoved.Count != 0)
                foreach (NMEAType type in toBeRemoved)
                {
                }
            if (toBeAdded.Count != 0)
                foreach (NMEAType type in toBeAdded)
                {
                }
        }

        /// <summary>
        /// Loops over a copy because RemoveSubscriber changes the list being walked.
        /// </summary>
        public void Dispose()
        {
            foreach (ISubscriber sub in new List<ISubscriber>(subscribers))
            {
                RemoveSubscriber(sub);
            }
        }
    }
}
