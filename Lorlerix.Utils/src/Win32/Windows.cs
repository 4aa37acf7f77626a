/*
 * P/Invoke declarations and constants for user32 calls that change a window's z-order, show or
 * hide it, and read or write its style bits; the three imports marked SetLastError let callers
 * read the Win32 error code through Marshal.GetLastWin32Error after a call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorlerix.Utils.Win32
{
    /// <summary>
    /// user32 window placement calls.
    /// </summary>
    public static class Windows
    {
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        /// <summary>
        /// Passing SWP_NOSIZE | SWP_NOMOVE to SetWindowPos keeps the window's size and position, so
        /// only its z-order changes.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SW_HIDE = 0;
        public const int GWL_STYLE = -16;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, uint command);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetWindowLong(IntPtr hWnd, int index, uint newLong);
    }
}
