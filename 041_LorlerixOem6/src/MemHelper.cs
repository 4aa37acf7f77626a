/*
 * Writes fixed-width memory and handle statistics as tab-separated lines, either to the console or
 * to a report file opened once per process. The static constructor opens the file and lays out a
 * shared 81-character line buffer. Each report call overwrites its number columns in that buffer
 * through WriteNumber and then writes the whole buffer. Because the buffer is shared, any column a
 * call does not write keeps the characters left by the previous report.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Lorlerix.Oem6
{
    public static class MemHelper
    {
        private const string KernelDLL = "kernel32.dll";
        private const string UserDLL = "user32.dll";

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        private static extern IntPtr GetCurrentProcess();

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        private static extern UInt32 GetCurrentProcessId();

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        private static extern IntPtr OpenProcess(UInt32 fdwAccess, bool fInherit, int IDProcess);

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        private static extern bool CloseHandle(IntPtr hObject);

        [System.Runtime.InteropServices.DllImport(KernelDLL)]
        private static extern bool GetProcessHandleCount(IntPtr hProcess, ref UInt32 pdwHandleCount);

        private const int NumberWidth = 15;
        /// <summary>
        /// Buffer of five 15-character columns starting at 0, 16, 32, 48 and 64, separated by tabs
        /// and ending in CR LF.
        /// </summary>
        private static char[] outLine;

        /// <summary>
        /// Runs once before first use, so the report file is opened and its header written at most
        /// once per process.
        /// </summary>
        static MemHelper()
        {
            if (CreateFile())
            {
                canWriteToFile = true;
            }
            else
            {
                canWriteToFile = false;
            }

            // 81 is five 15-wide columns, four tab separators and the two-character line ending;
            // the separator positions are fixed here, and WriteNumber never touches them.
            outLine = new char[81];
            outLine[15] = '\t';
            outLine[31] = '\t';
            outLine[47] = '\t';
            outLine[63] = '\t';
            outLine[79] = '\r';
            outLine[80] = '\n';
        }

        /// <summary>
        /// Reads the handle count through GetProcessHandleCount on the current process handle; on
        /// failure or exception it returns false and leaves nHandle unchanged.
        /// </summary>
        public static bool GetHandleCount(ref uint nHandle)
        {
            try
            {
                Process process = Process.GetCurrentProcess();
                int nProcessId = process.Id;
                IntPtr hProcess = process.Handle;

                UInt32 hc = 0;
                if (!GetProcessHandleCount(hProcess, ref hc))
                {
                    return false;
                }

                nHandle = hc;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void WriteReportToConsole(int nCollect, long after, long churn, UInt32 nHandle)
        {
            WriteNumber(0, NumberWidth, nCollect);
            WriteNumber(16, NumberWidth, after);
            WriteNumber(32, NumberWidth, churn);
            WriteNumber(48, NumberWidth, nHandle);
            Console.Write(outLine);
        }

        public static void WriteReportToFile(int nSeconds, long after, long churn, int messageCount, int bytesMessageCount)
        {
            WriteNumber(0, NumberWidth, nSeconds);
            WriteNumber(16, NumberWidth, after);
            WriteNumber(32, NumberWidth, churn);
            WriteNumber(48, NumberWidth, messageCount);
            WriteNumber(64, NumberWidth, bytesMessageCount);

            // A failed write is ignored so reporting never stops the caller.
            try
            {
                writer.Write(outLine);
                writer.Flush();
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Writes number right-aligned into outLine[start..start+width-1], filling digits from the
        /// right and padding the rest with spaces. Example: start 16, width 15, number 1234 writes
        /// '4' at 30, '3' at 29, '2' at 28, '1' at 27, and spaces at 16 to 26.
        /// </summary>
        private static void WriteNumber(int start, int width, long number)
        {
            int n = start + width - 1;

            // The first digit is written before the loop so that zero still prints as a single
            // '0'.
            int a = (int)(number % 10);
            number /= 10;

            outLine[n] = (char)('0' + a);
            --n;

            while (number != 0)
            {
                a = (int)(number % 10);
                number /= 10;

                outLine[n] = (char)('0' + a);
                --n;
            }

            for (; n >= start; --n)
            {
                outLine[n] = ' ';
            }
        }

        private static Stopwatch stopWatch;
        private static FileStream file;
        private static StreamWriter writer;
        private static bool canWriteToFile;

        private static bool CreateFile()
        {
            string strFolder = "C:\\LD6MemReport\\" + "Oem6";
            if (!Directory.Exists(strFolder))
            {
                Directory.CreateDirectory(strFolder);
            }

            DateTime now = System.DateTime.Now;
            // The name carries a two-digit year, month and day, then hour and minute, so runs
            // started in the same minute share one file.
            string sFilename = String.Format("Oem6MemReport{2:00}{1:00}{0:00}_{3:00}{4:00}.xls", 
                                             now.Day, now.Month, now.Year % 100, now.Hour, now.Minute);
            string sPath = Path.Combine(strFolder, sFilename);

            stopWatch = Stopwatch.StartNew();

            try
            {
                // An existing file is opened for appending, so a second run in the same minute
                // adds a new header block below the earlier data.
                if (File.Exists(sPath))
                {
                    file = new FileStream(sPath, FileMode.Append, FileAccess.Write);
                }
                else
                {
                    file = new FileStream(sPath, FileMode.OpenOrCreate, FileAccess.Write);
                }

                writer = new StreamWriter(file);
            }
            catch (Exception)
            {
                return false;
            }

            writer.WriteLine(String.Format("\t\t\t\tDate\t{0}", now.ToLongDateString()));
            writer.WriteLine(String.Format("\t\t\t\tTime\t{0}", now.ToShortTimeString()));
            writer.WriteLine("\t\t\t\tDevice");
            writer.WriteLine("\t\t\t\tDesc");

            writer.WriteLine("Time (seconds)\tApplication Memory\tGC Churn");

            writer.Flush();
            return true;
        }
    }
}
