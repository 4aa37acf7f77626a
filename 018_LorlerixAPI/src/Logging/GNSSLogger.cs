/*
 * Groups the loggers for a GNSS device into an indexable set in this order: GPS ephemeris, GLONASS
 * ephemeris, almanac and raw I/O. Assigning GNSS moves the three observation loggers' change
 * subscriptions from the old device to the new one. Raw bytes reach the I/O logger only through
 * LiveBytesInput.
 */
using System.Collections;
using System.Collections.Generic;
using GNSSDevice = Lorlerix.API.GNSSDevice;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class GNSSLogger : ILoggerSet
    {
        public GNSSLogger(IXMETRA.Timer timer)
        {
            this.ioLogger = new IOLogger(ALFStream.IODataType, ALFStream.IODeviceType);
            this.almanacLogger = new AlmanacLogger();
            this.ephemLogger = new GPSEphemLogger();
            this.gloEphemLogger = new GlonassEphemerisLogger();
            this.loggers = new List<ILogger>();
            this.loggers.Add(this.ephemLogger);
            this.loggers.Add(this.gloEphemLogger);
            this.loggers.Add(this.almanacLogger);
            this.loggers.Add(this.ioLogger);
        }

        public GNSSDevice.IGNSSDevice GNSS
        {
            get { return this.gnss; }
            set { this.SetGNSS(value); }
        }

        private void SetGNSS(GNSSDevice.IGNSSDevice value)
        {
            // Assigning the same device again returns early, which keeps the handlers from being
            // subscribed twice.
            if (this.gnss == value)
            {
                return;
            }

            if (this.gnss != null)
            {
                // Unsubscribing first stops the old device's events from reaching these loggers
                // after the switch. Assigning null clears the device and adds no new
                // subscriptions.
                this.gnss.Observation.AlmanacChanged -= this.almanacLogger.OnAlmanacChanged;
                this.gnss.Observation.GPSEphemerisChanged -= this.ephemLogger.OnEphemerisChanged;
                this.gnss.Observation.GlonassEphemerisChanged -= this.gloEphemLogger.OnEphemerisChanged;
            }

            this.gnss = value;

            if (this.gnss != null)
            {
                // Each logger is seeded with the current data before subscribing, so it has a
                // starting value even if no change event arrives.
                this.almanacLogger.Almanac = this.gnss.Observation.Almanac;
                this.ephemLogger.Ephemeris = this.gnss.Observation.GPSEphemeris;
                this.gloEphemLogger.Ephemeris = this.gnss.Observation.GlonassEphemeris;
                this.gnss.Observation.AlmanacChanged += this.almanacLogger.OnAlmanacChanged;
                this.gnss.Observation.GPSEphemerisChanged += this.ephemLogger.OnEphemerisChanged;
                this.gnss.Observation.GlonassEphemerisChanged += this.gloEphemLogger.OnEphemerisChanged;
            }
        }

        public void LiveBytesInput(Bytes bytes)
        {
            this.ioLogger.LiveBytesInput(bytes);
        }

        public int Count { get { return this.loggers.Count; } }

        public ILogger this[int index] { get { return this.loggers[index]; } }

        public IEnumerator<ILogger> GetEnumerator()
        {
            return this.loggers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private GNSSDevice.IGNSSDevice gnss;
        private IOLogger ioLogger;
        private GPSEphemLogger ephemLogger;
        private GlonassEphemerisLogger gloEphemLogger;
        private AlmanacLogger almanacLogger;
        private List<ILogger> loggers;
    }
}
