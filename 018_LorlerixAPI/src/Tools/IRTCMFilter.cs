/*
 * Decides for each RTCM message whether it is accepted, returning true or false.
 */
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    public interface IRTCMFilter
    {
        bool AcceptMessage(Message message);
    }
}
