/*
 * MemHelper builds rows of right-aligned numbers in one shared character buffer and writes each
 * row either to the console or to a tab-separated report file, which its static constructor opens
 * once. TheService is a Windows service. OnStart creates a service timer thread and a comms
 * thread, and the first timer cycle builds the settings, the event-log proxy and the AsteRx
 * driver. OnStop stops both threads, waits for them and drops their references. Pause only sets a
 * flag, and continue schedules a reload on the timer thread that clears it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Lorlerix.API;
using Lorlerix.API.Logging;

using Lorlerix.Device.SeptentrioAsteRx;

using Lorlerix.API.Tools;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.AsteRx
{
    public static class MemHelper
    {
        private const string KernelDLL = "kernel32.dll";
        private const string UserDLL = "user32.dll";

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        static extern IntPtr GetCurrentProcess();

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        static extern uint GetCurrentProcessId();

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        static extern IntPtr OpenProcess(uint fdwAccess, bool fInherit, int IDProcess);

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        static extern bool CloseHandle(IntPtr hObject);

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        static extern bool GetProcessHandleCount(IntPtr hProcess, ref uint pdwHandleCount);

        /// <summary>
        /// Row buffer with five 15-character fields starting at columns 0, 16, 32, 48 and 64. Tabs
        /// sit at 15, 31, 47 and 63, and CR LF at 79–80. Both report methods overwrite this same
        /// array, so each row is built and written before the next one starts.
        /// </summary>
        static char[] outLine;
        const int NumberWidth = 15;
        static System.Diagnostics.Stopwatch stopWatch;
        static System.IO.FileStream file;
        static System.IO.StreamWriter writer;
        static bool canWriteToFile;

        /// <summary>
        /// Runs once, before MemHelper is first used. canWriteToFile records whether CreateFile
        /// managed to open the file and its writer, and the file report checks it before each
        /// write.
        /// </summary>
        static MemHelper()
        {
            if (MemHelper.CreateFile())
            {
                MemHelper.canWriteToFile = true;
            }
            else
            {
                MemHelper.canWriteToFile = false;
            }

            MemHelper.outLine = new char[81];

            MemHelper.outLine[NumberWidth] = '\t';
            MemHelper.outLine[31] = '\t';
            MemHelper.outLine[47] = '\t';
            MemHelper.outLine[63] = '\t';
            MemHelper.outLine[79] = '\r';
            MemHelper.outLine[80] = '\n';
        }

        /// <summary>
        /// Gets the process handle through Process.Handle and passes it to Win32
        /// GetProcessHandleCount. nHandle changes only on success. An API failure or any exception
        /// returns false and leaves nHandle as it was.
        /// </summary>
        public static bool GetHandleCount(ref uint nHandle)
        {
            try
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
                IntPtr handle = process.Handle;
                UInt32 handleCount = 0;

                if (!GetProcessHandleCount(handle, ref handleCount))
                {
                    return (false);
                }
                else
                {
                    nHandle = handleCount;
                    return (true);
                }
            }
            catch(Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Fills only the first four fields (collection count, memory after, churn, handle count)
        /// before printing the buffer.
        /// </summary>
        public static void WriteReportToConsole(int nCollect, Int64 after, Int64 churn, uint nHandle)
        {
            WriteNumber(0, NumberWidth, nCollect);
            WriteNumber(16, NumberWidth, after);
            WriteNumber(32, NumberWidth, churn);
            WriteNumber(48, NumberWidth, nHandle);

            Console.Write(MemHelper.outLine);
        }

        /// <summary>
        /// Fills all five fields. If the file could not be opened the row is dropped, and write or
        /// flush exceptions are swallowed. Flushing after each row puts every row on disk as soon
        /// as it is written.
        /// </summary>
        public static void WriteReportToFile(int nSeconds, Int64 after, Int64 churn, int messageCount, int bytesMessageCount)
        {
            WriteNumber(0, NumberWidth, nSeconds);
            WriteNumber(16, NumberWidth, after);
            WriteNumber(32, NumberWidth, churn);
            WriteNumber(48, NumberWidth, messageCount);
            WriteNumber(64, NumberWidth, bytesMessageCount);

            try
            {
                if (MemHelper.canWriteToFile)
                {
                    writer.Write(MemHelper.outLine);
                    writer.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes digits from the rightmost column of the field leftward, then pads the rest of the
        /// field with spaces. The first digit is written outside the loop so that zero still shows
        /// as "0". Example: start 16, width 15, number 305 puts '5' at 30, '0' at 29, '3' at 28 and
        /// spaces at 16–27.
        /// </summary>
        static void WriteNumber(int start, int width, Int64 number)
        {
            int pos = start + width - 1;
            int d = (int)(number % 10L);
            number /= 10L;
            outLine[pos] = (char)(d + 48);
            pos--;

            while (number != 0)
            {
                d = (int)(number % 10L);
                number /= 10L;
                outLine[pos] = (char)(d + 48);
                pos--;
            }

            for (; pos >= start; pos--)
            {
                outLine[pos] = ' ';
            }
        }

        /// <summary>
        /// Creates the output directory if needed, then opens a file named from the two-digit year,
        /// month, day, hour and minute. The format indexes reorder the arguments, which are passed
        /// as day, month, year. The header has date, time, device and description lines with the
        /// label in the fifth column, followed by the column titles.
        /// </summary>
        static bool CreateFile()
        {
            string outPath = @"C:\LD5MemReport\AsteRx";

            if (!System.IO.Directory.Exists(outPath))
            {
                System.IO.Directory.CreateDirectory(outPath);
            }

            System.DateTime now = System.DateTime.Now;
            string filename = string.Format("AsteRxMemReport{2:00}{1:00}{0:00}_{3:00}{4:00}.xls", now.Day, now.Month, now.Year % 100, now.Hour, now.Minute);

            string path = System.IO.Path.Combine(outPath, filename);

            MemHelper.stopWatch = System.Diagnostics.Stopwatch.StartNew();

            try
            {
                // A run started in the same minute as an earlier one finds the same name and
                // appends to that file rather than truncating it.
                if (System.IO.File.Exists(path))
                {
                    MemHelper.file = new System.IO.FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                }
                else
                {
                    MemHelper.file = new System.IO.FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                }

                MemHelper.writer = new System.IO.StreamWriter(MemHelper.file);
            }
            catch (Exception)
            {
                return(false);
            }

            MemHelper.writer.WriteLine(string.Format("\t\t\t\tDate\t{0}", now.ToLongDateString()));
            MemHelper.writer.WriteLine(string.Format("\t\t\t\tTime\t{0}", now.ToShortTimeString()));
            MemHelper.writer.WriteLine(string.Format("\t\t\t\tDevice"));
            MemHelper.writer.WriteLine(string.Format("\t\t\t\tDesc"));
            MemHelper.writer.WriteLine(string.Format("Time (seconds)\tApplication Memory\tGC Churn"));

            MemHelper.writer.Flush();

            return (true);
        }

    }

    public class TheService: System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Starts true in the constructor. OnStart and OnReload clear it, and OnPause and OnStop
        /// set it.
        /// </summary>
        bool isPaused;
        TimerThread thread;
        AsteRxDriver asteRxDriver;

        public static string TheServiceName = "Lorlerix AsteRx2 Service";
        public static string TheServiceDesc = "Manages Lorlerix AsteRx2 Service";

        EventLoggerProxy eventLogProxy;

        public TheService()
        {
            ServiceName = TheServiceName;
            CanPauseAndContinue = true;
            isPaused = true;
        }

        /// <summary>
        /// OnInit is queued before Start, so initialisation runs on the service timer thread's
        /// first cycle and not on the service control thread. The comms thread is placed in the
        /// static Device.AsyncActionThread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            isPaused = false;
            thread = new TimerThread("ServiceTimer", 202, 100.0);
            thread.TheTimer.FireNextCycle(OnInit);
            thread.Start();

            IXMETRA.IO.Device.AsyncActionThread = new TimerThread("Comms thread", 203, 100.0);
            IXMETRA.IO.Device.AsyncActionThread.Start();
        }

        /// <summary>
        /// Both threads are told to stop before either is joined, so they wind down together. The
        /// references are cleared afterwards, and OnStart creates fresh threads.
        /// </summary>
        protected override void OnStop()
        {
            thread.Stop();
            IXMETRA.IO.Device.AsyncActionThread.Stop();

            thread.Join();
            IXMETRA.IO.Device.AsyncActionThread.Join();

            thread = null;
            asteRxDriver = null;

            IXMETRA.IO.Device.AsyncActionThread = null;
            isPaused = true;
        }

        protected override void OnPause()
        {
            isPaused = true;
        }

        /// <summary>
        /// Does not clear isPaused directly. It schedules OnReload for the timer thread's next
        /// cycle, which clears it there.
        /// </summary>
        protected override void OnContinue()
        {
            thread.TheTimer.FireNextCycle(OnReload);
        }

        /// <summary>
        /// Every custom command number is handled the same way: a pause followed by a continue.
        /// </summary>
        protected override void OnCustomCommand(int cmd)
        {
            OnPause();
            OnContinue();
        }

        /// <summary>
        /// Settings come from LiveSettings over LegacySettings. The event-log proxy accepts only
        /// error and info reports, has a history limit of 0 and points at the configured host and
        /// port. It is installed as the logger before the driver is built, and the driver shares
        /// the service timer.
        /// </summary>
        void OnInit(object sender, EventArgs args)
        {
            System.Media.SystemSounds.Beep.Play();

            Device.SeptentrioAsteRx.Settings settings = LiveSettings.Construct<Device.SeptentrioAsteRx.Settings>(new LegacySettings());

            EventReport.TheApp = settings.LogSource;

            eventLogProxy = new EventLoggerProxy(false);
            eventLogProxy.AcceptedTypes = EventLoggerProxy.AcceptedTypeMask.ErrorReport | EventLoggerProxy.AcceptedTypeMask.InfoReport;
            eventLogProxy.Buffer.HistoryLimit = 0;
            eventLogProxy.SetToDefault(settings.EventLogHost, settings.EventLogPort);

            EventLogger.InitialiseAsProxy(eventLogProxy);

            asteRxDriver = new AsteRxDriver(thread.TheTimer, settings);
            IXMETRA.Timer.Current.AddCycle(OnTick);
        }

        void OnTick(object sender, EventArgs args)
        {
        }

        void OnReload(object sender, EventArgs args)
        {
            isPaused = false;
        }
    }

    public enum RunMode
    { Direct, Threaded, Remote }
}
