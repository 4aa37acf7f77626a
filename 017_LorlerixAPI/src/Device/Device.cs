/*
 * Describes a device command: Send hands its message to a DeviceCommandSender, Matches tests
 * response bytes against it, and flags report completion, expiry, cancellation and removal.
 * BaudRate values equal the bits per second, with 0 for unknown.
 */
using System;
using IXMETRA.IO;
using IXMETRA;


namespace Lorlerix.API.Device
{
    public delegate void DeviceCommandSender(IMessage message);

    public interface IDeviceCommand
    {
        void Send(DeviceCommandSender receiver);
        void Restart();
        IMessage CommandMessage { get; }
        TimeSpan CurrentAge { get; }
        IDeviceCommand Matches(Bytes responseMessage);
        bool CompletionCriteriaMet { get; }
        bool CanDeleteWhenMatched { get; }
        bool HasExpired { get; }
        bool IsCancelled { get; }
    }

    public enum BaudRate {
        bUnknown = 0,
        b1200 = 1200,
        b2400 = 2400,
        b4800 = 4800,
        b9600 = 9600,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200,
        b230400 = 230400,
        b460800 = 460800
    }
  
}
