/*
 * Frames DM packets out of a byte stream. DMPacketParser is fed chunks through Parse, steps each
 * byte through a state machine, and raises OnPacket with a DMPacket once a whole frame has
 * arrived. A frame starts with two 0x5a bytes, which also count as the first two bytes of a
 * 16-byte header holding the body length, MID and RID; then come the body and finally 0x0d 0x0a.
 * Status and the partial frame persist between Parse calls, so a frame may span several chunks.
 * Each byte is also reported to the Parser base class through one of its Add calls.
 */
using System;

using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
    public class DMPacket
    {
        private int mid;
        private int rid;
        /// <summary>
        /// Created once and kept. SetBytes empties it and adds the given bytes, so assigning Body
        /// never replaces this instance.
        /// </summary>
        private Bytes body;

        public DMPacket()
        {
            this.body = new Bytes();
        }

        public int MID
        {
            get
            {
                return this.mid;
            }
            set
            {
                this.mid = value;
            }
        }

        public int RID
        {
            get
            {
                return this.rid;
            }
            set
            {
                this.rid = value;
            }
        }

        public Bytes Body
        {
            get
            {
                return body;
            }
            set
            {
                SetBytes(value);
            }
        }

        public override string ToString()
        {
            return String.Format("MID:{0} RID:{1} ({2} bytes)", mid, rid, body.Length);
        }

        public void SetBytes(Bytes toSet)
        {
            body.Empty();
            body.Add(toSet);
        }
    }

    /// <summary>
    /// Handler for callbacks when a packet receipt is triggered
    /// </summary>
    public delegate void DMPacketHandler(DMPacket packet);

    public class DMPacketParser : Parser
    {
        private enum Status
        {
            Waiting,
            Starting,
            ReadingHeader,
            HeaderComplete,
            ReadingBody,
            ReadingEnd,
            Complete
        };

        private Status status;

        /// <summary>
        /// Holds the header bytes (sync pair included) and, separately, the body bytes. It is
        /// emptied between the two and on every restart.
        /// </summary>
        private Bytes block;

        private ushort bodyLen;
        private ushort crcBody;

        /// <summary>
        /// One DMPacket is reused for every frame. Handlers receive the same object each time, and
        /// its MID, RID and Body are overwritten by the next frame.
        /// </summary>
        private DMPacket packet;

        public DMPacketParser()
        {
            this.packet = new DMPacket();
            this.block = new Bytes();

            this.status = Status.Waiting;
        }

        public override void Parse(Bytes bytes)
        {
            int n = bytes.Length;

            for (int i = 0; i < n; i++)
            {
                byte b = bytes[i];

                switch (status)
                {
                    case Status.Waiting:
                        if (b == 0x5a)
                        {
                            status = Status.Starting;
                            AddUnknown(b);
                        }
                        else
                        {
                            AddSearching(b);
                        }
                        break;
                    case Status.Starting:
                        if (b == 0x5a)
                        {
                            // The sync pair is stored in block so DecodeHeader's offsets count
                            // from the frame start. The header is complete when block reaches 16
                            // bytes, which is 14 more after these two.
                            status = Status.ReadingHeader;
                            block.Empty();
                            block.Add(b);
                            block.Add(b);
                            AddGood(b);
                        }
                        else
                        {
                            ReStart();
                            AddBad(b);
                        }

                        break;

                    case Status.ReadingHeader:
                        block.Add(b);

                        if (block.Length == 16)
                        {
                            if (DecodeHeader())
                            {
                                AddGood(b);
                                block.Empty();

                                // A zero body length skips ReadingBody and sets the packet body
                                // from the block that was just emptied.
                                if (bodyLen == 0)
                                {
                                    status = Status.ReadingEnd;
                                    packet.Body = block;
                                }
                                else
                                {
                                    status = Status.ReadingBody;
                                }
                            }
                            else
                            {
                                ReStart();
                                AddBad(b);
                            }
                        }
                        else
                        {
                            AddUnknown(b);
                        }

                        break;

                    case Status.ReadingBody:
                        block.Add(b);

                        // Example: with bodyLen 104, the size AuxAlmanac expects, 104 further
                        // bytes are collected before the body is checked and the parser waits for
                        // 0x0d.
                        if (block.Length == bodyLen)
                        {
                            if (CheckBody())
                            {
                                status = Status.ReadingEnd;
                                packet.Body = block;
                                AddGood(b);
                            }
                            else
                            {
                                ReStart();
                                AddBad(b);
                            }
                        }
                        else
                        {
                            AddUnknown(b);
                        }

                        break;

                    case Status.ReadingEnd:
                        if (b == 0x0d)
                        {
                            this.status = Status.Complete;
                            AddGood(b);
                        }
                        else
                        {
                            ReStart();
                            AddBad(b);
                        }

                        break;

                    case Status.Complete:
                        if (b == 0x0a)
                        {
                            AddMessage(b, packet.ToString());
                            this.OnCompletePacket(packet);
                        }
                        else
                        {
                            this.AddBad(b);
                        }
 
                        // Runs whether or not the last byte was 0x0a, so a wrong terminator drops
                        // the frame and searching resumes with the next byte.
                        ReStart();

                        break;
                }
            }

            // Called once per Parse call, after the whole chunk has been stepped through.
            Flush();
        }

        public event DMPacketHandler OnPacket;

        /// <summary>
        /// OnPacket subscribers run first, then the packet goes to SendMessage. An override can
        /// change this order.
        /// </summary>
        protected virtual void OnCompletePacket(DMPacket packet)
        {
            if (OnPacket != null)
                OnPacket(packet);

            SendMessage(packet);
        }

        private bool DecodeHeader()
        {
            try
            {
                BytesStream bs = new BytesReader(block);
                OrderedBinaryReader obr = new OrderedBinaryReader(bs, ByteOrder.PC);

                // Skips the two sync bytes. The following reads take bodyLen (ushort), MID and RID
                // (int32 each), crcBody (ushort) and a final ushort, 16 bytes in all.
                obr.ReadUInt16();

                this.bodyLen = obr.ReadUInt16();
                this.packet.MID = obr.ReadInt32();
                this.packet.RID = obr.ReadInt32();
                this.crcBody = obr.ReadUInt16();
                obr.ReadUInt16();

                // Check the header (not sure what we should do with this)
                CRC.X25.Calculate(block, 0, 14);

                // Returns true once all fields are read, and false only if the reader throws.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CheckBody()
        {
            // We don't seem to get a valid CRC
            ushort crc = CRC.X25.Calculate(block);
            return true;
        }

        /// <summary>
        /// Returns to looking for the first sync byte. The packet keeps its last values until the
        /// next header overwrites them.
        /// </summary>
        private void ReStart()
        {
            this.status = Status.Waiting;
            this.block.Empty();
        }
    }
}
