/*
 * Feeds the Decoder one byte at a time and checks that it frames replies and NMEA sentences, fails
 * on bad length fields and then decodes the next frame. A further test connects the driver through
 * a client-socket IOComponent to a loopback listener and checks the exact text of its event-marker
 * and PPS commands.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.AppDefn.IO;
using IXMETRA.IO;
using Lorlerix.Device.Topcon112T;
using Xunit;
using Decoder = Lorlerix.Device.Topcon112T.Decoder;

namespace AddIns.Tests
{
    public class TopconTests
    {
        /// <summary>
        /// Only the result of the last byte is returned, so a test passes only when its frame
        /// completes on the final byte fed.
        /// </summary>
        static Decoder.Return Feed(Decoder decoder, string text)
        {
            Decoder.Return last = Decoder.Return.Searching;
            foreach (byte b in Encoding.ASCII.GetBytes(text))
                last = decoder.AddChar(b, DateTime.Now);
            return last;
        }

        [Fact]
        public void DecoderFramesRepliesAndNmea()
        {
            Decoder decoder = new Decoder();
            // The body is 28 characters, written as the three hex digits 01C, so the frame is
            // RE01C followed by the body, and the leading CR LF has to be passed over.
            string body = "%%/par/dev/event/a/edge=fall";
            // Noise, then a reply: "RE", three hex digits of length, then the body.
            Assert.Equal(Decoder.Return.NewReply, Feed(decoder, "\r\n" + "RE" + body.Length.ToString("X3") + body));
            Assert.True(decoder.HasMessage());
            Message reply = decoder.GetMessage();
            Assert.Equal("RE", reply.GetIdent());
            Assert.Equal(body, reply.Content.DirectString());

            string gga = "$GPGGA,120000.00,5230.0000,N,00400.0000,E,2,08,1.0,10.0,M,47.0,M,,*5C";
            // The sentence ends at CR LF and comes back without the line end.
            Assert.Equal(Decoder.Return.NewMessage, Feed(decoder, gga + "\r\n"));
            Assert.Equal(gga, decoder.GetMessage().Content.DirectString());
        }

        [Fact]
        public void DecoderRejectsAZeroLength()
        {
            Decoder decoder = new Decoder();
            // The Fail comes from the last length digit, since that is the final byte fed, so no
            // body is awaited after a length of 000.
            Assert.Equal(Decoder.Return.Fail, Feed(decoder, "DP000"));
            // The decoder is back in sync for the next frame.
            string body = "%%/par/pos/elm=10";
            Assert.Equal(Decoder.Return.NewReply, Feed(decoder, "RE" + body.Length.ToString("X3") + body));
        }

        [Fact]
        public void DecoderRejectsALengthWithoutDigits()
        {
            Decoder decoder = new Decoder();
            // '{' and '}' pass as length characters but carry no digit.
            Assert.Equal(Decoder.Return.Fail, Feed(decoder, "DP{{}"));
            // A body of 17 characters gives the length field 011.
            string body = "%%/par/pos/elm=10";
            Assert.Equal(Decoder.Return.NewReply, Feed(decoder, "RE" + body.Length.ToString("X3") + body));
        }

        [Fact]
        public void DriverSendsEventMarkerCommandOverTcp()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            IOComponent link = new IOComponent(101);
            try
            {
                link.Param = new StandardParam(StandardParam.IOType.ClientSocket, "127.0.0.1", port);
                TopconComponent component = new TopconComponent(101);
                // DualConnect joins the component's byte channel to the link's, which is how the
                // driver's output reaches the socket.
                component.BytesIO.DualConnect(link.BytesIO);
                TopconDriver driver = new TopconDriver(component);

                // The link is pumped with Cycle until it reports open, for up to five seconds; the
                // same stopwatch also caps the read loop at ten seconds in total.
                Stopwatch sw = Stopwatch.StartNew();
                while (!link.IsOpen && sw.ElapsedMilliseconds < 5000)
                {
                    link.Cycle();
                    Thread.Sleep(10);
                }
                Assert.True(link.IsOpen);
                // The listener was started before the link connected, so AcceptTcpClient returns
                // that pending connection.
                using (TcpClient device = listener.AcceptTcpClient())
                {
                    driver.SetEventMarker(Polarity.High2Low);
                    driver.SetPulsePerSecond(true);
                    device.ReceiveTimeout = 5000;
                    StringBuilder received = new StringBuilder();
                    byte[] buffer = new byte[256];
                    // Reading stops once the PPS command has fully arrived, including its CR LF.
                    while (!received.ToString().Contains("pps/a/out,on\r\n") && sw.ElapsedMilliseconds < 10000)
                    {
                        link.Cycle();
                        // Available is checked first so that Read does not block while Cycle still
                        // has to run on each pass.
                        if (device.Available > 0)
                            received.Append(Encoding.ASCII.GetString(buffer, 0, device.GetStream().Read(buffer, 0, buffer.Length)));
                        Thread.Sleep(10);
                    }
                    // The exact match shows both commands went out in call order, each ended by CR
                    // LF, with High2Low sent as fall and true as on.
                    Assert.Equal("set,/par/dev/event/a/edge,fall\r\nset,/par/dev/pps/a/out,on\r\n", received.ToString());
                }
            }
            finally
            {
                // The link is disposed and the listener stopped even when an assertion fails.
                link.Dispose();
                listener.Stop();
            }
        }
    }
}
