/*
 * Trace listener that appends each message to a file, prefixed with local time such as
 * "14:05:09.123: ", plus "category - " when a category is given; WriteLine overloads append a
 * newline and reuse Write.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Lorlerix.API.Tools
{
    public class LogFilePublisher : TraceListener
    {
        private string traceFile = @"\\diagtrace.log";

        public LogFilePublisher(string traceFile)
        {
            this.traceFile = traceFile;
        }

        public override void Write(string message)
        {
            // Locking on the path string serialises appends from threads sharing this listener,
            // keeping messages whole.
            lock (traceFile)
            {
                // A failed append drops the message rather than throwing into the tracing caller.
                try
                {
                    using (StreamWriter s = File.AppendText(traceFile))
                        s.Write(DateTime.Now.ToString("HH:mm:ss.fff") + ": " + message);
                }
                catch (Exception)
                {
                }
            }
        }

        public override void Write(string message, string category)
        {
            lock (traceFile)
            {
                try
                {
                    using (StreamWriter s = File.AppendText(traceFile))
                        s.Write(DateTime.Now.ToString("HH:mm:ss.fff") + ": " + category + " - " + message);
                }
                catch (Exception)
                {
                }
            }

        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }

        public override void WriteLine(string message, string category)
        {
            Write(message + Environment.NewLine, category);
        }

    }
}
