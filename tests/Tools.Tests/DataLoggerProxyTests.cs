/*
 * Plays the data logger's end of a TCP link to check the proxy after it is started. The proxy must
 * connect, ask for the log rollover settings, raise rolloverReceived on the reply and send new
 * settings when the maximum age changes. Telegrams from the proxy are read one byte at a time into
 * a decoder until one is complete. Replies are written as ASCII fields that carry the body length
 * and the CRC-32 of the body.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorlerix;
using Lorlerix.API;
using Lorlerix.PE;
using Xunit;

namespace Tools.Tests
{
    public class DataLoggerProxyTests
    {
        // Reads from the stream until one whole telegram has been decoded.
        static Telegram ReadTelegram(NetworkStream ns)
        {
            Telegram got = null;
            TelegramDecoder decoder = new TelegramDecoder();
            // The handler sets got, which ends the loop below; a null body becomes an empty Bytes
            // so that Body.Count can be checked.
            decoder.TelegramReceived += t => got = new Telegram((sbyte)t.One, (sbyte)t.Two, (sbyte)t.Three, t.Body ?? new Bytes());
            while (got == null)
            {
                int b = ns.ReadByte();
                // ReadByte gives -1 once the peer closes the stream; without this check the loop
                // would never end.
                if (b < 0)
                    throw new InvalidOperationException("connection closed");
                decoder.AddByte((byte)b);
            }
            return got;
        }

        [Fact]
        public void AsksForRolloverThenSetsMaxAge()
        {
            // Port 0 lets the system pick a free port, which is read back and handed to the proxy
            // so that it connects here.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            DataLoggerProxy proxy = new DataLoggerProxy(port);
            ManualResetEvent received = new ManualResetEvent(false);
            proxy.rolloverReceived += (s, e) => received.Set();
            try
            {
                proxy.startProxy();
                var accept = listener.AcceptTcpClientAsync();
                Assert.True(accept.Wait(5000), "proxy did not connect");
                using (TcpClient client = accept.Result)
                {
                    NetworkStream ns = client.GetStream();
                    // With the 5 s read timeout, a proxy that never sends makes the read throw
                    // rather than hang the test.
                    ns.ReadTimeout = 5000;

                    // Request: header only, 10,0,0.
                    Telegram request = ReadTelegram(ns);
                    Assert.True(request.Matches(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.LogRollover, 0));
                    Assert.Equal(0, request.Body.Count);

                    // Answer as the data logger does: check every 60 minutes, keep 2880 minutes.
                    byte[] body = Encoding.ASCII.GetBytes("60,2880,");
                    byte[] reply = Encoding.ASCII.GetBytes("64,-87,10,0,0," + body.Length + "," + (int)Crc32.Compute(body, body.Length) + ",60,2880,");
                    ns.Write(reply, 0, reply.Length);
                    Assert.True(received.WaitOne(5000), "no rollover received");
                    // 2880 minutes divided by 1440 minutes per day gives 2 days.
                    Assert.Equal(2, proxy.getMaxAgeDays());

                    proxy.setMaxAgeDays(7);
                    Telegram set = ReadTelegram(ns);
                    Assert.True(set.Matches(TelegramCategory.DataLoggerTelegram, DataLogger_Telegrams.LogRollover, 0));
                    // 7 days at 1440 minutes each is 10080, and the check frequency of 60 from the
                    // earlier reply is sent back unchanged.
                    Assert.Equal("60,10080,", Encoding.ASCII.GetString(set.Body.Data));
                }
            }
            finally
            {
                proxy.stopProxy();
                listener.Stop();
            }
        }
    }
}
