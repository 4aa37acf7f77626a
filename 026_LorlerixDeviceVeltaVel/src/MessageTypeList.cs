/*
 * Builds a fixed registry of message identifiers paired with their type names and looks entries up
 * by name or by number. The order of the constructor's Add calls fixes each entry's index, and
 * Find(string) and the indexer work in those indices. Unknown sits at index 0.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.Device.VeltaVel
{
    public class MessageTypeList
    {
        List<MessageType> type;
        public MessageTypeList()
        {
            type = new List<MessageType>();
            // Adding, removing or moving an entry shifts the index of every entry after it, which
            // changes what Find returns.
            type.Add(new MessageType(Unknown.Ident, Unknown.Type));
            type.Add(new MessageType(BestXYZ.Ident, BestXYZ.Type));
            type.Add(new MessageType(DOP.Ident, DOP.Type));
            type.Add(new MessageType(ElevationCutoff.Ident, ElevationCutoff.Type));
            type.Add(new MessageType(GGAQuality.Ident, GGAQuality.Type));
            type.Add(new MessageType(GloAlmanac.Ident, GloAlmanac.Type));
            type.Add(new MessageType(GloEphem.Ident, GloEphem.Type));
            type.Add(new MessageType(GloRawEphem.Ident, GloRawEphem.Type));
            type.Add(new MessageType(GPSEphem.Ident, GPSEphem.Type));
            type.Add(new MessageType(Heading.Ident, Heading.Type));
            type.Add(new MessageType(HeadingOffset.Ident, HeadingOffset.Type));
            type.Add(new MessageType(IonUtc.Ident, IonUtc.Type));
            type.Add(new MessageType(LogList.Ident, LogList.Type));
            type.Add(new MessageType(NMEAFORMAT.Ident, NMEAFORMAT.Type));
            type.Add(new MessageType(PPPControl.Ident, PPPControl.Type));
            type.Add(new MessageType(PPPELEVMASK.Ident, PPPELEVMASK.Type));
            type.Add(new MessageType(PPPPOS.Ident, PPPPOS.Type));
            type.Add(new MessageType(PPSControl.Ident, PPSControl.Type));
            type.Add(new MessageType(PSRELEVMASK.Ident, PSRELEVMASK.Type));
            type.Add(new MessageType(PSRPOS.Ident, PSRPOS.Type));
            // These three entries use literal names instead of a Type field, so Find(string) must
            // be given these exact strings.
            type.Add(new MessageType(Range.Ident, "Range"));
            type.Add(new MessageType(RangeCmp.Ident, "RangeCmp"));
            type.Add(new MessageType(RangeCmp2.Ident, "RangeCmp2"));
            type.Add(new MessageType(RawAlm.Ident, RawAlm.Type));
            type.Add(new MessageType(RxVersion.Ident, RxVersion.Type));
            type.Add(new MessageType(RxTime.Ident, RxTime.Type));
            type.Add(new MessageType(SBASControl.Ident, SBASControl.Type));
            // TrackStat is registered under the name "Raw", so a lookup by "TrackStat" will not
            // find it.
            type.Add(new MessageType(TrackStat.Ident, "Raw"));
            type.Add(new MessageType(ValidModel.Ident, ValidModel.Type));
            type.Add(new MessageType(LorlerixBestSolution.Ident, LorlerixBestSolution.Type));
            type.Add(new MessageType(LorlerixSolutions.Ident, LorlerixSolutions.Type));
            type.Add(new MessageType(LorlerixTrackStat.Ident, LorlerixTrackStat.Type));
        }

        public int Count { get { return type.Count; } }
        /// <summary>
        /// Indexing past Count throws ArgumentOutOfRangeException from the underlying List.
        /// </summary>
        public MessageType this[int i] { get { return type[i]; } }
        /// <summary>
        /// A linear, case-sensitive scan. With duplicate names, the first index wins, and -1 means
        /// no match.
        /// </summary>
        public int Find(string name)
        {
            int n = type.Count;
            for (int i = 0; i < n; ++i)
            {
                if (type[i].Name == name) return i;
            }
            return -1;
        }
        /// <summary>
        /// Returns the index of the first entry whose Ident equals id.
        /// </summary>
        public int Find(int id)
        {
            int n = type.Count;
            for (int i = 0; i < n; ++i)
            {
                if (type[i].Ident == id) return i;
            }
            if (type.Count > 0) return type[0].Ident;
            return -1;
        }
    }
}
