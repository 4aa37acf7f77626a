/*
 * Receiver UTC time and satellite constellation, each with a change event.
 */
using System;
using IXMETRA;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public interface IReceiverStatus
    {
        DateTime UTCTime { get; }
        event EventHandler UTCTimeChanged;

        IConstellation Constellation { get; }
        event EventHandler ConstellationChanged;
    }
    
}
