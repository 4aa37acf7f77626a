/*
 * Runs a request and reply exchange over a byte node. Outgoing messages are encoded and queued
 * without duplicates, then sent one at a time; each send sets a flag that holds back further sends
 * until a prompt comes back. Incoming bytes go one by one through the decoder, and the status it
 * returns decides what happens next: a header is remembered, a decoded message becomes an info
 * object that is published, or a prompt settles the matching sent message and releases the next
 * send. When the queue is empty at a prompt, the oldest unmatched sent message is sent again until
 * its count reaches 20. Decoded outputs also update TTP's shared collections and the configuration
 * store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.ServiceProcess;
using IXMETRA.IO;
using IXMETRA.AppDefn;
using Lorlerix.Utils;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.TTP.Code
{
	/// <summary>
	/// Sending is paced by prompts from the other end: a new send from the queue waits until a
	/// prompt clears sendLocked.
	/// </summary>
	public class TTPComponent : Component
	{
		private Decoder decoder = null;
		private Node<Bytes> bytesIO = null;
        private IConfigurationDB config;

        /// <summary>
        /// Collects the info decoded since the last header. It is replaced at each header or error
        /// event and published as a whole at each prompt.
        /// </summary>
        private Prompt prompt = new Prompt();

        /// <summary>
        /// Messages waiting to be sent. The queue is also the object locked around queueing and
        /// resend handling.
        /// </summary>
        private Queue<Message> sendingQueue = new Queue<Message>();
        /// <summary>
        /// Messages already sent and not yet matched by a prompt, oldest first. A prompt removes
        /// its match, and the first remaining entry is the next resend candidate.
        /// </summary>
        private List<Message> sentMessages = new List<Message>();
        /// <summary>
        /// The latest header or error event from the decoder. Prompts are matched through its
        /// SentMessage text, and it is not cleared after a prompt.
        /// </summary>
        private Message messageHeader = null;
        /// <summary>
        /// Set when a message goes out and cleared only inside SendNextFromQueue, so SendMessage
        /// sends at once only when nothing is awaiting a prompt.
        /// </summary>
        private bool sendLocked = false;

        public TTPComponent(int threadID, IConfigurationDB _config)
        : base (threadID)
        {
			config = _config;
            bytesIO = AddIONode<Bytes>();
            bytesIO.SetReceiveAction(OnNodeBytesIn);
            decoder = new Decoder();
		}

		public Decoder Decoder 
		{ get { return decoder; } 
		}

        public Node<Bytes> BytesIO
        {
            get
            {
                return bytesIO;
            }
        }

        /// <summary>
        /// Encodes and queues the message, then sends it straight away if nothing is awaiting a
        /// prompt; otherwise it waits for a prompt to call SendNextFromQueue. Resends of saved
        /// messages come through here too.
        /// </summary>
        public void SendMessage(Message message)
        {
            message.Encode();
            Enqueue(message);
            if (!sendLocked)
            {
                SendNextFromQueue();
            }

        }

        /// <summary>
        /// Drops the new message if a queued one has the same SentMessage text; messages already
        /// sent are not checked. Example: while sendLocked is set, sending the same query twice
        /// leaves one copy in the queue.
        /// </summary>
        private void Enqueue(Message message)
        {
            lock (sendingQueue)
            {
                foreach (Message m in sendingQueue)
                {
                    if (m.SentMessage == message.SentMessage)
                    {
                        IOTrace("binning existing", message.SentMessage);
                        return;
                    }
                }
                sendingQueue.Enqueue(message);
                IOTrace("queueing (" + sendingQueue.Count + ")", message.Encode());
            }
        }

        /// <summary>
        /// Clears the send flag, then sends the head of the queue or, if the queue is empty,
        /// resends the oldest unmatched message. If neither exists, the flag stays clear so the
        /// next SendMessage goes out at once.
        /// </summary>
        private void SendNextFromQueue()
        {
            lock (sendingQueue)
            {
                sendLocked = false;
                if (sendingQueue.Count > 0)
                {
                    Message m = sendingQueue.Dequeue();
                    IOTrace("dequeueing (" + sendingQueue.Count + ")", m.SentMessage);
                    // The count covers first sends and resends alike, because resends re-enter
                    // this branch through SendMessage.
                    m.sentCount++;
                    // Saved before sending so that a prompt can match it. It leaves the list only
                    // through RemoveMatchingFromSentMessages or the resend loop below.
                    sentMessages.Add(m);
                    IOTrace("saving message (" + sentMessages.Count + ")", m.SentMessage);
                    SendImmediate(m);
                    
                }
                else if (sentMessages.Count > 0)
                {
                    //  Resend the oldest unanswered message
                    while (sentMessages.Count > 0)
                    {
                        // Example: saved list [A with count 20, B with count 3] and an empty
                        // queue. A is removed and dropped; B is removed and handed to SendMessage,
                        // which queues it, sends it with count 4 and saves it again at the end.
                        Message m = sentMessages[0];
                        sentMessages.RemoveAt(0);
                        if (m.sentCount < 20)
                        {
                            IOTrace("resending", m.Encode());
                            // The flag is clear here, so SendMessage re-enters SendNextFromQueue
                            // on the same thread. The lock is reentrant for that thread, and the
                            // queue holds only this message.
                            SendMessage(m);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the send flag before writing, so no further message goes out until a prompt. If the
        /// write throws, the error is logged and the flag stays set.
        /// </summary>
        private void SendImmediate(Message message)
		{
			try
			{
                IOTrace("sending", message.SentMessage);
                
                sendLocked = true;

                Bytes bytesToSend = new Bytes();
                bytesToSend.Add(message.Encode());
                BytesIO.Send(bytesToSend);
			}
			catch (Exception ex) 
            {
                TTP.Log("Caught Exception", "Error sending data " + ex.Message);
			}
		}

		/// <summary>
		/// Feeds each received byte to the decoder and acts on the status returned for that byte,
		/// so one chunk can complete several headers, messages and prompts.
		/// </summary>
		private void OnNodeBytesIn(Bytes bytes)
		{
			if (bytes.Length >= 1)
			{
                IOTrace("received", bytes.DirectString());
				// Process the bytes
				int n = bytes.Length;
				for (int i = 0; i<n; i++)
				{
					Decoder.Status stat = decoder.AddChar(bytes[i]);
                    switch (stat)
					{
						// A header or an error event starts a new exchange: the header is kept for
						// matching the coming prompt, and the prompt collector is reset.
						case Decoder.Status.MessageHeader:
                        case Decoder.Status.ErrorEvent:
							{
								// Got a message, and message header
                                messageHeader = new Message(decoder.GetMessage());
								// prompt message should follow this message header

                                prompt = new Prompt();

                                if (stat == Decoder.Status.ErrorEvent)
								{
									// Only error events publish decoder errors; the header is
									// still saved so that the following prompt can match.
									OnHandleError();
								}
							}
							break;
						case Decoder.Status.NewMessage:
							{
								// Handle the message which has just been decoded
								Message message = decoder.GetMessage();
                                message.TimeOfArrival = DateTime.Now;
                                try
                                {
                                    // Any exception from decoding, such as Enum.Parse rejecting a
                                    // field, is traced and skipped so the remaining bytes are
                                    // still processed. In that case nothing is added to the prompt
                                    // or fired.
                                    ITTPInfo info = OnDecodeMessage(message);
                                    // Null results from invalid, query or unrecognised messages
                                    // are passed in as well; only non-null info is fired on its
                                    // own.
                                    prompt.AddInfo(info);
                                    if (info != null)
                                    {
                                        TTP.Instance.FireInfo(info);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.WriteLine(ex);
                                }
							}
							break;
						case Decoder.Status.Prompt:
							{
                                // The saved message is matched by the SentMessage text of the
                                // header that came before this prompt. A prompt that arrives
                                // before any header matches nothing.
                                Message lastMessage = messageHeader == null ? null : RemoveMatchingFromSentMessages(messageHeader);
                                if (lastMessage != null)
                                {
                                    prompt.UpdateFromOriginal(lastMessage);
                                }

                                // Runs after the matched message has been removed, and releases
                                // the next queued send or a resend of the oldest unmatched
                                // message.
                                SendNextFromQueue();

                                // Fired after the next send, if any, has gone out, and carries
                                // everything collected since the header.
                                TTP.Instance.FireInfo(prompt);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns null for invalid or query messages and for unknown idents. Otherwise it builds
		/// the info object for the ident and, when SetFrom succeeds, copies the fields into TTP's
		/// shared collections and the configuration store. The info object is returned even when
		/// SetFrom fails.
		/// </summary>
		private ITTPInfo OnDecodeMessage(Message message)
		{
			if (message.IsValid == false)
				return null;
			if (message.IsQuery == true)
				return null;

            // 8.1 SerialLine Output
            if (message.Ident == SerialLine.ID)
            {
                SerialLine sl = new SerialLine();
                bool success = sl.SetFrom(message);
                if (success == true)
                {
                    // The shared collection is updated before the enum parses run, so a field that
                    // does not parse still leaves this entry added while the exception goes up to
                    // OnNodeBytesIn.
                    TTP.TheComPorts.Add(message[0], message[1]);
                    // Parsing ignores case, but text that names no member throws.
                    COMPorts p = (COMPorts)Enum.Parse(typeof(COMPorts), message[0], true);
                    COMPortState s = (COMPortState)Enum.Parse(typeof(COMPortState), message[1], true);
					config.setSerialLine(p, s);
					config.setSerialLine(p,s);
                }
                return sl;
            }
            // 8.2 SerialExt Output
            if (message.Ident == SerialExt.ID)
            {
                SerialExt se = new SerialExt();
                bool success = se.SetFrom(message);
                if (success == true)
                {
                    // Fields are positional: port, baud rate, data bits, stop bits, parity, in the
                    // same order as the parses below.
                    TTP.TheComPorts.Add(message[0], message[1], message[2], message[3], message[4]);

                    COMPorts p = (COMPorts)Enum.Parse(typeof(COMPorts), message[0], true);
                    BaudRate b = (BaudRate)Enum.Parse(typeof(BaudRate), message[1], true);
                    DataBits d = (DataBits)Enum.Parse(typeof(DataBits), message[2], true);
                    StopBits r = (StopBits)Enum.Parse(typeof(StopBits), message[3], true);
                    Parity pp = (Parity)Enum.Parse(typeof(Parity), message[4], true);
					config.setSerialExt(p, b, d, r, pp);
					config.setSerialExt(p, b, d, r, pp);
                }
                return se;
            }

			// 8.3 SerialInt Output
            if (message.Ident == SerialInt.ID)
            {
                SerialInt si = new SerialInt();
                bool success = si.SetFrom(message);
                if (success == true)
                {
                    // Here the first field is a device type and the second a port, so the line
                    // settings sit one place later than in SerialExt.
                    TTP.TheDevices.Add(message[0], message[1], message[2], message[3], message[4], message[5]);

                    DeviceType d = (DeviceType)Enum.Parse(typeof(DeviceType), message[0], true);
                    DevicePort p = (DevicePort)Enum.Parse(typeof(DevicePort), message[1], true);
                    BaudRate b = (BaudRate)Enum.Parse(typeof(BaudRate), message[2], true);
                    DataBits db = (DataBits)Enum.Parse(typeof(DataBits), message[3], true);
                    StopBits r = (StopBits)Enum.Parse(typeof(StopBits), message[4], true);
                    Parity pp = (Parity)Enum.Parse(typeof(Parity), message[5], true);
					config.setSerialInt(d, p, b, db, r, pp);
					config.setSerialInt(d, p, b, db, r, pp);
                }
                return si;
            }

            // 8.4 AntennaBias Output
            if (message.Ident == AntennaBias.ID)
            {
                AntennaBias ab = new AntennaBias();
                bool success = ab.SetFrom(message);
                if (success == true)
                {
                    TTP.TheModules.Add(message[0], message[1]);

                    DeviceType d = (DeviceType)Enum.Parse(typeof(DeviceType), message[0], true);
                    // The comparison is case-sensitive, so only exactly "on" enables bias; any
                    // other text, including "On", disables it.
                    config.setAntennaBias(d, string.Compare(message[1], "on") == 0 ? true : false);
					config.setAntennaBias(d, string.Compare(message[1], "on") == 0 ? true : false);
                }
                return ab;
            }

            // 8.5 ModuleReset Output
            if (message.Ident == ModuleReset.ID)
            {
                ModuleReset mr = new ModuleReset();
                bool success = mr.SetFrom(message);
                if (success == true)
                {
                    TTP.TheModules.Add(message[0], message[1], 1);
                }
                return mr;
            }

            // 8.6 SerialMapping Output
            if (message.Ident == SerialMapping.ID)
            {
                SerialMapping sm = new SerialMapping();
                bool success = sm.SetFrom(message);
                if (success == true)
                {
                    // The second field is read as a number giving the module mapped to the port
                    // named by the first.
                    int module = message.GetIntParam(1);
                    TTP.TheComPorts.Add(message[0], module);

                    COMPorts c = (COMPorts)Enum.Parse(typeof(COMPorts), message[0], true);
					config.setSerialMapping(c, module);
					config.setSerialMapping(c, module);
                }
                return sm;
            }

            // 8.7 ConfigAccess Output
            if (message.Ident == ConfigAccess.ID)
            {
                ConfigAccess ca = new ConfigAccess();
                bool success = ca.SetFrom(message);
                if (success == true)
                {
                    TTP.TheModules.Add(message[0], message[1], 1, 1);
                    DeviceType d = (DeviceType)Enum.Parse(typeof(DeviceType), message[0], true);
					// As with antenna bias, only exactly "open" counts as open.
					config.setConfigAccess(d, string.Compare(message[1], "open") == 0 ? true : false);                            
                }
                return ca;
            }

            // 8.8 Version Output
            if (message.Ident == Version.ID)
            {
                Version v = new Version();
                bool success = v.SetFrom(message);
                if (success == true)
                {
                    // The first field selects which version part the message carries, and each
                    // part is added or overwritten under its own key.
                    if (string.Compare(message[0], "major") == 0)
                    {
                        if (TTP.TheVersion.ContainsKey("SoftwareVersion"))
                        {
                            TTP.TheVersion["SoftwareVersion"] = v.SoftwareVersion;
                        }
                        else
                        {
                            TTP.TheVersion.Add("SoftwareVersion", v.SoftwareVersion);
                        }
                    }
                    else if (string.Compare(message[0], "minor") == 0)
                    {
                        if (TTP.TheVersion.ContainsKey("Subversion"))
                        {
                            TTP.TheVersion["Subversion"] = v.Subversion;
                        }
                        else
                        {
                            TTP.TheVersion.Add("Subversion", v.Subversion);
                        }
                    }
                    else if (string.Compare(message[0], "patch") == 0)
                    {
                        if (TTP.TheVersion.ContainsKey("Patch"))
                        {
                            TTP.TheVersion["Patch"] = v.Patch;
                        }
                        else
                        {
                            TTP.TheVersion.Add("Patch", v.Patch);
                        }
                        // OnVersion is raised only for the patch and build parts, not for major or
                        // minor.
                        TTP.Instance.OnVersion();
                    }
                    else if (string.Compare(message[0], "build") == 0)
                    {
                        if (TTP.TheVersion.ContainsKey("Build"))
                        {
                            TTP.TheVersion["Build"] = v.Build;
                        }
                        else
                        {
                            TTP.TheVersion.Add("Build", v.Build);
                        }
                        TTP.Instance.OnVersion();
                    }
                }
                return v;
            }
            
            // 8.9 Modules Output
            if (message.Ident == Modules.ID)
            {
                Modules m = new Modules();
                bool success = m.SetFrom(message);
                if (success == true)
                {
                    string chipid = "empty";
                    string fw = "empty";
                    int referencefrequency = -1;
                    int voltage= -1;

                    // The field count decides the layout. With three fields, the second is either
                    // "undefined" in any case, followed by a voltage, or a chip id followed by
                    // firmware. With four fields they are chip id, firmware and reference
                    // frequency. Any other count keeps the "empty" and -1 defaults.
                    if(message.Count == 3)
                    {
                        if (string.Compare(message[1], "undefined", true) == 0)
                        {
                            fw = "undefined";
                            voltage = message.GetIntParam(2);
                        }
                        else
                        {
                            chipid = message[1];
                            fw = message[2];
                        }
                        
                    }
                    else if(message.Count == 4)
                    {
                        chipid = message[1];
                        fw = message[2];
                        referencefrequency = message.GetIntParam(3);
                    }
                    

                    // Only a first field exactly five characters long is recorded in TheModules;
                    // the config update below runs for any length.
                    if (message[0].Length == 5)
                    {
                        TTP.TheModules.Add(message[0], chipid, fw, referencefrequency, voltage);
                    }
                        
                                        

                    DeviceType d;
                    DeviceModel r;
                    // Exactly "empty" in the second field maps to the empty type and model.
                    // Otherwise the second and third fields are parsed as type and model.
                    if (string.Compare(message[1], "empty") == 0)
                    {
                        d = DeviceType.DeviceType_Empty;
                        r = DeviceModel.DeviceModel_Empty;
                    }
                    else
                    {
                        d = (DeviceType)Enum.Parse(typeof(DeviceType), message[1], true);
                        r = (DeviceModel)Enum.Parse(typeof(DeviceModel), message[2], true);
                    }
					config.setModuleControl(message.GetIntParam(0), d, r);
					config.setModuleControl(message.GetIntParam(0), d, r);
                }
                return m;
            }

            // 8.10 Thermal Output
            if (message.Ident == Thermal.ID)
            {
                Thermal t = new Thermal();
                bool success = t.SetFrom(message);
                if (success == true)
                {
                    // The length of the first field picks the target: nine characters go to
                    // thermal info, seven to sensor info, and four to fan info with the value kept
                    // as text. Other lengths store nothing but still raise OnThermal.
                    if (message[0].Length == 9)
                    {
                        TTP.TheThermalInfo.Add(message[0], message.GetIntParam(1));
                    }
                    if (message[0].Length == 7)
                    {
                        TTP.TheSensorInfo.Add(message[0], message.GetIntParam(1));
                    }
                    if (message[0].Length == 4)
                    {
                        TTP.TheFanInfo.Add(message[0], message[1]);
                    }

                    if (message[0].Length == 9)
                    {
                        // Only the nine-character form also updates the thermal control setting,
                        // reading both fields as integers.
                        config.setThermalControl(message.GetIntParam(0), message.GetIntParam(1));
						config.setThermalControl(message.GetIntParam(0), message.GetIntParam(1));
                    }
                    TTP.Instance.OnThermal();
                }
                return t;
            }
            
            // 8.11 Backlight
            if (message.Ident == BacklightBoost.ID)
            {
                BacklightBoost bb = new BacklightBoost();
                bool success = bb.SetFrom(message);
                if (success == true)
                {
                    TTP.TheBackLight.SetLightState(message[0]);
                }
                return bb;
            }

            // 8.12 TCPBridge
            if (message.Ident == TCPBridge.ID)
            {
                TCPBridge tb = new TCPBridge();
                bool success = tb.SetFrom(message);
                if (success == true)
                {
                    // Both fields are read as numbers: the TCP port first, then the serial port.
                    int tcpport = message.GetIntParam(0);
                    int serialport = message.GetIntParam(1);
                    TTP.TheBridge.Add(tcpport, serialport);

					config.setTCPBridge(tcpport, serialport);
                    config.setTCPBridge(tcpport, serialport);
                }
                return tb;
            }

            // 8.13 ModulePower
            if (message.Ident == ModulePower.ID)
            {
                ModulePower p = new ModulePower();
                bool success = p.SetFrom(message);
                if (success == true)
                {
                    TTP.TheModules.Add(message[0], message[1], true);
                }
                return p;
            }

            // 8.14 Routing
            if (message.Ident == Routing.ID)
            {
                Routing r = new Routing();
                bool success = r.SetFrom(message);
                if (success == true)
                {
                    // Set on any routing message that parses; nothing here sets it back to false.
                    TTP.Instance.RoutingEnabled = true;
                }
                return r;
            }
			// Unknown idents yield null, which the caller adds to the prompt but does not fire.
			return null;
		}

		/// <summary>
		/// Publishes each error the decoder reports, with its code and detail.
		/// </summary>
		private void OnHandleError()
		{
			foreach (Decoder.Error e in decoder.ReportedErrors)
			{
                TTP.Instance.FireError(e.Code, e.Detail);
			}
		}

        /// <summary>
        /// Finds the first saved message whose SentMessage text equals the header's, removes it and
        /// returns it. Returns null and leaves the list unchanged when nothing matches. Only the
        /// first match is removed, so a duplicate saved entry stays as a resend candidate.
        /// </summary>
        private Message RemoveMatchingFromSentMessages(Message last)
        {
            Message matched = null;
            foreach (Message m in sentMessages)
            {
                if (m.SentMessage == last.SentMessage)
                {
                    matched = m;
                    break;
                }
            }
            if (matched != null)
            {
                sentMessages.Remove(matched);
                IOTrace("removed saved message (" + sentMessages.Count + ")", matched.SentMessage);
            }
            return matched;
        }

        /// <summary>
        /// Writes a trace line with CR and LF made visible. For example, prefix "sending" and data
        /// "AB\r\n" give TTP sending: 'AB&lt;cr&gt;&lt;lf&gt;'.
        /// </summary>
        private void IOTrace(string prefix, string data)
        {
            string text = data.Replace("\r", "<cr>");
            text = text.Replace("\n", "<lf>");
            System.Diagnostics.Trace.WriteLine("TTP " + prefix + ": '" + text + "'");
        }
        
	}
}
