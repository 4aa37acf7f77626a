namespace Lorlerix.API
{
    /// <summary>
    /// The modes of the target alarm
    /// </summary>
    public enum TargetAlarmMode
    {
        /// <summary>No target alarm</summary>
        Off = 0,
        /// <summary>Alarm on approaching the target</summary>
        Proximity = 1,
        /// <summary>Alarm on drifting away from the target</summary>
        StationKeeping = 2,
    }

    /// <summary>
    /// The states of the target alarm
    /// </summary>
    public enum TargetAlarmState
    {
        /// <summary>Alarm is off</summary>
        Off = 0,
        /// <summary>Alarm is raised</summary>
        Alarm = 1,
    }
}
