using System;
using System.Collections.Generic;
using System.Globalization;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.Device.SeptentrioLBR1
{
    public delegate void LBR1MessageHandler(ILBandMessage message);

    /// <summary>
    /// Talks to a Septentrio LBR1 over its control port. Commands go out as "lbr:&lt;command&gt;"
    /// lines through a command queue that repeats each until its reply arrives or it expires. The
    /// receiver echoes an accepted command as "$L: &lt;command&gt;" ("$L? ..." when rejected), sends
    /// the reply lines and ends with its "SER1>" prompt; its status comes as SBF blocks
    /// 4200/4201/4202. Every decoded item is handed on through MessageDecoded.
    /// </summary>
    public class LBR1Driver : ILBandDriver
    {
        public const string StatusBlocks = "LBandReceiverStatus+LBandTrackerStatus+LorlerixDecoderStatus";
        public static TimeSpan CommandTimeout = TimeSpan.FromSeconds(15);

        public event LBR1MessageHandler MessageDecoded;

        private readonly Decoder decoder = new Decoder();
        private readonly CommandQueue queue;
        private readonly Status status = new Status();
        private readonly List<string> streamIDs = new List<string> { "Primary" };
        private readonly List<string> userBeams = new List<string>();
        private IXMETRA.IO.Device device;
        private string lbr1Port = "ser1";
        private List<BeamTableEntry> pendingBeams;
        private Bytes pendingContent;
        private bool hasBeams;
        private bool hasChannel;
        private uint lastFlags;

        public LBR1Driver()
        {
            queue = new CommandQueue(Send);
            queue.Description = "LBR1 commands";
            decoder.LineReceived += OnLine;
            decoder.PromptReceived += OnPrompt;
            decoder.BlockReceived += OnBlock;
        }

        /// <summary>
        /// Connects to the settings' control host and port; the LBR1 port names where the
        /// receiver sends its status blocks.
        /// </summary>
        public void Open(ILBandSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.LBR1Port))
                lbr1Port = settings.LBR1Port;
            Device = new CheckedClientSocketDevice(settings.ControlHost, int.Parse(settings.ControlPort, CultureInfo.InvariantCulture));
        }

        public IXMETRA.IO.Device Device
        {
            get { return device; }
            set
            {
                if (device != null)
                {
                    device.OnBytes -= decoder.Add;
                    device.IsOpenChanged -= OnIsOpenChanged;
                }
                device = value;
                if (device != null)
                {
                    device.OnBytes += decoder.Add;
                    device.IsOpenChanged += OnIsOpenChanged;
                }
            }
        }

        public CommandQueue Commands
        {
            get { return queue; }
        }

        public void Close()
        {
            queue.Stop();
            if (device != null)
                device.Close();
        }

        #region ILBandDriver

        public string Description
        {
            get
            {
                CheckedClientSocketDevice socket = device as CheckedClientSocketDevice;
                return socket == null ? "Septentrio LBR1" : string.Format("Septentrio LBR1 at {0}:{1}", socket.Host, socket.Port);
            }
        }

        public bool IsActive
        {
            get { return device != null && device.IsOpen; }
        }

        public bool IsInitialized
        {
            get { return hasBeams && hasChannel; }
        }

        public ICollection<string> StreamIDs
        {
            get { return streamIDs; }
        }

        public ICollection<string> UserConfigurableBeams
        {
            get { return userBeams; }
        }

        public void CycleComponent()
        {
            if (device != null)
                device.Cycle();
        }

        public void RequestBeams()
        {
            Queue("lstLBandBeams", "^LBandBeams,");
        }

        public void RequestBeamChange(string beamID)
        {
            Queue("setLBandBeam, " + beamID, "^LBandBeam, *" + System.Text.RegularExpressions.Regex.Escape(beamID) + "$");
        }

        public void RequestStationChange(string streamID, int stationID, bool selected)
        {
            Queue(string.Format("setStationSelect, {0}, {1}, {2}", streamID, stationID, selected ? "on" : "off"), "^StationSelect, *" + streamID);
        }

        public void RequestStationList()
        {
            Queue("lstStationList", "^StationList,");
        }

        public void RequestStationAccess()
        {
            foreach (string stream in streamIDs)
                Queue("getStationSelect, " + stream, "^StationSelect, *" + stream);
        }

        public void RequestDemodInfo()
        {
            Queue("getIdentification", "^Identification,");
        }

        /// <summary>
        /// Asks for the status blocks once; they carry no reply line to wait for.
        /// </summary>
        public void RequestStatusInfo()
        {
            Send(Command("exeSBFOnce, " + lbr1Port + ", " + StatusBlocks));
        }

        public void RequestAccessInfo()
        {
            Queue("getLorlerixSubscription", "^LorlerixSubscription,");
        }

        public void RequestCurrentChannel()
        {
            Queue("getLBandBeam", "^LBandBeam,");
        }

        public void ResetTCXO()
        {
            Queue("exeResetTCXO", @"^\$L: *exeResetTCXO");
        }

        public void UpdateBeam(string beamID, string name, string region, double freq, int dataRate)
        {
            Queue(string.Format(CultureInfo.InvariantCulture, "setLBandBeams, {0}, {1}, {2:0}, {3}, {4}", beamID, name, freq, dataRate, region),
                @"^\$L: *setLBandBeams");
            if (!userBeams.Contains(beamID))
                userBeams.Add(beamID);
        }

        public void DeleteBeam(string beamID)
        {
            Queue("setLBandBeams, " + beamID + ", none", @"^\$L: *setLBandBeams");
            userBeams.Remove(beamID);
        }

        #endregion

        /// <summary>
        /// Hands a subscription code to the receiver, which checks it and answers with its
        /// subscription state.
        /// </summary>
        public void SendAccessCode(string code)
        {
            Queue("setLorlerixAccessCode, " + code, "^LorlerixSubscription,");
        }

        private void Queue(string command, string replyPattern)
        {
            queue.AddCommand(new StdDeviceCommand("lbr:" + command, replyPattern, CommandTimeout));
        }

        private static IMessage Command(string command)
        {
            return new StdMessage(command, new Bytes("lbr:" + command + "\r\n"));
        }

        private void Send(IMessage message)
        {
            if (device != null && device.IsOpen)
                device.SendBytes(message.Content);
        }

        /// <summary>
        /// Commands wait in the queue while the link is down and go out once it is up, starting
        /// with the status output.
        /// </summary>
        private void OnIsOpenChanged(object sender, EventArgs args)
        {
            if (device.IsOpen)
            {
                Send(Command("setSBFOutput, Stream1, " + lbr1Port + ", " + StatusBlocks + ", sec1"));
                queue.Start();
            }
            else
            {
                queue.Stop();
            }
        }

        #region Decoding

        private void OnLine(string line)
        {
            Bytes content = new Bytes(line);
            queue.CheckResponse(content);
            if (line.StartsWith("$L"))
            {
                if (line.IndexOf("lstLBandBeams", StringComparison.OrdinalIgnoreCase) >= 0 && line.StartsWith("$L:"))
                {
                    pendingBeams = new List<BeamTableEntry>();
                    pendingContent = new Bytes();
                }
                return;
            }
            string[] parts = line.Split(',');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim().Trim('"');
            try
            {
                switch (parts[0])
                {
                    case "LBandBeams":
                        if (pendingBeams == null)
                        {
                            pendingBeams = new List<BeamTableEntry>();
                            pendingContent = new Bytes();
                        }
                        pendingBeams.Add(ParseBeam(parts));
                        pendingContent.Add(line + "\r\n");
                        break;
                    case "LBandBeam":
                        hasChannel = true;
                        Fire(new CurrentChannel(parts[1], content));
                        break;
                    case "StationList":
                        List<int> idents = new List<int>();
                        for (int i = 1; i < parts.Length; i++)
                            if (parts[i].Length > 0) idents.Add(int.Parse(parts[i], CultureInfo.InvariantCulture));
                        Fire(new StationListMessage(idents, content));
                        break;
                    case "StationSelect":
                        List<int> ids = new List<int>();
                        List<bool> selected = new List<bool>();
                        for (int i = 2; i < parts.Length; i++)
                        {
                            string[] pair = parts[i].Split(':');
                            ids.Add(int.Parse(pair[0], CultureInfo.InvariantCulture));
                            selected.Add(pair.Length > 1 && pair[1].Trim().ToLowerInvariant() == "on");
                        }
                        Fire(new StationAccess(parts[1], ids, selected, content));
                        break;
                    case "LorlerixSubscription":
                        List<int> types = new List<int>();
                        for (int i = 4; i < parts.Length; i++)
                        {
                            int type;
                            if (parts[i].StartsWith("T") && int.TryParse(parts[i].TrimStart('T'), out type))
                                types.Add(type);
                        }
                        Fire(new Access(parts[1].ToUpperInvariant().StartsWith("E"), parts[2], parts[3], types, content));
                        break;
                    case "Identification":
                        Fire(new DemodInfo(parts[1], parts[2], parts[3], parts[4], content));
                        break;
                }
            }
            catch (FormatException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        private static BeamTableEntry ParseBeam(string[] parts)
        {
            BeamTableEntry entry = new BeamTableEntry();
            entry.ChannelId = parts[1];
            entry.Name = parts[2];
            entry.Frequency = int.Parse(parts[3], CultureInfo.InvariantCulture);
            entry.DataRate = int.Parse(parts[4], CultureInfo.InvariantCulture);
            entry.RegionId = byte.Parse(parts[5], CultureInfo.InvariantCulture);
            entry.Enabled = parts.Length > 6 && parts[6].ToLowerInvariant() == "on";
            return entry;
        }

        /// <summary>
        /// The prompt ends a reply; a beam listing is complete here.
        /// </summary>
        private void OnPrompt(string prompt)
        {
            if (pendingBeams == null)
                return;
            Beams table = new Beams(pendingBeams, pendingContent);
            pendingBeams = null;
            hasBeams = true;
            Fire(table);
        }

        /// <summary>
        /// Each status block updates the status; the decoder's flags ask for what has changed in
        /// the receiver (raised flags only, so a repeated block asks once).
        /// </summary>
        private void OnBlock(SBFBlock block)
        {
            if (!status.SetFrom(block))
                return;
            Fire(status.Snapshot(block));
            if (block.Number != Status.DecoderStatusID)
                return;
            uint flags = block.U4(20);
            uint raised = flags & ~lastFlags;
            lastFlags = flags;
            if ((raised & 1u) != 0) RequestBeams();
            if ((raised & 2u) != 0) RequestStationList();
            if ((raised & 4u) != 0) RequestAccessInfo();
        }

        private void Fire(ILBandMessage message)
        {
            LBR1MessageHandler handler = MessageDecoded;
            if (handler != null)
                handler(message);
        }

        #endregion
    }
}
