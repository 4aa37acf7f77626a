/*
 * Compares each card's current firmware and decoder versions, read from one XML file, with the
 * expected versions in a manifest file, and updates mismatched cards one source file at a time.
 * PerformUpdate handles the card at currentCardIndex and starts a worker thread that sends one
 * file. The transmitter's completion event then advances the file or card index and calls
 * PerformUpdate again, so a whole run is a chain of callbacks rather than a loop. Status text goes
 * out through Message, transmitter log text through InfoMessage, and Finished fires once the card
 * index passes the end of the list.
 */
namespace Lorlerix.LD6.Infrastructure.Firmware
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Carries one log line from the transmitter; installer_InfoMessage passes its Message on to
    /// InfoMessage subscribers.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        public LogMessageEventArgs(string msg)
        {
            this.Message = msg;
        }

        public string Message { get; private set; }
    }

    public class FirmwareMgr
    {
        public delegate void FinishUpdate();
        public delegate void LogMessageUpdate(string formattedMessage);
        public event LogMessageUpdate Message;
        public event LogMessageUpdate InfoMessage;
        public event FinishUpdate Finished;

        /// <summary>
        /// The path fields are static, so values set through the properties are only read the next
        /// time Reset reloads the lists.
        /// </summary>
        static string configFile = @"D:\Lorlerix\FirmwareDetails.XML";
        static string updateVersionsFile = @"D:\Lorlerix\firmware\Manifest.XML";

        static string sourceFolder = @"D:\Lorlerix\firmware";
        /// <summary>
        /// Created on the first read of Instance.
        /// </summary>
        static FirmwareMgr instance = null;
        /// <summary>
        /// Passes the transmitter built in PerformUpdate to RunInstallerAsyncCF, because a
        /// ThreadStart delegate takes no argument.
        /// </summary>
        UpgradeFileTransmitter installerParameter;
        /// <summary>
        /// Failures on the current card. The first failure restarts the card from its first file,
        /// and the second moves on to the next card.
        /// </summary>
        int cardFailCount;
        int currentCardIndex;
        /// <summary>
        /// Position in the current card's sourceFiles. A value of 0 marks the start of a card,
        /// which is when the incompatibility lines are logged.
        /// </summary>
        int sourceFileIndex;
        string sourceFilename;
        /// <summary>
        /// Holds the manifest's commands only while the last source file of a card is being sent,
        /// so they run once after all its components.
        /// </summary>
        List<string> postInstallCommands;
        UpdatesInfoList.UpdatesInfo firmwareUpdateDetails;
        VersionInfoList versionInfoList;
        UpdatesInfoList updatesInfoList;
        System.Threading.Thread myThread;

        /// <summary>
        /// Building the instance calls Reset, which reads both XML files from the current paths.
        /// </summary>
        public static FirmwareMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirmwareMgr();
                }
                return instance;
            }
        }

        public static string CurrentFirmwareVersionsFile
        {
            get
            {
                return configFile;
            }
            set
            {
                configFile = value;
            }
        }

        public static string ExpectedFirmwareVersionsFile
        {
            get
            {
                return updateVersionsFile;
            }
            set
            {
                updateVersionsFile = value;
            }
        }

        /// <summary>
        /// Calls Reset first, so it reloads both files and sets every index back to zero. It
        /// returns true at the first card whose manifest entry differs in firmware version, or in
        /// decoder version when both sides have one. Cards with no manifest entry are ignored.
        /// Example: if the manifest decoder is null and the current one is "2", the decoder check
        /// counts as a match.
        /// </summary>
        public bool UpgradeRequired
        {
            get
            {
                Reset();
                for (int i = 0; i < versionInfoList.Count; i++)
                {
                    VersionInfo versionInfo = versionInfoList[i];
                    UpdatesInfoList.UpdatesInfo updateInfo = updatesInfoList.Find(versionInfo.cardType, versionInfo.cardName);
                    if (updateInfo != null)
                    {
                        bool decoderVersionsMatch = true;
                        if ((updateInfo.decoderVersion != null) && (versionInfo.currentDecoderVersion != null))
                        {
                            decoderVersionsMatch = (updateInfo.decoderVersion == versionInfo.currentDecoderVersion);
                        }

                        bool firmwareVersionsMatch = updateInfo.firmwareVersion == versionInfo.currentFirmwareVersion;

                        if (!firmwareVersionsMatch || !decoderVersionsMatch)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns as soon as the transfer thread starts. The next step comes from
        /// installer_Completed, or from RunInstallerAsyncCF when a transfer fails. Matching cards
        /// and cards without a manifest entry go through nextCard, which calls back here.
        /// </summary>
        public void PerformUpdate()
        {
            try
            {
                VersionInfo versionInfo = versionInfoList[currentCardIndex];
                firmwareUpdateDetails = updatesInfoList.Find(versionInfo.cardType, versionInfo.cardName);
                if (firmwareUpdateDetails != null)
                {
                    bool decoderVersionsMatch = true;
                    if ((firmwareUpdateDetails.decoderVersion != null) && (versionInfo.currentDecoderVersion != null))
                    {
                        decoderVersionsMatch = (firmwareUpdateDetails.decoderVersion == versionInfo.currentDecoderVersion);
                    }

                    bool firmwareVersionsMatch = firmwareUpdateDetails.firmwareVersion == versionInfo.currentFirmwareVersion;

                    if (!firmwareVersionsMatch || !decoderVersionsMatch)
                    {
                        // Logged only before the first component, not again for each later one.
                        if (sourceFileIndex == 0)
                        {
                            LogMessage(string.Format("{0} card firmware version is incompatible{1}", versionInfo.cardType, Environment.NewLine));
                            LogMessage(string.Format("Starting firmware update of {0} card{1}", versionInfo.cardType, Environment.NewLine));
                        }

                        // Only reached with an index past the end when sourceFiles is empty, and
                        // then the card is skipped.
                        if (sourceFileIndex < firmwareUpdateDetails.sourceFiles.Count)
                        {
                            LogMessage(string.Format("Updating component {0} of {1}{2}", sourceFileIndex+1, firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));

                            sourceFilename = firmwareUpdateDetails.sourceFiles[sourceFileIndex];
                            if (sourceFileIndex == (firmwareUpdateDetails.sourceFiles.Count - 1))
                            {
                                postInstallCommands = firmwareUpdateDetails.postInstallCommands;
                            }
                            else
                            {
                                postInstallCommands = null;
                            }
                            
                            // A new transmitter and new handlers are created for each component.
                            UpgradeFileTransmitter installer = new UpgradeFileTransmitter(versionInfo.cardType, firmwareUpdateDetails.firmwareVersion);
                            installer.ReportProgress += new EventHandler<UpgradeProgressEventArgs>(installer_ProgressUpdate);
                            installer.LogMessage += new EventHandler<LogMessageEventArgs>(installer_InfoMessage);
                            installer.UpgradeCompleted += new EventHandler<UpgradeCompleteEventArgs>(installer_Completed);
                            installerParameter = installer;
                            myThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunInstallerAsyncCF));
                            myThread.Start();
                        }
                        else
                        {
                            nextCard();
                        }
                    }
                    else
                    {
                        LogMessage(string.Format("{0} card firmware version is OK{1}", versionInfo.cardType, Environment.NewLine));
                        nextCard();
                    }
                }
                else
                {
                    nextCard();
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged. No nextCard is called, so the chain stops and
                // Finished is not raised from this path.
                LogMessage("Error: " + ex.Message + Environment.NewLine);
            }
        }

        private FirmwareMgr()
        {
            Reset();
        }

        private void Reset()
        {
            // Each reset reads both files again from the current static paths.
            versionInfoList = new VersionInfoList(configFile);
            updatesInfoList = new UpdatesInfoList(updateVersionsFile);
            currentCardIndex = 0;
            sourceFileIndex = 0;
            cardFailCount = 0;
        }

        /// <summary>
        /// Runs on the worker thread. It reads installerParameter, firmwareUpdateDetails,
        /// sourceFilename and postInstallCommands, which PerformUpdate sets before Start.
        /// </summary>
        private void RunInstallerAsyncCF()
        {
            try
            {
                UpgradeFileTransmitter installer = installerParameter;
                // Int32.Parse throws on a non-numeric portNumber, and that exception is logged
                // below. A transfer that cannot start returns false and never reports
                // completion. Both move on to the next card.
                if (!installer.TransmitFile(
                    firmwareUpdateDetails.cardType,
                    Int32.Parse(firmwareUpdateDetails.portNumber),
                    sourceFolder,
                    sourceFilename,
                    postInstallCommands))
                {
                    nextCard();
                }
            }
            catch (Exception exx)
            {
                LogMessage("An error occurred:\n\n" + exx.Message + Environment.NewLine);
                nextCard();
            }
        }

        private void installer_InfoMessage(object sender, LogMessageEventArgs e)
        {
            if (InfoMessage != null)
            {
                InfoMessage(e.Message);
            }
        }

        /// <summary>
        /// Progress text goes to Message, the same event as the manager's own status lines, not to
        /// InfoMessage.
        /// </summary>
        private void installer_ProgressUpdate(object sender, UpgradeProgressEventArgs e)
        {
            LogMessage(e.Message);
        }

        private void installer_Completed(object sender, UpgradeCompleteEventArgs e)
        {
            VersionInfo versionInfo = versionInfoList[currentCardIndex];
            // Removing a newly built delegate works because delegates compare equal when their
            // target and method are the same.
            installerParameter.UpgradeCompleted -= new EventHandler<UpgradeCompleteEventArgs>(installer_Completed);
            if (!e.Success)
            {
                cardFailCount += 1;
                LogMessage(string.Format("Update of component {0} of {1} failed{2}", sourceFileIndex+1, firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));
                LogMessage(string.Format("Firmware update of {0} card failed{1}", versionInfo.cardType, Environment.NewLine));
                // Example with 3 files: a first failure on file 2 sets the index to -1, and the
                // increment below makes it 0, so the card restarts at file 1. A second failure
                // anywhere on that card calls nextCard.
                if (cardFailCount == 1)
                {
                    sourceFileIndex = -1;
                }
                else
                {
                    nextCard();
                    return;
                }
            }
            else
            {
                LogMessage(string.Format("Update of component {0} of {1} was successful{2}", sourceFileIndex+1, firmwareUpdateDetails.sourceFiles.Count, Environment.NewLine));
                // When the last file of the card succeeds, the card-level success lines are also
                // logged.
                if (sourceFileIndex + 1 >= firmwareUpdateDetails.sourceFiles.Count)
                {
                    LogMessage(string.Format("Firmware update of {0} card was successful{1}", versionInfo.cardType, Environment.NewLine));
                    LogMessage(string.Format("{0} card firmware version now OK{1}", versionInfo.cardType, Environment.NewLine));
                }
            }

            sourceFileIndex++;
            // After the last file, the counters reset and the next card starts at its first file.
            if (sourceFileIndex >= firmwareUpdateDetails.sourceFiles.Count)
            {
                sourceFileIndex = 0;
                cardFailCount = 0;
                currentCardIndex += 1;
            }

            // Continues the chain with the next file or card, or raises Finished once every card
            // has been handled.
            if (currentCardIndex < versionInfoList.Count)
            {
               this.PerformUpdate();
            }
            else
            {
               this.finishUpdate();
            }
        }

        /// <summary>
        /// Abandons the rest of the current card. It is also called when PerformUpdate finds
        /// nothing to do, so a run of up-to-date cards nests PerformUpdate and nextCard calls on
        /// one stack.
        /// </summary>
        void nextCard()
        {
            sourceFileIndex = 0;
            this.cardFailCount = 0;
            this.currentCardIndex++;
            if (this.currentCardIndex < this.versionInfoList.Count)
            {
                this.PerformUpdate();
            }
            else
            {
                this.finishUpdate();
            }
        }

        void finishUpdate()
        {
            if (Finished != null)
            {
                Finished();
            }
        }

        /// <summary>
        /// Messages are dropped when nothing is subscribed to Message.
        /// </summary>
        void LogMessage(string formattedMessage)
        {
            if (Message != null)
            {
                Message(formattedMessage);
            }
        }
    }
}
