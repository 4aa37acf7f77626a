/*
 * Splits a byte stream into plain data runs and framed response messages, one byte at a time
 * through a four-state machine. In Data state, bytes collect until SOH begins a frame or the
 * granularity limit forces a flush to PCADLDataReceived. After SOH, the response code picks the
 * payload length. ACK (code 0) reads a three-byte size header. The channel-table code asks the
 * command queue for the pending command's subcommand, so SetCommandQueue must be called before
 * such responses arrive. Other codes use PCADLCode's fixed sizes. Once the payload and a final
 * byte are in, the message is validated and raised through OnMessage. An unknown code or size
 * pushes the bytes back into plain data.
 */
namespace Lorlerix.Device.PacificADL
{
    using System;
    using Lorlerix.API.Device;
    using Lorlerix.API.Tools.Commands;
    using IXMETRA.IO;

    /// <summary>
    /// I am a PCADL Parser.
    /// </summary>
    internal class PCADLParser : IMessageParser
    {
        public event MessageHandler OnMessage;
        public delegate void PCADLDataHandler(Bytes dataBytes);

        enum State
        {
            Data,
            CodeSeek,
            PayloadSizeSeek,
            ChecksumSeek
        }

        Bytes dataBuilder = new Bytes();
        /// <summary>
        /// With the default of 50, plain data reaches listeners in chunks of at most 50 bytes.
        /// </summary>
        int dataGranularity = 50;
        State state;
        PCADLMessage message;
        /// <summary>
        /// Counts the header or payload bytes still expected in the current frame.
        /// </summary>
        int payloadBytesRemaining;
        CommandQueue commandQueue;

        public void SetCommandQueue(CommandQueue cq)
        {
            this.commandQueue = cq;
        }

        public event PCADLDataHandler PCADLDataReceived;

        public int DataGranularity
        {
            get
            {
                return this.dataGranularity;
            }

            set
            {
                this.dataGranularity = value;
            }
        }

        /// <summary>
        /// Plain data pending when a buffer ends is flushed to listeners.
        /// </summary>
        public void Parse(Bytes bytes)
        {
            try
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte @byte = bytes[i];

                    switch (this.state)
                    {
                        case State.Data:
                            this.FeedData(@byte);
                            break;

                        case State.CodeSeek:
                            this.FeedCodeSeek(@byte);
                            break;

                        case State.PayloadSizeSeek:
                            this.FeedPayloadSizeSeek(@byte);
                            break;

                        case State.ChecksumSeek:
                            this.FeedChecksumSeek(@byte);
                            break;
                    }
                }

                // Exceptions while parsing are swallowed, so a throwing listener also ends
                // processing of the rest of this buffer silently. A frame still incomplete
                // keeps its state, so the next read completes it.
                if (this.state == State.Data)
                {
                    // Pending plain data is flushed at the end of every buffer, so a data chunk
                    // never spans two Parse calls.
                    this.OutputData();
                    this.MoveToDataState();
                }
            }
            catch (Exception)
            {
            }
        }

        #region State feeding
        
        void FeedData(byte b)
        {
            // SOH ends the current data run. The pending bytes are flushed first, and SOH itself
            // is not added to the data.
            if (b == PCADLMessage.SOH)
            {
                this.OutputData();
                this.MoveToCodeSeekState();
            }
            else
            {
                this.dataBuilder.Add(b);

                // For example, with a granularity of 50, the 50th buffered byte triggers the
                // flush.
                if (this.dataBuilder.Length >= this.dataGranularity)
                {
                    this.OutputData();
                    // Listeners receive the builder object itself, so a new builder is created
                    // here rather than clearing the one they hold.
                    this.MoveToDataState();
                }
            }
        }

        void FeedCodeSeek(byte b)
        {
            if (!PCADLCode.ValidateResponseCode(b))
            {
                // An unrecognised code means SOH did not start a frame, so both bytes are put back
                // into plain data.
                this.RestartDataState(PCADLMessage.SOH, b);
            }
            else
            {
                // The data before SOH has already been flushed, so only a leftover empty run is
                // cleared here.
                this.dataBuilder.Reset();
                this.message = new PCADLMessage(b);

                if (b == 0) // ACK
                {
                    this.MoveToPayloadSizeSeekState();
                }
                else
                {
                    int payloadSize = -1;
                    // A channel-table response's size depends on which request it answers. The
                    // pending command is found in the queue by the SOH-plus-code key. If none
                    // matches, the size stays -1 and the bytes go back to plain data.
                    if (b == PCADLCode.Response(CommandCode.CHANNELTABLE))
                    {
                        // SPECIAL CASE!!!!
                        // PCADL does not make a chalk vs cheese distinction when sending back a table, e.g. if you ask 
                        //  for the RX table and ALSO for the TX table, you'll receive 2 identical results.
                        Bytes key = new Bytes();
                        key.Add(PCADLMessage.SOH);
                        key.Add(b);

                        object cmd = this.commandQueue.CheckResponse(key);
                        if (cmd != null)
                        {
                            PCADLCommand pcad = cmd as PCADLCommand;
                            if (pcad != null)
                            {
                                payloadSize = PCADLCode.PayloadSize(b, pcad.SubCommand);
                                // Also delete the message in the queue because we have the answer we need
                                pcad.SetCanDeleteWhenMatched(true);
                            }
                        }
                    }
                    else
                    {
                        payloadSize = PCADLCode.PayloadSize(b);
                    }

                    // A negative size means the code has no known payload length for this context.
                    if (payloadSize < 0)
                    {
                        this.RestartDataState(PCADLMessage.SOH, b);
                    }
                    else
                    {
                        this.MoveToChecksumSeekState(payloadSize);
                    }
                }
            }
        }

        void FeedChecksumSeek(byte b)
        {
            this.message.AddBytes(new byte[] { b });

            // A payload size of N consumes N+1 bytes here: N decrement the counter, and the next
            // one completes the frame. For example, with N = 2, the third byte outputs the
            // message.
            if (this.payloadBytesRemaining > 0)
            {
                this.payloadBytesRemaining--;
            }
            else
            {
                this.OutputMessage();
                this.MoveToDataState();
            }
        }

        void FeedPayloadSizeSeek(byte b)
        {
            this.message.AddBytes(new byte[] { b });

            // MoveToPayloadSizeSeekState sets the counter to 3, so the size is decoded, from
            // offset 1 of the message built so far, only after the third byte.
            this.payloadBytesRemaining--;
            if (this.payloadBytesRemaining > 0)
            {
                return;
            }

            short payloadSize = this.message.DecodeShort(1);

            // An oversized length makes the frame implausible, so every byte gathered for it is
            // handed back to the data stream.
            if (payloadSize > PCADLCode.MaxDataPacketPayload)
            {
                this.RestartDataState(this.message.Content.Data);
            }
            else
            {
                this.MoveToChecksumSeekState(payloadSize);
            }
        }
        #endregion

        #region State moving
        void MoveToDataState()
        {
            this.state = State.Data;
            this.dataBuilder = new Bytes();
        }

        void RestartDataState(params byte[] initial)
        {
            this.MoveToDataState();
            this.dataBuilder.Add(initial);
        }

        void MoveToCodeSeekState()
        {
            this.state = State.CodeSeek;
        }

        void MoveToPayloadSizeSeekState()
        {
            this.state = State.PayloadSizeSeek;
            // Three bytes are read before the length is decoded.
            this.payloadBytesRemaining = 3;
        }

        void MoveToChecksumSeekState(int payloadSize)
        {
            this.state = State.ChecksumSeek;
            this.payloadBytesRemaining = payloadSize;
        }
        #endregion

        #region Outgoing comms abstraction
        void OutputData()
        {
            PCADLDataHandler handler = this.PCADLDataReceived;
            // Empty runs, such as an SOH that immediately follows a flush, are not reported.
            if ((handler != null) && (this.dataBuilder.Length > 0))
            {
                handler(this.dataBuilder);
            }
        }

        void OutputMessage()
        {
            MessageHandler handler = this.OnMessage;

            if (handler != null)
            {
                // Validation runs only when someone listens; with no listener the message is
                // dropped unchecked. A frame whose checksum fails is dropped.
                this.message.Validate();
                if (this.message.IsValid)
                {
                    handler(this.message);
                }
            }
        }
        #endregion
    }
}
