using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Lorlerix.Utils.Win32
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    public class DriveDetectorEventArgs : EventArgs
    {
        public DriveDetectorEventArgs(string drive)
        {
            Drive = drive;
        }

        /// <summary>
        /// The drive's root, e.g. "E:\".
        /// </summary>
        public string Drive { get; private set; }
    }

    /// <summary>
    /// Reports drives (volumes) that come and go, from the WM_DEVICECHANGE messages Windows
    /// broadcasts to a hidden top-level window, and ejects drives.
    /// </summary>
    public class DriveDetector : IDisposable
    {
        private readonly MessageWindow window;

        public DriveDetector()
        {
            window = new MessageWindow(this);
            CreateParams hidden = new CreateParams();
            hidden.Caption = "";
            window.CreateHandle(hidden);
        }

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;
        public event DriveDetectorEventHandler QueryRemove;

        /// <summary>
        /// Why the last EjectDrive returned false; null after a success.
        /// </summary>
        public Exception EjectError { get; private set; }

        /// <summary>
        /// Flushes, dismounts and ejects the drive ("E:" or "E:\"). False when Windows refuses a step.
        /// </summary>
        public bool EjectDrive(string drive)
        {
            EjectError = null;
            using (SafeFileHandle volume = CreateFile(@"\\.\" + drive.Substring(0, 2), GenericRead | GenericWrite,
                FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
            {
                if (volume.IsInvalid
                    || !Control(volume, FsctlLockVolume, null)
                    || !Control(volume, FsctlDismountVolume, null)
                    || !Control(volume, IoctlStorageMediaRemoval, new byte[] { 0 })
                    || !Control(volume, IoctlStorageEjectMedia, null))
                {
                    EjectError = new Win32Exception(Marshal.GetLastWin32Error());
                    return false;
                }
            }
            return true;
        }

        public void Dispose()
        {
            window.DestroyHandle();
        }

        private void OnDeviceChange(Message m)
        {
            DriveDetectorEventHandler handler;
            switch (m.WParam.ToInt32())
            {
                case DbtDeviceArrival: handler = DeviceArrived; break;
                case DbtDeviceQueryRemove: handler = QueryRemove; break;
                case DbtDeviceRemoveComplete: handler = DeviceRemoved; break;
                default: return;
            }
            if (handler == null || m.LParam == IntPtr.Zero || Marshal.ReadInt32(m.LParam, 4) != DbtDevtypVolume)
                return;
            // DEV_BROADCAST_VOLUME: one bit per drive letter, bit 0 = A.
            int unitMask = Marshal.ReadInt32(m.LParam, 12);
            for (int i = 0; i < 26; i++)
            {
                if ((unitMask & (1 << i)) != 0)
                    handler(this, new DriveDetectorEventArgs((char)('A' + i) + @":\"));
            }
        }

        private static bool Control(SafeFileHandle volume, int code, byte[] input)
        {
            int returned;
            return DeviceIoControl(volume, code, input, input == null ? 0 : input.Length, null, 0, out returned, IntPtr.Zero);
        }

        private class MessageWindow : NativeWindow
        {
            private readonly DriveDetector owner;

            public MessageWindow(DriveDetector owner)
            {
                this.owner = owner;
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WmDeviceChange)
                    owner.OnDeviceChange(m);
                base.WndProc(ref m);
            }
        }

        private const int WmDeviceChange = 0x0219;
        private const int DbtDeviceArrival = 0x8000;
        private const int DbtDeviceQueryRemove = 0x8001;
        private const int DbtDeviceRemoveComplete = 0x8004;
        private const int DbtDevtypVolume = 2;

        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const int FileShareRead = 1;
        private const int FileShareWrite = 2;
        private const int OpenExisting = 3;
        private const int FsctlLockVolume = 0x00090018;
        private const int FsctlDismountVolume = 0x00090020;
        private const int IoctlStorageMediaRemoval = 0x002D4804;
        private const int IoctlStorageEjectMedia = 0x002D4808;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string name, uint access, int share, IntPtr security, int creation, int flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, int code, byte[] input, int inputSize, byte[] output, int outputSize, out int returned, IntPtr overlapped);
    }
}
