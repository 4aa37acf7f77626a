/*
 * Decodes an "SI" message payload, in which each byte is a satellite index, into separate GPS and
 * GLONASS lists that record each satellite's byte position. SetFrom clears earlier results, checks
 * the identifier, classifies every payload byte through USI, and marks the object valid. The
 * getters then read the lists by list position.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.Device.Topcon112T
{
    /// <summary>Satellite Index</summary>
    public class SatIndex
    {
        public const string ID = "SI";

        private bool valid;

        public List<GPSIndex> gps = new List<GPSIndex>();
        public List<GlonassIndex> glonass = new List<GlonassIndex>();

        #region Nested classes
        /// <summary>
        /// Classifies one index value: 1..37 counts as GPS and 38..69 as GLONASS; 0 and values of
        /// 70 and above belong to neither.
        /// </summary>
        public class USI
        {
            private int usi;

            public USI(int _usi)
            {
                usi = _usi;
            }

            public int GetUSI()
            {
                return usi;
            }

            public bool IsGPS()
            {
                return 1 <= usi && usi <= 37;
            }

            /// <summary>
            /// Values 33..37 pass IsGPS but lie outside the PRN range, so the resulting PRN holds
            /// 0.
            /// </summary>
            public PRN GetPRN()
            {
                return new PRN(usi);
            }

            public bool IsGlonass()
            {
                return 37 < usi && usi < 70;
            }

            /// <summary>
            /// The channel number is the index minus 45, so 38 gives -7 and 45 gives 0.
            /// </summary>
            public int GetGlonassChannel()
            {
                return usi - 45;
            }
        }

        public class GPSIndex
        {
            public int index;	// Sat index in buffer
            public PRN prn;

            public GPSIndex(int _index, USI _usi)
            {
                index = _index;
                prn = _usi.GetPRN();
            }
        }

        public class GlonassIndex
        {
            public int index;	// Sat index in buffer
            public int channel;	// Channel=USI-45

            public GlonassIndex(int _index, USI _usi)
            {
                index = _index;
                channel = _usi.GetGlonassChannel();
            }

            public int GetChannel()
            {
                return channel;
            }
        }
        #endregion

        #region Constructors, Destructors
        public SatIndex()
        {
            this.Reset();
        }

        public SatIndex(Message msg)
        {
            this.SetFrom(msg);
        }
        #endregion

        #region Public methods
        public int NmrGPS
        {
            get
            {
                return gps.Count;
            }
        }

        public int NmrGlonass
        {
            get
            {
                return glonass.Count;
            }
        }

        public int GetGPSIndex(int i)
        {
            return this.gps[i].index;
        }

        public PRN GetGPSPRN(int i)
        {
            return this.gps[i].prn;
        }

        public int GetGlonassIndex(int i)
        {
            return this.glonass[i].index;
        }

        public int GetGlonassChannel(int i)
        {
            return this.glonass[i].channel;
        }

        /// <summary>Check the status of validation.</summary>
        public bool IsValid()
        {
            return this.valid;
        }

        public void Reset()
        {
            this.gps.Clear();
            this.glonass.Clear();
            this.valid = false;
        }

        public bool SetFrom(Message msg)
        {
            this.Reset();

            // Any other identifier leaves the object reset and invalid.
            if (String.Compare(msg.GetIdent(), ID) != 0)
            {
                return false;
            }

            byte offset = 0;

            // Walks the payload until its length is reached; i is both the byte offset read and
            // the index stored with each satellite.
            for (int i = 0; msg.IsByte(offset, i); i++)
            {
                USI usi = new USI(msg.GetByte(i));

                if (usi.IsGPS())
                {
                    this.gps.Add(new GPSIndex(i, usi));
                }
                else if (usi.IsGlonass())
                {
                    this.glonass.Add(new GlonassIndex(i, usi));
                }
            }

            // Marked valid even when no satellite was classified, for example with an empty
            // payload.
            this.valid = true;

            return true;
        }
        #endregion

        #region Provate methods
        /// <summary>
        /// Returns the position in the GLONASS list, not the payload index, or -1 when the channel
        /// is absent.
        /// </summary>
        public int FindGlonassChannel(int channel)
        {
            for (int i = 0; i < this.glonass.Count; i++)
            {
                if (this.glonass[i].GetChannel() == channel)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
