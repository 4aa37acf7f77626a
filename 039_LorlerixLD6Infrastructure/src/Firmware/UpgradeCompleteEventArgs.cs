/*
 * Event arguments that carry whether a firmware upgrade finished successfully.
 */
using System;

namespace Lorlerix.LD6.Infrastructure.Firmware
{
    public class UpgradeCompleteEventArgs : EventArgs
    {
        public UpgradeCompleteEventArgs(bool b)
        {
            Success = b;
        }
        
        public bool Success { get; private set; }
    }
}
