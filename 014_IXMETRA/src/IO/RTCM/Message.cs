/*
 * Defines a bit map of satellite or signal flags, read by index in one of three layouts chosen by
 * the constructor. The layouts are a 35-bit form, with three low bits in a byte and 32 bits in a
 * uint, a plain 32-bit form, and a form limited to a given bit count. It also defines
 * PartialClock, a small id-and-clock pair.
 */
namespace IXMETRA.IO.RTCM
{
    public class IDBitMap
    {
        /// <summary>
        /// Main bit store, used in every layout.
        /// </summary>
        private uint upper;
        /// <summary>
        /// Only its three lowest bits are read, and only when hasLower is set.
        /// </summary>
        private byte lower;
        private bool hasLower;
        
        /// <summary>
        /// When set, only the lowest nmrBits bits of upper are meaningful.
        /// </summary>
        private bool limitBits;
        private int nmrBits;

        /// <summary>
        /// hasLower keeps its default of false here, so this map uses the 32-bit layout.
        /// </summary>
        public IDBitMap()
        {
            limitBits = false;
            upper = 0;
            lower = 0;
        }
        public IDBitMap(uint _upper, byte _lower)
        {
            limitBits = false;
            hasLower = true;
            upper = _upper;
            lower = _lower;
        }
        public IDBitMap(uint _upper, uint _middle, byte _lower)
        {
            limitBits = false;
            hasLower = true;
            // _middle is ORed into the low 16 bits; bits of _upper above bit 15 shift out of the
            // 32-bit value.
            upper = (_upper << 16) | _middle;
            lower = _lower;
        }
        public IDBitMap(uint _upperOnly)
        {
            limitBits = false;
            hasLower = false;
            upper = _upperOnly;
            lower = 0;
        }
        public IDBitMap(uint _upperOnly, int nmrBits)
        {
            limitBits = true;
            this.nmrBits = nmrBits;
            hasLower = false;
            upper = _upperOnly;
            lower = 0;
        }

        /// <summary>
        /// 35 bits for the split layout, nmrBits when limited, otherwise 32.
        /// </summary>
        public int CalcNmrBits()
        {
            int nmr = 35;
            if (limitBits)
                nmr = nmrBits;
            else if (hasLower == false)
                nmr = 32;
            return (nmr);
        }

        /// <summary>
        /// Indexes outside the layout return false. In the limited and 32-bit layouts, index 0 is
        /// the highest used bit. In the split layout, indexes 0–2 are bits 0–2 of lower and index 3
        /// onward is bit 0 upward of upper.
        /// </summary>
        public bool GetFlag(int index)
        {
            int nmr = 34;
            if (limitBits)
                nmr = nmrBits - 1;
            else if (hasLower == false)
                nmr = 31;
            if (index < 0)
                return (false);
            if (index > nmr)
                return (false);

            int i;
            uint k;
            if (limitBits)
            {
                i = index;
                // Example: with nmrBits 8 and upper 0x81, indexes 0 and 7 map to bits 7 and 0, and
                // both are set.
                k = (uint)1 << (nmrBits - 1 - i);
                return ((upper & k) == k);
            }
            if (hasLower == false)
            {
                i = index;
                k = (uint)1 << (31 - i);
                return ((upper & k) == k);
            }
            if (index < 3)
            {
                i = index;
                k = (uint)1 << i;
                return ((lower & k) == k);
            }
            i = index - 3;
            k = (uint)1 << i;
            return ((upper & k) == k);
        }

        /// <summary>
        /// Builds one '0' or '1' per index in GetFlag order; the 8-bit example above prints
        /// "10000001".
        /// </summary>
        public string Print()
        {
            string s = "";
            int nmr = CalcNmrBits();
            for (int i = 0; i < nmr; i++)
            {
                int b = GetFlag(i) ? 1 : 0;
                s += string.Format("{0}", b);
            }
            return (s);
        }

        public int CalcNmrSet()
        {
            int nmr = 0;
            int nmrBits = CalcNmrBits();
            for (int i = 0; i < nmrBits; i++)
            {
                if (GetFlag(i))
                    nmr++;
            }
            return (nmr);
        }

        public override string ToString()
        {
            return (Print());
        }
    }
    
    /// <summary>
    /// Pairs a fixed id with a clock value that can be changed later.
    /// </summary>
    public class PartialClock
    {
        private int id;
        private int clock;

        public PartialClock(int _id, int _clock)
        {
            id = _id;
            clock = _clock;
        }
        public int ID
        {
            get { return (id); }
        }

        public int Clock
        {
            get { return (clock); }
            set { clock = value; }
        }
    }
}
