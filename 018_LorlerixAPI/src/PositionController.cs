using System;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using static IXMETRA.Timer;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.API
{
    public class PositionController : Component,
        IPositionController
    {
        // Settings
        private IPositionSettings posnSettings;
        private IFileSettings fileSettings;
        private ITargetSettings targetSettings;

        // Standalone
        private IPositionInputData posnData;
        
        // File logging
        private ALFWriter alfWriter;
    
        private Boolean isNMEA;

        // NMEA stuff
        private IOComponent ioNMEAComp;
        private NMEAComponent nmeaComp;
        private Node<IMessage> nmeaMessageIn;
        private NMEAPosition nmea;
        private IOComponent ioHDTComp;
        private NMEAComponent hdtComp;
        private Node<IMessage> hdtMessageIn;
    
        private Boolean isStandAlone;
        private EventHandler positionDataHandler;
        
        // TCP connection to the position source.
        private StandardDevice stdDev;
        private TelegramDecoder decoder;
        private PositionSet position;
    
        public PositionController (int threadID, 
                                   IPositionSettings _posnSettings,
                                   IFileSettings _fileSettings,
                                   ITargetSettings _targetSettings) : base (threadID)
        {
            // Set up standalone if we can.
            isStandAlone = true;
            isNMEA       = _posnSettings.IsNMEA;
            
            posnSettings     = _posnSettings;
            targetSettings   = _targetSettings;
            fileSettings     = _fileSettings;
        }
        
        /// <summary>
        /// Called when the thread needs to run.
        /// </summary>
        public override void Cycle()
        {
            // posnData is only assigned by InitStandalone or InitDependent, so Cycle must not run
            // before one of them. The same holds for the IO components cycled below.
            if (isStandAlone)
                posnData.Cycle();
            
            if (isNMEA)
            {
                ioNMEAComp.Cycle();
                nmeaComp.Cycle();
            }
            else
            {
                stdDev.Cycle();
            }
    
            // The heading stream is cycled in both modes because InitHeading runs for NMEA and for
            // telegram input alike.
            ioHDTComp.Cycle();
            hdtComp.Cycle();
        }
        
        /// <summary>
        /// Data IO connectivity.
        /// </summary>
        public Boolean IsOpen
        {
            get
            {
                // When NMEA is selected but its socket is closed, this falls through to stdDev,
                // which only exists if InitPosition has run; when it has not, the result is
                // closed.
                if (isNMEA && ioNMEAComp.Device.IsOpen)
                    return true;

                return stdDev != null && stdDev.IsOpen;
            }
        }
        
        /// <summary>
        /// Initialise everything required for standalone position display.
        /// </summary>
        public void InitStandalone()
        {
            // Initialise everything for standalone operation
            isStandAlone = true;
            posnData     = new PositionInputData(posnSettings, targetSettings);

            alfWriter = new ALFWriter (DiskSpace.FromGB(fileSettings.ReserveDiskSpaceGB),
                                       TimeSpan.FromSeconds(fileSettings.WriteEverySeconds));
            alfWriter.Path = fileSettings.LoggingPath;
            // New log files are started on a 30-minute interval, and logging covers a span of two
            // days.
            alfWriter.SetIntervalBasedLogging (TimeSpan.FromMinutes(30), TimeSpan.FromDays(2));

            // InitAll must run before logging starts, because it registers the NMEA and HDT
            // streams with the writer through AddIOStream.
            InitAll();
            alfWriter.TryStartLogging();
            
            // Build the update action.
            positionDataHandler  = new EventHandler (UpdatePositionData);
            // Arms a one-shot timer of 1000, which UpdatePositionData re-arms while standalone,
            // giving a repeating notify loop.
            UI.SetToFireAfter   (positionDataHandler, 1000);
        }

        /// <summary>
        /// Initialise parts of the position handling which require an external source
        /// of the positional data.
        /// </summary>
        /// <param name="gpsData">GPS data.</param>
        /// <param name="writer">ALF file writer.</param>
        public void InitDependent (IPositionInputData gpsData,
                                   ALFWriter writer)
        {
            isStandAlone = false;

            posnData = gpsData;
            alfWriter = writer;

            if (isNMEA)
                InitNMEA();
            else
                InitPosition();

            InitHeading();
        }

        public virtual IPositionSettings PositionSettings
        {
            get
            {
                return posnSettings;
            }
        }

        /// <summary>
        /// Save the current position settings.
        /// </summary>
        public virtual void SaveSettings()
        {
            posnSettings.SavePosition();
        }
        
        /// <summary>
        /// Provides access to the position data.
        /// </summary>
        public virtual IPositionInputData PositionData
        {
            get
            {
                return posnData;
            }
        }
        
        /// <summary>
        /// Event handling for this interface.
        /// </summary>
        virtual public event IPositionInputDataHandler PositionDataChanged;
        
        public void OnNMEAMessage (IMessage message)
        {
            // We need to pass the message to the NMEAPosition to get it to send out an
            // IPositionInfo with the current position.
            if (nmea != null)
                nmea.OnNMEAMessage (message);
            
            // If heading, we'll send it out immediately.
            if (posnData != null)
            {
                var hdt = message as HDTMessage;
                if (hdt != null)
                {
                   posnData.HeadingUpdate (hdt.Heading);
                   OnPositionDataChanged();
                }
            }
        }
        
        public void OnNMEAPosition (Object sender, EventArgs args)
        {
            position [0].Copy (nmea.Position);
            
            posnData.PositionUpdate (position);
        }
    
        public void UpdatePositionData (Object sender, EventArgs args)
        {
            UpdatePositionData();
        }

        public void UpdatePositionData()
        {
            OnPositionDataChanged();

            // Re-arms only in standalone mode. After InitDependent the external feeder drives
            // updates and the loop stops at the next tick.
            if (isStandAlone)
            {
                UI.SetToFireAfter (positionDataHandler, 1000);                
            }
        }

        public void OnPositionDataChanged()
        {
            // Copies the delegate to a local so that a listener unsubscribing between the null
            // check and the call cannot cause a null invoke.
            var handler = PositionDataChanged;
            if (handler != null)
                handler(posnData);
        }
    
        public void HandleStdDevOnBytes (Bytes bytes)
        {
            foreach (var nextByte in bytes)
            {
                decoder.AddByte (nextByte);    
            }
        }
        
        public void OnTelegram (IXMETRA.IO.Telegram telegram)
        {
            // A telegram whose body does not decode leaves the listeners' last good position in
            // place rather than pushing a partial one.
            if (!position.Decode (telegram.Body))
                return;
            
            posnData.PositionUpdate (position);
        }
        
        void InitAll()
        {
            if (isNMEA)
                InitNMEA();
            else
                InitPosition();

            InitHeading();
        }
        
        void InitNMEA()
        {
            // Bail out if already exists
            if (ioNMEAComp != null)
                return;
            
            nmea = new NMEAPosition();
            nmea.PositionChanged += OnNMEAPosition;
            
            ioNMEAComp = new IOComponent(101);
            // The raw stream is only logged when logging is enabled and a writer exists. In
            // dependent mode the writer can be null, and then nothing is logged.
            if (posnSettings.PosnLogging && (alfWriter != null))
                ioNMEAComp.Receive += alfWriter.AddIOStream("NMEA", 101);
            ioNMEAComp.Param = StandardParam.ClientSocket(posnSettings.PosnHost, posnSettings.PosnPort);
            
            nmeaMessageIn = AddInputNode<IMessage>();
            nmeaMessageIn.SetReceiveAction(OnNMEAMessage);
            
            nmeaComp = new NMEAComponent (101);
            nmeaComp.BytesIO.DualConnect (ioNMEAComp.BytesIO);
            nmeaComp.MessageOut.SendsTo (nmeaMessageIn);
            
            InitPositionSet();            
        }

        public void InitPosition()
        {
            // Remove the existing device, if any.
            if (stdDev != null)
                stdDev.OnBytes  -= HandleStdDevOnBytes;
            
            // Start of the tcp connection to the position source
            stdDev = new StandardDevice();
            stdDev.SetClientSocket (posnSettings.PosnHost, posnSettings.PosnPort);
            stdDev.OnBytes += HandleStdDevOnBytes;
            
            // Remove the decoder, if it exists.
            if (decoder != null)
                decoder.TelegramReceived -= OnTelegram;
            
            decoder = new TelegramDecoder();
            decoder.TelegramReceived += OnTelegram;
            
            InitPositionSet();                        
        }
        
        void InitPositionSet()
        {
            // InitPosition replaces the set on every call, so decoding always starts from a fresh
            // set.
            position = new PositionSet();
            position.AddFeature (new DOPFeature());
            position.AddFeature (new DiffInfoFeature());
            position.AddFeature (new HeadingInfoFeature());
            position.AddFeature (new UKOOAFeature());
            
            // Only the NMEA path gets the NMEA data feature and a pre-added position slot, because
            // OnNMEAPosition copies into position[0] rather than decoding a whole set.
            if (posnSettings.IsNMEA)
            {
                position.AddFeature (new NMEADataFeature());
                position.AddPosition();    
            }
        }
        
        void InitHeading()
        {
            // Bail out if already exists
            if (ioHDTComp != null)
                return;
            
            ioHDTComp = new IOComponent (101);
            if (posnSettings.GyroLogging && (alfWriter != null))
                ioHDTComp.Receive += alfWriter.AddIOStream("HDT", 101);
            UpdateHeadingParam();

            hdtMessageIn = AddInputNode<IMessage>();
            // Heading shares OnNMEAMessage with the position stream, so a heading sentence
            // arriving on either socket is handled the same way.
            hdtMessageIn.SetReceiveAction(OnNMEAMessage);
            
            hdtComp = new NMEAComponent (101);
            hdtComp.BytesIO.DualConnect (ioHDTComp.BytesIO);
            hdtComp.MessageOut.SendsTo (hdtMessageIn);
        }
    
        /// <summary>
        /// Public so that it can be called in case settings change.
        /// </summary>
        public void UpdateHeadingParam()
        {
            if (ioHDTComp == null)
                return;
            
            if (posnSettings.UseGyroParam)
            {
                ioHDTComp.Param = posnSettings.GyroParam;
                return;
            }
            
            ioHDTComp.Param = StandardParam.ClientSocket (posnSettings.GyroHost, posnSettings.GyroPort);
        }
    }
}
