/*
 * Enumerates solution kinds: none, RTCM input, and output.
 */
namespace Lorlerix.Device.LD6
{
    public enum SolutionType
    {
        NONE,
        RTCM_IN,
        OUT,
    }
}
