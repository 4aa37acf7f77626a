namespace Dravonix.Model
{
    using IXMETRA;

    /// <summary>
    /// Operates as the base for the Status Bar of the application.
    /// </summary>
    public class StatusBarBase : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// A TrafficLightStatus representing the age of the corrections being used.
        /// </summary>
        private TrafficLightStatus age;

        /// <summary>
        /// A TrafficLightStatus representing the quality of the DOP.
        /// </summary>
        private TrafficLightStatus dop;
        
        /// <summary>
        /// A TrafficLightStatus representing the amount of error in the solution.
        /// </summary>
        private TrafficLightStatus error;
        
        /// <summary>
        /// A TrafficLightStatus representing the correctness of the solution.
        /// </summary>
        private TrafficLightStatus corrected;

        /// <summary>
        /// A TrafficLightStatus representing the accuracy of the heading.
        /// </summary>
        private TrafficLightStatus heading;

        /// <summary>
        /// A TrafficLightStatus representing the lock status of the L-Band signal.
        /// </summary>
        private TrafficLightStatus lbandLock;
        
        /// <summary>
        /// A LBandLightStatus representing the lock status of the L-Band signal.
        /// </summary>
        private LBandLightStatus   lbandStatus;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusBarBase"/> class.
        /// </summary>
        public StatusBarBase()
        {
            // Every traffic light starts NOTSET, so none reads as OK or alarm before the first
            // status update.
            age = TrafficLightStatus.NOTSET;
            dop = TrafficLightStatus.NOTSET;
            error = TrafficLightStatus.NOTSET;
            corrected = TrafficLightStatus.NOTSET;
            heading = TrafficLightStatus.NOTSET;
            lbandLock = TrafficLightStatus.NOTSET;
            // The L-Band status uses its own enum and starts at NoLock rather than at an unset
            // value.
            lbandStatus = LBandLightStatus.NoLock;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets age of the corrections being used.
        /// </summary>
        public TrafficLightStatus Age
        {
            get { return age; }
            set { UpdateEnum(ref age, value); }
        }

        /// <summary>
        /// Gets or sets quality of the DOP.
        /// </summary>
        public TrafficLightStatus DOP
        {
            get { return dop; }
            set { UpdateEnum(ref dop, value); }
        }

        /// <summary>
        /// Gets or sets amount of error in the solution.
        /// </summary>
        public TrafficLightStatus Error
        {
            get { return error; }
            set { UpdateEnum(ref error, value); }
        }

        /// <summary>
        /// Gets or sets correctness of the solution.
        /// </summary>
        public TrafficLightStatus Corrected
        {
            get { return corrected; }
            set { UpdateEnum(ref corrected, value); }
        }

        /// <summary>
        /// Gets or sets accuracy of the heading.
        /// </summary>
        public TrafficLightStatus Heading
        {
            get { return heading; }
            set { UpdateEnum(ref heading, value); }
        }

        /// <summary>
        /// Gets or sets lock status of the L-Band (Traffic) signal.
        /// </summary>
        public TrafficLightStatus LBandLock
        {
            // LBandLock and LBandStatus both describe the L-Band lock, each with a different enum.
            // Each is set on its own, and nothing here keeps the two in agreement.
            get { return lbandLock; }
            set { UpdateEnum(ref lbandLock, value); }
        }

        /// <summary>
        /// Gets or sets lock status of the L-Band (Enhanced) signal.
        /// </summary>
        public LBandLightStatus LBandStatus
        {
            get { return lbandStatus; }
            set { UpdateEnum(ref lbandStatus, value); }
        }

        #endregion
    }
}
