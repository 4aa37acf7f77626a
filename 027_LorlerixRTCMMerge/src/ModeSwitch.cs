/*
 * A process-wide flag, false at start, that any code can read or set through Lock.
 */
namespace Lorlerix.RTCMMerge
{
    public static class ModeSwitch
    {
        private static bool modeSwitchLock = false;

        public static bool Lock
        {
            get { return modeSwitchLock; }
            set { modeSwitchLock = value; }
        }
    }
}
