/*
 * Contract exposing a single read-only type string to implementers.
 */
using System;

namespace Lorlerix.Device.TTP
{
    public interface ITTPInfo
    {
        String TheType { get; }
    }
}
