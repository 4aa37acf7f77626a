/*
 * Support for the Dravonix tests. It provides a file system rooted in a fresh temporary folder, a
 * loopback TCP server that streams generated bytes to every client, builders for NMEA sentences
 * and SBF blocks, a loop that cycles the IO system and the worker, and a clock that can be moved
 * forward. WriteUserConfig points the program's inputs at loopback ports such as a StandIn's Port.
 * Wire builds bytes a StandIn source can return, and Cycler.RunUntil drives the program until a
 * condition holds. Test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Dravonix.Work;
using IXMETRA;
using IXMETRA.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dravonix.Tests
{
    /// <summary>
    /// The program's own file system, with its common folder moved to a fresh temporary folder.
    /// </summary>
    public class TempFileSystem : IFileSystem, IDisposable
    {
        /// <summary>
        /// Every file operation is passed to the standard file system unchanged; only
        /// CommonFilesPath differs.
        /// </summary>
        readonly StandardFileSystem fs = new StandardFileSystem();

        public TempFileSystem()
        {
            // A new GUID-named folder per instance, so tests do not see each other's files;
            // Dispose deletes it.
            CommonFilesPath = Path.Combine(Path.GetTempPath(), "dravonix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(CommonFilesPath);
        }

        public string CommonFilesPath { get; }
        public string PathOf(string name) { return Path.Combine(CommonFilesPath, name); }

        public OpenResult OpenTextFile(string path, out string text) { return fs.OpenTextFile(path, out text); }
        public OpenResult OpenXMLFile(string path, out XDocument doc) { return fs.OpenXMLFile(path, out doc); }
        public OpenResult OpenBinaryFile(string path, out Stream stream) { return fs.OpenBinaryFile(path, out stream); }
        public WriteResult WriteTextFile(string path, string text) { return fs.WriteTextFile(path, text); }
        public WriteResult WriteXMLFile(string path, XDocument doc) { return fs.WriteXMLFile(path, doc); }
        public WriteResult WriteBinaryFile(string path, Bytes bytes) { return fs.WriteBinaryFile(path, bytes); }
        public WriteResult AppendTextFile(string path, string toAdd) { return fs.AppendTextFile(path, toAdd); }
        public WriteResult AppendBinaryFile(string path, Bytes bytes) { return fs.AppendBinaryFile(path, bytes); }

        /// <summary>
        /// Writes UserConfig.cfg with every input on loopback (heading input on the NMEA port).
        /// </summary>
        public void WriteUserConfig(int nmeaPort, int lbandPort)
        {
            var cfg = new UserConfig();
            // NMEA and heading share one target port, as do RTCM and L-band, so two servers are
            // enough to feed every input.
            cfg.IOParam = IOSystemParam.CreateClientSocket("127.0.0.1", nmeaPort);
            cfg.IOParamHeading = IOSystemParam.CreateClientSocket("127.0.0.1", nmeaPort);
            cfg.IOParamRTCM = IOSystemParam.CreateClientSocket("127.0.0.1", lbandPort);
            cfg.IOParamLBand = IOSystemParam.CreateClientSocket("127.0.0.1", lbandPort);
            cfg.HeadingInputEnabled = true;
            XDocument doc = QuickXML.CreateDocument("UserConfig");
            cfg.WriteContentTo(doc.Root);
            doc.Save(PathOf("UserConfig.cfg"));
        }

        public void Dispose()
        {
            // Deletes the whole tree. Any failure, such as a file still open, is ignored so that
            // disposal never throws.
            try { Directory.Delete(CommonFilesPath, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// A receiver on loopback: every period it sends the bytes its source gives to each client.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads back the one chosen after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Only the sending thread adds or removes clients; Dispose closes them after the join
        /// returns.
        /// </summary>
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly Thread thread;
        /// <summary>
        /// Volatile so the sending thread sees the request from Dispose without a lock.
        /// </summary>
        volatile bool stop;

        public StandIn(Func<byte[]> source, int periodMS)
        {
            listener.Start();
            thread = new Thread(() =>
            {
                while (!stop)
                {
                    // New connections are accepted only between sends, so a new client gets data
                    // from its next period on.
                    while (listener.Pending())
                        clients.Add(listener.AcceptTcpClient());
                    // source is called once per period, and the same bytes go to every client.
                    byte[] data = source();
                    foreach (TcpClient c in clients.ToArray())
                    {
                        // A client whose write fails is dropped. Iterating a copy made by ToArray
                        // lets the list change inside the loop.
                        try { c.GetStream().Write(data, 0, data.Length); }
                        catch (Exception) { clients.Remove(c); }
                    }
                    Thread.Sleep(periodMS);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Dispose()
        {
            stop = true;
            // Waits at most 2 s for the loop to see stop and finish its current sleep.
            thread.Join(2000);
            foreach (TcpClient c in clients) c.Close();
            listener.Stop();
        }
    }

    public static class Wire
    {
        /// <summary>An NMEA sentence with its checksum and CRLF.</summary>
        public static string Nmea(string body)
        {
            int cs = 0;
            // The checksum is the XOR of every character of the body. For example, body "AB" gives
            // 0x41 ^ 0x42 = 0x03, producing "$AB*03\r\n".
            foreach (char c in body) cs ^= c;
            return string.Format("${0}*{1:X2}\r\n", body, cs);
        }

        /// <summary>
        /// An SBF block: "$@", CRC-CCITT (0x1021, start 0) of everything after the CRC field, block
        /// id, length, TOW and week, then the body; little endian. TOW is chosen so the block holds
        /// no CRLF that would end it early.
        /// </summary>
        public static byte[] Sbf(int id, byte[] body)
        {
            for (uint tow = 1000; ; tow++)
            {
                // Starts with the sync characters and two CRC bytes that are filled in below.
                // BitConverter then writes the id, length, TOW and week in the machine's byte
                // order.
                var b = new List<byte> { (byte)'$', (byte)'@', 0, 0 };
                b.AddRange(BitConverter.GetBytes((ushort)id));
                // The length counts the whole block: 14 header bytes (sync 2, CRC 2, id 2, length
                // 2, TOW 4, week 2) plus the body.
                b.AddRange(BitConverter.GetBytes((ushort)(14 + body.Length)));
                b.AddRange(BitConverter.GetBytes(tow));
                b.AddRange(BitConverter.GetBytes((ushort)2000));
                b.AddRange(body);
                ushort crc = 0;
                // Bitwise CRC from index 4, so the sync characters and the CRC field itself are
                // left out.
                for (int i = 4; i < b.Count; i++)
                {
                    crc ^= (ushort)(b[i] << 8);
                    for (int k = 0; k < 8; k++)
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
                // The CRC is stored low byte first.
                b[2] = (byte)crc;
                b[3] = (byte)(crc >> 8);
                byte[] block = b.ToArray();
                // Code page 28591 maps each byte to exactly one char, so the string search sees
                // the raw bytes.
                string s = Encoding.GetEncoding(28591).GetString(block);
                // A block is accepted only when no CR LF pair occurs and "$@" appears solely at
                // the start. Otherwise the next TOW, which changes the header and the CRC, is
                // tried.
                if (!s.Contains("\r\n") && s.LastIndexOf("$@") == 0)
                    return block;
            }
        }

        public static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        /// <summary>
        /// Joins the parts in the given order.
        /// </summary>
        public static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
    }

    /// <summary>
    /// Drives the program's cycle the way the application's 100 ms timer does, until a condition
    /// holds or the time runs out.
    /// </summary>
    public static class Cycler
    {
        public static bool RunUntil(StandardIOSystem io, Worker worker, Func<bool> done, int timeoutMS)
        {
            // Each pass cycles the IO system before the worker, so the worker sees what this pass
            // read, and then checks done. Once time is up, false is returned without another
            // check.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMS);
            while (DateTime.UtcNow < end)
            {
                io.Cycle();
                worker.Cycle();
                if (done()) return true;
                Thread.Sleep(20);
            }
            return false;
        }
    }
    /// <summary>
    /// A clock for IXMETRA.Timer that runs with real time and can be put forward.
    /// </summary>
    public class ShiftedTime : ITimeSource
    {
        readonly DateTime start = DateTime.Now;
        public double ShiftMS { get; set; }
        /// <summary>
        /// Real time since creation plus the shift. For example, 500 ms after creation with ShiftMS
        /// 60000 gives 60500.
        /// </summary>
        public double AgeMS { get { return (DateTime.Now - start).TotalMilliseconds + ShiftMS; } }
        /// <summary>
        /// Raising ShiftMS moves Now forward at once by the same amount.
        /// </summary>
        public DateTime Now { get { return start.AddMilliseconds(AgeMS); } }
        /// <summary>
        /// Both conversions use start alone, so ConvertToDateTime of an AgeMS value gives the Now
        /// for that age.
        /// </summary>
        public DateTime ConvertToDateTime(double ageMS) { return start.AddMilliseconds(ageMS); }
        public double ConvertToMS(DateTime when) { return (when - start).TotalMilliseconds; }
        /// <summary>
        /// Handlers are accepted and dropped, so this event never fires.
        /// </summary>
        public event EventHandler CalcInfo { add { } remove { } }
    }
}
