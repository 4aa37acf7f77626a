using System;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// Maps receiver satellite IDs onto per-constellation numbering that starts at 1, and builds
    /// request IDs for outgoing commands.
    /// </summary>
    public static class IDOffset
    {
        // IDs for satellite constellations.

        /// <summary>
        /// Smallest ID in block of IDs reserved for GPS satellites.
        /// </summary>
        public const int MinGPS = 1;

        /// <summary>
        /// Smallest ID in block of IDs reserved for GLONASS satellites.
        /// Septenrio reports GLONASS IDs from 38 to 61 (inclusive).
        /// </summary>
        public const int MinGlonass = 38;

        /// <summary>
        /// Smallest ID in block of IDs reserved for Galileo satellites.
        /// Septenrio reports Galileo IDs from 71 to 106 (inclusive).
        /// </summary>
        public const int MinGalileo = 71;

        /// <summary>
        /// Smallest ID in block of IDs reserved for SBAS satellites.
        /// Septenrio reports SBAS IDs from 120 to 138 (inclusive).
        /// </summary>
        public const int MinSBAS = 120;

        /// <summary>
        /// Upper bounds are inclusive. The GPS range ends at 37 because GLONASS starts at 38, so
        /// the ranges never overlap.
        /// </summary>
        private const int MaxGPS = 37;
        private const int MaxGlonass = 61;
        private const int MaxGalileo = 106;
        private const int MaxSBAS = 138;

        /// <summary>
        /// Convert <paramref name="id"/> to an internal ID and constellation type
        /// </summary>
        /// <param name="id">ID as reported by device</param>
        /// <param name="realID">Recovered, internal ID</param>
        /// <param name="constellation">Constellation type</param>
        public static void GetConstellation(int id, out int realID, out SVConstellation constellation)
        {
            // The ranges are tested in ascending order, and any ID that falls in a gap (for
            // example 62 to 70, or 107 to 119) goes to Unknown.
            if (id>=MinGPS && id<=MaxGPS)
            {
                // GPS IDs are used as they stand, with no offset.
                realID = id;
                constellation = SVConstellation.GPS;
            }
            else if (id >= MinGlonass && id <= MaxGlonass)
            {
                constellation = SVConstellation.Glonass;
                // Rebased so the first GLONASS ID maps to 1. For example, 38 becomes 1 and 61
                // becomes 24.
                realID = 1+(id - MinGlonass);
            }
            else if (id >= MinGalileo && id <= MaxGalileo)
            {
                constellation = SVConstellation.Galileo;
                // Galileo is rebased the same way. For example, 71 becomes 1 and 106 becomes 36.
                realID = 1+(id - MinGalileo);
            }
            else if (id >= MinSBAS && id <= MaxSBAS)
            {
                constellation = SVConstellation.SBAS;
                // SBAS is rebased the same way. For example, 120 becomes 1 and 138 becomes 19.
                realID = 1+(id - MinSBAS);
            }
            else
            {
                // A realID of 0 together with Unknown marks an ID outside every range. Callers
                // must check the constellation before using realID.
                realID = 0;
                constellation = SVConstellation.Unknown;
            }
        }
    }

    /// <summary>
    /// Alphanumeric identifiers to be used for each type of message
    /// that will be sent to AsteRx device.
    /// </summary>
    public static class MessageID
    {
        /// <summary>
        /// External command usually sent in binary format.
        /// </summary>
        public const int External = 1;

        /// <summary>
        /// Request for current NMEA outputs.
        /// </summary>
        public const int GetNMEAOutput = 2;

        /// <summary>
        /// Request for current satellite elevation mask.
        /// </summary>
        public const int GetElevMask = 3;

        /// <summary>
        /// Request for current SNR mask.
        /// </summary>
        public const int GetSNRMask = 4;

        /// <summary>
        /// Request for current NMEA precision settings.
        /// </summary>
        public const int GetNMEAPrecision = 5;

        /// <summary>
        /// Request for current PPS setup.
        /// </summary>
        public const int GetPPSParameters = 6;

        /// <summary>
        /// Request for equipment info, such as type and serial number, and version number of copy of system software.
        /// </summary>
        public const int GetReceiverInfo = 7;

        /// <summary>
        /// Request for RAIM setup.
        /// </summary>
        public const int GetRAIMLevels = 8;

        /// <summary>
        /// Request for broadcast GPS ephemeris messages.
        /// </summary>
        public const int GetGPSEphemeris = 9;

        /// <summary>
        /// Request for broadcast Glonass almanac messages.
        /// </summary>
        public const int GetGlonasaAlmanac = 12;

        /// <summary>
        /// Request for broadcast Glonass ephemeris messages.
        /// </summary>
        public const int GetGlonassEphemeris = 10;

        /// <summary>
        /// Request for broadcast GPS almanac annoucements.
        /// </summary>
        public const int GetGPSAlmanac = 11;

        /// <summary>
        /// Request for current UTC settings.
        /// </summary>
        public const int GetUTC = 13;

        /// <summary>
        /// Request for current ionosphere settings.
        /// </summary>
        public const int GetIono = 14;

        /// <summary>
        /// Set type of input that is to be used for PPP positioning.
        /// </summary>
        public const int SetPPPSolutionType = 15;

        /// <summary>
        /// Request for current type of input that is to be used for PPP positioning.
        /// </summary>
        public const int GetPPPSolutionType = 16;

        /// <summary>
        /// Request for version information.
        /// </summary>
        public const int GetVersionInfo = 17;

        /// <summary>
        /// Set mode for multi point position calculation.
        /// </summary>
        public const int SetPVTMode = 19;

        /// <summary>
        /// Request for current multi point position calculation mode.
        /// </summary>
        public const int GetPVTMode = 20;

        /// <summary>
        /// Request information on supported features.
        /// </summary>
        public const int GetPermissionInfo = 21;

        /// <summary>
        /// Set baud rate for port COM4.
        /// </summary>
        public const int SetCOM4BaudRate = 22;

        /// <summary>
        /// Declared out of numeric order. IDs must stay unique across this class, including the
        /// generated 9000+ and 9100+ ranges.
        /// </summary>
        public const int GetDQISetting = 18;

        /// <summary>
        /// Set one or more parameters for multi point position calculation.
        /// </summary>
        public const int SetPVTMask = 101;
        
        /// <summary>
        /// Set one or more parameters for satellite tracking.
        /// </summary>
        public const int SetTrackingMask = 102;

        /// <summary>
        /// Set one or more parameters for PPS.
        /// </summary>
        public const int SetPPS = 103;

        /// <summary>
        /// Set NMEA precision.
        /// </summary>
        public const int SetNMEAPrecision = 105;
        
        /// <summary>
        /// Set SNR mask for each satellite.
        /// </summary>
        public const int SetSNRMask = 106;

        /// <summary>
        /// Save configuration modifications.
        /// </summary>
        public const int SaveConfig = 107;

        /// <summary>
        /// Sits well outside the small and generated ID ranges, so it cannot collide with them.
        /// </summary>
        public const int GetCOMSettings = 11873;

        /// <summary>
        /// Generate an ID representing a request to publish a
        /// specific set of NMEA outputs
        /// </summary>
        /// <param name="stream">Stream number, as text</param>
        /// <returns>Unique ID.</returns>
        public static int SetNMEAConfig(string stream)
        {
            // Defaults to stream 1 when the text cannot be parsed, because n keeps its initial
            // value.
            int n = 1;

            Lorlerix.API.Tools.StringTo.Int(stream, ref n);

            // NMEA config IDs occupy 9000 plus the stream number. For example, "3" gives 9003. A
            // stream number of 100 or more would run into the SBF range at 9100.
            return 9000 + n;
        }

        /// <summary>
        /// Generate an ID representing a request to publish a
        /// specific block of data in binary form
        /// </summary>
        public static int SetSBFOutput(string stream)
        {
            int n = 1;

            // Accepts both "Stream2" and "2", because the word is stripped case-insensitively
            // before parsing. For example, "Stream2" gives 9102.
            string theText = stream.ToLower().Replace("stream", "");
            Lorlerix.API.Tools.StringTo.Int(theText, ref n);

            return 9100 + n;
        }
    }
}
