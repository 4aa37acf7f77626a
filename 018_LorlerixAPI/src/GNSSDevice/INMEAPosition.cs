/*
 * Exposes a position together with an event for its changes.
 */
using System;

namespace Lorlerix.API.GNSSDevice
{
    public interface INMEAPosition
    {
        IPosition Position { get; }
        event EventHandler PositionChanged;
    }
}
