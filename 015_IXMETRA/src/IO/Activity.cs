/*
 * A named command that runs against a Device. Call binds the device only for the duration of
 * Perform, so Send inside Perform reaches that device. Group gathers a device's activities and
 * builds a dropdown menu whose items carry their Activity in Tag. All items in the menu share one
 * Link, which on click runs the activity on Link.TheDevice, first showing a parameter dialog when
 * the activity declares a parameter type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IXMETRA.IO
{
    public abstract class Activity
    {
        private String name;
        private String desc;
        private Device device = null;

        public Activity(String _name, String _desc) { name = _name; desc = _desc; }

        public String Name { get { return name; } }
        public String Desc { get { return desc; } }

        public abstract void Perform(StructParam.Value param);

        /// <summary>
        /// Null means the activity takes no parameters; a non-null type makes the menu open an
        /// editor dialog before calling.
        /// </summary>
        public virtual StructParam.StructType GetParamType() { return null; }

        public void Call(Device _device) { Call(_device, null); }
        /// <summary>
        /// The device is cleared again after Perform returns, so a Send made outside a Call is
        /// dropped.
        /// </summary>
        public void Call(Device _device, StructParam.Value param)
        {   device = _device;
            Perform(param);
            device = null;
        }

        /// <summary>
        /// Silently does nothing when no device is bound.
        /// </summary>
        public void Send(string text) { if (device != null)device.SendString(text); }
        public void Send(Bytes bytes) { if (device != null) device.SendBytes(bytes); }

        // This class is used to collect all the activities for a device.
        // The device will have one or more activity groups.
        // Each activity group can build a clickable menu
        //    and that will describe the device and do what ever is required
        //    to get the job done.
        public class Group
        {
            public List<Activity> activities;

            public Group() { activities = new List<Activity>(0); }

            public void Add(Activity activity) { activities.Add(activity); }

            public ToolStripMenuItem CreateMenu(string title, Link link)
            {   int count = activities.Count;
                // Returns null for an empty group so the caller can leave the menu out.
                if (count == 0) return null;

                ToolStripMenuItem root = new ToolStripMenuItem();
                root.Text = title;

                for (int i = 0; i < count; i++)
                {   Activity activity = activities[i];
                    string title2 = activity.Name;
                    // The trailing "..." marks items that open a dialog first.
                    if (activity.GetParamType() != null)
                        title2 += "...";

                    ToolStripMenuItem item = (ToolStripMenuItem)root.DropDownItems.Add(title2);
                    item.Tag = activity;
                    // Every item shares the same Link, so setting link.TheDevice later retargets
                    // the whole menu.
                    item.Click += link.OnActivity;
                }

                return root;
            }

            public class Link
            {   public Device TheDevice;
                public Link() { }
                public void OnActivity(object sender, EventArgs args)
                {   // get the activity from the menu item tag, then call it
                    // with this device!
                    if (TheDevice == null) return;
                    ToolStripMenuItem item = (ToolStripMenuItem)sender;
                    Activity activity = (Activity)item.Tag;

                    StructParam.StructType paramType = activity.GetParamType();
                    if (paramType == null)
                    {   activity.Call(TheDevice);
                        return;
                    }

                    StructParam param = new StructParam(paramType);
                    Control control = paramType.GetEditor(param);
                    // The cast requires the editor returned by GetEditor to be a Layout, otherwise
                    // it throws here.
                    Layout contents = (Layout)control;
                    Dialog dialog = new Dialog(activity.Name, false, true);
                    dialog.Layout = contents;

                    DialogResult result = dialog.ShowDialog();

                    // Cancelling the dialog runs nothing.
                    if (result != DialogResult.OK) return;

                    // param.Struct carries the values edited in the dialog into Perform.
                    activity.Call(TheDevice, param.Struct);
                }
            }
        }
    }
}
