using System.Collections.Generic;
using IXMETRA.Coord;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// A correction device controller whose stations come from a station database; positions
    /// given to it update the database's nearby stations before the device reacts to them.
    /// </summary>
    public abstract class StationsCorrectionDeviceController : StdCorrectionDeviceController
    {
        protected StdStationDatabase stationsDB = new StdStationDatabase();

        protected StationsCorrectionDeviceController(int threadID)
            : base(threadID)
        {
        }

        public override IStationDatabase StationsDB
        {
            get { return stationsDB; }
            set { stationsDB = (value as StdStationDatabase) ?? new StdStationDatabase(); }
        }

        /// <summary>
        /// The station types the device works with.
        /// </summary>
        protected virtual ICollection<string> SupportedStationTypes
        {
            get { return stationsDB.StationTypes; }
        }

        public override IStation GetStation(string uid)
        {
            foreach (string type in SupportedStationTypes)
            {
                StdStationInfo info = stationsDB.GetCollection(type);
                if (info == null)
                {
                    continue;
                }
                StdStation station = info.GetStationData(uid);
                if (station != info.Unknown)
                {
                    return station;
                }
            }
            return base.GetStation(uid);
        }

        /// <summary>
        /// Moves the supported station collections to the position, then lets the device react.
        /// </summary>
        public void UpdatePosition(Geog position)
        {
            if (position == null)
            {
                return;
            }
            foreach (string type in SupportedStationTypes)
            {
                StdStationInfo info = stationsDB.GetCollection(type);
                if (info != null)
                {
                    info.UpdatePosition(position);
                }
            }
            OnPositionUpdated(position);
        }

        public void UpdatePosition(IPosition position)
        {
            if (position != null)
            {
                UpdatePosition(position.Geog);
            }
        }

        protected virtual void OnPositionUpdated(Geog newPosition)
        {
        }
    }
}
