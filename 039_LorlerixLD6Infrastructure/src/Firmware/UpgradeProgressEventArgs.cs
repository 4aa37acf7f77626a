/*
 * Packages a single message string as event data, settable only through the constructor.
 */
using System;

namespace Lorlerix.LD6.Infrastructure.Firmware {
    public class UpgradeProgressEventArgs : EventArgs {
        public UpgradeProgressEventArgs(string msg) {
            Message = msg;
        }

        public string Message { get; private set; }
    }
}
