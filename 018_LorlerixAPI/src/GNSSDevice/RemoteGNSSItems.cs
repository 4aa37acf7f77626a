using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Telegram headers shared by GNSSDeviceStub and GNSSDeviceProxy: first part 66, second part
    /// one letter per subject. PPS parameters (66, 'S'), direct device access (66, 'D') and the
    /// watchdog (66, 51) use their own stubs and proxies on the same link.
    /// </summary>
    internal static class RemoteGNSS
    {
        public const int OneID = 66;
        public const int ControlID = 'C';
        public const int PortsID = 'P';
        public const int ObsControlID = 'O';
        public const int ParserID = 'R';
        public const int ModuleID = 'M';
        public const int ObservationID = 'G';

        public const int RequestInterval = 2000;
    }

    /// <summary>
    /// Third header part of the observation telegrams.
    /// </summary>
    internal enum RemoteObservationMessageType
    {
        Request,
        Position,
        Almanac,
        GPSEphemeris,
        GlonassEphemeris,
        Meas,
    }

    /// <summary>
    /// One control setting as carried between stub and proxy: its change code (null for settings
    /// sent only with the whole set), its flat form, a setter that writes a value read from a
    /// telegram as if set by a user, and its change event.
    /// </summary>
    internal class RemoteControlItem
    {
        public ControlMessageType? Code;
        public IFlattenable Flat;
        public Func<BinaryReader, bool> SetFromOutside;
        public Action<EventHandler> AddValueChanged;
        public Action<EventHandler> RemoveValueChanged;
        public Action<EventHandler> AddChangedFromOutside;

        public static RemoteControlItem Make<T>(IDataItemConfig<T> item, ControlMessageType? code)
        {
            RemoteControlItem result = new RemoteControlItem();
            result.Code = code;
            result.Flat = item;
            result.SetFromOutside = reader =>
            {
                DataItem<T> read = new DataItem<T>(item.Value);
                if (!read.ReadFrom(reader))
                    return false;
                item.Value = read.Value;
                return true;
            };
            result.AddValueChanged = h => item.ValueChanged += h;
            result.RemoveValueChanged = h => item.ValueChanged -= h;
            DataItem<T> local = item as DataItem<T>;
            result.AddChangedFromOutside = h => { if (local != null) local.ChangedFromOutside += h; };
            return result;
        }

        /// <summary>
        /// The settings of a receiver control in the order both ends use.
        /// </summary>
        public static List<RemoteControlItem> ListOf(IControl control)
        {
            return new List<RemoteControlItem>
            {
                Make(control.PvtElevMask, ControlMessageType.PvtElevMaskChange),
                Make(control.TrackingElevMask, ControlMessageType.TrackingElevMaskChange),
                Make(control.DOPMask, ControlMessageType.DOPMaskChange),
                Make(control.SNRMask, ControlMessageType.SNRMaskChange),
                Make(control.Precision, ControlMessageType.NMEAPrecisionChange),
                Make(control.AccessCode, ControlMessageType.AccessCodeChange),
                Make(control.PPPType, ControlMessageType.PPPTypeChange),
                Make(control.PVTMode, ControlMessageType.PVTModeChange),
                Make(control.PSRElevMask, ControlMessageType.PSRElevMaskChange),
                Make(control.PPPElevMask, ControlMessageType.PPPElevMaskChange),
                Make(control.DQI, ControlMessageType.PPPDQIChange),
                Make(control.SBASMode, ControlMessageType.SBASModeChange),
                Make(control.NmeaMsg, ControlMessageType.NMEAMsgChange),
                Make(control.HeadOffset, ControlMessageType.HeadingOffsetChange),
                Make(control.RTKEnabled, null),
                Make(control.COM4BaudRate, ControlMessageType.COM4BaudRateChange),
                Make(control.COM1BaudRate, null),
                Make(control.COM2BaudRate, null),
                Make(control.Com2DataInOut, null),
                Make(control.RTCMv2Compatibility, null),
            };
        }
    }
}
