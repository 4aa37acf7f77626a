/*
 * Holds a GPS satellite PRN number limited to 1..32, with 0 meaning no valid PRN.
 */
namespace Lorlerix.Device.Topcon112T
{
    /// <summary>PRN code of GPS SV</summary>
    public class PRN
    {
        private const int Min = 1;
        private const int Max = 32;
        private sbyte prn;

        public PRN()
        {
            prn = 0;
        }

        public PRN(int _prn)
        {
            this.Set(_prn);
        }

        /// <summary>
        /// An input of 0 is stored as 32, and anything else outside 1..32 becomes 0. Example:
        /// Set(0) gives 32, Set(33) gives 0, Set(7) gives 7.
        /// </summary>
        public void Set(int _prn)
        {
            if (_prn == 0)
            {
                this.prn = Max;
            }
            else if (_prn < Min || _prn > Max)
            {
                this.prn = 0;
            }
            else
            {
                this.prn = (sbyte)_prn;
            }
        }

        public int NoPRN
        {
            get
            {
                return this.prn;
            }
        }
    }
}
