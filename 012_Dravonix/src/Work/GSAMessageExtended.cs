/*
 * Serialises a GSA message into a telegram whose satellite list always has 24 slots. Fields are
 * appended in a fixed order: selection mode, fix mode, the 24 satellite IDs, then PDOP, HDOP and
 * VDOP. A field that is absent, or whose DOP flag is not set, is written as an empty item, so
 * every telegram carries the same 29 field positions and a reader can find each field by its
 * index.
 */
using System;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using IXMETRA.IO.RTCM;
using IXMETRA.Sharp;
using Telegram = IXMETRA.IO.NMEA.Telegram;

namespace Dravonix.Work
{
    /// <summary>
    /// A GSA NMEA message that can have upto 24 SVs.
    /// </summary>
    public class GSAMessageExtended : GSAMessage
    {
        /// <summary>
        /// Return a Telegram (serial format) of this message.
        /// </summary>
        public override Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(Type, Talker, string.Empty);
            if (SelectionMode == GSASelectionMode.NotPresent)
            {
                telegram.AddEmptyItem();
            }
            else
            {
                // The character written is the selection mode's underlying value, not its enum
                // name.
                telegram.AddItem(((char)SelectionMode).ToString());
            }
            if (FixMode == GSAFixMode.NotPresent)
            {
                telegram.AddEmptyItem();
            }
            else
            {
                telegram.AddItem(((int)FixMode).ToString());
            }
            int count = SVs.Count;
            // Satellites past the 24th are dropped and short lists are padded with empty items;
            // for example, 7 SVs give 7 IDs followed by 17 empty fields.
            for (int i = 0; i < 24; i++)
            {
                if (i < count)
                {
                    // Zero-pads to two digits, so SV 5 is written as 05.
                    telegram.AddItem(string.Format("{0:00}", SVs[i]));
                }
                else
                {
                    telegram.AddEmptyItem();
                }
            }
            if ((DOPState & GSADOP.PDOP) == GSADOP.PDOP)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 1, DOPDP), PDOP);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            if ((DOPState & GSADOP.HDOP) == GSADOP.HDOP)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 1, DOPDP), HDOP);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            if ((DOPState & GSADOP.VDOP) == GSADOP.VDOP)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 1, DOPDP), VDOP);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            return telegram;
        }
    }
}
