namespace Lorlerix.Device.PacificADL
{
    /// <summary>
    /// I am a message code.
    /// </summary>
    public enum CommandCode : byte
    {
        /// <summary>
        /// These byte values are the codes sent to the device; the script parser maps command names
        /// onto them, so renaming a member breaks scripts using the old name.
        /// </summary>
        SETCHAN = 0x03,
        GETCHAN = 0x04,
        SETLINK = 0x05,
        GETLINK = 0x06,
        SETPROT = 0x07,
        GETPROT = 0x08,
        SETFEC = 0x09,
        GETFEC = 0x0A,

        RESET = 0x1D,
        PROGRAM = 0x1E,

        SETSQLCH = 0x29,
        GETSQLCH = 0x2a,
        SETMOD = 0x2b,
        GETMOD = 0x2c,

        GETFWVER = 0x33,
        GETMODELID = 0x34,

        GETCHSP = 0x36,
        
        SETRXFREQBYCHNUM = 0x39,
        GETRXFREQBYCHNUM = 0x3A,

        GETCHCOUNT = 0x3D,

        SETOWNER = 0x40,
        GETOWNER = 0x41,

        GETSN = 0x45,

        GETRSSICURRENT = 0x46,
        /// <summary>
        /// SETACCESS is out of numeric order; the value, not the position, is what is sent.
        /// </summary>
        SETACCESS = 0x44,

        // Virtual command codes
        CHANNELTABLE = 112,

    }

    /// <summary>
    /// I am a reset type.
    /// </summary>
    public enum PCADLReset : byte
    {
        /// <summary>
        /// I am a normal reset.
        /// </summary>
        Cold = 0,

        /// <summary>
        /// I am a special reset
        /// </summary>
        Warm = 1,

        /// <summary>
        /// I am a hard reset
        /// </summary>
        Hard = 2
    }

    /// <summary>
    /// I control the protocol specification for PCADL units.
    /// </summary>
    public static class PCADLProtocol
    {
        /// <summary>
        /// These strings are also keys in PCADLLookup, so a change here needs the same change
        /// there.
        /// </summary>
        public const string Packet = "PACKET";
        public const string TransparentTimed = "Trans-T/O";
        public const string TransparentTerm = "Trans-TERM";
        public const string TrimMarkII = "TrimMarkII";
        public const string TrimTalk450S = "TrimTalk450S";
        public const string Satel = "SATEL";
        public const string TT450S = "TT450S";
        public const string TrimMark3 = "TrimMark3";
        public const string Unsupported = "Unsupported";
    }

    /// <summary>
    /// I describe a PCADL mode.
    /// </summary>
    public static class PCADLMode
    {
        public const string Command = "COMMAND";
        public const string Data = "DATA";
    }

    /// <summary>
    /// I describe a PCADL correction scheme.
    /// </summary>
    public static class PCADLCorrections
    {
        public const string Off = "FEC OFF";
        public const string On = "FEC ON";
    }

    /// <summary>
    /// I describe a PCADL modulation.
    /// </summary>
    public static class PCADLModulation
    {
        public const string GMSK = "GMSK";
        public const string FSK4 = "4-FSK";
    }
}
