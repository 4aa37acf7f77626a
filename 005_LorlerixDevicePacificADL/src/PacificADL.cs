/*
 * Drives a UHF radio data link by queuing scripts of encoded commands and decoding the radio's
 * replies into cached settings and change events. The constructor fills a dictionary that maps
 * reply codes to handlers. DecodeMessage looks up each reply there, and the handler updates the
 * protocol, modulation, FEC, squelch, channel, link-name or module-info state and raises the
 * matching event. After both the module-info and channel-info scripts complete, the controller
 * switches to DATA and reports that it is initialised. Received data goes to a server socket, and
 * an RTCM reader on the same port adds newly seen stations to the active channel. Commissioning
 * runs a loaded script alone on the queue until it completes, a command expires or a kill timer
 * fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using IXMETRA;
using IXMETRA.AppDefn.IO;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using System.Diagnostics;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;

namespace Lorlerix.Device.PacificADL
{
    public class PacificADL : StdCorrectionDeviceController, IUHFDataLinkConfig, IUHFDataLink, ICommissioner, ICommissioningMonitor
    {
        /// <summary>
        /// The one parser instance: the constructor hands it the command queue, CreateParser
        /// returns it, and OnControllerStarted routes its PCADLDataReceived event to
        /// SendFilteredData.
        /// </summary>
        private PCADLParser myParser = new PCADLParser();
        /// <summary>
        /// The getters report these cached values until a reply changes them. The strings must
        /// match keys of the static supported* dictionaries, or the Encode methods cannot turn them
        /// into codes.
        /// </summary>
        private string protocol = "Trans-T/O";
        private string modulation = "GMSK";
        private string errorCorrection = "FEC OFF";

        /// <summary>
        /// Rebuilt by SetOwner from the owner bytes in a SETOWNER or GETOWNER reply; it starts
        /// empty until one of those arrives.
        /// </summary>
        private string linkName = "";
        /// <summary>
        /// SetProtocol sets this to true for any protocol except "PACKET", and DecodeRESET does the
        /// same. OnBreakSent clears it.
        /// </summary>
        private bool needSoftBreak = true;
        /// <summary>
        /// A persistent script that SendMessage appends to. It is dispatched once in
        /// OnControllerStarted after the constructor sets Persists true and AutoScripting false.
        /// </summary>
        private PCADLScript commandScript = new PCADLScript(false, false);

        /// <summary>
        /// SetupChannelStorage creates this many channels. The radio numbers channels from 1, so
        /// every encoder sends index i as i + 1; index 15 goes out as 16.
        /// </summary>
        public const int NUM_CHANNELS = 16;

        public event EventHandler CommissioningStarting;
        public event EventHandler CommissioningComplete;
        public event CommissioningProgressHandler ScriptProgress;
        /// <summary>
        /// How long after StartScript the timer waits before KillScript ends commissioning. The
        /// constructor sets it to 120 seconds, and StopScript cancels the timer.
        /// </summary>
        public TimeSpan KillThreshold { get; set; }

        /// <summary>
        /// The script's Count when it starts. This includes the leading BREAK and any trailing
        /// RESET that ConstructScript adds, so a 5-command file run in DATA mode gives 7.
        /// </summary>
        public int OriginalCommandCount { get; private set; }

        /// <summary>
        /// Incremented on every progress callback, whether or not that command completed. Reset to
        /// zero by each StartScript.
        /// </summary>
        public int ExecutedCommandCount { get; private set; }

        public void RunScript(string scriptPath)
        {
            // LoadFromXML's list goes straight to StartScript, which throws ArgumentNullException
            // on null after first raising CommissioningComplete.
            List<IDeviceCommand> commands = new PCADLCommissioningScript().LoadFromXML(scriptPath);
            StartScript(commands);
        }

        /// <summary>
        /// Fetch commissioning commands, construct a script and execute
        /// </summary>
        /// <param name="scriptCommands"></param>
        private void StartScript(List<IDeviceCommand> scriptCommands)
        {
            // Listeners get CommissioningComplete even though CommissioningStarting never fired.
            // The exception then propagates to RunScript's caller.
            if (scriptCommands == null)
            {
                FireEvent(CommissioningComplete);
                throw new ArgumentNullException("scriptCommands");
            }

            // ConstructScript also writes the commissioningScript field itself; this assignment
            // stores the same object again.
            commissioningScript = ConstructScript(scriptCommands);

            // This handler counts progress, forwards completed replies to ScriptProgress and
            // pushes the next command. StopScript removes it.
            commissioningScript.ScriptProgress += new CommandScript.CommandProgressHandler(script_OnScriptProgress);

            Log("Script started", commissioningScript.Count + " commands", EventType.debug);

            // Both counters are reset before the script is queued, so progress events from an
            // earlier run cannot mix with this one.
            ExecutedCommandCount = 0;
            OriginalCommandCount = commissioningScript.Count;

            // to avoid the FF FD FF FD sent when commands are nulled
            CommandQueue.ResendEnabled = false;
            // Emptying the queue lets the commissioning script run alone. StopScript flushes again
            // and turns resending back on.
            CommandQueue.FlushQueue();

            // Cancellation, completion and expiry all go to one handler. It acts only when the
            // finished queue item is the whole commissioning script, not one of its commands.
            CommandQueue.OnCommandCancelled += new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);
            CommandQueue.OnCommandCompleted += new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);
            CommandQueue.OnCommandExpired += new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);

            // The script goes into the queue as a single item. ResendNow sends at once instead of
            // waiting out the 10-second resend interval set in the constructor.
            CommandQueue.AddCommand(commissioningScript);
            CommandQueue.ResendNow();

            // CommissioningStarting fires only after the script is queued and sending has begun.
            FireEvent(CommissioningStarting);

            // Arms the watchdog. If nothing stops the script within KillThreshold, KillScript
            // stops it.
            Timer.Current.SetToFireAfter(KillScript, KillThreshold);
        }

        public void StopScript()
        {
            // The kill timer is removed first, so KillScript cannot call StopScript again after
            // this stop.
            Timer.Current.Remove(KillScript);

            // Exceptions from flushing the script are swallowed so the rest of the teardown still
            // runs.
            try
            {
                commissioningScript.FlushScript();
            }
            catch
            {

            }

            // C# delegate removal matches on method and target, so this new delegate removes the
            // one added in StartScript. StopScript needs an active script: after the next line the
            // field is null, and calling it again would fail here.
            commissioningScript.ScriptProgress -= new CommandScript.CommandProgressHandler(script_OnScriptProgress);
            commissioningScript = null;

            // re-enable regular monitoring
            CommandQueue.FlushQueue();
            // Resending is re-enabled only after the flush, so no commissioning command is resent.
            CommandQueue.ResendEnabled = true;

            // Detaches the three queue handlers added in StartScript, so later queue events no
            // longer reach queue_OnCommandCompleted.
            CommandQueue.OnCommandCompleted -= new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);
            CommandQueue.OnCommandCancelled -= new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);
            CommandQueue.OnCommandExpired -= new CommandQueue.CommandQueueHandler(queue_OnCommandCompleted);

            Log("Script stopped", "", EventType.debug);

            // Raised on every stop path: normal completion, an expired command, or the kill timer.
            FireEvent(CommissioningComplete);
        }

        /// <summary>
        /// Invokes the handler with this controller as sender and EventArgs.Empty. A null handler
        /// means there are no subscribers, and then nothing happens.
        /// </summary>
        protected void FireEvent(EventHandler handlerToFire)
        {
            EventHandler eventHandler = handlerToFire;

            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Build the new script from the commandList,
        /// skipping any RESET commands in it
        /// </summary>
        private CommandScript ConstructScript(List<IDeviceCommand> commands)
        {
            // Every commissioning script begins with a BREAK, before any command from the loaded
            // list.
            commissioningScript = new CommandScript();
            commissioningScript.AddCommand(PCADLCode.BREAK);

            for (int m_iCommand = 0; m_iCommand < commands.Count; ++m_iCommand)
            {
                IDeviceCommand deviceCommand = commands[m_iCommand];

                // The second byte of each command's content is read as its command code, so every
                // loaded command needs at least two bytes. Each RESET is dropped and its index
                // logged: [GETFWVER, RESET, SETCHAN] becomes BREAK, GETFWVER, SETCHAN.
                if (deviceCommand.CommandMessage.Content[1] == (byte)Lorlerix.Device.PacificADL.CommandCode.RESET)
                {
                    Log("Rejecting RESET command ", m_iCommand.ToString(), EventType.debug);
                    continue;
                }
                Log("Adding command", m_iCommand.ToString() + " - " + deviceCommand.ToString(), EventType.debug);
                commissioningScript.AddCommand(deviceCommand);
            }

            // Only when operatingMode is "DATA" is one RESET appended. The finished script then
            // ends with exactly one RESET, however many the input held.
            if (operatingMode == "DATA")
            {
                Log("Adding trailing RESET command", EventType.debug);
                commissioningScript.AddCommand(PCADLCode.RESET);
            }

            return commissioningScript;
        }

        /// <summary>
        /// Timer callback. It logs the threshold and stops the script, so listeners see
        /// CommissioningComplete just as they do on a normal end.
        /// </summary>
        private void KillScript(object sender, EventArgs args)
        {
            Log("Killing script", "Max threshold exceeded (" + KillThreshold + "s)", EventType.alert);
            StopScript();
        }

        private void queue_OnCommandCompleted(CommandQueue sender, IDeviceCommand command)
        {
            // Reference comparison with the whole script. Completion, cancellation or expiry of
            // any other queue item is ignored.
            if (command == commissioningScript)
            {
                StopScript();
            }
        }

        /// <summary>
        /// Called for each command inside the commissioning script. The count is raised before the
        /// status check, so an expired command is counted too.
        /// </summary>
        private void script_OnScriptProgress(CommandScript script, IDeviceCommand command, CommandScript.ProgressState status)
        {
            ++ExecutedCommandCount;

            if (status == CommandScript.ProgressState.Completed)
            {
                // The log compares commands processed so far with the starting count, e.g. "3 of
                // 7".
                Log("Script progress", String.Format("{0} of {1}", ExecutedCommandCount, OriginalCommandCount), EventType.debug);

                CommissioningProgressHandler eventHandler = this.ScriptProgress;
                if (eventHandler != null)
                {
                    // The third argument is always true in this branch, because it runs only for
                    // Completed.
                    eventHandler(this, command.CommandMessage, (status == CommandScript.ProgressState.Completed));
                }

                // Sends the next command at once rather than waiting for the resend interval.
                CommandQueue.ResendNow();
            }
            else
            {
                // Any status other than Completed ends the whole commissioning run.
                Log("Command expired", command.ToString(), EventType.warning);
                StopScript();
            }
        }

        /// <summary>
        /// Always returns true, so every script built with NeedSoftBreak gets true as its first
        /// constructor argument, whatever the needSoftBreak field holds.
        /// </summary>
        private bool NeedSoftBreak
        {
            get { return true; }
        }

        // Command callbacks
        //
        private delegate void MessageHandler(PCADLMessage message, PCADLCommand command);
        /// <summary>
        /// Maps a reply's message code to the handler that decodes it. RegisterMessageCallbacks
        /// fills it, and DecodeMessage ignores any code missing here.
        /// </summary>
        private Dictionary<byte, MessageHandler> messageHandlers;

        // callback registration
        //
        private void RegisterMessageCallbacks()
        {
            // The indexer assignments below overwrite instead of throwing, so if two Response
            // values were equal the later handler would win.
            messageHandlers = new Dictionary<byte, MessageHandler>();

            // Data frames use their own code. Every other entry is keyed by the response code
            // PCADLCode.Response derives from the command code.
            messageHandlers[PCADLCode.DATACode] = DecodeDATA;
            messageHandlers[PCADLCode.Response(CommandCode.SETCHAN)] = DecodeSETCHAN;
            messageHandlers[PCADLCode.Response(CommandCode.GETCHAN)] = DecodeGETCHAN;
            messageHandlers[PCADLCode.Response(CommandCode.SETLINK)] = DecodeSETLINK;
            messageHandlers[PCADLCode.Response(CommandCode.GETLINK)] = DecodeGETLINK;
            messageHandlers[PCADLCode.Response(CommandCode.SETPROT)] = DecodeSETPROT;
            messageHandlers[PCADLCode.Response(CommandCode.GETPROT)] = DecodeGETPROT;
            messageHandlers[PCADLCode.Response(CommandCode.SETFEC)] = DecodeSETFEC;
            messageHandlers[PCADLCode.Response(CommandCode.GETFEC)] = DecodeGETFEC;
            messageHandlers[PCADLCode.Response(CommandCode.RESET)] = DecodeRESET;
            messageHandlers[PCADLCode.Response(CommandCode.PROGRAM)] = DecodePROGRAM;
            messageHandlers[PCADLCode.Response(CommandCode.SETSQLCH)] = DecodeSETSQLCH;
            messageHandlers[PCADLCode.Response(CommandCode.GETSQLCH)] = DecodeGETSQLCH;
            messageHandlers[PCADLCode.Response(CommandCode.SETMOD)] = DecodeSETMOD;
            messageHandlers[PCADLCode.Response(CommandCode.GETMOD)] = DecodeGETMOD;
            messageHandlers[PCADLCode.Response(CommandCode.GETFWVER)] = DecodeGETFWVER;
            messageHandlers[PCADLCode.Response(CommandCode.GETMODELID)] = DecodeGETMODELID;
            messageHandlers[PCADLCode.Response(CommandCode.GETCHSP)] = DecodeGETCHSP;
            messageHandlers[PCADLCode.Response(CommandCode.SETRXFREQBYCHNUM)] = DecodeSETRXFREQBYCHNUM;
            messageHandlers[PCADLCode.Response(CommandCode.GETRXFREQBYCHNUM)] = DecodeGETRXFREQBYCHNUM;
            messageHandlers[PCADLCode.Response(CommandCode.GETCHCOUNT)] = DecodeGETCHCOUNT;
            messageHandlers[PCADLCode.Response(CommandCode.SETOWNER)] = DecodeSETOWNER;
            messageHandlers[PCADLCode.Response(CommandCode.GETOWNER)] = DecodeGETOWNER;
            messageHandlers[PCADLCode.Response(CommandCode.GETSN)] = DecodeGETSN;
            messageHandlers[PCADLCode.Response(CommandCode.GETRSSICURRENT)] = DecodeGETRSSICURRENT;
            // The product-serial request goes out as a CHANNELTABLE command, so its reply also
            // comes through DecodeCHANNELTABLE.
            messageHandlers[PCADLCode.Response(CommandCode.CHANNELTABLE)] = DecodeCHANNELTABLE;
        }

        /// <summary>
        /// Returns null when the mode is unchanged. Otherwise it stores the new mode as pending and
        /// returns GETCHCOUNT, plus RESET unless the new mode is "COMMAND". The mode changes only
        /// when DecodeGETCHCOUNT sees the reply: DATA to COMMAND sends [GETCHCOUNT], COMMAND to
        /// DATA sends [GETCHCOUNT, RESET].
        /// </summary>
        protected override IDeviceCommand PrepareOperatingModeUpdate(string newMode)
        {
            IDeviceCommand command = null;

            if (operatingMode != newMode)
            {
                pendingOperatingMode = newMode;
                PCADLScript opmodeScript = new PCADLScript(NeedSoftBreak, false);

                opmodeScript.AddCommand(EncodeGETCHCOUNT());

                if (pendingOperatingMode != "COMMAND")
                {
                    opmodeScript.AddCommand(PCADLCode.RESET);
                }

                command = opmodeScript;
            }

            return command;
        }

        /// <summary>
        /// Promotes the pending mode and fires the event, as DecodeGETCHCOUNT does. It has an
        /// event-handler signature and does not check for a null pending mode.
        /// </summary>
        private void DelayedFireOperatingMode(object sender, EventArgs args)
        {
            operatingMode = pendingOperatingMode;
            pendingOperatingMode = null;
            FireOperatingMode();
        }

        /// <summary>
        /// Appends to the moduleInfoScript field in this order: firmware version, product serial,
        /// owner. OnCommandCompleted sets that field to null once the script finishes, so this must
        /// run before then.
        /// </summary>
        protected override IDeviceCommand PrepareModuleInfoCommand()
        {
            moduleInfoScript.AddCommand(EncodeGETFWVER());

            PCADLCommand current = EncodeGETPRODUCTSERIAL();
            // Only the product-serial command is marked not deletable when matched, so under the
            // CHECK deletion mode below it is treated differently from the other two.
            current.SetCanDeleteWhenMatched(false);
            moduleInfoScript.AddCommand(current);

            moduleInfoScript.AddCommand(EncodeGETOWNER());
            moduleInfoScript.ExpiryAge = TimeSpan.Zero;
            moduleInfoScript.RemoveCommandsWhenMatched = PCADLScript.SubComandDeletion.CHECK;

            return moduleInfoScript;
        }
        /// <summary>
        /// Created at construction and nulled by OnCommandCompleted. Its completion is one of the
        /// two conditions for initialisation.
        /// </summary>
        private PCADLScript moduleInfoScript = new PCADLScript(true, false);

        protected override IDeviceCommand PrepareChannelRequestCommand()
        {
            // rem: when we refer to "the radio" we mean the client
            // get squelch is first to help detect if it is turned off
            // "squelch off on the radio" is encoded as 0x00
            channelInfoScript.AddCommand(EncodeGETSQLCH());

            // FEC
            // finds out if the radio listens to the fec station
            channelInfoScript.AddCommand(EncodeGETFEC());

            // GETMOD
            // finds out if the radio is 4fsk or gmsk (basically the radios channel bitrate)
            channelInfoScript.AddCommand(EncodeGETMOD());

            // GETPROT gets the radio protocol (one for each radio type) - trans isn't one
            channelInfoScript.AddCommand(EncodeGETPROT());

            // GETRXSPACE gets a value of 0x00 or 0x01 (25khz or 12.5 khz)
            channelInfoScript.AddCommand(EncodeGETCHSP());

            // GETLINK - get the link speed - fastest/slowest (1200 t/o or 9600 trans)
            channelInfoScript.AddCommand(EncodeGETLINK());

            //GETCHAN
            //request the current channel - number returned is selected channel number
            //0x01 - 0x10
            for (int iChannel = 0; iChannel < NUM_CHANNELS; ++iChannel)
            {
                // One frequency request per channel: indices 0 to 15 go to the radio as channel
                // numbers 1 to 16.
                channelInfoScript.AddCommand(EncodeGETRXFREQBYCHNUM(iChannel));
            }

            // The current-channel request comes after all frequency requests, so channels hold
            // frequencies before the active channel is set.
            channelInfoScript.AddCommand(EncodeGETCHAN());
            // Uses ExpiryAge zero, as the module-info script does.
            channelInfoScript.ExpiryAge = TimeSpan.Zero;

            return channelInfoScript;
        }
        /// <summary>
        /// Nulled by OnCommandCompleted when done. Together with moduleInfoScript being null, that
        /// triggers the switch to DATA.
        /// </summary>
        private PCADLScript channelInfoScript = new PCADLScript(true, false);

        protected override IDeviceCommand PrepareActiveChannelUpdate(StdChannel channel)
        {
            // A one-command script whose third constructor argument is true. A channel missing
            // from the list gives IndexOf -1, which is encoded as channel byte 0.
            return new PCADLScript(EncodeSETCHAN(channels.IndexOf(channel)), NeedSoftBreak, true);
        }

        protected override void PrepareChannelMonitor(int channelIndex, CommandQueue queue)
        {
            // The first call builds and queues the monitor script. Later calls only insert another
            // frequency request into that same queued object.
            if (monitorScript == null)
            {
                monitorScript = new PCADLScript(NeedSoftBreak, false);
                monitorScript.ExpiryAge = TimeSpan.Zero;
                monitorScript.RemoveCommandsWhenMatched = PCADLScript.SubComandDeletion.CHECK;

                PCADLCommand current = EncodeGETRSSICURRENT();
                current.SetCanDeleteWhenMatched(false);
                // Each InsertCommand puts its command at position 0, so after the three inserts
                // the order is GETCHAN, GETLINK, GETRSSICURRENT.
                monitorScript.InsertCommand(0, current);

                current = EncodeGETLINK();
                current.SetCanDeleteWhenMatched(false);
                monitorScript.InsertCommand(0, current);

                current = EncodeGETCHAN();
                current.SetCanDeleteWhenMatched(false);
                monitorScript.InsertCommand(0, current);

                // The mode at build time decides: outside COMMAND mode one RESET ends the script.
                if (operatingMode != "COMMAND")
                {
                    monitorScript.AddCommand(PCADLCode.RESET);
                }

                // Queued once. Later inserts change the script already in the queue.
                queue.AddCommand(monitorScript);
            }

            // The newest monitored channel goes first. Monitoring index 2 and then index 5 gives
            // [FREQ 6, FREQ 3, GETCHAN, GETLINK, RSSI, RESET], with frequency requests carrying
            // 1-based numbers.
            monitorScript.InsertCommand(0, EncodeGETRXFREQBYCHNUM(channelIndex));
        }
        private PCADLScript monitorScript = null;

        public override void StopChannelMonitors()
        {
            // Outside COMMAND mode a RESET goes to the radio before monitoring ends.
            if (operatingMode != "COMMAND")
            {
                DispatchDeviceCommand(PCADLCode.RESET);
            }

            // Clearing the field makes the next PrepareChannelMonitor build and queue a new
            // script.
            monitorScript = null;

            base.StopChannelMonitors();
        }

        protected override IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
        {
            // Only settings that differ produce commands. If nothing differs, an empty script is
            // returned rather than null.
            PCADLScript propertyUpdateScript = new PCADLScript(NeedSoftBreak, true);
            int index = channels.IndexOf(original);

            if (original.Frequency != newSettings.Frequency)
            {
                propertyUpdateScript.AddCommand(EncodeSETRXFREQBYCHNUM(index, newSettings.Frequency));
            }
            // SETLINK has no channel index. When its reply arrives, UpdateLinkSpeed applies the
            // rate to every channel, not only the one edited.
            if (original.TransmissionRate != newSettings.TransmissionRate)
            {
                propertyUpdateScript.AddCommand(EncodeSETLINK(newSettings.TransmissionRate));
            }

            return propertyUpdateScript;
        }

        /// <summary>
        /// Runs only for replies matched to a sent command, and only for PCADLMessage instances. It
        /// rebuilds the sent command as a PCADLCommand so SET handlers can read the values they
        /// asked for.
        /// </summary>
        protected override void DecodeMessage(IMessage message, IDeviceCommand completedCommand)
        {
            try
            {
                if (completedCommand == null)
                {
                    return;
                }

                PCADLMessage pcadlMessage = message as PCADLMessage;

                if (pcadlMessage == null)
                {
                    return;
                }

                PCADLCommand pcadlCommand = new PCADLCommand(completedCommand.CommandMessage);

                // A code with no registered handler is dropped without any log.
                if (messageHandlers.ContainsKey(pcadlMessage.MessageCode))
                {
                    messageHandlers[pcadlMessage.MessageCode](pcadlMessage, pcadlCommand);

                    completedCommand = null;
                }
            }
            catch (Exception)
            {
                // continue driving despite badly received messages
            }
        }

        private PCADLCommand EncodeSETCHAN(int channelIndex)
        {
            // Converts the zero-based index to the radio's one-based number: 0 becomes 1, 15
            // becomes 16.
            byte chan = (byte)(channelIndex + 1);
            return PCADLCommand.Create(CommandCode.SETCHAN, chan);
        }

        private PCADLCommand EncodeGETCHAN()
        {
            return PCADLCommand.Create(CommandCode.GETCHAN);
        }

        private PCADLCommand EncodeSETLINK(int rate)
        {
            // return the linkSpeedValue to it's default (invalid)
            byte linkSpeedValue = 0;

            // switch the corresponding enum code for the speed index
            switch (rate)
            {
                // Only these five bit rates have codes. Any other rate, such as 1200, falls
                // through and is sent with the value 0.
                case 4800:
                    linkSpeedValue = (byte)PCADLLinkSpeed.SPEED4800;
                    break;
                case 9600:
                    linkSpeedValue = (byte)PCADLLinkSpeed.SPEED9600;
                    break;
                case 19200:
                    linkSpeedValue = (byte)PCADLLinkSpeed.SPEED19200;
                    break;
                case 8000:
                    linkSpeedValue = (byte)PCADLLinkSpeed.SPEED8000;
                    break;
                case 16000:
                    linkSpeedValue = (byte)PCADLLinkSpeed.SPEED16000;
                    break;
            }
            return PCADLCommand.Create(CommandCode.SETLINK, linkSpeedValue);
        }

        private PCADLCommand EncodeGETLINK()
        {
            return PCADLCommand.Create(CommandCode.GETLINK);
        }

        private PCADLCommand EncodeSETPROT(string protocol)
        {
            byte protocolCode = 0xFF;
            // A name outside supportedProtocols returns null instead of a command, so 0xFF is
            // never sent. "PACKET" is sent as 0x02.
            if (supportedProtocols.ContainsKey(protocol))
            {
                protocolCode = supportedProtocols[protocol];
            }
            else
            {
                return null;
            }
            return PCADLCommand.Create(CommandCode.SETPROT, protocolCode);
        }

        private PCADLCommand EncodeGETPROT()
        {
            return PCADLCommand.Create(CommandCode.GETPROT);
        }

        private PCADLCommand EncodeSETFEC(string fec)
        {
            byte fecCode = 0xFF;
            // Only "FEC OFF" (0x00) and "FEC ON" (0x01) are encoded. Any other string returns
            // null.
            if (supportedCorrections.ContainsKey(fec))
            {
                fecCode = supportedCorrections[fec];
            }
            else
            {
                return null;
            }

            return PCADLCommand.Create(CommandCode.SETFEC, fecCode);
        }

        private PCADLCommand EncodeGETFEC()
        {
            return PCADLCommand.Create(CommandCode.GETFEC);
        }

        private PCADLCommand EncodeRESET(PCADLReset reset)
        {
            // The reset kind is sent as its underlying enum value, as a single byte.
            return PCADLCommand.Create(CommandCode.RESET, (byte)reset);
        }

        private PCADLCommand EncodePROGRAM()
        {
            return PCADLCommand.Create(CommandCode.PROGRAM);
        }

        private PCADLCommand EncodeSETSQLCH(SquelchLevel level)
        {
            // The squelch enum is sent as its raw byte. DecodeSETSQLCH casts that same byte back
            // into the enum.
            byte squelch = (byte)level;
            return PCADLCommand.Create(CommandCode.SETSQLCH, squelch);
        }

        private PCADLCommand EncodeGETSQLCH()
        {
            return PCADLCommand.Create(CommandCode.GETSQLCH);
        }

        private PCADLCommand EncodeSETMOD(string modType)
        {
            byte modulationCode = 0xFF;
            // "GMSK" is sent as 0x00 and "4-FSK" as 0x01. Any other name returns null.
            if (supportedModulations.ContainsKey(modType))
            {
                modulationCode = supportedModulations[modType];
            }
            else
            {
                return null;
            }

            return PCADLCommand.Create(CommandCode.SETMOD, modulationCode);
        }

        private PCADLCommand EncodeGETMOD()
        {
            return PCADLCommand.Create(CommandCode.GETMOD);
        }

        private PCADLCommand EncodeGETFWVER()
        {
            return PCADLCommand.Create(CommandCode.GETFWVER);
        }

        private PCADLCommand EncodeGETMODELID()
        {
            return PCADLCommand.Create(CommandCode.GETMODELID);
        }

        private PCADLCommand EncodeGETCHSP()
        {
            return PCADLCommand.Create(CommandCode.GETCHSP);
        }

        private PCADLCommand EncodeSETRXFREQBYCHNUM(int channelIndex, double frequency)
        {
            byte channelByte = (byte)(channelIndex + 1);
            // Convert.ToInt32 rounds the double to the nearest integer, with halves going to the
            // even neighbour, and throws OverflowException outside the Int32 range.
            int freqVal = Convert.ToInt32(frequency);
            PCADLCommand command = new PCADLCommand(CommandCode.SETRXFREQBYCHNUM, channelByte);
            // The frequency int follows the channel byte. DecodeSETRXFREQBYCHNUM reads it back
            // from offset 1 of the sent command.
            command.AddInts(freqVal);
            command.AddChecksum();
            return command;
        }

        private PCADLCommand EncodeGETRXFREQBYCHNUM(int channelIndex)
        {
            // Converts the zero-based index to the radio's one-based channel number;
            // DecodeGETRXFREQBYCHNUM subtracts one again.
            byte channelByte = (byte)(channelIndex + 1);
            return PCADLCommand.Create(CommandCode.GETRXFREQBYCHNUM, channelByte);
        }

        private PCADLCommand EncodeGETCHCOUNT()
        {
            return PCADLCommand.Create(CommandCode.GETCHCOUNT);
        }

        private PCADLCommand EncodeSETOWNER(string value)
        {
            // The owner field is always exactly 15 characters: longer text is cut, and shorter
            // text is padded with NULs, so "Base1" gains ten NULs. A null value throws at Length.
            if (value.Length > 15)
            {
                value = value.Substring(0, 15);
            }
            else if (value.Length < 15)
            {
                value = value.PadRight(15, '\0');
            }

            // Encoding.ASCII turns any non-ASCII character into '?', so the radio never receives
            // bytes above 127 from here.
            byte[] ascii = System.Text.Encoding.ASCII.GetBytes(value);
            return PCADLCommand.Create(CommandCode.SETOWNER, ascii);
        }

        private PCADLCommand EncodeGETOWNER()
        {
            return PCADLCommand.Create(CommandCode.GETOWNER);
        }

        private PCADLCommand EncodeGETSN()
        {
            return PCADLCommand.Create(CommandCode.GETSN);
        }

        private PCADLCommand EncodeGETPRODUCTSERIAL()
        {
            // The serial is requested through the CHANNELTABLE command with the PRODUCTSERIAL code
            // as its sub-command byte. DecodeCHANNELTABLE switches on that sub-command.
            return PCADLCommand.Create(CommandCode.CHANNELTABLE, (byte)CommandCode.PRODUCTSERIAL);
        }

        private PCADLCommand EncodeGETRSSICURRENT()
        {
            return PCADLCommand.Create(CommandCode.GETRSSICURRENT);
        }

        /// <summary>
        /// True only when a sent command exists, the reply's first byte is 0, and the sent
        /// command's code equals the expected one. SET handlers then trust the values inside their
        /// own sent command.
        /// </summary>
        private bool ValidateCommand(PCADLMessage message, PCADLCommand command, CommandCode expected)
        {
            if (command == null)
            {
                return false;
            }

            byte valid = message.ByteAt(0);
            if (valid != 0)
            {
                return false;
            }

            if (command.MessageCode != (byte)expected)
            {
                return false;
            }

            return true;
        }

        private void DecodeDATA(PCADLMessage message, PCADLCommand command)
        {
            // The length is read as a short at position 1. That many bytes from position 3 of the
            // payload are forwarded, and SendFilteredData drops them if the output stream does not
            // exist yet.
            short length = message.DecodeShort(1);
            Bytes dataBytes = message.Payload.SubBytes(3, length);
            SendFilteredData(dataBytes);
        }

        private void DecodeSETCHAN(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETCHAN))
            {
                return;
            }

            // Takes the channel from the sent command, not the reply: a sent byte of 4 selects
            // index 3.
            UpdateChannel(command.ByteAt(0) - 1);
        }

        private void DecodeGETCHAN(PCADLMessage message, PCADLCommand command)
        {
            // No status check here: the reply's first byte is the one-based channel itself, so
            // 0x03 selects index 2. A 0 byte gives -1, and the failed index is swallowed in
            // DecodeMessage.
            Trace.WriteLine("Decoding channel " + (message.ByteAt(0)-1));
            UpdateChannel(message.ByteAt(0) - 1);
        }

        private void UpdateChannel(int newChannelIndex)
        {
            // Nothing happens if the channel is already active. Otherwise the new channel's
            // station list is cleared, so OnRTCMMessage refills it from incoming data.
            if (ActiveChannelIndex != newChannelIndex)
            {
                activeChannel = channels[newChannelIndex];
                activeChannel.ClearStations();
                FireActiveChannel();
            }
        }

        //Used for both SETLINK and GETLINK command responses
        //
        private void DecodeSETLINK(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETLINK))
            {
                return;
            }

            // Uses the speed code the controller sent, after ValidateCommand confirms success.
            UpdateLinkSpeed(command.ByteAt(0));
        }

        private void DecodeGETLINK(PCADLMessage message, PCADLCommand command)
        {
            UpdateLinkSpeed(message.ByteAt(0));
        }

        private void UpdateLinkSpeed(byte linkSpeed)
        {
            int rate = 0;
            switch ((PCADLLinkSpeed)linkSpeed)
            {
                // These two codes return before any channel changes, so the channels keep their
                // current rate.
                case PCADLLinkSpeed.T9600:
                case PCADLLinkSpeed.T1200:
                    return;

                case PCADLLinkSpeed.SPEED4800:
                    rate = 4800;
                    break;

                case PCADLLinkSpeed.SPEED9600:
                    rate = 9600;
                    break;

                case PCADLLinkSpeed.SPEED19200:
                    rate = 19200;
                    break;

                case PCADLLinkSpeed.SPEED8000:
                    rate = 8000;
                    break;

                case PCADLLinkSpeed.SPEED16000:
                    rate = 16000;
                    break;
            }

            // Any code not listed leaves rate at 0 and sets every channel to 0. With all 16
            // channels at 9600, a SPEED19200 reply fires 16 channel events.
            for (int i = 0; i < channels.Count; ++i)
            {
                if (channels[i].TransmissionRate != rate)
                {
                    channels[i].TransmissionRate = rate;
                    FireChannel(i);
                }
            }
        }

        private void DecodeSETPROT(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETPROT))
            {
                return;
            }

            SetProtocol(command.ByteAt(0));
        }

        private void DecodeGETPROT(PCADLMessage message, PCADLCommand command)
        {
            SetProtocol(message.ByteAt(0));
        }

        private void SetProtocol(byte protocolID)
        {
            // Codes with no case become "Unsupported", which is not a key of supportedProtocols.
            // Setting Protocol to that string would therefore encode nothing.
            switch ((PCADLProtocol)protocolID)
            {

                case PCADLProtocol.T_T_O:
                    protocol = "Trans-T/O";
                    break;
                case PCADLProtocol.T_TERM:
                    protocol = "Trans-TERM";
                    break;
                case PCADLProtocol.PACKET:
                    protocol = "PACKET";
                    break;
                case PCADLProtocol.TrimMarkII:
                    protocol = "TrimMarkII";
                    break;
                case PCADLProtocol.TrimTalk450S:
                    protocol = "TrimTalk450S";
                    break;
                case PCADLProtocol.SATEL:
                    protocol = "SATEL";
                    break;
                case PCADLProtocol.TT450S:
                    protocol = "TT450S";
                    break;
                case PCADLProtocol.TrimMark3:
                    protocol = "TrimMark3";
                    break;
                default:
                    protocol = "Unsupported";
                    break;

            }

            // ProtocolChanged fires on every reply, even when the protocol has not changed.
            needSoftBreak = (protocol != "PACKET");
            FireProtocol();
        }

        private void DecodeSETFEC(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETFEC))
            {
                return;
            }

            SetFEC(command.ByteAt(0));
        }

        private void DecodeGETFEC(PCADLMessage message, PCADLCommand command)
        {
            SetFEC(message.ByteAt(0));
        }

        private void SetFEC(byte fecID)
        {
            // An unknown code leaves errorCorrection as it was, but ErrorCorrectionChanged still
            // fires.
            switch ((PCADLFEC)fecID)
            {
                case PCADLFEC.OFF:
                    errorCorrection = "FEC OFF";
                    break;

                case PCADLFEC.ON:
                    errorCorrection = "FEC ON";
                    break;
            }

            FireErrorCorrection();
        }

        private void DecodeRESET(PCADLMessage message, PCADLCommand command)
        {
            // Reads the Protocol property, which returns the same protocol field SetProtocol
            // writes.
            needSoftBreak = (Protocol != "PACKET");
        }

        private void DecodePROGRAM(PCADLMessage message, PCADLCommand command)
        {
            // The validation result is discarded, so a PROGRAM reply changes no state.
            ValidateCommand(message, command, CommandCode.PROGRAM);
        }

        private void DecodeSETSQLCH(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETSQLCH))
            {
                return;
            }

            // A C# enum cast accepts any byte value, so a level the enum does not name is still
            // stored and reported.
            squelch = (SquelchLevel)command.ByteAt(0);
            FireSquelch();
        }

        private void DecodeGETSQLCH(PCADLMessage message, PCADLCommand command)
        {
            squelch = (SquelchLevel)message.ByteAt(0);
            FireSquelch();
        }

        private void DecodeSETMOD(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETMOD))
            {
                return;
            }

            SetModulation(command.ByteAt(0));
        }

        private void DecodeGETMOD(PCADLMessage message, PCADLCommand command)
        {
            SetModulation(message.ByteAt(0));
        }

        private void SetModulation(byte id)
        {
            // An unknown code leaves modulation as it was; the event fires anyway.
            switch ((PCADLModulation)id)
            {
                case PCADLModulation.GMSK:
                    modulation = "GMSK";
                    break;

                case PCADLModulation.FOURFSK:
                    modulation = "4-FSK";
                    break;
            }

            FireModulation();
        }

        // All responses for the GETFWVER in COMMAND mode
        private void DecodeGETFWVER(PCADLMessage message, PCADLCommand command)
        {
            // Three shorts at offsets 0, 2 and 4 give "major.minor.build", so 1, 4 and 12 give
            // "1.4.12".
            short major = message.DecodeShort(0);
            short minor = message.DecodeShort(2);
            short build = message.DecodeShort(4);

            moduleInfo.FirmwareVersion = String.Format("{0}.{1}.{2}", major, minor, build);
        }

        /// <summary>
        /// An empty handler: the reply counts as recognised, but no state changes.
        /// </summary>
        private void DecodeGETMODELID(PCADLMessage ignored, PCADLCommand command)
        {
        }

        private void DecodeGETCHSP(PCADLMessage message, PCADLCommand command)
        {
            // Byte 0 means 25.0; any other value, not only 1, means 12.5. The event fires on every
            // reply.
            if (message.ByteAt(0) == 0)
            {
                channelSpacing = 25.0;
            }
            else
            {
                channelSpacing = 12.5;
            }

            FireChannelSpacing();
        }

        private void DecodeSETRXFREQBYCHNUM(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.SETRXFREQBYCHNUM))
            {
                return;
            }

            // Both channel and frequency come from the sent command, read at the same offsets
            // EncodeSETRXFREQBYCHNUM wrote them.
            int chanNum = command.ByteAt(0) - 1;
            int newVal = command.DecodeInt(1);

            // A difference of 5 or less is ignored. With 450000000 stored, 450000004 changes
            // nothing, but 450000010 updates the channel and fires.
            if (Math.Abs(newVal - channels[chanNum].Frequency) > 5)
            {
                channels[chanNum].Frequency = newVal;
                FireChannel(chanNum);
            }
        }

        // All return responses to COMMAND mode requests
        private void DecodeGETRXFREQBYCHNUM(PCADLMessage message, PCADLCommand command)
        {
            if (!ValidateCommand(message, command, CommandCode.GETRXFREQBYCHNUM))
            {
                return;
            }

            // The channel comes from the sent request and the frequency from the reply at offset
            // 1, after the status byte that ValidateCommand checked.
            int chanNum = command.ByteAt(0) - 1;
            int newVal = message.DecodeInt(1);

            if (Math.Abs(newVal - channels[chanNum].Frequency) > 5)
            {
                channels[chanNum].Frequency = newVal;
                FireChannel(chanNum);
            }
        }

        /// <summary>
        /// The channel count in the reply is not read. The reply only moves a pending mode from
        /// PrepareOperatingModeUpdate into operatingMode; with nothing pending it does nothing.
        /// </summary>
        private void DecodeGETCHCOUNT(PCADLMessage message, PCADLCommand command)
        {
            if (pendingOperatingMode != null)
            {
                operatingMode = pendingOperatingMode;
                pendingOperatingMode = null;
                FireOperatingMode();
            }
        }

        private void DecodeSETOWNER(PCADLMessage message, PCADLCommand command)
        {
            if (ValidateCommand(message, command, CommandCode.SETOWNER))
            {
                // The stored name comes from the 15 bytes the controller sent, not from the reply.
                SetOwner(command.Payload.SubBytes(0, 15).Data);
            }
        }

        // Rem. We only ever get a response if data is succesful
        private void DecodeGETOWNER(PCADLMessage message, PCADLCommand command)
        {
            // On a non-zero status linkName stays as it was and no event fires.
            int status = message.ByteAt(0);
            if (status == 0)
            {
                SetOwner(message.Payload.SubBytes(1, 15).Data);
            }
        }

        /// <summary>
        /// Stops at the first NUL, so padding from EncodeSETOWNER is dropped. Bytes below 32 or
        /// above 127 become '_', so 'A','B',0x07,'C',0 gives "AB_C"; byte 127 is kept.
        /// LinkNameChanged fires even when the name is the same.
        /// </summary>
        private void SetOwner(byte[] input)
        {
            linkName = "";
            foreach (byte b in input)
            {
                if (b == 0)
                {
                    break;
                }

                if (b > 127 || b < 32)
                {
                    linkName += "_";
                }
                else
                {
                    linkName += (Char)b;
                }
            }

            FireLinkName();
        }

        private void DecodeGETSN(PCADLMessage message, PCADLCommand command)
        {
            int status = message.ByteAt(0);
            if (status == 0)
            {
                // Status 0 means the rest of the payload after the status byte becomes the serial.
                // Any other status stores "undefined".
                moduleInfo.SerialNumber = message.Payload.SubBytes(1).DirectString();
            }
            else
            {
                moduleInfo.SerialNumber = "undefined";
            }
        }

        private void DecodeGETRSSICURRENT(PCADLMessage message, PCADLCommand command)
        {
            // One reading applies to every channel. The comparison casts the stored strength to
            // short.
            short rssiShort = message.DecodeShort(0);

            for (int i = 0; i < channels.Count; ++i)
            {
                StdChannel channel = channels[i];
                if (rssiShort != (short)channel.SignalStrength)
                {
                    channel.SignalStrength = rssiShort;
                    // The ratio is the reading plus 150, so -95 gives 55. Only channels whose
                    // strength changed fire an event.
                    channel.SNRatio = rssiShort + 150;
                    FireChannel(i);
                }
            }
        }

        private void DecodeCHANNELTABLE(PCADLMessage message, PCADLCommand command)
        {
            // The switch is on the sub-command of the sent request, and only PRODUCTSERIAL is
            // handled. Both this handler and DecodeGETSN write SerialNumber, so the later reply
            // wins.
            switch (command.SubCommand)
            {
                case (byte)CommandCode.PRODUCTSERIAL:
                    int status = message.ByteAt(0);
                    if (status == 0)
                    {
                        moduleInfo.SerialNumber = message.GetPayload(command.SubCommand).SubBytes(1).DirectString();
                    }
                    else
                    {
                        moduleInfo.SerialNumber = "undefined";
                    }

                    break;

                default:
                    break;
            }
        }

        public PacificADL(int threadID)
            : base(threadID)
        {
            moduleInfo.DisplayName = "Pacific Crest ADL";
            // The parser shares the base command queue, so it can match replies to queued
            // commands.
            myParser.SetCommandQueue(base.CommandQueue);
            CommandQueue.Description = "ADL CQ";
            // This handler watches for the module-info and channel-info scripts to finish. It
            // unsubscribes itself once both are done.
            CommandQueue.OnCommandCompleted += new CommandQueue.CommandQueueHandler(OnCommandCompleted);

            // initial channel info gen on server (untill it's senble the device doesn't send spontaneous data)
            CommandQueue.CheckingInterval = TimeSpan.FromSeconds(10);
            // Checking and monitoring both run every 10 seconds; the resend interval below is set
            // to the same.
            channelMonitorInterval = TimeSpan.FromSeconds(10);

            // A dedicated timer thread, with id threadID + 1000, supplies the resend clock instead
            // of the default timer.
            commandThread = new TimerThread("ADL thread", threadID + 1000, 10);
            CommandQueue.ResendInterval = TimeSpan.FromSeconds(10);

            // don't use the account manager wait (too long for the ADL) so send our own clock.
            CommandQueue.ResendTimer = commandThread.TheTimer;
            commandThread.Start();

            // Streams and the RTCM reader are built only when the controller starts; until then
            // Cycle and SendFilteredData skip them.
            ControllerStarted += new DataUpdateHandler(OnControllerStarted);

            // Stations start out from the default database. The StationsDB setter replaces both
            // the database and this collection.
            uhfStations = stationsDB.UHFCollection;

            commandScript.Persists = true;
            commandScript.AutoScripting = false;

            KillThreshold = TimeSpan.FromSeconds(120.0);

            // BreakSent is a static event on PCADLScript, so a break from any script clears this
            // controller's needSoftBreak. The subscription also keeps this controller referenced.
            PCADLScript.BreakSent += new EventHandler(OnBreakSent);

            // Handlers are registered last. DecodeMessage reads the dictionary without a null
            // check, so this must finish before any reply is decoded.
            RegisterMessageCallbacks();
        }

        /// <summary>
        /// Hides the base member with 'new'. A value that is not a StdStationDatabase becomes null
        /// through 'as', and reading UHFCollection then throws NullReferenceException.
        /// </summary>
        public new IStationDatabase StationsDB
        {
            get { return stationsDB; }
            set
            {
                stationsDB = value as StdStationDatabase;
                uhfStations = stationsDB.UHFCollection;
            }
        }

        private StdStationDatabase stationsDB = new StdStationDatabase();

        private void OnBreakSent(object sender, EventArgs e)
        {
            needSoftBreak = false;
        }

        private void OnControllerStarted()
        {
            // Decoded radio data is offered on a server socket at the primary data port.
            // SendFilteredData writes into it.
            filteredStream = new IOComponent(ThreadID);
            StandardParam param = new StandardParam();
            param.SetServerSocket(connectivity.PrimaryDataPort);
            filteredStream.Param = param;

            // A second component connects as a client to the same host and port. Its bytes feed
            // the RTCM reader that discovers stations.
            IOComponent source = new IOComponent(ThreadID);
            source.Param = StandardParam.ClientSocket(connectivity.Host, connectivity.PrimaryDataPort);

            rtcmHandler = new RTCMComponent(ThreadID, source);
            rtcmHandler.RTCMMessage += new RTCMComponent.RTCMMessageHandler(OnRTCMMessage);

            myParser.PCADLDataReceived += new PCADLParser.PCADLDataHandler(SendFilteredData);
            // The persistent command script is dispatched once here. From then on SendMessage only
            // appends to it.
            DispatchDeviceCommand(commandScript);
        }

        private void OnCommandCompleted(CommandQueue sender, IDeviceCommand command)
        {
            // Each init script's field is nulled when it completes. Other completed commands leave
            // both fields as they are.
            if (command == moduleInfoScript)
            {
                moduleInfoScript = null;
            }
            else if (command == channelInfoScript)
            {
                channelInfoScript = null;
            }

            // Only once both are done: the handler detaches, OperatingMode becomes "DATA", and
            // initialisation is reported.
            if (moduleInfoScript == null && channelInfoScript == null)
            {
                CommandQueue.OnCommandCompleted -= new CommandQueue.CommandQueueHandler(OnCommandCompleted);
                OperatingMode = "DATA";
                FireInitialised();
            }
        }

        private void OnRTCMMessage(RTCMComponent component, Message message)
        {
            int stationID = message.TheHeader.stationID;
            // Station ids below 100 are ignored.
            if (stationID < 100)
            {
                return;
            }

            StdChannel channel = activeChannel;
            // A station already on the active channel ends the method, so each station is added
            // once per channel until UpdateChannel clears the list.
            foreach (IStation station in channel.AllStations)
            {
                if (station.StationID == stationID)
                {
                    return;
                }
            }

            // Creates the station in the UHF collection if needed and takes the first match. It is
            // marked selected, added to the active channel, and the channel event fires.
            uhfStations.EnsureStation(stationID);
            StdStation station_ = uhfStations.Find(stationID)[0];
            station_.Selected = true;
            channel.AddStation(station_);
            Log("Added station", station_.StationID.ToString(), EventType.debug);
            FireChannel(ActiveChannelIndex);
        }

        public override void Cycle()
        {
            // The base cycle runs first. The two components run only once OnControllerStarted has
            // created them.
            base.Cycle();

            if (filteredStream != null)
            {
                filteredStream.Cycle();
            }

            if (rtcmHandler != null)
            {
                rtcmHandler.Cycle();
            }
        }

        protected override Lorlerix.API.Device.IMessageParser CreateParser()
        {
            return myParser;
        }

        protected override void SetupChannelStorage()
        {
            // Builds 16 channels with ids "01" to "16" from the "d2" format. Their units come from
            // the overrides below, and the first channel starts as active.
            channels.Clear();

            for (int i = 0; i < NUM_CHANNELS; ++i)
            {
                StdChannel channel = new StdChannel();
                channel.ChannelID = (i + 1).ToString("d2");
                channel.Band = ChannelBandType.OTHER;
                channel.SignalStrengthUnits = SignalStrengthUnits;
                channel.SNRatioUnits = SNRatioUnits;
                channels.Add(channel);
            }

            activeChannel = channels[0];
        }

        public override void SendMessage(IMessage message)
        {
            IDeviceCommand command = null;
            // The content is trimmed before comparing, so " +++ " also sends a BREAK.
            string content = message.Content.DirectString().Trim();

            if (content == "+++")
            {
                command = PCADLCode.BREAK;
            }
            else
            {
                PCADLCommand pcadlCommand = new PCADLCommand(message);
                // A RESET message is replaced by the shared PCADLCode.RESET command. Everything
                // else is sent as written. All of them are appended to the persistent script
                // instead of being queued on their own.
                if (pcadlCommand.MessageCode == (byte)CommandCode.RESET)
                {
                    command = PCADLCode.RESET;
                }
                else
                {
                    command = pcadlCommand;
                }
            }

            commandScript.AddCommand(command);
        }

        public override string SignalStrengthUnits
        {
            // Signal strength and SNR both report "dBm".
            get
            {
                return "dBm";
            }
        }

        public override string SNRatioUnits
        {
            get
            {
                return "dBm";
            }
        }

        protected bool CanStopModuleInfo()
        {
            // True only when both serial number and firmware version are non-empty.
            return SerialNumber.Length > 0 && FirmwareVersion.Length > 0;
        }

        private void SendFilteredData(Bytes dataBytes)
        {
            // Data arriving before OnControllerStarted creates the stream is dropped.
            if (filteredStream != null)
            {
                filteredStream.SendBytes(dataBytes);
            }
        }

        #region New_API
        /// <summary>
        /// Raised by the Fire helpers below each time a decoder processes the matching reply, even
        /// when the value is unchanged.
        /// </summary>
        public event DataUpdateHandler ProtocolChanged;
        public event DataUpdateHandler SquelchChanged;
        public event DataUpdateHandler ModulationChanged;
        public event DataUpdateHandler ErrorCorrectionChanged;
        public event DataUpdateHandler ChannelSpacingChanged;
        public event DataUpdateHandler LinkNameChanged;

        public string Protocol
        {
            get { return protocol; }

            // The setter does not change the cached value. It sends SETPROT, and Protocol changes
            // only when DecodeSETPROT sees a successful reply. Squelch, Modulation,
            // ErrorCorrection and LinkName work the same way.
            set
            {
                PCADLScript command = new PCADLScript(EncodeSETPROT(value), NeedSoftBreak, true);
                DispatchDeviceCommand(command);
            }
        }

        public ICollection<string> SupportedProtocols
        {
            // Keys of a static dictionary shared by all instances, holding the eight protocol
            // names added in the static constructor.
            get { return supportedProtocols.Keys; }
        }

        public SquelchLevel Squelch
        {
            get { return squelch; }
            set
            {
                PCADLScript command = new PCADLScript(EncodeSETSQLCH(value), NeedSoftBreak, true);
                DispatchDeviceCommand(command);
            }
        }

        public string Modulation
        {
            get { return modulation; }
            set
            {
                PCADLScript command = new PCADLScript(EncodeSETMOD(value), NeedSoftBreak, true);
                DispatchDeviceCommand(command);
            }
        }

        public ICollection<string> SupportedModulations
        {
            get { return supportedModulations.Keys; }
        }

        public string ErrorCorrection
        {
            get { return errorCorrection; }
            set
            {
                PCADLScript command = new PCADLScript(EncodeSETFEC(value), NeedSoftBreak, true);
                DispatchDeviceCommand(command);
            }
        }

        public ICollection<string> SupportedErrorCorrections
        {
            get { return supportedCorrections.Keys; }
        }

        public double ChannelSpacing
        {
            // Stays 0.0 until the first GETCHSP reply; after that it is either 25.0 or 12.5.
            get { return channelSpacing; }
        }

        public string LinkName
        {
            get { return linkName; }
            set
            {
                PCADLScript command = new PCADLScript(EncodeSETOWNER(value), NeedSoftBreak, true);
                DispatchDeviceCommand(command);
            }
        }

        private void FireProtocol()
        {
            // Each Fire helper checks for subscribers and then calls the parameterless
            // DataUpdateHandler.
            if (ProtocolChanged != null)
            {
                ProtocolChanged.Invoke();
            }
        }

        private void FireSquelch()
        {
            if (SquelchChanged != null)
            {
                SquelchChanged.Invoke();
            }
        }

        private void FireModulation()
        {
            if (ModulationChanged != null)
            {
                ModulationChanged.Invoke();
            }
        }

        private void FireErrorCorrection()
        {
            if (ErrorCorrectionChanged != null)
            {
                ErrorCorrectionChanged.Invoke();
            }
        }

        private void FireChannelSpacing()
        {
            if (ChannelSpacingChanged != null)
            {
                ChannelSpacingChanged.Invoke();
            }
        }

        private void FireLinkName()
        {
            if (LinkNameChanged != null)
            {
                LinkNameChanged.Invoke();
            }
        }

        public override IStation GetStation(string uid)
        {
            // Searches each station type's collection in turn and returns the first hit that is
            // not that collection's Unknown. If none matches, it returns the database-wide
            // Unknown.
            foreach (string type in stationsDB.StationTypes)
            {
                StdStationInfo info = stationsDB.GetCollection(type);
                StdStation station = info.GetStationData(uid);
                if (station != info.Unknown)
                {
                    return station;
                }
            }

            return stationsDB.Unknown;
        }

        public override void UpdateStation(IStation station)
        {
            // Only the station's UID is used; FireStation is raised with it.
            FireStation(station.UID);
        }

        public override void UpdateStationForStream(string streamID, IStation station)
        {
            // Behaves like UpdateStation, raising FireStation with the station's UID.
            FireStation(station.UID);
        }
        #endregion
        private double channelSpacing = 0.0;

        /// <summary>
        /// Null until OnControllerStarted, which is why Cycle and SendFilteredData check them.
        /// </summary>
        private RTCMComponent rtcmHandler = null;
        private StdStationInfo uhfStations;
        private IOComponent filteredStream = null;
        /// <summary>
        /// Non-null only between StartScript and StopScript.
        /// </summary>
        private CommandScript commissioningScript;
        private TimerThread commandThread;
        private SquelchLevel squelch;
        /// <summary>
        /// Set by PrepareOperatingModeUpdate and moved into operatingMode when the GETCHCOUNT reply
        /// arrives.
        /// </summary>
        private string pendingOperatingMode;

        /// <summary>
        /// Name-to-code maps shared by every instance. The Encode methods use them to send
        /// settings; replies are decoded by switches on enums instead.
        /// </summary>
        private static Dictionary<string, byte> supportedProtocols = new Dictionary<string, byte>();
        private static Dictionary<string, byte> supportedModulations = new Dictionary<string, byte>();
        private static Dictionary<string, byte> supportedCorrections = new Dictionary<string, byte>();
        /// <summary>
        /// Runs once, before the type is first used. Add would throw on a duplicate name.
        /// </summary>
        static PacificADL()
        {
            supportedProtocols.Add("Trans-T/O", 0x00);
            supportedProtocols.Add("Trans-TERM", 0x01);
            supportedProtocols.Add("PACKET", 0x02);
            supportedProtocols.Add("TrimMarkII", 0x05);
            supportedProtocols.Add("TrimTalk450S", 0x06);
            supportedProtocols.Add("SATEL", 0x07);
            supportedProtocols.Add("TT450S", 0x08);
            supportedProtocols.Add("TrimMark3", 0x09);

            supportedModulations.Add("GMSK", 0x00);
            supportedModulations.Add("4-FSK", 0x01);

            supportedCorrections.Add("FEC OFF", 0x00);
            supportedCorrections.Add("FEC ON", 0x01);
        }
    }
}
