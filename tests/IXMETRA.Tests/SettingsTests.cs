/*
 * Checks that a SettingsBase subclass reads its properties from the appSettings of the program's
 * .config file and saves them back there. The settings come from the config of the entry program,
 * so the test copies this assembly and IXMETRA.dll to a temporary folder and runs the copy under
 * mono with the argument "settings". Main then loads the values, prints them, raises the count and
 * saves. The test writes a config, runs the host and reads the saved keys back with LINQ to XML,
 * then repeats with no config file to see the defaults and a newly written file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using Xunit;

namespace IXMETRA.Tests
{
    /// <summary>Settings kept in the appSettings of the running program's .config file.</summary>
    public class HostSettings : SettingsBase
    {
        /// <summary>
        /// Stored under the key Log_Path; the test's keys show the pattern, with MaxCount as
        /// Max_Count and UseFastMode as Use_Fast_Mode.
        /// </summary>
        public string LogPath { get; set; }
        public int MaxCount { get; set; }
        public bool UseFastMode { get; set; }

        /// <summary>
        /// Defaults used when the config has no key for a property; the second run of the test sees
        /// exactly these.
        /// </summary>
        public override void Initialise()
        {
            LogPath = "logs";
            MaxCount = 3;
            UseFastMode = false;
        }
    }

    /// <summary>
    /// SettingsBase opens the config of the entry program, so the settings test runs in a copy of
    /// this assembly started as a program: "settings" prints the loaded values, then saves a
    /// changed count.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "settings")
            {
                HostSettings settings = new HostSettings();
                // The values are printed joined by |, so the test compares a single line such as
                // /data/alf|7|True.
                Console.WriteLine("{0}|{1}|{2}", settings.LogPath, settings.MaxCount, settings.UseFastMode);
                // Adding 10 makes the save visible: 7 becomes 17, and the default 3 becomes 13.
                settings.MaxCount = settings.MaxCount + 10;
                settings.Save();
                return 0;
            }
            // Any other arguments exit with 1, which RunHost treats as a failure.
            return 1;
        }
    }

    public class SettingsTests
    {
        static string RunHost(string dir)
        {
            // Runs the copied assembly under mono from its own folder, so the config beside the
            // copy is the one loaded.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "IXMETRA.Tests.exe") + "\" settings");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = dir;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(30000), "settings host did not finish");
                Assert.Equal(0, p.ExitCode);
                return output.Trim();
            }
        }

        [Fact]
        public void SettingsReadAndWriteTheirKeysInTheProgramConfig()
        {
            // CodeBase is turned into a local path to find the built files to copy.
            string here = Path.GetDirectoryName(new Uri(typeof(SettingsTests).Assembly.CodeBase).LocalPath);
            string dir = Path.Combine(Path.GetTempPath(), "settings" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.Copy(Path.Combine(here, "IXMETRA.Tests.exe"), Path.Combine(dir, "IXMETRA.Tests.exe"));
                File.Copy(Path.Combine(here, "IXMETRA.dll"), Path.Combine(dir, "IXMETRA.dll"));
                string config = Path.Combine(dir, "IXMETRA.Tests.exe.config");
                File.WriteAllText(config,
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" +
                    "    <add key=\"Log_Path\" value=\"/data/alf\" />\n" +
                    "    <add key=\"Max_Count\" value=\"7\" />\n" +
                    "    <add key=\"Use_Fast_Mode\" value=\"True\" />\n" +
                    "  </appSettings>\n</configuration>\n");

                // First run: the values come from the config, and the save writes Max_Count as 7 +
                // 10 = 17.
                Assert.Equal("/data/alf|7|True", RunHost(dir));
                Assert.Equal("17", ReadKey(config, "Max_Count"));

                // With the config gone the host sees the defaults, and the save creates the file
                // with Log_Path logs and Max_Count 3 + 10 = 13.
                File.Delete(config);
                Assert.Equal("logs|3|False", RunHost(dir));
                Assert.Equal("logs", ReadKey(config, "Log_Path"));
                Assert.Equal("13", ReadKey(config, "Max_Count"));
            }
            finally
            {
                // Deletion failures are ignored so that cleanup cannot hide the test's own result.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        static string ReadKey(string config, string key)
        {
            // Returns the value of the first add element with that key, or null when there is
            // none.
            XElement add = XDocument.Load(config).Root.Element("appSettings").Elements("add")
                .FirstOrDefault(e => (string)e.Attribute("key") == key);
            return add == null ? null : (string)add.Attribute("value");
        }
    }
}
