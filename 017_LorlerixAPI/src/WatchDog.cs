/*
 * Watchdog state for a device link: connection state, a numeric status with code strings, events
 * for each change and each update, and time since the last update.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public interface IWatchDog
    {
        WatchDogLink Link { get; }
        event EventHandler LinkChanged;
        string[] StatusCodes { get; }
        ushort Status { get; }
        event EventHandler StatusChanged;
        event EventHandler StatusUpdated;
        TimeSpan TimeSinceUpdate { get; }
    }

    public enum WatchDogLink { Direct, NotConnected, Connected, LinkFailed }

    public enum RemoteWatchDogMessageType { InitRequest, Init, Status }
}
