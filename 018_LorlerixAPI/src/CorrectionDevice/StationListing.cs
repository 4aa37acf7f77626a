/*
 * Reads a comma-separated station list and sorts each station into one of four lists by band: HF,
 * MF, RTCM or UHF. LoadFromFile empties all four lists first, then turns each non-blank,
 * non-comment line of exactly ten fields into a StdStation and files it by its second field. The
 * four properties hand back those same lists, so they only show data after a load.
 */
namespace Lorlerix.API.CorrectionDevice
{
    using System;
    using System.Collections.Generic;
    using Lorlerix.API.Device;
    using Lorlerix.API.Tools;

    /// <summary>
    /// Holds an lead-sheet of service stations.
    /// </summary>
    public class StationListing
    {
        /// <summary>
        /// Enables the retrieval of a collection of HF stations.
        /// </summary>
        public ICollection<StdStation> HFStations
        {
            // Returns the backing list itself rather than a copy, so a later LoadFromFile clears
            // and refills a collection a caller already holds; the other three getters behave the
            // same way.
            get
            {
                return this.hfStations;
            }
        }
        /// <summary>
        /// Enables the retrieval of a collection of MF stations.
        /// </summary>
        public ICollection<StdStation> MFStations
        {
            get
            {
                return this.mfStations;
            }
        }
        /// <summary>
        /// Enables the retrieval of a collection of RTCM stations.
        /// </summary>
        public ICollection<StdStation> RTCMStations
        {
            get
            {
                return this.rtcmStations;
            }
        }
        /// <summary>
        /// Enables the retrieval of a collection of UHF stations.
        /// </summary>
        public ICollection<StdStation> UHFStations
        {
            get
            {
                return this.uhfStations;
            }
        }

        /// <summary>
        /// Loads the station lead from a CSV file using current culture.
        /// </summary>
        /// <param name="path">Pointer to the CSV file.</param>
        public void LoadFromFile(string path)
        {
            // A null encoding makes the two-argument overload use StreamReader's path-only
            // constructor.
            this.LoadFromFile(path, null);
        }
        /// <summary>
        /// Loads the station lead from a CSV file with an optional encoding.
        /// </summary>
        /// <param name="path">Pointer to the CSV file.</param>
        /// <param name="encoding">Encoding of file, or null for default.</param>
        public void LoadFromFile(string path, System.Text.Encoding encoding)
        {
            // The lists are cleared before the file is opened, so a missing file leaves all four
            // empty. That open error comes from outside the try block and is not wrapped in
            // InvalidDataException.
            hfStations.Clear();
            mfStations.Clear();
            rtcmStations.Clear();
            uhfStations.Clear();

            bool haveEncoding = true;
            if (encoding == null)
            {
                haveEncoding = false;
            }

            using (System.IO.StreamReader reader = (haveEncoding) ? new System.IO.StreamReader(path, encoding) : new System.IO.StreamReader(path))
            {
                // Counts lines already consumed from zero, so it is the zero-based index of the
                // line being handled; every path that reads another line must also increment it.
                int lineNumber = 0;
                try
                {
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        // Lines are trimmed first, so an indented '#' still marks a comment and a
                        // whitespace-only line counts as blank.
                        line = line.Trim();
                        if (line.Length == 0 || line[0] == '#')
                        {
                            line = reader.ReadLine();
                            lineNumber++;
                            continue;
                        }

                        // Split into columns.
                        string[] items = line.Split(',');
                        // Rows whose field count is not exactly ten are skipped without being
                        // recorded. Split ignores quoting, so a name containing a comma gives
                        // eleven fields and drops the row.
                        if (items.Length != 10)
                        {
                            string.Format("File {0}, line {1}, has invalid data", path, lineNumber);
                            line = reader.ReadLine();
                            lineNumber++;
                            continue;
                        }

                        // Now create the station entity.
                        StdStation station = new StdStation();
                        // Column layout: 0 UID, 1 band, 2 name, 3 station ID, 4 and 5 frequencies,
                        // 6 bitrate, 7 latitude, 8 longitude, 9 encrypted flag.
                        station.UID = items[0];

                        int stationIndex = -1;
                        StringTo.Int(items[3], ref stationIndex);
                        station.StationID = stationIndex;
                        station.Name = items[2];

                        double freq = 0;
                        StringTo.Double(items[4], ref freq);
                        station.Frequency1 = freq;
                        // Reset so the second frequency parse starts from 0 instead of carrying
                        // over the first frequency's value.
                        freq = 0;
                        StringTo.Double(items[5], ref freq);
                        station.Frequency2 = freq;

                        int bitrate = 0;
                        StringTo.Int(items[6], ref bitrate);
                        station.Bitrate = bitrate;

                        double lat = 0;
                        StringTo.Double(items[7], ref lat);
                        station.Latitude = lat;
                        double lon = 0;
                        StringTo.Double(items[8], ref lon);
                        station.Longitude = lon;

                        // Only "y" in either case counts as encrypted; "yes" or "1" gives false.
                        station.Encrypted = items[9].ToLowerInvariant() == "y";

                        // The band is matched case-insensitively. A row with any other band value
                        // is fully parsed but added to no list.
                        switch (items[1].ToLowerInvariant())
                        {
                            case "hf":
                                hfStations.Add(station);
                                break;
                            case "mf":
                                mfStations.Add(station);
                                break;
                            case "rtcm":
                                rtcmStations.Add(station);
                                break;
                            case "uhf":
                                uhfStations.Add(station);
                                break;
                        }

                        line = reader.ReadLine();
                        lineNumber++;
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure while reading or parsing becomes an InvalidDataException that
                    // carries the line index and keeps the cause as its inner exception. Stations
                    // added before the failure stay in the lists.
                    string exceptionDetail = string.Format("Caught exception: {0}, when processing line {1}", ex, lineNumber);
                    string messageDetail = string.Format("Read exception at line {0}", lineNumber);
                    throw new System.IO.InvalidDataException(messageDetail, ex);
                }
            }
        }
        /// <summary>
        /// Created once with the instance and reused by every load, never replaced.
        /// </summary>
        private List<StdStation> hfStations = new List<StdStation>();
        private List<StdStation> mfStations = new List<StdStation>();
        private List<StdStation> rtcmStations = new List<StdStation>();
        private List<StdStation> uhfStations = new List<StdStation>();

    }
}
