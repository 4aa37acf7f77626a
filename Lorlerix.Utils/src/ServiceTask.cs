using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Lorlerix.Utils
{
    /// <summary>
    /// Starts, stops or kills one Windows service through the service control manager. An unknown
    /// service throws InvalidOperationException.
    /// </summary>
    public class ServiceTask
    {
        private readonly string serviceName;
        private readonly string machineName;

        public ServiceTask(string serviceName)
            : this(serviceName, ".")
        {
        }

        public ServiceTask(string serviceName, string machineName)
        {
            this.serviceName = serviceName;
            this.machineName = machineName;
        }

        /// <summary>
        /// Arguments handed to the service when EnsureStarted has to start it.
        /// </summary>
        public string[] CommandLineArguments { get; set; }

        /// <summary>
        /// Starts the service unless it runs already, and waits up to timeout for it to run.
        /// </summary>
        public bool EnsureStarted(TimeSpan timeout)
        {
            using (ServiceController service = new ServiceController(serviceName, machineName))
            {
                if (service.Status == ServiceControllerStatus.Running)
                    return true;
                if (service.Status == ServiceControllerStatus.StopPending)
                    service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                if (service.Status == ServiceControllerStatus.Stopped)
                    service.Start(CommandLineArguments ?? new string[0]);
                return WaitFor(service, ServiceControllerStatus.Running, timeout);
            }
        }

        /// <summary>
        /// Stops the service unless it is stopped already, and waits up to timeout for it to stop.
        /// </summary>
        public bool EnsureStopped(TimeSpan timeout)
        {
            using (ServiceController service = new ServiceController(serviceName, machineName))
            {
                if (service.Status == ServiceControllerStatus.Stopped)
                    return true;
                if (service.Status == ServiceControllerStatus.StartPending)
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                if (service.Status != ServiceControllerStatus.StopPending && service.CanStop)
                    service.Stop();
                return WaitFor(service, ServiceControllerStatus.Stopped, timeout);
            }
        }

        /// <summary>
        /// Kills the process the service runs in. True when it is gone (or was not running).
        /// </summary>
        public bool KillService()
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName, machineName))
                {
                    ServiceStatusProcess status = new ServiceStatusProcess();
                    int needed;
                    if (!QueryServiceStatusEx(service.ServiceHandle, ScStatusProcessInfo, ref status, Marshal.SizeOf(status), out needed))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    if (status.ProcessId == 0)
                        return true;
                    using (Process process = Process.GetProcessById(status.ProcessId))
                    {
                        process.Kill();
                        return process.WaitForExit(10000);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unable to kill service " + serviceName + ": " + e.Message);
                return false;
            }
        }

        private static bool WaitFor(ServiceController service, ServiceControllerStatus status, TimeSpan timeout)
        {
            try
            {
                service.WaitForStatus(status, timeout);
                return true;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return false;
            }
        }

        private const int ScStatusProcessInfo = 0;

        [StructLayout(LayoutKind.Sequential)]
        private struct ServiceStatusProcess
        {
            public int ServiceType;
            public int CurrentState;
            public int ControlsAccepted;
            public int Win32ExitCode;
            public int ServiceSpecificExitCode;
            public int CheckPoint;
            public int WaitHint;
            public int ProcessId;
            public int ServiceFlags;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatusEx(SafeHandle service, int infoLevel, ref ServiceStatusProcess buffer, int bufferSize, out int bytesNeeded);
    }
}
