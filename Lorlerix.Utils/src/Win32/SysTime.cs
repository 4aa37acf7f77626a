using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lorlerix.Utils.Win32
{
    public static class SysTime
    {
        /// <summary>
        /// Sets the system clock (kernel32 SetSystemTime). A local time is converted to UTC first;
        /// any other time is taken as UTC. Throws Win32Exception when refused.
        /// </summary>
        public static void ModifySystemTime(DateTime newTime)
        {
            DateTime utc = newTime.Kind == DateTimeKind.Local ? newTime.ToUniversalTime() : newTime;
            SystemTime st = new SystemTime();
            st.Year = (short)utc.Year;
            st.Month = (short)utc.Month;
            st.DayOfWeek = (short)utc.DayOfWeek;
            st.Day = (short)utc.Day;
            st.Hour = (short)utc.Hour;
            st.Minute = (short)utc.Minute;
            st.Second = (short)utc.Second;
            st.Milliseconds = (short)utc.Millisecond;
            if (!SetSystemTime(ref st))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public short Year;
            public short Month;
            public short DayOfWeek;
            public short Day;
            public short Hour;
            public short Minute;
            public short Second;
            public short Milliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SystemTime time);
    }
}
