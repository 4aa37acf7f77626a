/*
 * Checks that AlertHints reads hint texts from an XML file and returns, for an alert key, each
 * hint whose regular expression matches it, in file order. It also checks that loading a missing
 * file keeps the hints already loaded.
 */
using System.IO;
using Lorlerix.LD6.Alerts;
using Xunit;

namespace LD6.Host.Tests
{
    public class AlertHintsTests
    {
        /// <summary>
        /// The first expression is anchored to the start of the key; the second matches wherever it
        /// appears.
        /// </summary>
        private const string Hints =
            "<Hints>" +
            "<Hint regex=\"^GNSS1__Position__\">Check the GNSS antenna cable.</Hint>" +
            "<Hint regex=\"__No data__\">Check the module is powered.</Hint>" +
            "</Hints>";

        [Fact]
        public void HintsFileGivesTheHintsWhoseExpressionsMatchTheAlertKey()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                string file = Path.Combine(dir, "alerthints.xml");
                File.WriteAllText(file, Hints);

                // The key AlertDetail builds: source, category and description joined by "__".
                AlertHints.LoadHints(file);

                Assert.Equal(new[] { "Check the GNSS antenna cable.", "Check the module is powered." },
                             AlertHints.FindHints("GNSS1__Position__No data__"));
                // Only the second expression matches, since this key does not start with
                // GNSS1__Position__.
                Assert.Equal(new[] { "Check the module is powered." }, AlertHints.FindHints("LBAND__Comms__No data__"));
                // The key has no "__No data__", so neither expression matches.
                Assert.Empty(AlertHints.FindHints("LBAND__Comms__Bad checksum"));

                // A missing file leaves the hints loaded before.
                AlertHints.LoadHints(Path.Combine(dir, "missing.xml"));
                Assert.Single(AlertHints.FindHints("LBAND__Comms__No data__"));
            }
            finally
            {
                // The temporary folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
