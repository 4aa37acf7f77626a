/*
 * Drives the LBR1 driver and the SeptentrioLBR1 device with fed bytes and a loopback TCP socket,
 * then checks what they decode and what they send. Link is an IXMETRA device: SendBytes records
 * each outgoing command as trimmed text, and the Receive methods push bytes in as if they were
 * read from the wire. A test sets a Link as the driver's Device and then feeds it. The status.sbf
 * file in the data folder supplies the binary blocks, and the tests change copies of it to break
 * or alter single blocks. The last test instead serves replies from a real listener and steps the
 * device on an IXMETRA timer thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Demod;
using Lorlerix.Device.SeptentrioLBR1;
using Xunit;

namespace LBR1.Tests
{
    /// <summary>
    /// A byte link the test feeds: what the driver sends is kept, what the test hands in arrives
    /// as received bytes.
    /// </summary>
    class Link : IXMETRA.IO.Device
    {
        bool open;
        public readonly List<string> Sent = new List<string>();

        public override bool IsOpen { get { return open; } }
        public override void Cycle() { }
        /// <summary>
        /// Trim drops the line ending from each command, so Sent holds bare command strings like
        /// those the second test compares.
        /// </summary>
        public override void SendBytes(Bytes bytes) { Sent.Add(bytes.DirectString().Trim()); }

        /// <summary>
        /// The open-changed notification is raised after the flag is set, so a handler that reads
        /// IsOpen sees true.
        /// </summary>
        public void Open() { open = true; OnIsOpenChanged(); }
        public void Receive(byte[] bytes) { ReceiveBytes(new Bytes(bytes)); }
        /// <summary>
        /// Text is encoded as ASCII, so replies and prompts reach the driver as the raw bytes a
        /// serial line would carry.
        /// </summary>
        public void Receive(string text) { Receive(Encoding.ASCII.GetBytes(text)); }
    }

    public class DriverTests
    {
        /// <summary>
        /// Reads the recorded binary blocks from the data folder beside the test assembly; each
        /// call returns a fresh array, so one test's edits stay local.
        /// </summary>
        static byte[] Blocks()
        {
            return File.ReadAllBytes(Loopback.Data("status.sbf"));
        }

        [Fact]
        public void BlockWithABadCrcIsDroppedAndTheReplyAroundTheBlocksStillDecodes()
        {
            byte[] good = Blocks();
            // A copy keeps good unchanged for the later, well-formed feed.
            byte[] bad = (byte[])good.Clone();
            // XOR with 0x40 flips one bit inside the block, so its CRC no longer matches its
            // contents.
            bad[28 + 16 + 12] ^= 0x40; // the tracker block's C/N0
            LBR1Driver driver = new LBR1Driver();
            List<ILBandMessage> messages = new List<ILBandMessage>();
            driver.MessageDecoded += messages.Add;
            Link link = new Link();
            driver.Device = link;

            // Order of the feed: the bad blocks, then a text reply with its prompt, then the good
            // blocks cut at byte 40, so that at least one block arrives over two receives.
            link.Receive(bad);
            link.Receive("$L: getLBandBeam\r\nLBandBeam, 2\r\nSER1>");
            link.Receive(good.Take(40).ToArray());
            link.Receive(good.Skip(40).ToArray());

            // The good file yields three Status messages, so getting only two from the bad copy
            // shows the altered block was dropped while its neighbours and the following text
            // reply still decoded.
            Assert.Equal(new[] { "Status", "Status", "LBandBeam", "Status", "Status", "Status" }, messages.Select(m => m.Description).ToArray());
            Assert.Equal("2", ((ILBandCurrentChannel)messages[2]).Channel);
            // messages[1] is the second Status from the bad copy, decoded before the text reply.
            ILBandStatus first = (ILBandStatus)messages[1];
            Assert.Equal(0, first.QualityPercent);
            Assert.False(first.FrameSynch);
            ILBandStatus last = (ILBandStatus)messages.Last();
            // The final Status comes from the good feed; precision 2 compares 45.12 to two decimal
            // places.
            Assert.Equal(45.12, last.QualityPercent, 2);
            Assert.True(last.FrameSynch && last.SignalLock && last.IsGood);
            Assert.Equal(GeoGatingStatus.OffshoreIsOffshore, last.GeoGatingStatus);
        }

        [Fact]
        public void RaisedDecoderFlagsAskTheReceiverOnceForWhatChanged()
        {
            // Runs on its own thread with an IXMETRA timer registered for it, which OnTimerThread
            // sets up and removes.
            Loopback.OnTimerThread(timer =>
            {
                LBR1Driver driver = new LBR1Driver();
                Link link = new Link();
                driver.Device = link;
                link.Open();
                // Clears anything the driver sent in response to the link opening, so only the
                // commands caused by the block below are compared.
                link.Sent.Clear();

                // LorlerixDecoderStatus with the beam table, station list and access flags raised
                byte[] blocks = Blocks();
                // Skip(64) starts the copy at the block found at byte offset 64 of the file, so
                // the offsets below count from that block's start.
                byte[] decoder = blocks.Skip(64).ToArray();
                decoder[20] = 7;
                // The CRC covers every byte after the first four and is stored little-endian in
                // bytes 2 and 3. Without this the edited block would be dropped, as the first test
                // shows for a broken one.
                byte[] data = decoder.Skip(4).ToArray();
                ushort crc = Lorlerix.Device.SeptentrioLBR1.Decoder.Crc(data, 0, data.Length);
                decoder[2] = (byte)crc;
                decoder[3] = (byte)(crc >> 8);
                // The same block is fed twice, but the expected list holds each query once, so a
                // repeated report of the same raised flags must not send the queries again.
                link.Receive(decoder);
                link.Receive(decoder);

                Assert.Equal(new[] { "lbr:lstLBandBeams", "lbr:lstStationList", "lbr:getLorlerixSubscription" }, link.Sent);
            });
        }

        [Fact]
        public void ActiveChannelReportedBeforeTheBeamTableIsTakenUpWithTheTable()
        {
            // Port 0 lets the system choose a free port, which is written into the shared settings
            // as the control port before the device is built.
            TcpListener receiver = new TcpListener(IPAddress.Loopback, 0);
            receiver.Start();
            Settings.App.ControlPort = ((IPEndPoint)receiver.LocalEndpoint).Port.ToString();
            // Acts as the receiver: it sends the active channel first, then after 300 ms the beam
            // table with its prompt, and holds the connection for a further 3 s so both can be
            // read.
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = receiver.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        byte[] channel = Encoding.ASCII.GetBytes("LBandBeam, 3\r\n");
                        stream.Write(channel, 0, channel.Length);
                        Thread.Sleep(300);
                        byte[] table = Encoding.ASCII.GetBytes("$L: lstLBandBeams\r\nLBandBeams, 1, AORE, 1545865000, 1200, 1, on\r\nLBandBeams, 3, POR, 1545845000, 600, 3, on\r\nSER1>");
                        stream.Write(table, 0, table.Length);
                        Thread.Sleep(3000);
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            });
            // A background thread still blocked in AcceptTcpClient does not keep the test process
            // alive.
            thread.IsBackground = true;
            thread.Start();
            try
            {
                Loopback.OnTimerThread(timer =>
                {
                    // Leaves only this test's Factory in the shared controller list, so entries
                    // added earlier in the same process are not left in it.
                    StdLBandController.Industry.Clear();
                    StdLBandController.Industry.Add(new Factory());
                    SeptentrioLBR1 lbr1 = new SeptentrioLBR1(0, Settings.App, Settings.App, 0);
                    lbr1.InitStandalone();
                    List<string> active = new List<string>();
                    // Records the channel ID each time the event fires; the check below expects
                    // exactly one entry, "3", even though the table arrives after the channel.
                    lbr1.ActiveChannelChanged += () => active.Add(lbr1.ActiveChannel.ChannelID);
                    // Cycles the device until both table rows are known and a channel change has
                    // been seen, within the default 15 s.
                    Assert.True(Loopback.CycleUntil(timer, () => { lbr1.Cycle(); return lbr1.ChannelCount == 2 && active.Count > 0; }), "beams");
                    Assert.Equal(new[] { "3" }, active);
                    // Channel 3 is the second row of the table, so its index is 1.
                    Assert.Equal(1, lbr1.ActiveChannelIndex);
                    Assert.True(lbr1.IsInitialised);
                    lbr1.Driver.Close();
                });
            }
            finally
            {
                // Stopping the listener ends a pending accept with a SocketException, which the
                // receiver thread catches.
                receiver.Stop();
            }
        }
    }
}
