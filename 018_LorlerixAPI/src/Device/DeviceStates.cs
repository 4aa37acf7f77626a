namespace Lorlerix.API.Device
{
    /// <summary>
    /// The possible states that the device control can be in.
    /// </summary>
    public enum DeviceStates
    {
        /// <summary>Astatus to indicate that something is on</summary>
	    GREEN       = 0,
        /// <summary>Astatus to indicate that something is off</summary>
        AMBER       = 1,
        /// <summary>Astatus to indicate that something is not okay</summary>
        RED         = 2
    }
}
