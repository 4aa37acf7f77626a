using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Lorlerix.Utils
{
    /// <summary>
    /// Runs the thread as another Windows user (LogonUser) until disposed.
    /// </summary>
    public class Impersonator : IDisposable
    {
        private WindowsImpersonationContext context;

        public Impersonator(string userName, string domain, string password)
        {
            IntPtr token;
            if (!LogonUser(userName, domain, password, Logon32LogonInteractive, Logon32ProviderDefault, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                context = WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context.Dispose();
                context = null;
            }
        }

        private const int Logon32LogonInteractive = 2;
        private const int Logon32ProviderDefault = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
