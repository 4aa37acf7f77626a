/*
 * Beam is a standard channel that also carries a region ID, an enabled flag and a shared
 * StationList. RegionID and Enabled mirror each new value as text into ChannelExtrasConfig under
 * "regionid" and "channelenabled". Before its size is computed or it is written, the base
 * channel's station set is rebuilt from the StationList, so serialized output follows that list
 * rather than stations added to the base directly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Beam extends StdChannel 
    /// to bridge information like regionID and channel enabled status 
    /// </summary>
    public class Beam : StdChannel
    {
        //-------overloaded ------
        public Beam(StationList stations, string channelID, string name, byte regionID,
                    int freq, int rate) : this(stations, channelID)
        {

            // Runs after the two-argument constructor, so stations is already the caller's list
            // here; Enabled starts false and Band is always LBand for beams built this way.
            Name = name;
            RegionID = regionID;
            Enabled = false;
            Frequency = freq;
            TransmissionRate = rate;
            Band = ChannelBandType.LBand;
        }

        //--------------------------------------------------------

        private StationList stations = new StationList();


        //--------------------------------------------------------------

        public Beam(StationList stations, string id)
            : base(id)
        {
            // Replaces the field initializer's empty StationList with the caller's list; the
            // reference is shared, so later changes to that list show up in this beam.
            this.stations = stations;
        }

        /// <summary>
        /// Only the base channel is copied; stations keeps its empty initializer list, so
        /// AllStations returns an empty collection and a later write clears the base stations.
        /// </summary>
        public Beam(IChannel channel)
            : base(channel)
        { }

        //-----------------------------------------------------------------
        // members

        private byte regionID;

        public byte RegionID
        {
            get { return regionID; }
            set
            {
                regionID = value;
                // Stored as decimal text, e.g. region 5 becomes "5".
                ChannelExtrasConfig["regionid"] = value.ToString();
            }
        }

        private bool enabled;

        public bool Enabled
        {
            get { return enabled; }
            // bool.ToString writes "True" or "False" into the extras entry.
            set { enabled = value; ChannelExtrasConfig["channelenabled"] = 
                                                       value.ToString(); }
        }


        public override ICollection<IStation> AllStations
        {
            get
            {
                // Built fresh on every get from the StationList; each IStationConfig is cast to
                // IStation, so an entry that is not also an IStation throws InvalidCastException.
                List<IStation> result = new List<IStation>();
                foreach (IStationConfig stationConfig in stations.AllStations)
                {
                    result.Add((IStation)stationConfig);
                }
                return result;
            }
        }


        /// <summary>
        /// clears the Stations collection, then adds every station 
        ///    in the "stations" StationList member
        /// </summary>
        private void AssertStations()
        {
            //1
            ClearStations();
            //2
            foreach (IStationConfig stationConfig in stations.AllStations)
            {
                AddStation(stationConfig);
            }
        }


        protected override Int32 CalcBytesRequired()
        {
            // Rebuilds the stations first so the byte count matches what WriteTo emits after its
            // own rebuild.
            AssertStations();

            return base.CalcBytesRequired();
        }


        public override void WriteTo(BinaryWriter writer)
        {
            // Same rebuild as CalcBytesRequired, so every write reflects the StationList at that
            // moment.
            AssertStations();

            double writerAge = IXMETRA.Timer.AgeMS;
            base.WriteTo(writer);
            double baseAge = IXMETRA.Timer.AgeMS - writerAge;
        }


        public override bool ReadFrom(BinaryReader reader)
        {
            // No beam-specific fields are read; the result is the base's.
            if (!base.ReadFrom(reader)) return false;

            return true;
        }

    }
}
