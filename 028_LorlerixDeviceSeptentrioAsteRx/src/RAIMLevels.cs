using IXMETRA;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// High level struct holding the probability of false alarm, misdetection and reliability
    /// Referring to the math library
    /// </summary>
    public class RAIMLevels
    {
        public RAIMLevels()
        {
            pfa = 0;
            pmd = 0;
            reliability = 0;
        }

        public RAIMLevels(int _pfa, int _pmd, int _reliability)
        {
            Set(_pfa, _pmd, _reliability);
        }

        public void Set(int _pfa, int _pmd, int _reliability)
        {
            pfa = _pfa;
            pmd = _pmd;
            reliability = _reliability;
        }

        private int pfa;
        public int Pfa { get { return pfa; } }

        private int pmd;
        public int Pmd  { get { return pmd; } }

        private int reliability;
        public int Reliability { get { return reliability; } }

    }
}
