namespace Lorlerix.API.Device
{
    /// <summary>
    /// Direct message types for a remote device channel
    /// </summary>
    public enum RemoteDeviceDirectMessageType
    {
        /// <summary>A message has been received along this channel</summary>
        Received = 0,

        /// <summary>A message has been sent along this channel</summary>
        Sent = 1,

        /// <summary>An outside component has requested a message to be sent along this channel</summary>
        SendMessage = 2,

        /// <summary>Request the state of a module</summary>
        State = 3,
    }
}
