namespace Lorlerix.API
{
	/// <summary>
	/// an enumeration of the error modes
	/// </summary>
    public enum ErrorLevelMode
    {
        /// <summary>Can't work out what is going on...</summary>
        Unknown = 0,
        /// <summary>This error level is always ignored</summary>
        Disabled = 1,
        /// <summary>Used for colouring</summary>
        Good = 2,
        /// <summary>Used for colouring</summary>
        Warning = 3,
        /// <summary>Used for colouring</summary>
        Error = 4,
    }
}
