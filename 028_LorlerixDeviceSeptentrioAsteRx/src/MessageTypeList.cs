/*
 * Ordered table pairing binary block IDs with type names. Decoder finds an incoming ID with
 * Find(int), takes the name through the indexer and stores it in the message. DecodeMessage then
 * matches that name against each info class's Type string, so every name here must equal the
 * string DecodeMessage tests, or the block decodes to null.
 */
using System;
using System.Collections.Generic;


namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class MessageTypeList
    {
        private List<MessageType> type;

        public MessageTypeList()
        {
            type = new List<MessageType>();

            // initialize with valid types
            // from the API, these are reflected directly from the class instances.
            type.Add(new MessageType(Unknown.Ident, Unknown.Type));
            type.Add(new MessageType(RxTime.Ident, RxTime.Type));
            type.Add(new MessageType(PVTCartesian.Ident, PVTCartesian.Type));
            // Listed under "Raw" instead of a Type field; DecodeMessage tests for the same
            // literal.
            type.Add(new MessageType(MeasEpoch.Ident, "Raw"));
            type.Add(new MessageType(GPSAlm.Ident, GPSAlm.Type));
            type.Add(new MessageType(GPSNav.Ident, GPSNav.Type));
            type.Add(new MessageType(GloAlm.Ident, GloAlm.Type));
            type.Add(new MessageType(GloNav.Ident, GloNav.Type));
            type.Add(new MessageType(GPSIono.Ident, GPSIono.Type));
            type.Add(new MessageType(GPSUtc.Ident, GPSUtc.Type));
            type.Add(new MessageType(PosCovCartesian.Ident, PosCovCartesian.Type));
            type.Add(new MessageType(PosCovGeodetic.Ident, PosCovGeodetic.Type));
            type.Add(new MessageType(PVTResiduals.Ident, PVTResiduals.Type));
            type.Add(new MessageType(DOP.Ident, DOP.Type));
            type.Add(new MessageType(RAIMStatistics.Ident, RAIMStatistics.Type));
            type.Add(new MessageType(EndOfPVT.Ident, EndOfPVT.Type));

            // provisional sources are used since the IDs are not valid for MRTK v2.
            type.Add(new MessageType(4012, "SatVisibility"));
            type.Add(new MessageType(4008, "PVTSatCartesian"));
            type.Add(new MessageType(4043, "BaseVectorCart"));
        }

        public int Count
        {
            get
            {
                return type.Count;
            }
        }

        public MessageType this[int i]
        {
            get
            {
                return type[i];
            }
        }

        /// <summary>
        /// Linear search giving the position of the first entry with this name, or -1 if none has
        /// it.
        /// </summary>
        public int Find(string name)
        {
            int n = type.Count;

            for (int i = 0; i < n; i++)
            {
                if (type[i].Name == name)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Linear search giving the position of the first entry with this ID, run once for each
        /// binary frame.
        /// </summary>
        public int Find(int id)
        {
            int n = type.Count;

            for (int i = 0; i < n; i++)
            {
                if (type[i].Ident == id)
                    return i;
            }

            // no unique match -- default to the first
            if (type.Count > 0)
                return type[0].Ident;

            return -1;
        }
    }
}
