#region Using

using System;
using System.IO;

#endregion

namespace IXMETRA.IO
{
    /// <summary>
    /// Implements a CRC-16 algorithm, as used by XModem.
    /// </summary>
    public class CRC
    {

        #region Builtins

        /// <summary>
        /// An object to bit-reverse the bytes values.
        /// </summary>
        public class Reverser
        {
            /// <summary>
            /// Lookup table giving each byte value with its bit order reversed.
            /// </summary>
            byte[] reverse;
            public Reverser()
            {
                reverse = new byte[256];
                byte[] half = {
                    0x0,  0x8,  0x4,  0xC,  0x2,  0xA,  0x6,  0xE,  0x1,  0x9,  0x5,  0xD,  0x3,  0xB,  0x7,  0xF
                };
                for (int i = 0; i <= 255; i++) {
                    // Each nibble is reversed and the two are swapped. For example, 0x12
                    // (00010010) becomes 0x48 (01001000).
                    reverse[i] = (byte)((half[i & 0xF] << 4) | (half[i >> 4]));
                }
            }

            /// <summary>
            /// Reverse a byte value.
            /// </summary>
            public byte Byte(byte ch)
            {
                return reverse[ch];
            }

            /// <summary>
            /// Reverse a ushort value.
            /// </summary>
            public ushort Short(ushort sh)
            {
                // Swaps the two bytes and reverses each one, which reverses all 16 bits. For
                // example, 0x0001 becomes 0x8000.
                return (ushort)(reverse[CRC.hibyte(sh)] | reverse[CRC.lobyte(sh)] << 8);
            }

            public byte[] TheArray {
                get { return reverse; }
            }
        }

        /// <summary>
        /// An object representing a CRC polynomial function.
        /// </summary>
        public class Poly
        {
            ushort polynomial;
            ushort[] table;

            /// <summary>
            /// Initialises a new CRC polynomial value.
            /// </summary>
            public Poly(ushort _polynomial)
            {
                polynomial = _polynomial;
                // Create a table of results for each byte alone.
                table = new ushort[256];
                for (int i = 0; i <= 255; i++) {
                    // Entry i is the register after shifting byte i through eight MSB-first steps
                    // from a zero register. ForwardBody relies on this to process a whole byte per
                    // lookup.
                    table[i] = OneChar((ushort)(i << 8), 0x0);
                }
            }

            /// <summary>
            /// Calculate the effect of a particular byte.
            /// </summary>
            public ushort OneChar(ushort crc, byte onech)
            {
                // The byte enters the top of the register, and bits leave from bit 15. Each bit
                // that leaves set applies the polynomial.
                ushort temp = (ushort)(crc ^ (onech << 8));
                for (int i = 0; i < 8; i++) {
                    if ((temp & 0x8000) == 0x8000) {
                        temp = (ushort)((temp = (ushort)(temp << 1)) ^ polynomial);
                    }
                    else {
                        temp <<= 1;
                    }
                }
                return temp;
            }

            /// <summary>
            /// Calculate the interim results, given the current value.
            /// </summary>
            public ushort Forward(ushort crc, byte[] buffer)
            {
                // A length of -1 means from offset to the end of the buffer.
                return Forward(crc, buffer, 0, -1);
            }

            /// <summary>
            /// Calculate the interim value for a defined array, allowing reset.
            /// </summary>
            public ushort Reversed(ushort crc, byte[] buffer)
            {
                return Reversed(crc, buffer, 0, -1);
            }

            /// <summary>
            /// Calculate the interim results, given the current value.
            /// </summary>
            public ushort Forward(ushort crc, byte[] buffer, int offset, int length)
            {
                ushort calc = crc;
                calc = ForwardBody(calc, buffer, offset, length);
                return calc;
            }

            /// <summary>
            /// Calculate the interim value for a defined array, allowing reset.
            /// </summary>
            public ushort Reversed(ushort crc, byte[] buffer, int offset, int length)
            {
                // Reversed mode runs the forward table on a bit-reversed register and bit-reversed
                // input bytes, then reverses the result back. The caller passes and receives the
                // value in normal bit order.
                ushort calc = CRC.Reverse.Short(crc);
                calc = ReversedBody(calc, buffer, offset, length);
                return CRC.Reverse.Short(calc);
            }

            /// <summary>
            /// Call the guts of the algorithm, using the lookup.
            /// </summary>
            public ushort ForwardBody(ushort calc, byte[] buffer)
            {
                return ForwardBody(calc, buffer, 0, -1);
            }

            /// <summary>
            /// Call the guts of the algorithm, using the lookup.
            /// </summary>
            public ushort ReversedBody(ushort calc, byte[] buffer)
            {
                return ReversedBody(calc, buffer, 0, -1);
            }

            /// <summary>
            /// Call the guts of the algorithm, using the lookup.
            /// </summary>
            public ushort ForwardBody(ushort calc, byte[] buffer, int offset, int length)
            {
                // A negative length means the rest of the buffer. With a null buffer and a
                // negative length the loop never runs and calc comes back unchanged.
                if (length < 0 && buffer != null) {
                    length = buffer.Length - offset;
                }
                int last = offset + length;
                for (int i = offset; i < last; i++) {
                    // Get the low byte of the calculation so far.
                    byte lowByte = (byte)(calc & 0x00FF);
                    // Get the high byte of the calculation so far.
                    byte highByte = (byte)(calc >> 8);
                    // Calculate the new CRC.
                    calc = (ushort)(table[(byte)(buffer[i] ^ highByte)] ^ (lowByte << 8));
                }
                // Each step is table[(calc >> 8) ^ byte] ^ (calc << 8).
                return calc;
            }

            /// <summary>
            /// Call the guts of the algorithm, using the lookup.
            /// </summary>
            public ushort ReversedBody(ushort calc, byte[] buffer, int offset, int length)
            {
                // Same step as ForwardBody, but each input byte is first bit-reversed through the
                // shared table.
                byte[] reverse = CRC.Reverse.TheArray;
                if (length < 0 && buffer != null) {
                    length = buffer.Length - offset;
                }
                int last = offset + length;
                for (int i = offset; i < last; i++) {
                    // Get the low byte of the calculation so far.
                    byte lowByte = (byte)(calc & 0x00FF);
                    // Get the high byte of the calculation so far.
                    byte highByte = (byte)(calc >> 8);
                    // Calculate the new CRC.
                    calc = (ushort)(table[(byte)(reverse[buffer[i]] ^ highByte)] ^ (lowByte << 8));
                }
                return calc;
            }
        } // Poly

        /// <summary>
        /// An object to hold an intermediate calculation.
        /// </summary>
        public class Calc
        {
            CRC crc;
            ushort calc;

            /// <summary>
            /// Create, initialising to the CRC initial valuue.
            /// </summary>
            public Calc(CRC _crc)
            {
                crc = _crc;
                // A new calculation starts from the CRC's initial value, for example 0xFFFF for
                // X25.
                calc = crc.GetInitValue();
            }

            /// <summary>
            /// Create, checksumming simple bytes array, if passed.
            /// </summary>
            public Calc(CRC _crc, Bytes bytes)
            {
                crc = _crc;
                // Set restarts from the initial value, so this constructor does not need to assign
                // calc first.
                Set(bytes, 0, -1);
            }

            /// <summary>
            /// Create, checksumming portion of simple bytes array, if passed.
            /// </summary>
            public Calc(CRC _crc, Bytes bytes, int start, int end)
            {
                crc = _crc;
                Set(bytes, start, end);
            }

            #region Methods

            /// <summary>
            /// Restart the calculation from initial values.
            /// </summary>
            public void ReStart()
            {
                calc = crc.GetInitValue();
            }

            /// <summary>
            /// Add the supplied byte, NOT caring if this is the only one.
            /// </summary>
            public void Add(byte ch)
            {
                byte[] buf = new byte[1];
                buf[0] = ch;
                // The byte is wrapped in a one-element array so that it goes through the same path
                // as buffers.
                Add(buf, 0, 1);
            }

            /// <summary>
            /// Add a simple bytes array, NOT caring if this is the only ones.
            /// </summary>
            public void Add(Bytes bytes)
            {
                Add(bytes.Data, 0, bytes.Length);
            }

            /// <summary>
            /// Add a bytes array, NOT caring if this is the only ones.
            /// </summary>
            public void Add(byte[] data)
            {
                Add(data, 0, -1);
            }

            /// <summary>
            /// Add part of a bytes array, NOT caring if this is the only ones.
            /// </summary>
            public void Add(byte[] data, int offset, int length)
            {
                Poly poly = crc.GetPolynomial();
                // The register is kept in the bit order of the chosen mode until GetResult
                // converts it.
                if (crc.IsReverse()) {
                    calc = poly.ReversedBody(calc, data, offset, length);
                }
                else {
                    calc = poly.ForwardBody(calc, data, offset, length);
                }
            }

            /// <summary>
            /// Start a new calculation (dropping any accumulated check value) and set some checked bytes.
            /// </summary>
            public void Set(Bytes bytes)
            {
                Set(bytes, 0, -1);
            }

            /// <summary>
            /// Start a new calculation (dropping any accumulated check value) and set some checked bytes.
            /// </summary>
            public void Set(Bytes bytes, int start, int end)
            {
                // end is exclusive and a negative value means the end of the data. When end <=
                // start the result is just the initial value.
                if (end < 0) {
                    end = bytes.Length;
                }
                ReStart();
                if (end > start) {
                    Add(bytes.Data, start, end - start);
                }
            }

            /// <summary>
            /// Get the result, as a short, bit reversing if appropriate.
            /// </summary>
            public ushort GetResult()
            {
                if (!crc.IsReverse()) {
                    return calc;
                }
                // A reversed register is turned back into normal bit order before it is returned.
                return CRC.Reverse.Short(calc);
            }
            #endregion
        } // Calc

        #endregion


        #region Outils

        public static byte lobyte(ushort x)
        {
            return (byte)(x & 0x00FF);
        }

        public static byte hibyte(ushort x)
        {
            return (byte)((x & 0xFF00) >> 8);
        }

        #endregion

        #region Builtins

        // Some builtin CRC calculators.
        static Reverser theReverse = new Reverser();
        /// <summary>
        /// theReverse and CCITT must be declared before the CRC instances below. Their constructors
        /// run CalcChecker, which needs both, and static fields initialise in textual order.
        /// </summary>
        static public Reverser Reverse
        {
            get { return theReverse; }
        }
        static public Poly CCITT = new Poly(0x1021);
        static public Poly CRC16 = new Poly(0x8005);
        /// <summary>
        /// The arguments are polynomial, bit-reverse, initial value and complement-on-append.
        /// </summary>
        static public CRC XModem = new CRC(CCITT, false, 0x0000, false);
        static public CRC X25 = new CRC(CCITT, true, 0xFFFF, true);
        static public CRC X25Zero = new CRC(CCITT, true, 0xFFFF, false);
        static public CRC StdCCITT = new CRC(CCITT, true, 0x0000, false);
        static public CRC RevCCITT = new CRC(CCITT, true, 0x0000, true);
        static public CRC StdCCITTNonReverse = new CRC(CCITT, false, 0x0000, false);

        #endregion

        #region Members

        // Poly to use.
        Poly poly;

        // Bit reverse for transmission.
        bool isReverse;

        // Initial value.
        ushort init;

        // Complement before transmission.
        bool isComplement;
        /// <summary>
        /// The value Calculate gives over a message that has its own appended CRC. Assert compares
        /// against it.
        /// </summary>
        ushort checker;

        #endregion

        #region Construction
        /// <summary>
        /// Create a new CRC calculator with specified parameter values.
        /// </summary>
        public CRC(Poly _poly, bool _isReverse, ushort _init, bool _isComplement)
        {
            poly = _poly;
            isReverse = _isReverse;
            init = _init;
            isComplement = _isComplement;
            // This must run last, because CalcChecker uses every field set above.
            CalcChecker();
        }

        #endregion

        #region Accessing

        /// <summary>
        /// Get the polynomial associated with this calculation.
        /// </summary>
        public Poly GetPolynomial()
        {
            return poly;
        }

        /// <summary>
        /// Get the initial calculation for this CRC calculator.
        /// </summary>
        public ushort GetInitValue()
        {
            return init;
        }

        /// <summary>
        /// Get the checker.
        /// </summary>
        public ushort GetChecker()
        {
            return checker;
        }


        /// <summary>
        /// Determines whether the bytes are reversed for transmission.
        /// </summary>
        public bool IsReverse()
        {
            return isReverse;
        }

        /// <summary>
        /// Determines whether the checksum is complemented before transmission.
        /// </summary>
        public bool IsComplement()
        {
            return isComplement;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Calculate the result for a simple bytes array.
        /// </summary>
        public ushort Calculate(Bytes bytes)
        {
            return Calculate(bytes, 0, -1);
        }
        public ushort Calculate(Bytes bytes, int start, int end)
        {
            Calc calc = new Calc(this, bytes, start, end);
            return calc.GetResult();
        }

        /// <summary>
        /// Calculate for an entire file.
        /// </summary>
        public ushort CalculateForFile(string path)
        {
            int length;
            return CalculateForFile(path, out length);
        }
        public ushort CalculateForFile(string path, out int length)
        {
            if (!File.Exists(path)) {
                // A missing file is reported as ArgumentException, not FileNotFoundException.
                throw new ArgumentException("Unable to open file " + path);
            }
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                // The file is read whole into memory, and its length is cast to int.
                int size = (int)stream.Length;
                byte[] buffer = new byte[size];
                stream.Read(buffer, 0, size);
                length = size;
                Bytes bytes = new Bytes(buffer);
                return Calculate(bytes);
            }
        }

        /// <summary>
        /// Calculate for a string, which might be, for instance for XML.
        /// Note that the .NET string encoding does not match that of XML,
        /// and that to generate the same calculation, the bytes must match
        /// what is is in the file.
        /// </summary>
        public ushort CalculateForString(string text)
        {
            Bytes bytes = new Bytes(text);
            return Calculate(bytes);

        }


        /// <summary>
        /// Append the checksum to a simple Byte array.
        /// </summary>
        public void AppendTo(ushort checksum, Bytes bytes)
        {
            if (isComplement) {
                // Complementing only affects the transmitted bytes. The checker accounts for it
                // because it is built through this method.
                checksum = (ushort)~checksum;
            }
            byte high = hibyte(checksum);
            byte low = lobyte(checksum);
            // Reversed CRCs are sent low byte first, and forward CRCs high byte first.
            if (isReverse) {
                bytes.Add(low);
                bytes.Add(high);
            }
            else {
                bytes.Add(high);
                bytes.Add(low);
            }
        }

        /// <summary>
        /// Append the calculated check ring to a simple bytes array.
        /// </summary>
        public void CalcAndAppendTo(Bytes bytes)
        {
            CalcAndAppendTo(bytes, 0, -1);
        }
        public void CalcAndAppendTo(Bytes bytes, int start, int end)
        {
            Calc calc = new Calc(this, bytes, start, end);
            // The CRC is appended at the end of bytes whatever end was given for the checked
            // range.
            AppendTo(calc.GetResult(), bytes);
        }

        /// <summary>
        /// Determine whether a simple bytes array has calculates to give
        /// the CRC "checker" value.
        /// </summary>
        public bool Assert(Bytes bytes)
        {
            return Assert(bytes, 0, -1);
        }
        public bool Assert(Bytes bytes, int start, int end)
        {
            // The range should include the appended CRC bytes. A correct message then reduces to
            // the checker value.
            return Calculate(bytes, start, end) == checker;
        }
        #endregion

        #region Services

        /// <summary>
        /// Calculate the checker.
        /// </summary>
        void CalcChecker()
        {
            Bytes bytes = new Bytes();
            // Build up the bytes necessary for the checker.
            AppendTo(new Calc(this).GetResult(), bytes);
            // Assert the data.
            checker = Calculate(bytes);
        }
        #endregion
    }
}
