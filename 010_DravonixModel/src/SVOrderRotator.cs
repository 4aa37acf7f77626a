/*
 * Gives each satellite a display position and periodically rearranges those positions. There are
 * 64 slots: GPS ident n uses slot n and GLONASS ident n uses slot n+32. Each timer tick mirrors
 * every slot's order. Every second tick, the tick also toggles which constellation GetOrder places
 * in the lower half.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA;

namespace Dravonix.Model
{
    public class SVOrderRotator
    {
        private class SVOrderItem
        {
            private int ident;
            private int order;

            public SVOrderItem(int ident, int order)
            {
                this.ident = ident;
                this.order = order;
            }

            public int Ident
            {
                get { return ident; }
            }

            public int Order
            {
                get { return order; }
                set { order = value; }
            }
        }

        private bool gpsFirst = true;
        private bool gpsFirstPrev;

        private ArrayList<SVOrderItem> svs;
        private Timer timer;

        public SVOrderRotator(Timer timer)
        {
            this.timer = timer;

            svs = new ArrayList<SVOrderItem>();

            // One slot per position 0–63, each starting with order equal to its ident.
            for (int i = 0; i < 64; i++)
            {
                svs.Add(new SVOrderItem(i, i));
            }
        }

        public void Start(int timeMS)
        {
            if (timer == null)
            {
                return;
            }
            timer.AddRepeat(timeMS, OnTick);
        }

        public void Stop()
        {
            if (timer == null)
            {
                return;
            }
            timer.Remove(OnTick);
        }

        void OnTick(object sender, EventArgs args)
        {
            Reverse();
        }

        private void Reverse()
        {
            foreach (SVOrderItem item in svs)
            {
                // Mirroring maps 0↔63, 1↔62 and so on; two ticks restore the original order.
                item.Order = 63 - item.Order;
            }

            // Starting from gpsFirst true and gpsFirstPrev false: tick 1 only copies, tick 2 flips
            // to GLONASS first, tick 3 copies, and tick 4 flips back.
            if (gpsFirst == gpsFirstPrev)
            {
                gpsFirst = !gpsFirst;
            }
            else
            {
                gpsFirstPrev = gpsFirst;
            }
        }

        public int GetOrder(int ident, bool isGlonass)
        {
            SVOrderItem item = null;

            if (isGlonass)
            {
                // GLONASS idents are offset by 32, so only GLONASS 0–31 and GPS 0–63 find a slot.
                item = svs.FirstOrDefault(s => s.Ident == (ident + 32));
            }
            else
            {
                item = svs.FirstOrDefault(s => s.Ident == (ident));
            }

            if (item == null)
            {
                // Idents without a slot, including negative ones, return -1.
                return -1;
            }
            else if (gpsFirst)
            {
                // Moves the order into the lower half (0–31) for GPS and the upper half for
                // GLONASS. Example: after one tick GPS ident 5 has order 58, returned as 26, and
                // GLONASS ident 5 (slot 37) has order 26, returned as 58.
                if (isGlonass && item.Order < 32)
                {
                    return item.Order + 32;
                }
                else if (!isGlonass && item.Order > 31)
                {
                    return item.Order - 32;
                }
                else
                {
                    return item.Order;
                }
            }
            else
            {
                // With GLONASS first the halves swap; example: GPS ident 5 with order 5 returns
                // 37.
                if (!isGlonass && item.Order < 32)
                {
                    return item.Order + 32;
                }
                else if (isGlonass && item.Order > 31)
                {
                    return item.Order - 32;
                }
                else
                {
                    return item.Order;
                }
            }
        }
    }

}
