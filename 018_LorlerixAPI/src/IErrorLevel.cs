namespace Lorlerix.API
{
    /// <summary>
    /// Monitors a value and reports its error level
    /// </summary>
    /// <seealso cref="ErrorLevelMode"/>
    public interface IErrorLevel
    {
        /// <summary>Sets the <see cref="IsAcknowledged">error level to acknowledged</see></summary>
        void Acknowledge();
        /// <summary>Gets the current mode of the error level</summary>
        ErrorLevelMode Mode { get; }
        /// <summary>True if it has been acknowledged</summary>
        bool IsAcknowledged { get; }
        /// <summary>True if the error level is disabled</summary>
        bool IsDisabled { get; }
    }
}
