/*
 * Carries one StdNMEAMessage as EventArgs data, set by the constructor and replaceable through the
 * public setter.
 */
using System;
using Lorlerix.API.Device;
namespace Lorlerix.API.Tools.StatusMonitor
{
    public class NMEAMessageEventArgs : EventArgs
    {
        public NMEAMessageEventArgs(StdNMEAMessage m)
		{
            Message = m;
        }
        public StdNMEAMessage Message { get; set; }
    }
}
