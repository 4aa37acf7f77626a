using System;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.Device.SolviTix
{
    /// <summary>
    /// Manage the access codes
    /// </summary>
    public class AccessCodeManager
    {
        /// <summary>
        /// Fired when a C2 acknowledgement is received
        /// </summary>
        public event DataUpdateHandler C2Updated;

        /// <summary>
        /// Fired when a C3 acknowledgement is received
        /// </summary>
        public event DataUpdateHandler C3Updated;

        /// <summary>
        /// The codes are kept so C2 and C3 can return the last values passed to UpdateCodes, even
        /// before the device acknowledges them.
        /// </summary>
        IDeviceDirect device;
        string c2;
        string c3;
        CommandQueue queue;
        CommandScript script;

        /// <summary>
        /// Creates a new instance for the given device
        /// </summary>
        /// <param name="device">The device</param>
        public AccessCodeManager(IDeviceDirect device)
        {
            this.device = device;

            // This manager owns its own queue with a three-second resend, so code updates are not
            // held behind the controller's commands.
            queue = new CommandQueue(new DeviceCommandSender(device.SendMessage), TimeSpan.FromSeconds(3));
            queue.Start();
        }

        /// <summary>
        /// The currently-configured C2 code
        /// </summary>
        public string C2
        {
            get { return c2; }
        }

        /// <summary>
        /// The currently-configured C3 code
        /// </summary>
        public string C3
        {
            get { return c3; }
        }

        /// <summary>
        /// Update the C2 and C3 codes on the device
        /// </summary>
        /// <param name="c2">The new C2 code</param>
        /// <param name="c3">The new C3 code</param>
        public void UpdateCodes(string c2, string c3)
        {
            this.c2 = c2;
            this.c3 = c3;

            // A fresh script replaces the previous one, so CanRemoveQuery always checks the most
            // recent batch of code updates.
            script = new CommandScript();

            // $PDAS,DGPS,CRYPT,0,C2,RID1,RID2,RID3,RID4,RID5*CS<CR><LF>
            string message = "$PDAS,DGPS,CRYPT,,1,,," + c2;
            message += NMEAChecksum.GetChecksum(message);
            StdDeviceCommand command = new StdDeviceCommand(message + "\r\n", CanRemoveC2);
            script.AddCommand(command);

            // $PDAS,DGPS,CRYPT,1,RID1,RID2,RID3,RID4,RID5,C3*CS<CR><LF>
            message = "$PDAS,DGPS,CRYPT,1,,,," + c3;
            message += NMEAChecksum.GetChecksum(message);
            command = new StdDeviceCommand(message + "\r\n", CanRemoveC3);
            script.AddCommand(command);

            // $PDAS,DGPS,CRYPT,2,RID1,RID2,RID3,RID4,RID5,C3*CS<CR><LF>
            message = "$PDAS,DGPS,CRYPT,2,,,," + c3;
            message += NMEAChecksum.GetChecksum(message);
            command = new StdDeviceCommand(message + "\r\n", CanRemoveC3);
            script.AddCommand(command);

            // $PDAS,DGPS,CRYPT,1,1
            message = "$PDAS,DGPS,CRYPT,1,1";
            message += NMEAChecksum.GetChecksum(message);
            command = new StdDeviceCommand(message + "\r\n");
            script.AddCommand(new CountedCommand(command, 1));

            // $PDAS,DGPS,CRYPT,2,1
            message = "$PDAS,DGPS,CRYPT,2,1";
            message += NMEAChecksum.GetChecksum(message);
            command = new StdDeviceCommand(message + "\r\n");
            script.AddCommand(new CountedCommand(command, 1));

            queue.AddCommand(script);
            // The CRYPT status query stays queued until every command in the script has been
            // removed, so it reads back the codes only after they are applied.
            queue.AddCommand(new StdDeviceCommand("$PDAS,DGPS,CRYPT\r\n", CanRemoveQuery));
        }

        bool CanRemoveC2()
        {
            if (C2Updated != null)
                C2Updated();

            return true;
        }

        bool CanRemoveC3()
        {
            if (C3Updated != null)
                C3Updated();

            return true;
        }

        bool CanRemoveQuery()
        {
            // Zero means every command in the current script has completed.
            return script.Count == 0;
        }
    }
}
