/*
 * Picks the status error text and drives a repeating "unregistered" warning, both from the system
 * status. Update is meant to be called repeatedly. It starts or stops the warning from the Type59
 * arrival state, then sets ErrorMessage to OverrideErrorMessage or to a text derived from the NMEA
 * arrival states. While the warning is active, a 60-second UI timer shows it. A second 1-second
 * timer then counts down and hides it.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using System.Windows;
using Dravonix.Work;

namespace Dravonix.Model
{
    public class MessageModel : MessageBase
    {
        /// <summary>
        /// Countdown length in seconds; the interval below is also in seconds and is multiplied by
        /// 1000 for the timer.
        /// </summary>
        private const int UnregisteredMessageDisplayTime = 10;
        private const int UnregisteredMessageDisplayInterval = 60;

        private string overrideErrorMessage;

        private bool showUnregisteredWarning;
        /// <summary>
        /// Seconds left in the current countdown; reset to the display time once a countdown ends.
        /// </summary>
        private int showUnregisteredWarningTime;

        private ISystemStatus status;

        public MessageModel(ISystemStatus status)
        {
            this.status = status;
            this.showUnregisteredWarningTime = UnregisteredMessageDisplayTime;
        }

        public void Update()
        {
            // Any Type59 state other than TimedOut or OK leaves the warning as it is.
            if (status.Type59 == ArrivalState.TimedOut)
            {
                StartUnregisteredDisplay();
            }
            else if (status.Type59 == ArrivalState.OK)
            {
                StopUnregisteredDisplay();
            }
            if (string.IsNullOrEmpty(OverrideErrorMessage))
            {
                string errorMessage = "";
                ArrivalState gga = status.GGA;
                ArrivalState gst = status.GST;
                ArrivalState zda = status.ZDA;
                ArrivalState gsa = status.GSA;
                ArrivalState gsv = status.GSV;
                ArrivalState heading = status.HeadingArrival;

                // First case: GGA is missing along with at least one other sentence. Second case:
                // GGA is fine but all four others are missing. Example: GGA OK, GST timed out,
                // ZDA/GSA/GSV OK matches neither, so only the heading check can still set a
                // message.
                if (gga != ArrivalState.OK && (gst != ArrivalState.OK ||
                    zda != ArrivalState.OK || gsa != ArrivalState.OK ||
                    gsv != ArrivalState.OK))
                {
                    errorMessage = "Data input error. Please check NMEA Data Inputs within the configuration tab.";
                }
                else if (gst != ArrivalState.OK && zda != ArrivalState.OK && gsa != ArrivalState.OK && gsv != ArrivalState.OK)
                {
                    errorMessage = "Data input error. Please check NMEA Data Inputs within the configuration tab.";
                }
                else if (gga != ArrivalState.OK)
                {
                    // Reached only when GGA is not OK while GST, ZDA, GSA and GSV are all OK.
                    errorMessage = "No valid GGA input.";
                }
                else if (heading == ArrivalState.TimedOut)
                {
                    // Only a TimedOut heading produces a message; other non-OK heading states
                    // leave the text empty.
                    errorMessage = "No Heading Data Received.";
                }

                // An empty string clears the message when every checked input is fine.
                this.ErrorMessage = errorMessage;
            }
            else
            {
                this.ErrorMessage = OverrideErrorMessage;
            }
        }

        /// <summary>
        /// The flag makes stopping a no-op when already stopped, so Update can call this on every
        /// pass.
        /// </summary>
        private void StopUnregisteredDisplay()
        {
            if (!showUnregisteredWarning)
            {
                return;
            }
            showUnregisteredWarning = false;
            this.UnregisteredVisibility = Visibility.Hidden;
            // Only the 60-second repeat is removed; a countdown already running keeps ticking
            // until it hides itself.
            Timer.UI.Remove(OnShowUnregistered);
        }

        /// <summary>
        /// The flag keeps repeated Update calls from registering the 60-second repeat more than
        /// once.
        /// </summary>
        private void StartUnregisteredDisplay()
        {
            if (showUnregisteredWarning)
            {
                return;
            }
            showUnregisteredWarning = true;
            Timer.UI.AddRepeat(UnregisteredMessageDisplayInterval * 1000, OnShowUnregistered);
            // Shows the warning at once instead of waiting for the first 60-second interval.
            OnShowUnregistered(this, EventArgs.Empty);
        }


        void OnShowUnregistered(object sender, EventArgs args)
        {
            this.UnregisteredVisibility = Visibility.Visible;
            // Each showing registers the 1-second countdown; OnTick removes it when the count runs
            // out.
            Timer.UI.AddRepeat(1000, OnTick);
            OnTick(this, EventArgs.Empty);
        }

        void OnTick(object sender, EventArgs args)
        {
            // The text is written before decrementing. From 10 the ticks show 10s down to 0s, and
            // the tick that writes 0s drops the counter to -1. That same tick resets the counter
            // and hides the warning.
            this.UnregisteredWarningTime = string.Format("continue in {0}s", showUnregisteredWarningTime);
            showUnregisteredWarningTime--;
            if (showUnregisteredWarningTime < 0)
            {
                showUnregisteredWarningTime = UnregisteredMessageDisplayTime;
                this.UnregisteredVisibility = Visibility.Hidden;
                Timer.UI.Remove(OnTick);
            }
        }

        public string OverrideErrorMessage
        {
            get { return overrideErrorMessage; }
            set { overrideErrorMessage = value; }
        }
    }
}
