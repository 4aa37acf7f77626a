/*
 * Upgrades a card's firmware over a local TCP port, using one of two flows chosen by card type.
 * For LBAND, timer callbacks reboot the card, stop its boot, start an S-Record download and send
 * the file line by line, while a state machine reacts to console text to commit, reboot, run
 * post-install commands and raise UpgradeCompleted. For GNSS, a BackgroundWorker writes the file
 * in blocks to a raw TcpClient; 10 s after that ends, a reset is sent and the version reply is
 * checked against the expected firmware string. The constructor creates the timers each flow
 * needs, so it must get the same card type that TransmitFile later gets. A 20 ms Cycle timer pumps
 * the connections until either state machine reaches completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Pipes;
using System.IO;
using Lorlerix.API.Device;
using System.Threading;
using Lorlerix.Utils;
using System.Resources;
using Lorlerix.LD6.Infrastructure.Firmware.Proxies;
using System.IO.Ports;
using System.ComponentModel;
using System.Net.Sockets;
using IXMETRA.IO;

namespace Lorlerix.LD6.Infrastructure.Firmware
{
    public class UpgradeFileTransmitter
    {
        public event EventHandler<UpgradeProgressEventArgs> ReportProgress;
        public event EventHandler<LogMessageEventArgs> LogMessage;
        /// <summary>
        /// The event is invoked without a null check, so a handler must be attached before the
        /// upgrade starts.
        /// </summary>
        public event EventHandler<UpgradeCompleteEventArgs> UpgradeCompleted;
        /// <summary>
        /// Counts consecutive reset sends refused because the connection was not open. A successful
        /// send sets it back to 0, and once it exceeds 100 the reset callback gives up.
        /// </summary>
        private int failedSends;
        /// <summary>
        /// The result passed to UpgradeCompleted in the LBAND flow. It becomes true only when
        /// POST_INSTALL_COMMANDS sees a prompt with no commands left.
        /// </summary>
        private bool upgradeSuccess;
        /// <summary>
        /// The LBAND stages, in the order a successful upgrade passes through them. INSTALL_FAILED
        /// resets the card and then also ends in UPGRADE_COMPLETE.
        /// </summary>
        private enum State
        {
            BEFORE_UPGRADE,
            REBOOT_CARD,
            STOP_BOOT,
            INIT_FILE_TRANSFER,
            FILE_TRANSFERRING,
            FILE_TRANSFER_COMPLETE,
            COMMIT_UPGRADE,
            POST_INSTALL_COMMANDS,
            UPGRADE_COMPLETE,
            INSTALL_FAILED
        }
        /// <summary>
        /// Apart from the message handler, the reset callbacks also assign this field directly.
        /// </summary>
        private State currentState = State.BEFORE_UPGRADE;
        /// <summary>
        /// Reader over the upgrade file. It is non-null from InitiateFileTransfer until
        /// EndFileTransfer, and reads and closes happen under trLock.
        /// </summary>
        private TextReader tr;
        /// <summary>
        /// Keeps the send-timer thread reading a line and the message handler closing the reader
        /// from overlapping.
        /// </summary>
        private readonly object trLock = new object();
        private readonly object cycleLock = new object();
        /// <summary>
        /// Lines read so far, including the final read that returns null; the progress dots are
        /// based on it.
        /// </summary>
        private int lineNumber;
        /// <summary>
        /// Optional commands, sent one at a time after the upgraded card answers; null means there
        /// are none.
        /// </summary>
        private List<string> postInstallCommands;
        /// <summary>
        /// Index of the next post-install command; it equals Count once every command has been
        /// sent.
        /// </summary>
        private int commandNumber;

        DirectCommissionDevice septentrioDeviceDirect;
        DirectCommissionDevice novAtelDeviceDirect;
        /// <summary>
        /// Fires every 20 ms in both flows to pump the connections; Cycle disposes it on
        /// completion.
        /// </summary>
        Timer cycleTimer;
        /// <summary>
        /// One-shot LBAND timer for the reboot command; it is re-armed explicitly for each retry.
        /// </summary>
        Timer resetTimer;
        Timer sendTimer;
        /// <summary>
        /// LBAND timer that, while armed, sends a bare line ending each period; the state actions
        /// start and stop it.
        /// </summary>
        Timer newlineTimer;
        Timer requestTimer;
        /// <summary>
        /// GNSS stages. Apart from the initial INIT, only VALIDATE_FW, CHECK_VERS and
        /// UPGRADE_COMPLETE are ever assigned.
        /// </summary>
        enum eFWState { INIT, UPGRADING, CHECK_VERS, VALIDATE_FW, UPGRADE_COMPLETE, INSTALL_FAILED };
        /// <summary>
        /// Reaching UPGRADE_COMPLETE here also stops Cycle, in the same way as currentState does.
        /// </summary>
        eFWState nextState = eFWState.INIT;
        SerialPort comPort;
        BackgroundWorker bwSendFirmware;
        NetworkStream serverStream;
        /// <summary>
        /// Expected version text; the GNSS upgrade succeeds only if a GPSCARD reply contains it.
        /// </summary>
        string _upgradeFw;
        /// <summary>
        /// Last GNSS message built, overwritten by each of the reset and version-request helpers.
        /// </summary>
        IMessage toSend;
        /// <summary>
        /// Started when the GNSS file write ends; when it elapses, the reset that starts validation
        /// is sent.
        /// </summary>
        System.Timers.Timer novAtelResetTimer;

        /// <summary>
        /// Only the matching flow's timers are created, and the LBAND timers start disarmed. The
        /// card type is matched case-sensitively here, while TransmitFile upper-cases it. Any other
        /// value creates no timers at all.
        /// </summary>
        public UpgradeFileTransmitter(string cardType, string upgradeFw)
        {
            switch (cardType)
            {
                case "LBAND":
                    resetTimer = new Timer(resetSeptentrioCard, this, Timeout.Infinite, Timeout.Infinite);
                    sendTimer = new Timer(SendNextLine, this, Timeout.Infinite, Timeout.Infinite);
                    newlineTimer = new Timer(SendNewline, this, Timeout.Infinite, Timeout.Infinite);
                    // Pumping starts at once, before TransmitFile has created a connection; Cycle
                    // skips connections that are still null.
                    cycleTimer = new Timer(Cycle, this, 20, 20);
                    break;
                case "GNSS":
                case "GNSS1":
                    _upgradeFw = upgradeFw;
                    novAtelResetTimer = new System.Timers.Timer(10000);
                    novAtelResetTimer.Elapsed += resetNovAtel;
                    cycleTimer = new Timer(Cycle, this, 20, 20);
                    break;
                default:
                    break;
            }
        }



        string cardType = "";
        /// <summary>
        /// Decremented on each successful reboot send. When it reaches 0 the LBAND flow moves to
        /// INSTALL_FAILED: sends 1 to 4 re-arm the 5 s retry, and the fifth fails the install.
        /// </summary>
        int rebootAttemptsRemaining = 5;
        int port = -1;
        string upgradeFilePath = "";
        /// <summary>
        /// What TransmitFile returns. It only says whether a flow was started, because both flows
        /// finish asynchronously and report their outcome through UpgradeCompleted.
        /// </summary>
        bool transmissionSucceeded = true;
        /// <summary>
        /// The unconnected initial instance lets Cycle call Close in the LBAND flow too.
        /// </summary>
        TcpClient bwSocket = new TcpClient();

        /// <summary>
        /// Sets the per-run fields, checks that the file exists, starts the flow for the card type
        /// and returns without waiting. It returns false for a missing file, an unknown card type,
        /// or an exception while starting.
        /// </summary>
        public bool TransmitFile(string cardType, int port, string sourceFolder, string sourceFilename, List<string> postInstallCommands)
        {
            this.cardType = cardType;
            this.transmissionSucceeded = true;
            this.upgradeFilePath = Path.Combine(sourceFolder, sourceFilename);
            this.port = port;
            this.postInstallCommands = postInstallCommands;
            this.commandNumber = 0;
            // Only currentState is reset here; nextState and rebootAttemptsRemaining keep their
            // values between calls on the same instance.
            this.currentState = State.BEFORE_UPGRADE;
            if (!File.Exists(upgradeFilePath))
            {
                SendLogMessage("Source file does not exist: " + upgradeFilePath);
                this.transmissionSucceeded = false;
            }
            else
            {
                try
                {
                    // Because of ToUpper, "lband" matches here even though the constructor created
                    // no timers for it. Starting the flow then throws, the catch below handles it,
                    // and the method returns false.
                    switch (cardType.ToUpper())
                    {
                        case "LBAND":
                            updateSeptentrio();
                            break;
                        case "GNSS":
                        case "GNSS1":
                            updateNovAtel();
                            break;
                        default:
                            SendLogMessage("Invalid card type: " + cardType);
                            this.transmissionSucceeded = false;
                            break;
                    }
                }
                catch (Exception e)
                {
                    SendLogMessage("Error updating: " + e.Message);
                    transmissionSucceeded = false;
                }
            }
            return transmissionSucceeded;
        }

        /// <summary>
        /// Opens the console connection, attaches the state machine and fires the reset timer after
        /// 10 ms. From here on, everything runs from timer callbacks and received messages.
        /// </summary>
        private void updateSeptentrio()
        {
            septentrioDeviceDirect = new DirectCommissionDevice("localhost", port);
            this.failedSends = 0;
            this.upgradeSuccess = false;
            septentrioDeviceDirect.MessageReceived += septentrioDeviceDirect_MessageReceived;
            resetTimer.Change(10, Timeout.Infinite);
        }

        

        /// <summary>
        /// Opens two connections to the same port: the DirectCommissionDevice carries commands and
        /// the TcpClient carries the raw file bytes. The message handler is attached only when the
        /// reset timer fires, so text received during the file write is not parsed.
        /// </summary>
        private void updateNovAtel()
        {
            novAtelDeviceDirect = new DirectCommissionDevice("localhost", port);
            bwSocket = new TcpClient("localhost", port);
            failedSends = 0;
            upgradeSuccess = false;
            bwSendFirmware = new BackgroundWorker();
            bwSendFirmware.WorkerReportsProgress = true;
            this.bwSendFirmware.DoWork += new DoWorkEventHandler(sendbwSendFirmware_DoWork);
            this.bwSendFirmware.ProgressChanged += new ProgressChangedEventHandler(bwSendFirmware_ProgressChanged);
            this.bwSendFirmware.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwSendFirmware_RunWorkerCompleted);

            // Start the asynchronous operation.
            bwSendFirmware.RunWorkerAsync();
        }

        /// <summary>
        /// Sends the file in 4096-byte blocks and sleeps 100 ms after each block. For example, a
        /// 1,000,000-byte file takes 245 blocks, which is at least about 24.5 s of sleeping.
        /// </summary>
        private void sendbwSendFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            using (Stream source = new FileStream(upgradeFilePath, FileMode.Open, FileAccess.Read))
            {
                try
                {

                    BackgroundWorker w = sender as BackgroundWorker;
                    serverStream = bwSocket.GetStream();
                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    int readSleep = 100;
                    long totalBytesRead = 0;
                    int progressUpdate = 0;


                    while ((bytesRead = source.Read(buffer, 0, 4096)) > 0)
                    {
                        serverStream.Write(buffer, 0, bytesRead);
                        totalBytesRead = totalBytesRead + bytesRead;

                        System.Threading.Thread.Sleep(readSleep);
                        // Percent written, truncated: after the first 4096 bytes of a
                        // 1,000,000-byte file this is (int)0.4096 = 0, and it reaches 100 only
                        // after the last block.
                        progressUpdate = (int)(((double)(totalBytesRead) / (double)(source.Length)) * 100);

                        // The ProgressChanged handler ignores the percentage and emits one
                        // progress dot per block.
                        w.ReportProgress(progressUpdate);
                    }
                }
                catch (Exception)
                {
                }


            }



        }

        /// <summary>
        /// Moves the GNSS flow to VALIDATE_FW and starts the 10 s timer whose handler resets the
        /// card and starts listening for its replies.
        /// </summary>
        private void bwSendFirmware_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                upgradeSuccess = false;
            }
            nextState = eFWState.VALIDATE_FW;
            novAtelResetTimer.Start();

        }

        private void bwSendFirmware_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            SendProgressReport(".");
        }

        private void Cycle(object sender)
        {
            // One cycle at a time, so the connection is never closed while another timer thread is
            // still reading from it.
            lock (cycleLock)
            {
                // Once the upgrade has reported completion, the timer, the card connection and the
                // raw client are released and nothing more is read.
                if ((currentState == State.UPGRADE_COMPLETE) || (nextState == eFWState.UPGRADE_COMPLETE))
                {
                    cycleTimer.Dispose();
                    if (septentrioDeviceDirect != null)
                    {
                        septentrioDeviceDirect.Dispose();
                    }
                    if (novAtelDeviceDirect != null)
                    {
                        novAtelDeviceDirect.Dispose();
                    }
                    // In the LBAND flow this closes the unconnected initial client.
                    bwSocket.Close();
                    return;
                }
                // Each existing connection is cycled on every tick; before TransmitFile creates
                // one, a tick only takes the lock.
                if (septentrioDeviceDirect != null)
                {
                    septentrioDeviceDirect.Cycle(sender, null);
                }
                if (novAtelDeviceDirect != null)
                {
                    novAtelDeviceDirect.Cycle(sender, null);
                }
            }
        }

        /// <summary>
        /// Sends only when the connection reports open. The reset callbacks count a false result as
        /// a failed send; other callers ignore it.
        /// </summary>
        private bool SendMessage(DirectCommissionDevice deviceDirect, IMessage msg)
        {
            if (deviceDirect.IsOpen)
            {
                deviceDirect.SendMessage(msg);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The LBAND reset callback disarms itself first, so a retry happens only when it is
        /// scheduled explicitly. A closed connection retries after 10 ms, and the 101st consecutive
        /// failure gives up. A successful send re-arms for 5 s, so the reboot repeats until
        /// STOP_BOOT disarms this timer or attempts run out.
        /// </summary>
        private void resetSeptentrioCard(object sender)
        {
            resetTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (failedSends > 100)
            {
                // Giving up marks completion directly, so the next Cycle tick disposes the
                // connections.
                currentState = State.UPGRADE_COMPLETE;
                septentrioDeviceDirect.MessageReceived -= septentrioDeviceDirect_MessageReceived;
                SendProgressReport(string.Format("Failed to communicate with {0} card", cardType));
                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
            }
            else
            {
                SendLogMessage("Rebooting card");
                Bytes toSend = new Bytes("exeResetReceiver,Hard,None\r\n");
                IMessage x = new StdMessage("Power Cycle", toSend);
                if (!SendMessage(septentrioDeviceDirect, x))
                {
                    failedSends++;
                    resetTimer.Change(10, Timeout.Infinite);
                    return;
                }
                else
                {
                    failedSends = 0;
                    rebootAttemptsRemaining--;
                    if (rebootAttemptsRemaining > 0)
                    {
                        currentState = State.REBOOT_CARD;
                        resetTimer.Change(5000, Timeout.Infinite);
                    }
                    else
                    {
                        // This state is set outside the message handler, so its action does not
                        // run now; the handler's INSTALL_FAILED case runs it for the next message
                        // received.
                        currentState = State.INSTALL_FAILED;
                        newlineTimer.Change(1000, 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file as text and sends the first line at once. Each line sent re-arms the 10
        /// ms send timer, which sends the next line.
        /// </summary>
        private void InitiateFileTransfer()
        {
            SendLogMessage("Transferring firmware file");
            tr = new StreamReader(upgradeFilePath);
            lineNumber = 0;
            SendNextLine();
        }

        /// <summary>
        /// A second call does nothing, because the reader is already null.
        /// </summary>
        private void EndFileTransfer()
        {
            lock (trLock)
            if (tr != null)
            {
                SendLogMessage("Firmware file transfer complete");
                tr.Close();
                tr = null;
            }
        }

        /// <summary>
        /// The result of SendMessage is ignored, so a tick with the connection closed simply sends
        /// nothing.
        /// </summary>
        private void SendNewline(object sender)
        {
            Bytes toSend = new Bytes("\r\n");
            IMessage code = new StdMessage("Newline", toSend);
            SendMessage(septentrioDeviceDirect, code);
        }

        private void SendNextLine(object sender)
        {
            SendNextLine();
        }

        /// <summary>
        /// Reads one line under trLock and sends it with CRLF, re-arming the send timer before
        /// sending. At end of file the send timer stops, a blank line is sent and the newline timer
        /// takes over every second. The reader stays open until FILE_TRANSFER_COMPLETE or
        /// INSTALL_FAILED closes it.
        /// </summary>
        private void SendNextLine()
        {
            lock (trLock)
            if (tr != null)
            {
                string line = tr.ReadLine();
                ++lineNumber;
                if ((lineNumber % 50) == 0)
                {
                    if ((lineNumber % 2500) == 0)
                    {
                        SendProgressReport(".");
                    }
                    else
                    {
                        SendProgressReport(".", false);
                    }
                }
                if (line != null)
                {
                    Bytes toSend = new Bytes(line + "\r\n");
                    sendTimer.Change(10, Timeout.Infinite);
                    IMessage code = new StdMessage("Code", toSend);
                    SendMessage(septentrioDeviceDirect, code);
                }
                else
                {
                    SendProgressReport(".");
                    sendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    Bytes toSend = new Bytes("\r\n");
                    newlineTimer.Change(1000, 1000);
                    IMessage end = new StdMessage("Code", toSend);
                    SendMessage(septentrioDeviceDirect, end);
                }
            }
        }

        /// <summary>
        /// LBAND state machine, run for each message from the console connection. The first switch
        /// decides any transition from the text, and the second performs the action of the
        /// resulting state. Actions run on a transition, or when the case sets sameStateIsOk;
        /// otherwise handling stops after the check below. Exceptions in either part are written to
        /// a crash log file and not rethrown.
        /// </summary>
        private void septentrioDeviceDirect_MessageReceived(IMessage msg)
        {
            State prevState = currentState;
            bool sameStateIsOk = false;
           
            
            string val = msg.Content.DirectString();
            try
            {
               
                if (val != ".") // Huge amount of data produced for upgrade
                    SendLogMessage("RCVD: " + val);
                switch (currentState)
                {
                    case State.REBOOT_CARD:
                        // A "U-Boot" banner without "is booting" is treated as the card being in
                        // the wrong state. It is reset again and the state is kept, so no action
                        // follows.
                        if (MessageMatches(val, "is booting"))
                        {
                            currentState = State.STOP_BOOT;
                        }
                        else if (MessageMatches(val, "U-Boot"))
                        {
                            Bytes toSend = new Bytes("reset\r\n");
                            IMessage x = new StdMessage("Reboot", toSend);
                            SendMessage(septentrioDeviceDirect, x);
                            SendLogMessage("Card in wrong state - resetting");
                        }
                        break;

                    case State.STOP_BOOT:
                        if (MessageMatches(val, "U-Boot"))
                        {
                            currentState = State.INIT_FILE_TRANSFER;
                        }
                        break;

                    // Any other text counts as a repeat, so the INIT_FILE_TRANSFER action sends
                    // loads again for each such message.
                    case State.INIT_FILE_TRANSFER:
                        if (MessageMatches(val, "Ready for S-Record download"))
                        {
                            currentState = State.FILE_TRANSFERRING;
                        }
                        else
                        {
                            sameStateIsOk = true;
                        }
                        break;

                    case State.FILE_TRANSFERRING:
                        // The checks run in order, so a message with both an abort line and a
                        // banner counts as a failure. Any other text keeps the state without
                        // logging a re-entry.
                        if (MessageMatches(val, "S-Record download aborted"))
                        {
                            currentState = State.INSTALL_FAILED;
                        }
                        else if (MessageMatches(val, @"(COM|SER)[1-3]>"))
                        {
                            currentState = State.INSTALL_FAILED;
                        }
                        else if (MessageMatches(val, "U-Boot"))
                        {
                            currentState = State.FILE_TRANSFER_COMPLETE;
                        }
                        break;

                    case State.FILE_TRANSFER_COMPLETE:
                        if (MessageMatches(val, "Bad magic number"))
                        {
                            currentState = State.INSTALL_FAILED;
                        }
                       else if (MessageMatches(val, "U-Boot"))
                        {
                            currentState = State.COMMIT_UPGRADE;
                        }
                        break;

                    // A prompt moves on to the post-install commands. Repeated "U-Boot" banners
                    // rerun the COMMIT_UPGRADE action, which sends another reset.
                    case State.COMMIT_UPGRADE:
                        if (MessageMatches(val, @"(COM|SER)[1-3]>"))
                        {
                            currentState = State.POST_INSTALL_COMMANDS;
                        }
                        else if (MessageMatches(val, "Bad magic number"))
                        {
                            currentState = State.INSTALL_FAILED;
                        }
                        else if (MessageMatches(val, "U-Boot"))
                        {
                            sameStateIsOk = true;
                        }
                        break;

                    case State.POST_INSTALL_COMMANDS:
                        // Every message reruns the action, not only prompts. With two commands:
                        // the entering prompt sends command 1, the next message of any kind sends
                        // command 2, later messages restart the newlines, and the next prompt
                        // completes with success.
                        sameStateIsOk = true;
                        if (MessageMatches(val, @"(COM|SER)[1-3]>"))
                        {
                            if ((postInstallCommands == null) || (commandNumber >= postInstallCommands.Count))
                            {
                                upgradeSuccess = true;
                                currentState = State.UPGRADE_COMPLETE;
                            }
                        }
                        break;

                    case State.INSTALL_FAILED:
                        // Every message reruns the INSTALL_FAILED action, sending another reset,
                        // until a prompt ends the run with upgradeSuccess still false.
                        sameStateIsOk = true;
                        if (MessageMatches(val, @"(COM|SER)[1-3]>"))
                        {
                            currentState = State.UPGRADE_COMPLETE;
                        }
                        break;
                }
            } catch(Exception e)
            {
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", "State Machine part 1 :" + currentState.ToString());
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.Message);
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.StackTrace);
            }

            // Transitions are always logged. A repeat without sameStateIsOk stops here, so
            // commands such as loads or reset are not sent twice.
            if (prevState != currentState)
            {

                SendLogMessage(string.Format("Transition from {0} to {1}", prevState.ToString(), currentState.ToString()));
            }
            else
            {
                if (!sameStateIsOk)
                {
                    if (currentState != State.FILE_TRANSFERRING)
                    {
                        SendLogMessage(string.Format("Cannot Re-enter state {0}", currentState.ToString()));
                    }
                    return;
                }
                else
                {
                    SendLogMessage(string.Format("State {0}", currentState.ToString()));
                }
            }
            try
            {
                // Action states
                switch (currentState)
                {
                    // Cancels the pending reboot retry and the newlines, sends the stop-boot
                    // string, then restarts the newlines every second while waiting for the U-Boot
                    // banner.
                    case State.STOP_BOOT:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        resetTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Bytes toSend = new Bytes("GARx,saub\r\n");
                        IMessage x = new StdMessage("Stop Boot", toSend);
                        SendMessage(septentrioDeviceDirect, x);
                        SendLogMessage("Stopping normal boot sequence");
                        newlineTimer.Change(1000, 1000);
                        break;

                    case State.INIT_FILE_TRANSFER:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Bytes toSend1 = new Bytes("loads\r\n");
                        IMessage x1 = new StdMessage("Initiate Download", toSend1);
                        SendMessage(septentrioDeviceDirect, x1);
                        SendLogMessage("Preparing to transfer firmware file");
                        break;

                    // The file is opened only if no transfer is already running.
                    case State.FILE_TRANSFERRING:
                        if (tr == null)
                        {
                            InitiateFileTransfer();
                        }
                        break;

                    // The send timer stops before the reader is closed, so no further line is
                    // scheduled. A tick that is already running waits on trLock and then finds the
                    // reader null.
                    case State.INSTALL_FAILED:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        sendTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        SendLogMessage("INSTALL_FAILED: EndFileTransfer()");
                        EndFileTransfer();
                        Bytes toSend2 = new Bytes("reset\r\n");
                        IMessage x2 = new StdMessage("Reboot", toSend2);
                        SendMessage(septentrioDeviceDirect, x2);
                        SendLogMessage("Firmware file transfer aborted");
                        break;

                    // Closes the file and sends the commit command. The newlines start after 5 s
                    // and then repeat each second; the next banner leads to COMMIT_UPGRADE, and a
                    // bad magic number fails the install.
                    case State.FILE_TRANSFER_COMPLETE:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        SendLogMessage("FILE_TRANSFER_COMPLETE: EndFileTransfer()");
                        EndFileTransfer();
                        Bytes toSend3 = new Bytes("autoscr 0x20000000\r\n");
                        IMessage x3 = new StdMessage("Confirm Update", toSend3);
                        SendMessage(septentrioDeviceDirect, x3);
                        SendLogMessage("Committing firmware update");
                        newlineTimer.Change(5000, 1000);
                        break;

                    // Resets the card after the commit and sends newlines each second until a
                    // prompt or banner arrives.
                    case State.COMMIT_UPGRADE:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Bytes toSend4 = new Bytes("reset\r\n");
                        IMessage x4 = new StdMessage("Reboot", toSend4);
                        SendMessage(septentrioDeviceDirect, x4);
                        SendLogMessage("Rebooting card");
                        newlineTimer.Change(1000, 1000);
                        break;

                    case State.POST_INSTALL_COMMANDS:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        if ((postInstallCommands != null) && (commandNumber < postInstallCommands.Count))
                        {
                            Bytes toSend5 = new Bytes(postInstallCommands[commandNumber] + "\r\n");
                            IMessage x5 = new StdMessage("Post Install Command", toSend5);
                            SendMessage(septentrioDeviceDirect, x5);
                            SendProgressReport(string.Format("Performing post update action {0} of {1}", (commandNumber + 1), postInstallCommands.Count));
                            ++commandNumber;
                            newlineTimer.Change(1000, 1000);
                        }
                        else
                        {
                            // No command is left, so the newlines restart at once and then each
                            // second; the POST_INSTALL_COMMANDS case finishes on the next prompt.
                            newlineTimer.Change(0, 1000);
                        }
                        break;

                    case State.UPGRADE_COMPLETE:
                        newlineTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        // Unsubscribing before raising UpgradeCompleted stops later messages from
                        // reaching the machine; the next Cycle tick then disposes the connection.
                        septentrioDeviceDirect.MessageReceived -= septentrioDeviceDirect_MessageReceived;
                        UpgradeCompleted(this, new UpgradeCompleteEventArgs(upgradeSuccess));
                        break;
                }
            } catch(Exception e)
            {
                // Part-two failures also record the file path and any inner exception.
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", "State Machine part 2 :" + currentState.ToString());
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", "Processing :" + upgradeFilePath);
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.Message);
                IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.StackTrace);
                if(e.InnerException != null)
                {
                    IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.InnerException.Message);
                    IXMETRA.QuickFile.Flash(@"D:\Lorlerix\Logs\Firmware\FMcrash.log", e.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Uses the same retry and attempt counting as the LBAND reset callback, but sends a
        /// version request and detaches the GNSS handler when it gives up.
        /// </summary>
        private void resetNovAtelCard(object sender)
        {
            resetTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (failedSends > 100)
            {
                currentState = State.UPGRADE_COMPLETE;
                novAtelDeviceDirect.MessageReceived -= novAtelDeviceDirect_MessageReceived;
                SendProgressReport(string.Format("Failed to communicate with {0} card", cardType));
                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
            }
            else
            {
                SendLogMessage("Rebooting card");
                Bytes toSend = new Bytes("log version\r\n");
                IMessage x = new StdMessage("Power Cycle", toSend);
                if (!SendMessage(novAtelDeviceDirect, x))
                {
                    failedSends++;
                    resetTimer.Change(10, Timeout.Infinite);
                    return;
                }
                else
                {
                    failedSends = 0;
                    rebootAttemptsRemaining--;
                    if (rebootAttemptsRemaining > 0)
                    {
                        currentState = State.REBOOT_CARD;
                        resetTimer.Change(5000, Timeout.Infinite);
                    }
                    else
                    {
                        currentState = State.INSTALL_FAILED;
                        newlineTimer.Change(1000, 1000);
                    }
                }
            }
        }

        /// <summary>
        /// GNSS validation. A reply of exactly "[COM1]" triggers a version request and moves to
        /// CHECK_VERS. There, "COMPLETE" asks for the version again, "BAD_IMAGE_CRC" fails, and a
        /// "GPSCARD" reply succeeds only if it also contains the expected firmware string. Each
        /// final outcome sets UPGRADE_COMPLETE, which the next Cycle tick acts on.
        /// </summary>
        private void novAtelDeviceDirect_MessageReceived(IMessage msg)
        {
            string val = msg.Content.DirectString();

            try
            {
                switch (nextState)
                {

                    case eFWState.VALIDATE_FW:
                        // Equals requires the whole received chunk to be this text, unlike the
                        // Contains checks below.
                        if (val.Equals("[COM1]"))
                        {
                            SendLogMessage("Request Version");
                            requestVersion();
                            nextState = eFWState.CHECK_VERS;
                        }
                        break;
                    case eFWState.CHECK_VERS:
                        if (val.Contains("COMPLETE"))
                        {
                            SendLogMessage("Firmware upload verified Ok - Requesting confirmation");
                            requestVersion();

                        }
                        else if (val.Contains("BAD_IMAGE_CRC"))
                        {
                            nextState = eFWState.UPGRADE_COMPLETE;
                            novAtelDeviceDirect.MessageReceived -= novAtelDeviceDirect_MessageReceived;
                            UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));

                        }
                        else if (val.Contains("GPSCARD"))
                        {
                            // This is a plain substring test: for example, an expected value of
                            // "AB1" also matches a reply containing "AB12".
                            if (val.Contains(_upgradeFw))
                            {
                                SendProgressReport("GNSS Firmware upgrade successfull");
                                SendLogMessage("Firmware upgrade completed");
                                nextState = eFWState.UPGRADE_COMPLETE;
                                UpgradeCompleted(this, new UpgradeCompleteEventArgs(true));
                                novAtelDeviceDirect.MessageReceived -= novAtelDeviceDirect_MessageReceived;
                            }
                            else
                            {
                                SendLogMessage(string.Format("Firmware upgrade failed {0}", val));
                                SendLogMessage(string.Format("Expected Firmware version was {0}", _upgradeFw));

                                nextState = eFWState.UPGRADE_COMPLETE;
                                UpgradeCompleted(this, new UpgradeCompleteEventArgs(false));
                                novAtelDeviceDirect.MessageReceived -= novAtelDeviceDirect_MessageReceived;
                                SendProgressReport("GNSS Firmware upgrade failed...Attempting Retry");
                                requestTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void resetNovAtel()
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            byte[] bytes1 = encoding.GetBytes("RESET\r\n");
            toSend = new StdMessage("SoftReset", bytes1);
            SendMessage(novAtelDeviceDirect, toSend);
        }

        /// <summary>
        /// Elapsed handler that stops its own timer first. It attaches the GNSS handler before
        /// cycling the connection and sending RESET, so replies to the reset reach the handler.
        /// </summary>
        private void resetNovAtel(object sender, EventArgs e)
        {
           
            novAtelResetTimer.Stop();
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            
            byte[] bytes1 = encoding.GetBytes("RESET\r\n");
            toSend = new StdMessage("SoftReset", bytes1);
            SendProgressReport("Performing Firmware validation");
            
            novAtelDeviceDirect.MessageReceived += novAtelDeviceDirect_MessageReceived;
            novAtelDeviceDirect.Cycle(sender, null);
            SendMessage(novAtelDeviceDirect, toSend);
          
        }

        /// <summary>
        /// Builds the version query as ASCII bytes, stores it in toSend and sends it over the GNSS
        /// connection.
        /// </summary>
        private void requestVersion()
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            // Request Version
            byte[] bytes1 = encoding.GetBytes("LOG VERSION\r\n");
            toSend = new StdMessage("Request Version", bytes1);
            SendMessage(novAtelDeviceDirect, toSend);
        }

        private void requestVersion(object sender)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            // Request Version
            byte[] bytes1 = encoding.GetBytes("LOG VERSION\r\n");
            toSend = new StdMessage("Request Version", bytes1);

            SendMessage(novAtelDeviceDirect, toSend);
        }


        /// <summary>
        /// Splits on CR and LF separately, so each CRLF pair leaves an empty piece between lines.
        /// Each piece is tested with a case-insensitive regex that is built on every call. For
        /// example, "abc\r\nCOM1&gt;" gives "abc", "" and "COM1&gt;", and the prompt pattern
        /// matches the third.
        /// </summary>
        private bool MessageMatches(string message, string expectedResponseRegex)
        {
            string[] lines = message.Split("\r\n".ToCharArray());
            System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex(expectedResponseRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            foreach (var i in lines)
            {
                if(regx.IsMatch(i))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends a newline; if no one subscribes to LogMessage, the text is dropped.
        /// </summary>
        private void SendLogMessage(string message)
        {
            message = message + Environment.NewLine;
            if (LogMessage != null)
            {
                LogMessage(this, new LogMessageEventArgs(message));
            }
        }

        private void SendProgressReport(string message)
        {
            SendProgressReport(message, addNewline:true);
        }

        /// <summary>
        /// The newline is optional so that the dots for every 50 lines stay on one line, with every
        /// 2500th line ending it.
        /// </summary>
        private void SendProgressReport(string message, bool addNewline)
        {
            if (addNewline)
            {
                message = message + Environment.NewLine;
            }
            if (ReportProgress != null)
            {
                ReportProgress(this, new UpgradeProgressEventArgs(message));
            }
        }
    }
}
