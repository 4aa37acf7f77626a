#region Using

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using IXMETRA;

#endregion

namespace IXMETRA
{

    /// <summary>
    /// Controls XAML text boxes, so that they only update after a specified
    /// time after the entry of a change. i.e. if typing is interrupted without
    /// losing focus for more than a set time, then the source is updated.
    /// This is useful to stop values binding with every change, which would 
    /// result in invalid values (especially in numeric boxes).
    /// </summary>
    public class TextTracker
    {

        /// <summary>
        /// The text box that is currently being edited.
        /// </summary>
        TextBox editing;

        /// <summary>
        /// Indicates that the current has changed since the last update.
        /// </summary>
        bool hasChange;

        /// <summary>
        /// The Timer.AgeMS time of the last change.
        /// </summary>
        double msLastChange;

        /// <summary>
        /// The time elapsed in milliseconds, that must pass with no character
        /// entry before an update is applied.
        /// </summary>
        double gapBeforeChange;

        /// <summary>
        /// Creates a new TextTracker instance.
        /// </summary>
        public TextTracker()
        {
            // Edits are applied after one second without typing unless MSBeforeChange is set.
            gapBeforeChange = 1000;
            hasChange = false;
            nBox = 0;
        }

        int nBox;

        /// <summary>
        /// Gets or sets the delay period before text changes are applied.
        /// </summary>
        public double MSBeforeChange
        {
            get { return gapBeforeChange; }
            set { gapBeforeChange = value; }
        }

        /// <summary>
        /// Adds a text box to this tracker.
        /// </summary>
        public void AddBox(TextBox box)
        {
            box.GotFocus += TextBox_GotFocus;
            box.TextChanged += TextBox_TextChanged;
            box.LostFocus += TextBox_LostFocus;
            // All boxes share one Cycle subscription, added only for the first box. Without a UI
            // timer, delayed updates never run and edits reach the source only when focus is lost.
            if (nBox == 0 && Timer.HasUI) {
                Timer.UI.AddCycle(Cycle);
            }
            nBox++;
        }

        /// <summary>
        /// Removes a text box from this tracker.
        /// </summary>
        public void RemoveBox(TextBox box)
        {
            // Drop the pending edit so that Cycle never pushes text into a box that is no longer
            // tracked.
            if (editing == box) {
                hasChange = false;
                editing = null;
            }
            box.GotFocus -= TextBox_GotFocus;
            box.TextChanged -= TextBox_TextChanged;
            box.LostFocus -= TextBox_LostFocus;
            nBox--;
            // Unsubscribe only when the last box goes. AddBox and RemoveBox calls must pair up, or
            // the count drifts and the cycle is never removed or is removed too early.
            if (nBox == 0 && Timer.HasUI) {
                Timer.UI.Remove(Cycle);
            }
        }

        /// <summary>
        /// Immediately applies the bindings of a text box.
        /// </summary>
        public void ForceUpdate(TextBox box)
        {
            // Exceptions raised while updating the bound source are swallowed here, so a forced
            // update never propagates a failure.
            try {
                UpdateBinding(box);
            }
            catch (Exception ) {
                ;
            }
        }

        /// <summary>
        /// Cycles the TextTracker, checking for time elapsed since the last change.
        /// </summary>
        void Cycle(object sender, EventArgs args)
        {
            // This runs on every UI timer tick, so it leaves early when nothing has focus or
            // nothing has changed.
            if (editing == null) {
                return;                
            }
            if (!hasChange) {
                return;
            }
            // For example, with the last change at 5000 ms and a gap of 1000, a tick at 5800 ms
            // waits and a tick at 6000 ms applies the edit.
            double diff = Timer.AgeMS - msLastChange;
            if (diff < gapBeforeChange) {
                return;
            }
            // The flag is cleared before updating, so an update that throws is not retried on
            // every later tick.
            hasChange = false; 
            UpdateBinding(editing);
        }

        /// <summary>
        /// Updates the binding for the passed control.
        /// </summary>
        void UpdateBinding(TextBox box)
        {
            var exp = box.GetBindingExpression(TextBox.TextProperty);
            if (exp != null) {
                exp.UpdateSource();
            }
        }

        /// <summary>
        /// Text box gained focus.
        /// </summary>
        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            // If the sender is not a TextBox, editing becomes null and Cycle does nothing.
            editing = box;
        }

        /// <summary>
        /// Text box text changed.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {  
            // A single flag and time are shared by all boxes, because only the focused box is ever
            // updated.
            hasChange = true;
            msLastChange = Timer.AgeMS;
        }

        /// <summary>
        /// Text box lost focus.
        /// </summary>
        void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Update now, rather than wait.
            if (hasChange) {
                // Cleared first so that Cycle cannot apply the same edit a second time.
                hasChange = false;
                UpdateBinding(editing);
            }
            editing = null;
        }
    }
}
