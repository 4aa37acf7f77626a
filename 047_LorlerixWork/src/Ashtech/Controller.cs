/*
 * Turns generic receiver requests into Ashtech commands. Queries are built as Message objects and
 * go through SendMessage, which encodes them. Settings are formatted as "$PASHS,..." ASCII lines
 * ending in CR LF and go through SendAscii. Both send methods are inherited from GPSRxController
 * and forward to the owning GPSComponent along with a description and a numeric ident.
 */
using System;
using System.Text;
using Lorlerix.API;

namespace Lorlerix.Work.Ashtech
{
    public class Controller : GPSRxController
    {
        private GPSRxController parent = null;

        public Controller(GPSComponent parent)
            : base(parent)
        {}

        public override void RequestEphemeris()
        {
            // Message.Encode turns this into "$PASH" + "Q," + "SNV" + "\r\n", i.e.
            // "$PASHQ,SNV\r\n".
            Lorlerix.API.GPSMessage msg = new Message("SNV", true);
            this.SendMessage(msg, "Request Ephemeris", 0);
        }

        public override void RequestAlmanac()
        {
            Lorlerix.API.GPSMessage msg = ALM.Query;
            this.SendMessage(msg, "Request Almanac", 0);
        }

        public override void SetRTCMAgeLimit(Int32 value)
        {
            StringBuilder b = new StringBuilder();
            b.Capacity = 400;
            // For a value of 30 the line sent is "$PASHS,RTC,MAX,30\r\n".
            b.Append("$PASHS,RTC,MAX,");
            b.Append(value);
            b.Append("\r\n");
            this.SendAscii(b.ToString(), "Set RTCM Age Limit", 103);
        }

        public override void SetElevMask(Int32 mask, Int32 zenith)
        {
            StringBuilder b = new StringBuilder();
            b.Capacity = 400;
            b.Append("$PASHS,PEM,");
            b.Append(mask);
            b.Append("\r\n");
            this.SendAscii(b.ToString(), "Set Elevation Mask", 101);
            // This is sent after the PEM line so that it follows the new mask setting; both sends
            // use ident 101.
            this.SendAscii("$PASHS,SAV,Y\r\n", "Save Elevation Mask", 101);
        }

        public override void SetSNRMask(Int32 mask)
        {
        }

        public override void SetHDOP(Int32 dop)
        {
            StringBuilder b = new StringBuilder();
            b.Capacity = 400;
            // For a dop of 4 the line sent is "$PASHS,HDP,4\r\n", with ident 104.
            b.Append("$PASHS,HDP,");
            b.Append(dop);
            b.Append("\r\n");
            this.SendAscii(b.ToString(), "Set HDOP Limit", 104);
        }

        public override void SetPDOP(Int32 dop)
        {
            StringBuilder b = new StringBuilder();
            b.Capacity = 400;
            b.Append("$PASHS,PDP,");
            b.Append(dop);
            b.Append("\r\n");
            this.SendAscii(b.ToString(), "Set PDOP Limit", 105);
        }

        public override void SetupForQC()
        {
            // Do settings for QC (if any)
        }

        public override void OnGPSInfo(GPSInfo info)
        {
        }

        public override void EnableSVTracking()
        {
        }

        public override void DisableSVTracking()
        {
        }
    }
}
