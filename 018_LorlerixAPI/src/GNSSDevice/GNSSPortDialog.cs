/*
 * Shows a dialog with one checkbox per message of a GNSS port and writes the ticked states back
 * when the dialog is applied. Each checkbox is bound to a MessageStatus buffer, so edits stay
 * local until ApplyPorts pushes them into the message configs. When the dialog is built from a
 * ports config, it adds a port selector. Changing the selection rebinds the existing buffers to
 * the chosen port instead of rebuilding the lines.
 */
using System;
using System.Collections.Generic;
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    public class GNSSPortDialog : Dialog
    {
        public GNSSPortDialog(IPortsConfig _config)
        {
            this.config = _config;

            IXMETRA.Selection.ValueSource values = new IXMETRA.Selection.ValueSource();

            // Selection keys start at 1: the first port in Configs gets key 1, the second gets 2,
            // and so on.
            int count = 1;

            foreach (IPortConfig pc in this.config.Configs)
            {
                values.Add(count++, pc.Ident);
            }

            this.portList = new IXMETRA.Selection(values);
            this.portList.SetToFirst();

            // The dialog opens on the first port, matching SetToFirst above, and that port's
            // messages decide which checkbox lines exist.
            this.port = this.config[0];

            string title = string.Format("Edit {0} Outputs", this.port.Ident);
            bool doApply = true;

            // Apply writes the checkbox edits back to the port config.
            this.Apply += ApplyPorts;
            this.InitDialog(title, doApply, true);

            this.Layout.AddSelectionLine("Port", this.portList, PortSelectionChanged);

            InitMessages();

            this.Layout.Complete();
        }

        public GNSSPortDialog(IPortConfig _port)
        {
            // Without a ports config no selector line is added, so config stays null and is never
            // searched.
            this.config = null;
            this.port = _port;

            string title = string.Format("Edit {0} Outputs", this.port.Ident);
            bool doApply = true;

            this.Apply += ApplyPorts;
            this.InitDialog(title, doApply, true);

            InitMessages();

            this.Layout.Complete();
        }

        /// <summary>
        /// Keeps messageLines[i] as the layout line of messages[i], so PortSelectionChanged can
        /// walk both lists with one index. Unsupported messages still get a line, but it is shown
        /// disabled.
        /// </summary>
        private void InitMessages()
        {
            this.messages = new List<MessageStatus>();
            this.messageLines = new List<int>();

            MessageStatus m;

            foreach (IMessageSupportConfig p in this.port.Configs)
            {
                m = new MessageStatus(p);

                this.messages.Add(m);

                int idx = this.Layout.AddBoolCheckRight(m.Name, m, "IsEnabled");
                this.messageLines.Add(idx);

                this.Layout.EnableLine(idx, m.IsSupported);
            }
        }

        private void PortSelectionChanged(object sender, EventArgs args)
        {
            string ident = this.portList.Name;
            this.port = this.config.Find(ident);
            int count = this.messages.Count;

            if (this.port.Count < count)
            {
                count = this.port.Count;
            }

            for (int i = 0; i < count; i++)
            {
                this.messages[i].Update(this.port[i]);
                this.Layout.EnableLine(this.messageLines[i], this.messages[i].IsSupported);
            }
        }

        private void ApplyPorts(object sender, EventArgs args)
        {
            foreach (MessageStatus ms in this.messages)
            {
                ms.Apply();
            }
        }


        #region MessageStatus - Utility for dialog input

        /// <summary>
        /// Buffers one message's enabled flag for its checkbox; the config itself is written only
        /// by Apply.
        /// </summary>
        private class MessageStatus
        {
            private IMessageSupportConfig config;
            private bool isEnabled;
            private bool isSupported;

            public MessageStatus(IMessageSupportConfig _config)
            {
                this.config = _config;
                this.isEnabled = config.IsEnabled;
                this.isSupported = config.IsSupported;
            }

            public void Update(IMessageSupportConfig _config)
            {
                this.config = _config;
                // Goes through SetIsEnabled, so IsEnabledChanged fires when the new port's value
                // differs from the current one.
                this.SetIsEnabled(this.config.IsEnabled);
                this.isSupported = this.config.IsSupported;
            }

            public void Apply()
            {
                // Writes only supported messages whose buffered flag differs, so the config
                // changes only for real edits.
                if (this.isSupported && this.config.IsEnabled != this.isEnabled)
                {
                    this.config.IsEnabled = this.isEnabled;
                }
            }

            public string Name { get { return this.config.Name; } }

            public bool IsSupported { get { return this.isSupported; } }

            public bool IsEnabled
            {
                get { return this.isEnabled; }
                set { this.SetIsEnabled(value); }
            }

            private void SetIsEnabled(bool value)
            {
                if (this.isEnabled == value)
                {
                    return;
                }

                this.isEnabled = value;

                EventHandler listeners = this.isEnabledChanged;

                if (listeners != null)
                {
                    listeners(this, EventArgs.Empty);
                }
            }

            private EventHandler isEnabledChanged;

            public event EventHandler IsEnabledChanged
            {
                add { this.isEnabledChanged += value; }
                remove { this.isEnabledChanged -= value; }
            }
        }

        #endregion

        private IPortsConfig config;
        private IXMETRA.Selection portList;

        private List<MessageStatus> messages;
        private List<int> messageLines;

        private IPortConfig port;
    }
}
