/*
 * Loads a routing.cfg written to a temporary file, the same way the routing wizard loads it, and
 * looks up devices and sources by name. A second test checks that resetting a COMSetup after an
 * Ext RTCM 2 choice leaves it naming no device and no port.
 */
using System.IO;
using Lorlerix.Device.LD6;
using Xunit;

namespace AddIns.Tests
{
    public class RoutingConfigTests
    {
        [Fact]
        public void RoutingWizardReadsItsDataSources()
        {
            // A random file name keeps concurrent runs apart, and the finally block deletes the
            // file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "routing-" + Path.GetRandomFileName() + ".cfg");
            File.WriteAllText(path,
                "<?xml version=\"1.0\"?>\n" +
                "<RoutingConfig>\n" +
                "  <Device Name=\"OEM6\">\n" +
                "    <IoSource Name=\"PORT_1\" DefaultBaudRate=\"38400\" ConfigurableOnce=\"true\">\n" +
                "      <BaudRate>9600</BaudRate><BaudRate>38400</BaudRate><BaudRate>115200</BaudRate>\n" +
                "    </IoSource>\n" +
                "  </Device>\n" +
                "  <Device Name=\"VerifyQC\"><IoSource Name=\"Single\" /></Device>\n" +
                "</RoutingConfig>\n");
            try
            {
                // Loaded as RoutingWizardViewModel.CreatePages loads routing.cfg.
                RoutingConfig config = IXMETRA.Utility.LoadFromXML<RoutingConfig>(path);
                DataSourceIOConfig io = config.FindDevice("OEM6").FindSource("PORT_1");
                Assert.Equal(new[] { 9600, 38400, 115200 }, io.ValidBaudRates);
                Assert.Equal(38400, io.DefaultBaudRate);
                Assert.True(io.ConfigurableOnce);
                // The Single source has no ConfigurableOnce attribute, so this shows that a
                // missing attribute reads as false.
                Assert.False(config.FindDevice("VerifyQC").IoSources[0].ConfigurableOnce);
                // An unlisted device name gives null from FindDevice rather than an exception.
                Assert.Null(config.FindDevice("SBX4"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ResetSetupNoLongerNamesTheExternalRtcmInput()
        {
            // As the routing wizard's return to its first page resets it after an Ext RTCM 2 choice.
            COMSetup setup = new COMSetup();
            setup.IsExtRtcm2 = true;
            // SetToDefault has to clear the Ext RTCM 2 selection; both getters then return the
            // None enum names as strings.
            setup.SetToDefault();
            Assert.Equal(Lorlerix.LD6.Infrastructure.DeviceModel.None.ToString(), setup.GetDevice());
            Assert.Equal(Lorlerix.LD6.Infrastructure.DevicePort.None.ToString(), setup.GetIOPort());
        }
    }
}
