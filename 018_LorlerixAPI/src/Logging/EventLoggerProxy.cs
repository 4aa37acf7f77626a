/*
 * Forwards event reports to a remote event logger over a telegram connection filtered by headers
 * 44 and 23, and turns the telegrams it receives back into EventReceived calls. Reports added
 * while the link is down are held in Buffer. When a history telegram arrives, its events are
 * raised first and the buffer is then flushed through AddEvent. Incoming new events must pass the
 * AcceptedTypes mask before they are raised. With historyRequired, a 20-second repeating timer and
 * each reconnect ask for history until a history telegram has been decoded.
 */
using System;
using System.IO;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging {
    public class EventLoggerProxy {
        public event EventReportHandler EventReceived;

        public const int Header1 = 44;
        public const int Header2 = 23;

        TelegramDevice device;
        TelegramFilter filter;

        EventHistory buffer;
        bool hasHistory;
        bool historyRequired;

        /// <summary>
        /// Needs a non-null Timer.Current when historyRequired is true, because the repeat is
        /// registered on it.
        /// </summary>
        public EventLoggerProxy(bool historyRequired) {
            filter = new TelegramFilter(Header1, Header2);
            buffer = new EventHistory();
            AcceptedTypes = AcceptedTypeMask.All;
            this.historyRequired = historyRequired;
            
            if (historyRequired) {
                Timer.Current.AddRepeat(20 * IXMETRA.Time.MS_SECOND, RequestHistory);
            }
        }

        public AcceptedTypeMask AcceptedTypes { get; set; }
        
        /// <summary>
        /// Builds a client socket to host and port, drives it from the current timer's cycle, and
        /// wraps it in a telegram device that becomes the active one.
        /// </summary>
        public void SetToDefault(string host, int port) {
            IXMETRA.IO.CheckedClientSocketDevice socket = new IXMETRA.IO.CheckedClientSocketDevice(host, port);
            IXMETRA.Timer.Current.AddCycle(IXMETRA.Action.CreateHandler(socket.Cycle));

            device = new TelegramDevice();
            device.Device = socket;
            SetDevice(device);
        }

        public TelegramDevice Device {
            get { return device; }
            set { SetDevice(value); }
        }

        /// <summary>
        /// Unsubscribes from the old device before switching, so telegrams and open/close changes
        /// are handled only for the current one. A new device must already have its Device set,
        /// because that device's IsOpenChanged is hooked here.
        /// </summary>
        void SetDevice(TelegramDevice theDevice) {
            if (device != null) {
                device.TelegramReceived -= TelegramReceived;
                device.Device.IsOpenChanged -= DeviceOpenChanged;
            }

            device = theDevice;
            
            if (device != null) {
                device.TelegramReceived += TelegramReceived;
                device.Device.IsOpenChanged += DeviceOpenChanged;
            }
        }

        /// <summary>
        /// On loss, the history flag is cleared so the timer asks again, and a warning goes through
        /// AddEvent, which buffers it because the link is down. On reconnect, history is requested
        /// at once when it is required.
        /// </summary>
        void DeviceOpenChanged(object sender, EventArgs args) {
            bool isOpen = device != null && device.Device.IsOpen;
            if (!isOpen) {
                hasHistory = false;
                IEventReport er = new EventReport("Event Logger Connection Lost", EventType.Warning);
                AddEvent(er);
            } else {
                if (historyRequired) RequestHistory();
            }
        }

        /// <summary>
        /// Passes buffered reports to AddEvent from the last index to the first, then clears the
        /// buffer.
        /// </summary>
        void EmptyBuffer() {
            int bufferCount = buffer.Count;
            for (int i = bufferCount - 1; i >= 0; i--) {
                AddEvent(buffer[i]);
            }
            buffer.Reset();
        }

        void TelegramReceived(Telegram telegram) {
            if (!filter.Matches(telegram)) return;

            // The message type is taken from the header's three field; request-history, keep-alive
            // and unknown types are ignored here.
            EventLoggerMessageType messageType = (EventLoggerMessageType)telegram.Head.three;
            switch (messageType) {
            	case EventLoggerMessageType.NewEvent: 
            		DecodeReport(telegram);
	                break;
            	case EventLoggerMessageType.History:
	                DecodeHistory(telegram);
	                break;
            	case EventLoggerMessageType.RequestHistory:
                case EventLoggerMessageType.KeepAlive:
	            default:
	                break;
            }
        }

        /// <summary>
        /// Remote history is raised locally as received events, then the local backlog is flushed. hasHistory
        /// becomes true only after both steps succeed.
        /// </summary>
        bool DecodeHistory(Telegram telegram) {
            // Cleared first so that a failed or partial decode leaves history still to be
            // requested by the timer.
            hasHistory = false;
            try {
                EventHistory history = new EventHistory();
                if (!history.Decode(telegram.Body))
                    return false;

                int n = history.Count;
                for (int i = 0; i < n; i++) {
                    OnEventReceived(history[i]);
                }
                EmptyBuffer();
                
                hasHistory = true;
            }
            catch (Exception) {}
            return hasHistory;
        }

        /// <summary>
        /// Returns false only when the body does not decode or decoding throws; a report dropped by
        /// the mask still returns true. A type with no case in the switch is never accepted. With
        /// AcceptedTypes set to Warning|Error (129), an Alarm gives 129 &amp; 2 = 0 and is dropped.
        /// </summary>
        bool DecodeReport(Telegram telegram) {
            try {
                EventReport report = new EventReport();
                if (!report.Decode(telegram.Body))
                    return false;

                bool accepted = false;
                switch (report.Type) {
                    case EventType.Alarm:         accepted = (AcceptedTypes & AcceptedTypeMask.Alarm) == AcceptedTypeMask.Alarm; break;
                    case EventType.ConfigChange:  accepted = (AcceptedTypes & AcceptedTypeMask.ConfigChange) == AcceptedTypeMask.ConfigChange; break;
                    case EventType.Exception:     accepted = (AcceptedTypes & AcceptedTypeMask.Exception) == AcceptedTypeMask.Exception; break;
                    case EventType.Good:          accepted = (AcceptedTypes & AcceptedTypeMask.Good) == AcceptedTypeMask.Good; break;
                    case EventType.Information:   accepted = (AcceptedTypes & AcceptedTypeMask.Information) == AcceptedTypeMask.Information; break;
                    case EventType.Update:        accepted = (AcceptedTypes & AcceptedTypeMask.Update) == AcceptedTypeMask.Update; break;
                    case EventType.Warning:       accepted = (AcceptedTypes & AcceptedTypeMask.Warning) == AcceptedTypeMask.Warning; break;
                    case EventType.Error:         accepted = (AcceptedTypes & AcceptedTypeMask.Error) == AcceptedTypeMask.Error; break;
                }

                if (accepted)
                    OnEventReceived(report);

                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Timer callback that asks only while no history has been received.
        /// </summary>
        public void RequestHistory(object sender, EventArgs args) {
            if (hasHistory) return;
            RequestHistory();
        }

        public void RequestHistory() {
            if (device == null) return;

            Telegram tele = filter.Create((int)EventLoggerMessageType.RequestHistory);
            device.SendTelegram(tele);
        }

        /// <summary>
        /// Does nothing without a device. While disconnected the report is buffered for
        /// EmptyBuffer; otherwise it is sent as an add-event telegram.
        /// </summary>
        public void AddEvent(IEventReport report) {
            if (device == null) return;

            if (!IsConnected) {
                buffer.Add(report);
                return;
            }

            Telegram tele = filter.Create((int)EventLoggerMessageType.AddEvent);
            tele.SetBody(report);
            device.SendTelegram(tele);
        }

        public bool IsConnected {
            get { return device != null && device.Device.IsOpen; }
        }

        public EventHistory Buffer { get { return buffer; } }


        protected void OnEventReceived(IEventReport report) {
            if (EventReceived != null) {
                EventReceived(report);
            }
        }
                
        /// <summary>
        /// Mask for a program that forwards its events to the hub and takes every kind back.
        /// </summary>
        public const AcceptedTypeMask SendToHub = AcceptedTypeMask.All;

        [FlagsAttribute]
        public enum AcceptedTypeMask : int {
            Warning = 1,
            Alarm = 2,
            Good = 4,
            ConfigChange = 8,
            Update = 16,
            Information = 32,
            Exception = 64,
            Error = 128,
            Warnings = Warning,
            Errors = Error,
            Alarms = Alarm,
            Events = Information | Good | Update | ConfigChange,
            ErrorReport = Error | Exception,
            InfoReport = Information,
            Trace = Information,
            CommsStatus = Warning | Good,
            ConfigurationChange = ConfigChange,
            Mask_Info = Information,
            Mask_Comms = CommsStatus,
            All = 255
        }
    }
}
