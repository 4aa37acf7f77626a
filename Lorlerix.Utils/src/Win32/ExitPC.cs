using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lorlerix.Utils.Win32
{
    /// <summary>
    /// Logs off, shuts down or reboots Windows (ExitWindowsEx), taking the shutdown privilege first.
    /// </summary>
    public static class ExitPC
    {
        [Flags]
        public enum ExitOption
        {
            EWX_LOGOFF = 0x00,
            EWX_SHUTDOWN = 0x01,
            EWX_REBOOT = 0x02,
            EWX_FORCE = 0x04,
            EWX_POWEROFF = 0x08,
            EWX_FORCEIFHUNG = 0x10
        }

        /// <summary>
        /// flags is a combination of ExitOption values, e.g. 18 = EWX_REBOOT | EWX_FORCEIFHUNG.
        /// Throws Win32Exception when Windows refuses.
        /// </summary>
        public static void DoExitWin(int flags)
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                TokenPrivileges privileges = new TokenPrivileges();
                privileges.Count = 1;
                privileges.Attributes = SePrivilegeEnabled;
                if (!LookupPrivilegeValue(null, "SeShutdownPrivilege", ref privileges.Luid)
                    || !AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                CloseHandle(token);
            }
            if (!ExitWindowsEx(flags, 0))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        private const int TokenQuery = 0x0008;
        private const int TokenAdjustPrivileges = 0x0020;
        private const int SePrivilegeEnabled = 0x0002;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, ref long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, int length, IntPtr previous, IntPtr returnLength);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(int flags, int reason);
    }
}
