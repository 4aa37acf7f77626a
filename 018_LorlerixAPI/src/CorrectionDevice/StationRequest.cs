using System;

namespace Lorlerix.API.CorrectionDevice
{
    public class StationRequest
    {
        /// <summary>
        /// create a request for Station data
        /// </summary>
        /// <param name="streamID"></param>
        /// <param name="selected"></param>
        /// <param name="id"></param>
        public StationRequest(string streamID, bool selected, int id)
        {
            StreamID = streamID;
            Selected = selected;
            // ID is set once here; only Selected can change later.
            ID = id;
        }

        // streamID is the unique StationID which appears as part of the binary stream
        public string StreamID { get; private set; }
        /// <summary>
        /// Selected can be changed after construction.
        /// </summary>
        public Boolean Selected { get; set; }
        public int ID { get; private set; }
    }
}
