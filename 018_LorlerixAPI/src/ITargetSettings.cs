namespace Lorlerix.API
{
    /// <summary>
    /// Describes the controls for target settings and associated things.
    /// </summary>
    public interface ITargetSettings
    {
        #region Configurable Settings
        /// <summary>
        /// Gets/Sets the target latitude
        /// </summary>
        double TargetLatitude { get; set; }

        /// <summary>
        /// Gets/Sets the target longitude
        /// </summary>
        double TargetLongitude { get; set; }

        /// <summary>
        /// Gets/Sets the AntennaOffset X property
        /// </summary>
        double AntennaOffsetX { get; set; }

        /// <summary>
        /// Gets/Sets the AntennaOffset Y property
        /// </summary>
        double AntennaOffsetY { get; set; }

        /// <summary>
        /// Gets/Sets the CentreOffset X property
        /// </summary>
        double CentreOffsetX { get; set; }

        /// <summary>
        /// Gets/Sets the CentreOffset Y property
        /// </summary>
        double CentreOffsetY { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum value for Target Distance Alarm
        /// </summary>
        double TargetAlarmDistanceMax { get; set; }

        /// <summary>
        /// Gets/Sets the Target Distance Alarm Limit
        /// </summary>
        double TargetAlarmDistance { get; set; }

        /// <summary>
        /// Gets/Sets the Target Alarm Mode
        /// </summary>
        TargetAlarmMode TargetAlarmMode { get; set; }

        /// <summary>
        /// gets/sets the Target Enable flag
        /// </summary>
        bool TargetEnabled { get; set; }
        #endregion
        #region Methods
        #endregion
    }
}
