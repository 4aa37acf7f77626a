using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IXMETRA;
using IXMETRA.Coord;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.PacificADL;
using Xunit;

namespace AddIns2.Tests
{
    public class AddInLogicTests
    {
        static string Data(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(AddInLogicTests).Assembly.Location), "data", name);
        }

        // 033's config pages caption each raw ADL value with its Utils.MakeLabel and describe it with 005's PCADLLookup.
        static string MakeLabel(string value)
        {
            Type utils = Assembly.Load("Lorlerix.DeviceAddin.PacificADL").GetType("Lorlerix.DeviceAddin.PacificADL.Utils", true);
            return (string)utils.GetMethod("MakeLabel").Invoke(null, new object[] { value });
        }

        [Fact]
        public void AdlConfigPagesCaptionAndDescribeTheCardValues()
        {
            // ConfigErrorCorrection: FEC values
            Assert.Equal("FEC\nOn", MakeLabel("FEC ON"));
            Assert.Equal("FEC On", PCADLLookup.Lookup("FEC ON"));
            // ConfigProtocol: protocols
            Assert.Equal("Trim-\nTalk", MakeLabel("TrimTalk450S"));
            Assert.Equal("TrimTalk 450S", PCADLLookup.Lookup("TrimTalk450S"));
            // ConfigSquelch captions the squelch levels by name; Medium is shortened
            Assert.Equal("Med.", MakeLabel(SquelchLevel.Medium.ToString()));
            Assert.Equal("Low", MakeLabel(SquelchLevel.Low.ToString()));
            // a value the card reports that nobody knows
            Assert.Equal("PACKET", MakeLabel("PACKET"));
            Assert.Equal("unknown", PCADLLookup.Lookup("Unsupported"));
        }

        [Fact]
        public void SbxStationTuneListsTheNearestBeaconsAfterNewPosition()
        {
            // 031 StartController points the database at <CommonPath>\stations.dat; NewPosition hands the host's
            // position (degrees) to the MF collection, whose nearest IDs the station-tune page lists.
            StdStationDatabase stationsDB = new StdStationDatabase();
            stationsDB.StationsPath = Data("stations.dat");
            double latitude = 52.5, longitude = 4.5;
            var newLocation = new Geog(new Latitude(new Angle(new Degree(latitude))),
                                       new Longitude(new Angle(new Degree(longitude))), 0);
            stationsDB.MFCollection.UpdatePosition(newLocation);

            var nearby = stationsDB.MFCollection.NearbyStationIDs.ToList();
            Assert.Equal(new[] { "M310", "M300", "M283" }, nearby);
        }
    }
}
