/*
 * Tracks, for each reference station, how many seconds old its latest RTCM correction is, and
 * raises StationLatencyDataChanged whenever those figures change. Messages from the RTCM component
 * must pass an aggregate of a client filter and a station filter before ProcessMessage stamps a
 * latency. A one-second UI timer then ages every entry by a second until the next message resets
 * it. Device channel and station events rebuild the station filter and drop stations that are no
 * longer selected. The HF, Ultra and Apex subclasses change which messages and stations pass, and
 * Ultra and Apex also count recently seen satellites, which they report as SummaryCount.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using IXMETRA.GNSS;
using IXMETRA.IO.RTCM;
using IXMETRA.AppDefn.IO;

namespace Lorlerix.API.CorrectionDevice
{
    public class StationLatencyInputData : IStationLatencyInputData, IDisposable
    {
        public event IStationLatencyInputDataHandler StationLatencyDataChanged;

        /// <summary>
        /// Optional band requirement: while IsSupported is false any band is acceptable; EnsureBand
        /// sets both the value and the flag.
        /// </summary>
        private DataItem<ChannelBandType> bandToUse = new DataItem<ChannelBandType>();
        private IServiceDesc serviceDesc;
        private ICorrectionDevice device;
        private RTCMComponent rtcmComponent;

        /// <summary>
        /// Every incoming message is tested against this aggregate; the client and station filters,
        /// plus any filter a subclass adds in Setup, are its members.
        /// </summary>
        protected AggregateRTCMFilter rtcmFilter = new AggregateRTCMFilter();
        protected StationRTCMFilter stationFilter = new StationRTCMFilter();
        protected IRTCMFilter clientFilter = new AllMessagesRTCMFilter();

        /// <summary>
        /// Station ID to latency in seconds, also used as the lock for updates. It is filled
        /// lazily: a station appears only when its first accepted message arrives.
        /// </summary>
        private Dictionary<int, double> latencies = new Dictionary<int, double>();
        private string serviceName;
        protected bool extraDebug = false;

        /// <summary>
        /// Window passed to ResolveTo when turning a header zCount into a full GPS time.
        /// </summary>
        private static TimeSpan anHour = TimeSpan.FromHours( 1 );

        /// <summary>
        /// Milliseconds added to GPSTime.Now before each latency is computed; being static, one
        /// value applies to every instance.
        /// </summary>
        public static double GPSOffsetMS { get; set; }

        public StationLatencyInputData( IServiceDesc serviceDesc, ICorrectionDevice device, RTCMComponent rtcmComponent )
        {
            this.serviceName = serviceDesc.Name;
            this.serviceDesc = serviceDesc;
            // Assigning through the setter keeps rtcmFilter's membership in step with
            // clientFilter.
            ClientFilter = new AllMessagesRTCMFilter();
            rtcmFilter.AddFilter( ClientFilter );
            rtcmFilter.AddFilter( stationFilter );

            this.device = device;
            this.rtcmComponent = rtcmComponent;
            this.rtcmComponent.RTCMMessage += rtcmComponent_RTCMMessage;

            // Starts with no band requirement, so Enabled reports true until EnsureBand is called.
            bandToUse.IsSupported = false;
            
            // Setup is virtual and runs inside the base constructor, so overrides execute before a
            // subclass constructor body; they can use fields with initializers but not values a
            // subclass constructor assigns.
            Setup();
            
            // The timer starts only after Setup has configured the filters; Dispose removes this
            // same handler.
            IXMETRA.Timer.UI.FireEvery( TimeSpan.FromSeconds( 1.0 ), LatencyUpdater );
        }

        public string ServiceName
        {
            get { return serviceName; }
        }

        public IServiceDesc ServiceDesc
        {
            get { return serviceDesc; }
        }

        public ICorrectionDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// True when no band is required, or when at least one of the device's channels, not only
        /// the active one, is on the required band.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if ( !bandToUse.IsSupported )
                {
                    return true;
                }

                for ( int index = 0; index < Device.ChannelCount; index++ )
                {
                    IChannel channel = Device.GetChannel( index );
                    if ( bandToUse.Value == channel.Band )
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public IList<int> Stations
        {
            get
            {
                // Returns a copy, so callers can iterate while messages keep changing the
                // dictionary.
                return new List<int>( latencies.Keys );
            }
        }

        public double this[ int station ]
        {
            // Throws KeyNotFoundException for a station that has no latency yet; Stations lists
            // the valid keys.
            get { return latencies[ station ]; }
        }

        /// <summary>
        /// Number of stations with a latency; Ultra and Apex override it to count satellites
        /// instead.
        /// </summary>
        public virtual int SummaryCount
        {
            get { return latencies.Count; }
        }

        public void EnsureBand( ChannelBandType band )
        {
            bandToUse.Value = band;
            bandToUse.IsSupported = true;
        }

        public IRTCMFilter ClientFilter
        {
            get
            {
                return clientFilter;
            }
            // Swaps the member inside rtcmFilter before storing the new value, so the old client
            // filter no longer takes part in acceptance.
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException( "ClientRTCMFilter" );
                }
                rtcmFilter.RemoveFilter( clientFilter );
                rtcmFilter.AddFilter( value );
                clientFilter = value;
            }
        }

        /// <summary>
        /// Drives the RTCM component; this class never pumps it on its own.
        /// </summary>
        public void Cycle()
        {
            rtcmComponent.Cycle();
        }

        /// <summary>
        /// Subscribes to device channel and station changes so the station list follows the
        /// selection; an override that skips base.Setup gives up these subscriptions.
        /// </summary>
        protected virtual void Setup()
        {
            device.ChannelChanged += UpdateStationList;
            device.StationChanged += StationChanged;
        }

        /// <summary>
        /// Active stations become the station filter's list, and latencies for stations outside it
        /// are removed. For example, with latencies for {5, 9} and active stations {5, 7}, station
        /// 9 is dropped and listeners are told; station 7 gets no entry until a message from it
        /// arrives.
        /// </summary>
        protected void RefreshStationList()
        {
            lock ( latencies )
            {
                Dictionary<int, bool> latencyStations = GetActiveStations();
                stationFilter.SetStationList( latencyStations.Keys );

                // Cull latency data for any stations no longer included
                List<int> cullStations = new List<int>();
                foreach ( int key in latencies.Keys )
                {
                    if ( !latencyStations.ContainsKey( key ))
                    {
                        cullStations.Add( key );
                    }
                }
                foreach ( int key in cullStations )
                {
                    latencies.Remove( key );
                }
                // No event when nothing was culled, so a change that only adds stations stays
                // silent.
                if ( cullStations.Count > 0 )
                {
                    FireLatencyUpdate();
                }
            }
        }

        /// <summary>
        /// Selected stations of the active channel, used as a set whose values are always true.
        /// Returns empty when there is no active channel or it is not on the band set by
        /// EnsureBand, which leaves the station filter's list empty.
        /// </summary>
        protected virtual Dictionary<int, bool> GetActiveStations()
        {
            Dictionary<int, bool> stations = new Dictionary<int, bool>();
            IChannel channel = device.ActiveChannel;
            if ( channel == null )
            {
                return stations;
            }
            if ( bandToUse.IsSupported && 
                 bandToUse.Value != device.ActiveChannel.Band )
            {
                return stations;
            }

            foreach ( IStation station in channel.AllStations )
            {
                if ( station.Selected )
                {
                    stations[ station.StationID ] = true;
                }
            }

            return stations;
        }

        /// <summary>
        /// Records one accepted message: the header's zCount, in seconds, is resolved against the
        /// offset-corrected now within a one-hour window, and the gap becomes the station's
        /// latency; a resolved time 2.3 s before now stores 2.3.
        /// </summary>
        protected virtual void ProcessMessage( Message message )
        {
            lock ( latencies )
            {
                int stationID = message.TheHeader.stationID;
                // The first message from a station creates its entry; only RefreshStationList
                // removes it again.
                if ( !latencies.ContainsKey( stationID ))
                {
                    latencies.Add( stationID, 0 );
                }

                GPSTime now = GPSTime.Now + TimeSpan.FromMilliseconds( GPSOffsetMS );
                GPSTime resolved = now.ResolveTo( TimeSpan.FromSeconds( message.TheHeader.zCount ), anHour );
                TimeSpan latency = now - resolved;
                latencies[ stationID ] = latency.TotalSeconds;

                // Fires while the lock is still held, so handlers run under it.
                FireLatencyUpdate();
            }
        }

        /// <summary>
        /// If no updates have been received for a station, we need to increment its latency
        /// value so that display always makes sense.
        /// </summary>
        protected virtual void LatencyUpdater( object notUsed, EventArgs ignored )
        {
            // Adding 1.0 per one-second tick keeps an idle station's latency growing in real time:
            // a station at 2.3 s after its last message reads 5.3 after three ticks with no new
            // message.
            lock ( latencies )
            {
                // Very important that we create a new collection since we don't actually
                // know what latencies contains is sorted and we need, by definition that we 
                // visit every station exactly once.
                List<int> stationList = new List<int>( latencies.Keys );
                if ( stationList.Count == 0 )
                {
                    // With no stations nothing fires, so an empty instance raises no timer events.
                    return;
                }
                foreach ( int stationID in stationList )
                {
                    if ( latencies.ContainsKey( stationID ))
                    {
                        latencies[ stationID ] += 1.0;
                    }
                }

                FireLatencyUpdate();
            }
        }

        /// <summary>
        /// Empties latencies without firing; since the timer stays silent while empty, listeners
        /// hear nothing until a message adds a station again.
        /// </summary>
        protected void ClearLatencies()
        {
            latencies.Clear();
        }

        /// <summary>
        /// Both channel and station change handlers ignore their argument and rebuild the whole
        /// list.
        /// </summary>
        private void UpdateStationList( int notUsed )
        {
            RefreshStationList();
        }

        private void StationChanged( string notUsed )
        {
            RefreshStationList();
        }

        private void FireLatencyUpdate()
        {
            IStationLatencyInputDataHandler handler = StationLatencyDataChanged;
            if ( handler != null )
            {
                handler( this );
            }
        }

        /// <summary>
        /// Only messages rtcmFilter accepts reach ProcessMessage, the virtual entry point that
        /// subclasses extend.
        /// </summary>
        private void rtcmComponent_RTCMMessage( RTCMComponent notUsed, Message message )
        {
            bool accepted = rtcmFilter.AcceptMessage( message );
            if ( accepted )
            {
                ProcessMessage( message );
            }
        }

        /// <summary>
        /// Builds text such as "Name:  + 12=2.3 + 15=0.8", one decimal per latency, in dictionary
        /// order.
        /// </summary>
        public override string ToString()
        {
            string output = device.DisplayName + ": ";
            foreach ( int station in latencies.Keys )
            {
                output = output + " + " + station + "=" + latencies[ station ].ToString( "f1" );
            }
            return output;
        }

        public void Dispose()
        {
            Dispose( true );
        }

        /// <summary>
        /// Detaches the timer, RTCM and device handlers registered in the base constructor and
        /// Setup, then drops the device reference; with disposing false it does nothing.
        /// </summary>
        public void Dispose( bool disposing )
        {
            if ( disposing )
            {
                IXMETRA.Timer.UI.Remove( LatencyUpdater );
                rtcmComponent.RTCMMessage -= rtcmComponent_RTCMMessage;

                device.ChannelChanged -= UpdateStationList;
                device.StationChanged -= StationChanged;
                device = null;
            }
        }

        
    }

    /// <summary>
    /// HF variant: only the message types in hfTypes pass the client filter, and active stations
    /// come from every HF channel rather than only the active one.
    /// </summary>
    public class HFStationLatencyInputData : StationLatencyInputData
    {
        private static int[] hfTypes = new int[] { 1, 2, 3, 9, 15, 59 };

        public HFStationLatencyInputData( ICorrectionDevice device, RTCMComponent rtcmComponent ) :
            base( ServiceDirectory.HF, device, rtcmComponent )
        {
            // Runs after the base constructor, so Setup has already run; from here on Enabled
            // requires the device to have an HF channel.
            EnsureBand( ChannelBandType.HF );
        }

        protected override void Setup()
        {
            // Keeps the base device subscriptions, then replaces the client filter through the
            // property so rtcmFilter drops the default one.
            base.Setup();
            TypedRTCMFilter hFmessages = new TypedRTCMFilter( hfTypes );
            ClientFilter = hFmessages;
        }

        /// <summary>
        /// Collects selected stations from every HF channel, so a selected HF station stays in the
        /// filter even while another channel is active.
        /// </summary>
        protected override Dictionary<int, bool> GetActiveStations()
        {
            Dictionary<int,bool> stations = new Dictionary<int,bool>();
            for ( int index = 0; index < Device.ChannelCount; index++ )
            {
                IChannel channel = Device.GetChannel( index );
                if ( channel.Band != ChannelBandType.HF )
                {
                    continue;
                }
                foreach ( IStation station in channel.AllStations )
                {
                    if ( station.Selected )
                    {
                        stations[ station.StationID ] = true;
                    }
                }
            }
            return stations;
        }
    }

    /// <summary>
    /// Ultra variant: latencies for a fixed set of station IDs, plus a count of satellites named in
    /// recent orbit, clock and type 44 messages; latencies are cleared when the device's active
    /// channel changes.
    /// </summary>
    public class UltraStationLatencyInputData : StationLatencyInputData
    {
        /// <summary>
        /// Specified amount of time that satellites are considered to provide
        /// correction information in an Ultra channel.  After this amount of time
        /// we need to start ignoring it.
        /// </summary>
        public const int usableAge = 360;

        /// <summary>
        /// Fixed list; because Setup here does not call base.Setup, device channel and station
        /// events never change it.
        /// </summary>
        private static int[] ultraStations = new int[] { 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75 };
        /// <summary>
        /// Satellite ID to the time it was last named in a parsed message; entries older than
        /// usableAge seconds are dropped on each timer tick.
        /// </summary>
        private Dictionary<int, DateTime> satellites = new Dictionary<int, DateTime>();
        private string channelID;
        private ICorrectionDevice device;

        public UltraStationLatencyInputData( ICorrectionDevice _device, RTCMComponent rtcmComponent ) :
            base( ServiceDirectory.Ultra, _device, rtcmComponent )
        {
            device = _device;
            // ActiveChannel may be null, in which case channelID stays null until the first
            // channel change.
            if ( device.ActiveChannel != null )
            {
                channelID = device.ActiveChannel.ChannelID;
            }
            device.ActiveChannelChanged += HandleActiveChannelChanged;
        }

        private void HandleActiveChannelChanged()
        {
            string newChannelID = string.Empty;
            if ( device.ActiveChannel != null )
            {
                newChannelID = device.ActiveChannel.ChannelID;
            }
            // Latencies are cleared only when the ID differs. A null stored ID compares unequal to
            // the empty string, so going from no channel to still no channel also clears.
            if ( String.Compare( newChannelID, channelID ) != 0 )
            {
                ClearLatencies();
            }
            channelID = newChannelID;
        }

        /// <summary>
        /// Reports recently seen satellites, not stations.
        /// </summary>
        public override int SummaryCount
        {
            get
            {
                return satellites.Count;
            }
        }

        protected override void Setup()
        {
            // Match only Ultra stations
            //
            stationFilter.SetStationList( ultraStations );

            // And watch for specific RTCM messages that will tell us the
            // extend of visible satellites.
            //
            TypedRTCMFilter ultraEphemeris = new TypedRTCMFilter();
            ultraEphemeris.AddType( 1 );
            ultraEphemeris.AddType( 44 );
            ultraEphemeris.AddType( 48 );
            ultraEphemeris.AddType( 49 );
            // Joins the aggregate beside the client and station filters.
            rtcmFilter.AddFilter( ultraEphemeris );
        }

        protected override void ProcessMessage( Message message )
        {
            // The base records the station latency first; the switch then refreshes satellite
            // timestamps for the types added in Setup, while other types only update latency.
            base.ProcessMessage( message );
            switch ( message.Header.TypeID )
            {
                // Types 1 and 44 are both read with the Type44 parser.
                case 1:
                case 44:
                    ProcessType44( message );
                    break;
                case 48:
                    ProcessType48( message );
                    break;
                case 49:
                    ProcessType49( message );
                    break;   
            }
        }

        private void ProcessType44( Message message )
        {
            Type44 msg = new Type44( message );
            // A message that does not parse as valid leaves the satellite table unchanged.
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                Type44.SV sv = msg.GetSV( i );
                int prn = sv.prn.Value;
                // Overwrites any earlier time, so a satellite named again stays fresh.
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }
        
        private void ProcessType48( Message message )
        {
            Type48 msg = new Type48( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                UltraOrbit orbit = msg.GetOrbit( i );
                int prn = orbit.Slot.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }
        
        private void ProcessType49( Message message )
        {
            Type49 msg = new Type49( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                UltraClock clock = msg.GetClock( i );
                int prn = clock.Slot.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }

        /// <summary>
        /// Expired IDs are gathered first and removed after the loop, because a Dictionary cannot
        /// change while its keys are enumerated. With usableAge 360, a satellite last seen 361 s
        /// ago is removed and one seen 360 s ago is kept.
        /// </summary>
        private void RemoveOldSatelliteTrackers()
        {
            List<int> removeSats = new List<int>();
            DateTime now = IXMETRA.Timer.Now;
            TimeSpan age;
            foreach ( int sat in satellites.Keys )
            {
                age = now - satellites[ sat ];
                if ( age.TotalSeconds > usableAge )
                {
                    removeSats.Add( sat );
                }
            }
            foreach ( int sat in removeSats )
            {
                satellites.Remove( sat );
            }
        }

        protected override void LatencyUpdater( object notUsed, EventArgs ignored )
        {
            // Pruning happens before the base ages latencies and fires, so SummaryCount is current
            // when listeners run.
            RemoveOldSatelliteTrackers();
            base.LatencyUpdater( notUsed, ignored );
        }
    }

    /// <summary>
    /// Apex variant, built like the Ultra one: station IDs 81 and 82, with satellites tracked from
    /// message types 50, 51, 38 and 39.
    /// </summary>
    public class ApexStationLatencyInputData : StationLatencyInputData
    {
        /// <summary>
        /// Specified amount of time that satellites are considered to provide
        /// correction information in an Apex channel.  After this amount of time
        /// we need to start ignoring it.
        /// </summary>
        public const int usableAge = 360;

        private static int[] apexStations = new int[] { 81, 82 };
        private Dictionary<int, DateTime> satellites = new Dictionary<int, DateTime>();
        private string channelID;
        private ICorrectionDevice device;

        public ApexStationLatencyInputData( ICorrectionDevice _device, RTCMComponent rtcmComponent ) :
            base( ServiceDirectory.Apex, _device, rtcmComponent )
        {
            device = _device;
            if ( device.ActiveChannel != null )
            {
                channelID = device.ActiveChannel.ChannelID;
            }
            device.ActiveChannelChanged += HandleActiveChannelChanged;
        }

        private void HandleActiveChannelChanged()
        {
            string newChannelID = string.Empty;
            if ( device.ActiveChannel != null )
            {
                newChannelID = device.ActiveChannel.ChannelID;
            }
            // Same clearing rule as the Ultra variant, including null versus empty channel IDs.
            if ( String.Compare( newChannelID, channelID ) != 0 )
            {
                ClearLatencies();
            }
            channelID = newChannelID;
        }

        public override int SummaryCount
        {
            get
            {
                return satellites.Count;
            }
        }

        protected override void Setup()
        {
            // Match only Apex stations
            //
            stationFilter.SetStationList( apexStations );

            // And watch for specific RTCM messages that will tell us the
            // extend of visible satellites.
            //
            TypedRTCMFilter apexEphemeris = new TypedRTCMFilter();
            apexEphemeris.AddType( 50 );
            apexEphemeris.AddType( 51 );
            apexEphemeris.AddType( 38 );
            apexEphemeris.AddType( 39 );
            rtcmFilter.AddFilter( apexEphemeris );
        }

        protected override void ProcessMessage( Message message )
        {
            // Types 50 and 51 name satellites by PRN, types 38 and 39 by slot; all four feed the
            // same satellites table.
            base.ProcessMessage( message );
            switch ( message.Header.TypeID )
            {
                case 50:
                    ProcessType50( message );
                    break;
                case 51:
                    ProcessType51( message );
                    break;
                case 38:
                    ProcessType38( message );
                    break;
                case 39:
                    ProcessType39( message );
                    break;
            }
        }

        private void ProcessType50( Message message )
        {
            Type50 msg = new Type50( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                ApexOrbit orbit = msg.GetOrbit( i );
                int prn = orbit.PRN.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }

        private void ProcessType51( Message message )
        {
            Type51 msg = new Type51( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                ApexClock clock = msg.GetClock( i );
                int prn = clock.PRN.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }

        private void ProcessType38( Message message )
        {
            Type38 msg = new Type38( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                ApexOrbit orbit = msg.GetOrbit( i );
                int prn = orbit.Slot.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }

        private void ProcessType39( Message message )
        {
            Type39 msg = new Type39( message );
            if ( !msg.IsValid )
            {
                return;
            }
            int nmrsv = msg.NmrSV;
            for ( int i = 0; i < nmrsv; i++ )
            {
                ApexClock clock = msg.GetClock( i );
                int prn = clock.Slot.Value;
                satellites[ prn ] = IXMETRA.Timer.Now;
            }
        }

        /// <summary>
        /// Same two-pass removal and 360-second limit as the Ultra variant.
        /// </summary>
        private void RemoveOldSatelliteTrackers()
        {
            List<int> removeSats = new List<int>();
            DateTime now = IXMETRA.Timer.Now;
            TimeSpan age;
            foreach ( int sat in satellites.Keys )
            {
                age = now - satellites[ sat ];
                if ( age.TotalSeconds > usableAge )
                {
                    removeSats.Add( sat );
                }
            }
            foreach ( int sat in removeSats )
            {
                satellites.Remove( sat );
            }
        }

        protected override void LatencyUpdater( object notUsed, EventArgs ignored )
        {
            // Pruning precedes the base tick so SummaryCount is current when listeners run.
            RemoveOldSatelliteTrackers();
            base.LatencyUpdater( notUsed, ignored );
        }
    }
}
