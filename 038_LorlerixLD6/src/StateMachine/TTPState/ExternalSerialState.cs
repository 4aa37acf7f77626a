/*
 * Walks the saved external serial rows by index. SendNext sends the current row and arms a
 * timeout, and either a matching TTP reply or the timeout moves the index on and calls SendNext
 * again. Rows whose settings fail to parse are logged and skipped without a send. When the index
 * passes the last row, which happens at once if the table is empty, the machine moves on to
 * AntennaBiasState.
 */
namespace Lorlerix.LD6.StateMachine.TTPState
{
    using System;
    using Lorlerix.API.Logging;
    using Lorlerix.API.Tools.StateMachine;
    using Lorlerix.Device.TTP;
    using Lorlerix.LD6.Infrastructure;
    using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;

    /// <summary>
    /// Restores the saved settings (rate, data bits, stop bits, parity) of each external serial
    /// port, one port at a time; each port gets 40 seconds to echo its settings back.
    /// </summary>
    public class ExternalSerialState : LD6State
    {
        private SerialExtDataTable config;

        private int currentRow;

        private ExternalSerialState()
            : base("External Serial")
        {
            thresholds = null;
        }

        public static ExternalSerialState Instance
        {
            get { return instance; }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // Takes a fresh snapshot and resets the index on each run, so a rerun starts again
            // from the first row.
            config = ConfigurationDB.CurrentSnapshot.getSerialExt();
            currentRow = 0;
            SendNext();
        }

        public override void OnTTPEvent(ITTPInfo info)
        {
            SerialExt reply = info as SerialExt;
            // Replies of any other type, and replies that arrive after the last row, are ignored.
            if (reply == null || currentRow >= config.Rows.Count)
            {
                return;
            }
            SerialExtRow row = (SerialExtRow)config.Rows[currentRow];
            // Only a reply naming the current row's port, compared without regard to case, moves
            // the index on. A reply for another port leaves the state waiting.
            if (string.Equals(reply.ComPort, row.PortNum, StringComparison.OrdinalIgnoreCase))
            {
                currentRow++;
                SendNext();
            }
        }

        protected override void TimedOut(object sender, EventArgs args)
        {
            SerialExtRow row = (SerialExtRow)config.Rows[currentRow];
            string msg = "Failed to restore external settings for " + row.PortNum;
            ld6.ReportDetail(msg);
            ld6.Log(this, msg, EventType.HWFault);
            currentRow++;
            SendNext();
        }

        private void SendNext()
        {
            while (currentRow < config.Rows.Count)
            {
                SerialExtRow row = (SerialExtRow)config.Rows[currentRow];
                try
                {
                    // Enum.Parse ignores case and throws ArgumentException for a value that
                    // matches no member, including an empty one. Nothing is sent for such a row.
                    COMPorts port = (COMPorts)Enum.Parse(typeof(COMPorts), row.PortNum, true);
                    BaudRate rate = (BaudRate)Enum.Parse(typeof(BaudRate), row.Rate, true);
                    DataBits dataBits = (DataBits)Enum.Parse(typeof(DataBits), row.DataBits, true);
                    StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), row.StopBits, true);
                    Parity parity = (Parity)Enum.Parse(typeof(Parity), row.Parity, true);
                    ld6.UpdateStatus("Restoring {0}: {1}", Name, port);
                    ld6.TTP.SetSerialExt(port, rate, dataBits, stopBits, parity);
                    SetTimeout(TimeSpan.FromSeconds(40));
                    return;
                }
                catch (ArgumentException e)
                {
                    ld6.Log(this, "Invalid saved settings for " + row.PortNum + " - " + e.Message, EventType.Warning);
                    currentRow++;
                }
            }
            // Reached only once no row is left to send.
            ld6.UpdateStatus(Name + ": complete");
            ld6.ChangeStateAsync(AntennaBiasState.Instance);
        }

        private static ExternalSerialState instance = new ExternalSerialState();
    }
}
