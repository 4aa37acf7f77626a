using System;

namespace Lorlerix.Logger
{
    /// <summary>
    /// Kind of data arriving on a logged input.
    /// </summary>
    public enum InputMode
    {
        GNSS,
        TTP,
        RTCM
    }

    /// <summary>
    /// One logged input: a TCP source whose bytes are recorded as one ALF stream.
    /// </summary>
    public class InputConfig
    {
        public InputConfig()
        {
            Name = "Input";
            Host = "localhost";
            Port = 0;
            Mode = InputMode.GNSS;
            Index = new IXMETRA.Index();
        }

        /// <summary>
        /// Copy for editing; Config.Update puts it in the place of the entry it was made from.
        /// </summary>
        public InputConfig(InputConfig c)
        {
            Name = c.Name;
            Host = c.Host;
            Port = c.Port;
            Mode = c.Mode;
            Index = c.Index;
            Source = c;
        }

        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public InputMode Mode { get; set; }
        public IXMETRA.Index Index { get; set; }

        internal InputConfig Source { get; private set; }

        public override string ToString()
        {
            return Name + " (" + Mode + ", " + Host + ":" + Port + ")";
        }
    }
}
