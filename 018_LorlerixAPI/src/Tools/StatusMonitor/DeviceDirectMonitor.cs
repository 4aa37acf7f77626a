/*
 * Marks input as arrived whenever the attached IDeviceDirect raises MessageReceived with a
 * non-null message; timing and the status judgement come from TimedEventMonitor.
 */
using System.Diagnostics;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class DeviceDirectMonitor : TimedEventMonitor
    {
        private IDeviceDirect device;

        public DeviceDirectMonitor()
        {
            StatusName = "DeviceDirect monitor";
        }

        public DeviceDirectMonitor( IDeviceDirect device ) :
            this()
        {
            Device = device;
        }

        public override void Stop()
        {
            base.Stop();
            // Detaches from the device once the base has stopped.
            Device = null;
        }

        public IDeviceDirect Device
        {
            get
            {
                return device;
            }
            set
            {
                // Unhooks the previous device before hooking the new one, so reassignment never
                // leaves two subscriptions; assigning null just detaches.
                if ( device != null )
                {
                    device.MessageReceived -= OnMessageReceived;
                }
                device = value;
                if ( device != null )
                {
                    device.MessageReceived += OnMessageReceived;
                }
            }
        }

        private void OnMessageReceived( IMessage message )
        {
            if ( message != null )
            {
                NewInputArrived();
            }
        }

        /// <summary>
        /// Calls to this are compiled only when STATUS_DEBUG is defined.
        /// </summary>
        [ Conditional( "STATUS_DEBUG" )]
        private void DumpMessage( IMessage input )
        {
            string output = StatusName + ": " + 
                input.Content.DirectString();
        }
    }
}
