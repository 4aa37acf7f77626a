/*
 * Pairs a solution type with an index, both settable after construction.
 */
namespace Lorlerix.Device.LD6
{
    public class SolutionDevice
    {
        public SolutionDevice(SolutionType type, int index)
        {
            this.SolutionType = type;
            this.SolutionIndex = index;
        }
        public SolutionType SolutionType { get; set; }
        public int SolutionIndex { get; set; }
    }
}
