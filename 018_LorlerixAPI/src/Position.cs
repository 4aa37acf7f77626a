/*
 * Holds a position solution with its optional features, and a set of positions for one epoch, and
 * flattens both to a binary form. PositionFeatures keeps one feature per TypeID. Position owns its
 * fixed parts plus a PositionFeatures, and PositionSet holds Positions plus template features.
 * Copy and ReadFrom fill objects already held, so a Position carries only the features it already
 * holds or that CreateKnown can make. For the same reason a PositionSet gives each new position
 * its templates before decoding into it. Every binary form is written in ByteOrder.PC, and each
 * ReadFrom returns false on any exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /// <summary>
    /// The optional features of a position, looked up by TypeID. On the wire each feature is
    /// written as its id, its length and its bytes, so a reader skips the features it does not
    /// hold.
    /// </summary>
    public class PositionFeatures : IPositionFeatures
    {
        /// <summary>
        /// List order is insertion order, which is also the wire order. Because Add replaces by id,
        /// each TypeID appears at most once.
        /// </summary>
        private List<IPositionFeature> features = new List<IPositionFeature>();

        public int Length { get { return features.Count; } }
        public IPositionFeature this[int index] { get { return features[index]; } }

        /// <summary>
        /// A linear search that returns the first feature with a matching id.
        /// </summary>
        public IPositionFeature Find(int ident)
        {
            foreach (IPositionFeature feature in features)
                if (feature.TypeID == ident)
                    return feature;
            return null;
        }

        /// <summary>
        /// A feature of an id already held replaces the old one.
        /// </summary>
        public void Add(IPositionFeature feature)
        {
            // Replacing in place keeps the old entry's slot, so the encoded order of the other
            // features does not shift.
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].TypeID == feature.TypeID)
                {
                    features[i] = feature;
                    return;
                }
            }
            features.Add(feature);
        }

        public IEnumerator<IPositionFeature> GetEnumerator() { return features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return features.GetEnumerator(); }

        /// <summary>
        /// The result is an empty set. Unlike Position.CreateDefault, it does not make defaults of
        /// the held features.
        /// </summary>
        public IPositionFeatures CreateDefault() { return new PositionFeatures(); }

        /// <summary>
        /// Each feature is cloned, so the copy shares no feature objects with this set. Duplicate
        /// checks are not needed because this set's ids are already unique.
        /// </summary>
        public IPositionFeatures Clone()
        {
            PositionFeatures copy = new PositionFeatures();
            foreach (IPositionFeature feature in features)
                copy.features.Add(feature.Clone());
            return copy;
        }
        object ICloneable.Clone() { return Clone(); }

        /// <summary>
        /// Features stay in the set; only their values are reset.
        /// </summary>
        public void SetToDefault()
        {
            foreach (IPositionFeature feature in features)
                feature.SetToDefault();
        }

        /// <summary>
        /// Keeps this set's features; each takes the value of the other's feature of the same id,
        /// or its default when the other has none.
        /// </summary>
        public void Copy(IPositionFeatures t)
        {
            // Features held only by t are not added. For example, if this set holds DOP and
            // Velocity and t holds DOP and FixInfo, DOP is copied, Velocity is reset, and FixInfo
            // is ignored. A null t resets every feature.
            foreach (IPositionFeature feature in features)
            {
                IPositionFeature from = t == null ? null : t.Find(feature.TypeID);
                if (from != null)
                    feature.Copy(from);
                else
                    feature.SetToDefault();
            }
        }

        /// <summary>
        /// Measures the size by doing a full encode on each call.
        /// </summary>
        public int BytesRequired { get { return Encode().Length; } }

        public bool Decode(Bytes bytes)
        {
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // The layout is an Int32 count followed by, for each feature, an Int32 id, an
                // Int32 length and that many bytes. Any exception while reading, such as running
                // out of input, makes the method return false.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    int ident = reader.ReadInt32();
                    int length = reader.ReadInt32();
                    byte[] data = reader.ReadBytes(length);
                    // A short read means the input ended inside a feature. Features decoded before
                    // this point keep their new values.
                    if (data.Length != length)
                        return false;
                    // A feature already held is decoded in place. For an id that is neither held
                    // nor known, the bytes have already been consumed thanks to the length prefix,
                    // so they are simply dropped.
                    IPositionFeature feature = Find(ident);
                    if (feature == null)
                    {
                        feature = CreateKnown(ident);
                        if (feature != null)
                            features.Add(feature);
                    }
                    // One failed feature decode stops the whole read with false.
                    if (feature != null && !feature.Decode(new Bytes(data)))
                        return false;
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// A new feature of a type this assembly holds, so features read from the wire come back
        /// even into a position that did not have them; null for other ids, which are skipped.
        /// </summary>
        private static IPositionFeature CreateKnown(int ident)
        {
            // A new feature type needs a case here. Otherwise it can only be read back into a
            // position that already holds it.
            switch (ident)
            {
                case DOPFeature.DOP_ID: return new DOPFeature();
                case FixInfoFeature.FIXINFO_ID: return new FixInfoFeature();
                case HeadingInfoFeature.HEADINGINFO_ID: return new HeadingInfoFeature();
                case GeoidSeparationFeature.GEOIDSEPARATION_ID: return new GeoidSeparationFeature();
                case VelocityFeature.VelocityID: return new VelocityFeature();
                case UKOOAFeature.UKOOA_ID: return new UKOOAFeature();
                case DiffInfoFeature.DIFFINFO_ID: return new DiffInfoFeature();
                case CartesianPositionFeature.CARTESIANPOSITION_ID: return new CartesianPositionFeature();
                case GNSSDevice.NMEADataFeature.NMEADATA_ID: return new GNSSDevice.NMEADataFeature();
                default: return null;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The count and per-feature order must match what ReadFrom expects.
            writer.Write(features.Count);
            foreach (IPositionFeature feature in features)
            {
                // Each feature is encoded first so that its length can be written before its
                // bytes.
                Bytes data = feature.Encode();
                writer.Write(feature.TypeID);
                writer.Write(data.Length);
                writer.Write(data.GetData(), 0, data.Length);
            }
        }
    }

    /// <summary>
    /// One position solution: where, when, how it was fixed, the satellites and the optional
    /// features. Setting a part copies the value in and raises that part's change event.
    /// </summary>
    public class Position : IPosition
    {
        /// <summary>
        /// PositionSet.Find looks positions up by this value.
        /// </summary>
        private int ident;
        private Geog geog = new Geog();
        private GeoidSeparation geoidSeparation = new GeoidSeparation();
        private Velocity velocity = new Velocity();
        private FixInfo fixInfo = new FixInfo();
        private Constellation constellation = new Constellation();
        /// <summary>
        /// MinValue stands for no time; SetToDefault restores it.
        /// </summary>
        private DateTime utcTime = DateTime.MinValue;
        private PositionFeatures features = new PositionFeatures();

        public Position()
        {
        }

        /// <summary>
        /// Takes clones of the other's features, then its values.
        /// </summary>
        public Position(IPosition position)
        {
            // Features are cloned first because Copy fills only features already held. Without
            // this step the new position would carry none of the source's features.
            foreach (IPositionFeature feature in position.Features)
                features.Add(feature.Clone());
            Copy(position);
        }

        public event EventHandler GeogChanged;
        public event EventHandler GeoidSeparationChanged;
        public event EventHandler VelocityChanged;
        public event EventHandler FixInfoChanged;
        public event EventHandler ConstellationChanged;

        public int Ident { get { return ident; } set { ident = value; } }

        public Geog Geog
        {
            get { return geog; }
            // The held Geog is kept and filled from value, so later changes to the caller's object
            // do not reach this position. The event fires even when the value is unchanged.
            set { geog.Copy(value); Fire(GeogChanged); }
        }

        public GeoidSeparation GeoidSeparation
        {
            get { return geoidSeparation; }
            set { geoidSeparation.Copy(value); Fire(GeoidSeparationChanged); }
        }

        public Velocity Velocity
        {
            get { return velocity; }
            set { velocity.Copy(value); Fire(VelocityChanged); }
        }
        /// <summary>
        /// Returns the same object as the public Velocity property.
        /// </summary>
        IVelocity IPosition.Velocity { get { return velocity; } }

        public FixInfo FixInfo
        {
            get { return fixInfo; }
            set { fixInfo.Copy(value); Fire(FixInfoChanged); }
        }

        public Constellation Constellation
        {
            get { return constellation; }
            set { constellation.Copy(value); Fire(ConstellationChanged); }
        }
        IConstellation IPosition.Constellation { get { return constellation; } }

        public DateTime UTCTime
        {
            get { return utcTime; }
            // Unlike the other parts, setting the time raises no event.
            set { utcTime = value; }
        }

        public IPositionFeatures Features { get { return features; } }

        /// <summary>
        /// Adds a feature, replacing one of the same id.
        /// </summary>
        public void AddFeature(IPositionFeature feature)
        {
            features.Add(feature);
        }

        /// <summary>
        /// Copies the value of the given feature into the held feature of its id; adds it when
        /// none is held.
        /// </summary>
        public void UpdateFeature(IPositionFeature feature)
        {
            // A new feature is added as a clone, so this position never shares the caller's
            // feature object.
            IPositionFeature held = features.Find(feature.TypeID);
            if (held == null)
                features.Add(feature.Clone());
            else
                held.Copy(feature);
        }

        public T Find<T>(int typeID) where T : class, IPositionFeature
        {
            // Also returns null when the held feature of that id is not of type T.
            return features.Find(typeID) as T;
        }

        public static T Find<T>(int typeID, IPosition position) where T : class, IPositionFeature
        {
            if (position == null || position.Features == null)
                return null;
            return position.Features.Find(typeID) as T;
        }

        /// <summary>
        /// The value of the position's feature of that id, or the default of TValue when the
        /// position has no such feature.
        /// </summary>
        public static TValue FindValue<TFeature, TValue>(int typeID, IPosition position)
            where TFeature : PositionFeature<TValue>
        {
            TFeature feature = Find<TFeature>(typeID, position);
            // For example, with TValue double and no such feature, the result is 0.
            return feature == null ? default(TValue) : feature.Value;
        }

        private void Fire(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region IEnumerable

        public IEnumerator<IPositionFeature> GetEnumerator() { return features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return features.GetEnumerator(); }

        #endregion

        #region IRegularClass

        /// <summary>
        /// The new position holds a default instance of each feature type this one holds; no values
        /// are copied.
        /// </summary>
        public IPosition CreateDefault()
        {
            Position position = new Position();
            foreach (IPositionFeature feature in features)
                position.features.Add(feature.CreateDefault());
            return position;
        }

        public IPosition Clone() { return new Position(this); }
        object ICloneable.Clone() { return Clone(); }

        /// <summary>
        /// Resets every value but keeps the same features. No change events are raised.
        /// </summary>
        public void SetToDefault()
        {
            ident = 0;
            geog.SetToDefault();
            geoidSeparation.SetToDefault();
            velocity.SetToDefault();
            fixInfo.SetToDefault();
            constellation.SetToDefault();
            utcTime = DateTime.MinValue;
            features.SetToDefault();
        }

        /// <summary>
        /// Copies the values of another position. This position keeps its own features, each
        /// taking the value of the other's feature of the same id.
        /// </summary>
        public void Copy(IPosition t)
        {
            // No change events fire here, unlike the property setters.
            ident = t.Ident;
            geog.Copy(t.Geog);
            geoidSeparation.Copy(t.GeoidSeparation);
            velocity.Copy(t.Velocity);
            fixInfo.Copy(t.FixInfo);
            constellation.Copy(t.Constellation);
            Position other = t as Position;
            // When the source is a Position, its own UTC time is used; for any other IPosition,
            // the time comes from its fix info.
            utcTime = other != null ? other.utcTime : t.FixInfo.UTCTime;
            // Features held only by t are not taken over. That is why the copy constructor clones
            // t's features before calling Copy.
            features.Copy(t.Features);
        }

        #endregion

        #region IFlattenable

        /// <summary>
        /// Measures the size by doing a full encode on each call.
        /// </summary>
        public int BytesRequired { get { return Encode().Length; } }

        public bool Decode(Bytes bytes)
        {
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
            return bytes;
        }

        /// <summary>
        /// Fields must be read in exactly the order WriteTo writes them. A failure partway through
        /// leaves the earlier fields already overwritten.
        /// </summary>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                ident = reader.ReadInt32();
                geog.Phi = Angle.FromRadians(reader.ReadDouble());
                geog.Lambda = Angle.FromRadians(reader.ReadDouble());
                geog.Height = reader.ReadDouble();
                // DateTime(long) yields Kind Unspecified, because the kind is not part of the
                // stream.
                utcTime = new DateTime(reader.ReadInt64());
                if (!geoidSeparation.ReadFrom(reader))
                    return false;
                // Reset first, so that a stream written without velocity does not leave the
                // velocity this position held before the read.
                velocity.SetToDefault();
                if (reader.ReadBoolean())
                {
                    double speed = reader.ReadDouble();
                    velocity.Set(speed, new Heading(reader.ReadDouble()));
                }
                if (!fixInfo.ReadFrom(reader))
                    return false;
                ReadConstellation(reader);
                if (!features.ReadFrom(reader))
                    return false;
            }
            catch (Exception) { return false; }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(ident);
            writer.Write(geog.Phi.AsRadian.Value);
            writer.Write(geog.Lambda.AsRadian.Value);
            writer.Write(geog.Height);
            writer.Write(utcTime.Ticks);
            geoidSeparation.WriteTo(writer);
            // The flag goes first so the reader knows whether the speed and course doubles follow.
            writer.Write(velocity.IsValid);
            if (velocity.IsValid)
            {
                writer.Write(velocity.SpeedOverGround);
                writer.Write(velocity.CourseMadeGood.Value);
            }
            fixInfo.WriteTo(writer);
            WriteConstellation(writer);
            features.WriteTo(writer);
        }

        private void WriteConstellation(BinaryWriter writer)
        {
            // The constellation is written as three groups, GPS by PRN, GLONASS by slot and others
            // by ident. Each group is a count followed by one entry per satellite.
            writer.Write(constellation.GPS.NmrSV);
            for (int i = 0; i < constellation.GPS.NmrSV; i++)
            {
                IGPSSVInfo sv = constellation.GPS.GetSV(i);
                writer.Write(sv.PRN.Value);
                WriteSV(writer, sv.Elev, sv.Azi, sv.SNR, sv.SNR_L2, sv.Flags, sv.HasSNR, sv.HasSNRL2);
            }
            writer.Write(constellation.Glonass.NmrSV);
            for (int i = 0; i < constellation.Glonass.NmrSV; i++)
            {
                IGlonassSVInfo sv = constellation.Glonass.GetSV(i);
                writer.Write(sv.Slot.Value);
                WriteSV(writer, sv.Elev, sv.Azi, sv.SNR, sv.SNR_L2, sv.Flags, sv.HasSNR, sv.HasSNRL2);
            }
            writer.Write(constellation.Other.NmrSV);
            for (int i = 0; i < constellation.Other.NmrSV; i++)
            {
                ISVInfo<int> sv = constellation.Other.GetSV(i);
                writer.Write(sv.Ident);
                WriteSV(writer, sv.Elev, sv.Azi, sv.SNR, sv.SNR_L2, sv.Flags, sv.HasSNR, sv.HasSNRL2);
            }
        }

        private static void WriteSV(BinaryWriter writer, SAngle elev, SAngle azi, double snr, double snrL2,
            SVInfoFlags flags, bool hasSNR, bool hasSNRL2)
        {
            // flags is an enum copy, so setting these bits changes only what is written, not the
            // satellite's own flags. The bits let the reader tell whether an L2 SNR was present.
            if (hasSNR) flags |= SVInfoFlags.HasSNR;
            if (hasSNRL2) flags |= SVInfoFlags.HasSNRL2;
            writer.Write(elev.AsRadian.Value);
            writer.Write(azi.AsRadian.Value);
            writer.Write(snr);
            writer.Write(snrL2);
            writer.Write((int)flags);
        }

        private void ReadConstellation(BinaryReader reader)
        {
            // Cleared first, so the satellites read replace the held ones rather than adding to
            // them.
            constellation.SetToDefault();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                PRN prn = new PRN(reader.ReadInt32());
                SAngle elev, azi; double snr, snrL2; SVInfoFlags flags;
                ReadSV(reader, out elev, out azi, out snr, out snrL2, out flags);
                // The HasSNRL2 bit picks the overload that also records the L2 SNR. The snr value
                // is passed whether or not HasSNR is set.
                if ((flags & SVInfoFlags.HasSNRL2) != 0)
                    constellation.AddSV(prn, elev, azi, snr, snrL2, flags);
                else
                    constellation.AddSV(prn, elev, azi, snr, flags);
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Slot slot = new Slot(reader.ReadInt32());
                SAngle elev, azi; double snr, snrL2; SVInfoFlags flags;
                ReadSV(reader, out elev, out azi, out snr, out snrL2, out flags);
                if ((flags & SVInfoFlags.HasSNRL2) != 0)
                    constellation.AddSV(slot, elev, azi, snr, snrL2, flags);
                else
                    constellation.AddSV(slot, elev, azi, snr, flags);
            }
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int other = reader.ReadInt32();
                SAngle elev, azi; double snr, snrL2; SVInfoFlags flags;
                ReadSV(reader, out elev, out azi, out snr, out snrL2, out flags);
                // For the other group, snrL2 is read so the stream stays aligned, but it is not
                // passed on.
                constellation.AddSV(other, elev, azi, snr, flags);
            }
        }

        private static void ReadSV(BinaryReader reader, out SAngle elev, out SAngle azi, out double snr,
            out double snrL2, out SVInfoFlags flags)
        {
            // The read order must mirror WriteSV: elevation, azimuth, SNR, L2 SNR, then the flags
            // as an Int32.
            elev = SAngle.FromRadians(reader.ReadDouble());
            azi = SAngle.FromRadians(reader.ReadDouble());
            snr = reader.ReadDouble();
            snrL2 = reader.ReadDouble();
            flags = (SVInfoFlags)reader.ReadInt32();
        }

        #endregion
    }

    /// <summary>
    /// The positions of one epoch. Features added to the set are given, as fresh copies, to every
    /// position the set makes, so positions decoded into the set keep those features.
    /// </summary>
    public class PositionSet : IPositionSet
    {
        /// <summary>
        /// Every entry is a Position, because each path that adds to the list adds one.
        /// </summary>
        private List<IPosition> positions = new List<IPosition>();
        /// <summary>
        /// These are templates that are never handed out themselves; positions receive
        /// CreateDefault instances of them.
        /// </summary>
        private List<IPositionFeature> setFeatures = new List<IPositionFeature>();

        public int NmrPosition { get { return positions.Count; } }
        public IPosition this[int index] { get { return positions[index]; } }

        public IPosition Find(int ident)
        {
            foreach (IPosition position in positions)
                if (position.Ident == ident)
                    return position;
            return null;
        }

        /// <summary>
        /// The feature is given to every position the set makes, and a copy to each it holds.
        /// </summary>
        public void AddFeature(IPositionFeature feature)
        {
            // A template with the same id is replaced.
            setFeatures.RemoveAll(f => f.TypeID == feature.TypeID);
            setFeatures.Add(feature);
            foreach (IPosition position in positions)
            {
                Position p = position as Position;
                // A held position that already has that id keeps its own feature; one without it
                // gets a default instance.
                if (p != null && p.Features.Find(feature.TypeID) == null)
                    p.AddFeature(feature.CreateDefault());
            }
        }

        /// <summary>
        /// Makes a new position carrying the set's features and adds it.
        /// </summary>
        public Position AddPosition()
        {
            // Each position gets its own default instances of the templates, so no two positions
            // share a feature object.
            Position position = new Position();
            foreach (IPositionFeature feature in setFeatures)
                position.AddFeature(feature.CreateDefault());
            positions.Add(position);
            return position;
        }

        /// <summary>
        /// Holds the given position itself; any other IPosition is copied into a new Position.
        /// </summary>
        public void AddPosition(IPosition position)
        {
            // The given Position object is kept as it is, so later changes made by the caller show
            // up in the set.
            Position p = position as Position;
            positions.Add(p ?? new Position(position));
        }

        /// <summary>
        /// Replaces the held positions with those of the other set, best service rank first;
        /// positions of equal rank keep their order.
        /// </summary>
        public void RankSort(IPositionSet set)
        {
            positions.Clear();
            List<KeyValuePair<int, IPosition>> ranked = new List<KeyValuePair<int, IPosition>>();
            foreach (IPosition position in set)
            {
                IServiceDesc desc = ServiceDirectory.GetDesc(position);
                // A position with no service description gets int.MaxValue and is sorted after all
                // described ones.
                ranked.Add(new KeyValuePair<int, IPosition>(desc == null ? int.MaxValue : desc.Rank, position));
            }
            // A selection sort that moves the lowest rank to slot i. Because the comparison is a
            // strict <, ties keep their input order. For example, ranks [3a,1,3b,2] become
            // [1,3a,3b,2] after i=0, then [1,2,3a,3b] after i=1.
            for (int i = 0; i < ranked.Count; i++)
            {
                int best = i;
                for (int j = i + 1; j < ranked.Count; j++)
                    if (ranked[j].Key < ranked[best].Key)
                        best = j;
                KeyValuePair<int, IPosition> item = ranked[best];
                ranked.RemoveAt(best);
                ranked.Insert(i, item);
            }
            foreach (KeyValuePair<int, IPosition> item in ranked)
            {
                // The new position starts with the set's templates, then gains clones of any
                // source features it lacks. Copy then fills all values, so the position ends up
                // with the union of both feature lists.
                Position position = AddPosition();
                foreach (IPositionFeature feature in item.Value.Features)
                    if (position.Features.Find(feature.TypeID) == null)
                        position.AddFeature(feature.Clone());
                position.Copy(item.Value);
            }
        }

        #region IEnumerable

        public IEnumerator<IPosition> GetEnumerator() { return positions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return positions.GetEnumerator(); }

        #endregion

        #region IRegularClass

        public IPositionSet CreateDefault()
        {
            PositionSet set = new PositionSet();
            // The list is new, but the template objects are shared by reference with this set.
            set.setFeatures.AddRange(setFeatures);
            return set;
        }

        public IPositionSet Clone()
        {
            // The clone's positions are fresh Position copies, so they share no position objects
            // with this set.
            PositionSet set = (PositionSet)CreateDefault();
            foreach (IPosition position in positions)
                set.positions.Add(new Position(position));
            return set;
        }
        object ICloneable.Clone() { return Clone(); }

        /// <summary>
        /// Empties the set; its features stay for the positions made later.
        /// </summary>
        public void SetToDefault()
        {
            positions.Clear();
        }

        /// <summary>
        /// The templates are left untouched. Each copied position carries its source's features,
        /// not necessarily the set's.
        /// </summary>
        public void Copy(IPositionSet t)
        {
            positions.Clear();
            foreach (IPosition position in t)
                positions.Add(new Position(position));
        }

        #endregion

        #region IFlattenable

        public int BytesRequired { get { return Encode().Length; } }

        public bool Decode(Bytes bytes)
        {
            return ReadFrom(new OrderedBinaryReader(new BytesReader(bytes), ByteOrder.PC));
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            WriteTo(new OrderedBinaryWriter(new BytesWriter(bytes), ByteOrder.PC));
            return bytes;
        }

        /// <summary>
        /// Positions already held are read into; missing ones are made with the set's features.
        /// </summary>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                int count = reader.ReadInt32();
                // A negative count is rejected before the set is changed.
                if (count < 0)
                    return false;
                // Surplus positions are dropped from the end and missing ones are made with the
                // set's templates, so existing objects are reused. For example, with 3 held and a
                // count of 1, the last two are dropped and the first is read into.
                while (positions.Count > count)
                    positions.RemoveAt(positions.Count - 1);
                while (positions.Count < count)
                    AddPosition();
                foreach (IPosition position in positions)
                    if (!position.ReadFrom(reader))
                        return false;
            }
            catch (Exception) { return false; }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The layout is the Int32 count followed by each position in WriteTo form. ReadFrom
            // expects exactly this order.
            writer.Write(positions.Count);
            foreach (IPosition position in positions)
                position.WriteTo(writer);
        }

        #endregion
    }
}
