/*
 * Describes reference stations and how they are found. A station has a numeric ID, a UID string,
 * string data items and a selection flag both overall and per stream ID; IStationConfig lets the
 * selection and data be changed. IStationLookup finds a station by UID and raises StationChanged
 * with a string key, IStationUpdate pushes changes overall or per stream, and IStationDatabase
 * returns an IStationInfo per station type listing nearby and all station IDs.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IStation : IFlattenable
    {
        String UID { get; }
        
        int StationID { get; }
        String Name { get; }

        bool Selected { get; }
        bool SelectionForStream(string streamID);
        ICollection<string> StreamIDs { get; }
        
        IKeyedDataItems<String, String> DataItems { get; }
    }

    public interface IStationConfig : IStation, IFlattenable
    {
        new bool Selected { get; set; }
        void SetSelectionForStream(string streamID, bool selection);
        IKeyedDataItemsConfig<string, string> DataItemsConfig { get; }
    }
    

    public interface IStationLookup
    {
        IStation GetStation(string uid);
        event KeyedDataUpdateHandler<string> StationChanged;
    }

    public interface IStationUpdate
    {
        void UpdateStation(IStation station);
        void UpdateStationForStream(string streamID, IStation station);

    }
    

    public interface IStationDatabase
    {
        ICollection<string> StationTypes { get; }

        IStationInfo GetStationInfo(string type);
    }

    public interface IStationInfo : IStationLookup
    {
        ICollection<string> NearbyStationIDs { get; }
        event DataUpdateHandler NearbyStationIDsChanged;

        ICollection<string> AllStationIDs { get; }
        event DataUpdateHandler AllStationIDsChanged;
    }
}
