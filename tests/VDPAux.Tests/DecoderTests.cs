/*
 * Drives the correction processor's decoding chain in memory from a recorded file of frames. For
 * each packet, Pipeline tries both SuperPosition.Create and AuxAlmanac.Create, hands every
 * solution to SPManager and collects the telegrams it raises. Feed cuts the input into fixed-size
 * pieces so that frame boundaries fall inside reads. The tests check the decoded fields of both
 * solutions and the almanac, check that a frame with a bad ending is dropped while the next one
 * still decodes, and check that a telegram goes out only after a run of solutions that starts at
 * index one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using LBR1.Tests;
using Xunit;

namespace VDPAux.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// The service's path from the correction processor's bytes to the position telegram:
        /// DMPacketParser, SuperPosition/AuxAlmanac, SPManager.
        /// </summary>
        class Pipeline
        {
            public readonly DMPacketParser Parser = new DMPacketParser();
            public readonly SPManager Manager = new SPManager();
            public readonly List<SuperPosition> Solutions = new List<SuperPosition>();
            public readonly List<AuxAlmanac> Almanacs = new List<AuxAlmanac>();
            public readonly List<Telegram> Telegrams = new List<Telegram>();

            public Pipeline()
            {
                // Subscribed before any bytes are fed, so no telegram raised during Update is
                // missed.
                Manager.OnPositionTelegram += t => Telegrams.Add(t);
                Parser.OnPacket += packet =>
                {
                    SuperPosition solution = SuperPosition.Create(packet);
                    // A packet may yield a solution, an almanac or neither, so both factories are
                    // tried on each packet.
                    if (solution != null) { Solutions.Add(solution); Manager.Update(solution); }
                    AuxAlmanac almanac = AuxAlmanac.Create(packet);
                    if (almanac != null) Almanacs.Add(almanac);
                };
            }

            /// <summary>Feeds the bytes in pieces, as a socket hands them over.</summary>
            public void Feed(byte[] data, int piece)
            {
                for (int start = 0; start < data.Length; start += piece)
                {
                    // The last piece may be shorter: 250 bytes in pieces of 100 gives 100, 100 and
                    // 50.
                    byte[] part = new byte[Math.Min(piece, data.Length - start)];
                    Array.Copy(data, start, part, 0, part.Length);
                    // Each piece is a new array, so the parser has to keep partial frames between
                    // calls.
                    Parser.Parse(new Bytes(part));
                }
            }
        }

        static byte[] Frames()
        {
            return File.ReadAllBytes(Loopback.Data("dm-solutions.bin"));
        }

        /// <summary>The frames of the file: offsets of each 0x5A 0x5A start.</summary>
        static List<byte[]> Split(byte[] data)
        {
            List<byte[]> frames = new List<byte[]>();
            int at = 0;
            while (at < data.Length)
            {
                // Length is 16 header bytes, plus the little-endian count in bytes 2 and 3, plus 2
                // trailing bytes. Count bytes 0x20 0x00 give 16 + 32 + 2 = 50. The file must hold
                // whole frames only.
                int length = 16 + (data[at + 2] | data[at + 3] << 8) + 2;
                byte[] frame = new byte[length];
                Array.Copy(data, at, frame, 0, length);
                frames.Add(frame);
                at += length;
            }
            return frames;
        }

        [Fact]
        public void DmFramesDecodeToTheSolutionsAndTheCompleteSetGoesOutAsOnePositionTelegram()
        {
            Pipeline p = new Pipeline();
            p.Feed(Frames(), 100);

            // The two frames hold solutions 1 and 2 of a set of two.
            Assert.Equal(2, p.Solutions.Count);
            SuperPosition first = p.Solutions[0];
            Assert.Equal(DMSolutionID.Standard, first.SolutionID);
            Assert.Equal(1, first.SolutionIndex);
            Assert.Equal(2, first.NmrSolution);
            Assert.Equal(6, first.NmrSV);
            Assert.Equal(1, first.NmrGlonass);
            Assert.Equal(2, first.NmrRefStation);
            Assert.Equal(57.15, first.Fix.Geog.Lat, 9);
            Assert.Equal(-2.1, first.Fix.Geog.Long, 9);
            Assert.Single(p.Almanacs);
            Assert.Equal(5, (int)p.Almanacs[0].PRN);
            Assert.Equal(2400, (int)p.Almanacs[0].WNA);

            // Exactly one telegram, because only the second solution completes the set.
            Telegram telegram = Assert.Single(p.Telegrams);
            Assert.Equal(4, telegram.One);
            Assert.Equal(4, telegram.Two);
            Assert.Equal(1, telegram.Three);
            PositionSet set = new PositionSet();
            Assert.True(set.Decode(telegram.Body));
            // One position per solution, with Ident following SolutionIndex: 1 for the standard
            // solution and 2 for the second.
            Assert.Equal(2, set.NmrPosition);

            IPosition standard = set[0];
            Assert.Equal(1, standard.Ident);
            Assert.Equal(57.15, standard.Geog.Phi.AsDegree.Value, 6);
            Assert.Equal(-2.1, standard.Geog.Lambda.AsDegree.Value, 6);
            Assert.Equal(55.0, standard.Geog.Height, 6);
            // GPS week 2400, 302400 s into it, less 18 leap seconds
            Assert.Equal(GPSTime.Epoch.AddDays(2400 * 7).AddSeconds(302400 - 18), ((Position)standard).UTCTime);
            Assert.Equal(PositionMode.RTK, standard.FixInfo.Mode);
            Assert.Equal(PositionService.VBS, standard.FixInfo.Service);
            Assert.True(standard.FixInfo.IsCurrent);
            Assert.Equal(6, standard.FixInfo.NmrSV);
            // each satellite once: five GPS PRNs and PRN 40 as Glonass slot 3
            Assert.Equal(5, standard.Constellation.GPS.NmrSV);
            Assert.Equal(1, standard.Constellation.Glonass.NmrSV);
            Assert.Equal(3, standard.Constellation.Glonass.GetSV(0).Slot.Value);

            IPosition apex = set[1];
            Assert.Equal(2, apex.Ident);
            Assert.Equal(PositionMode.Precise, apex.FixInfo.Mode);
            Assert.Equal(PositionService.Apex2, apex.FixInfo.Service);
            Assert.False(apex.FixInfo.IsCurrent);
        }

        [Fact]
        public void AFrameNotEndedByCrLfIsDroppedAndTheNextFrameStillDecodes()
        {
            List<byte[]> frames = Split(Frames());
            byte[] broken = (byte[])frames[0].Clone();
            // Replaces the first of the two closing bytes that, as the test name says, must be CR
            // LF.
            broken[broken.Length - 2] = (byte)'X';
            Pipeline p = new Pipeline();
            p.Feed(broken, broken.Length);
            // Pieces of 7 bytes put the next frame's boundaries inside reads, after the broken
            // frame was fed whole.
            p.Feed(frames[1], 7);
            SuperPosition only = Assert.Single(p.Solutions);
            Assert.Equal(2, only.SolutionIndex);
        }

        [Fact]
        public void SolutionsOutOfSequenceSendNoSetUntilACompleteRunFromOne()
        {
            List<byte[]> frames = Split(Frames());
            Pipeline p = new Pipeline();
            p.Feed(frames[1], 64);   // solution 2 of 2 first: a transition, nothing is made up
            Assert.Empty(p.Telegrams);
            // Solution 1 starts a run, but the set is only complete once solution 2 follows.
            p.Feed(frames[0], 64);
            Assert.Empty(p.Telegrams);
            p.Feed(frames[1], 64);
            Assert.Single(p.Telegrams);
        }
    }
}
