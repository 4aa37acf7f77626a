namespace Lorlerix.API.Device
{
    /// <summary>
    /// Message with checksum validation
    /// </summary>
    public interface ICheckedMessage : IMessage
    {
        /// <summary>
        /// Returns the validity of the message under a checksum compare
        /// </summary>
        /// <returns>True if the checksum matches the contents of the message.</returns>
        bool IsValid { get; }
    }
}
