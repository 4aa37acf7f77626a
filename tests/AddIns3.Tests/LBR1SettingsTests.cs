/*
 * Checks that LBR1Settings persist through an AssemblySettings config file. The defaults apply
 * while no file exists, values set through one instance are read back by a new instance on the
 * same path, and stored numbers that do not parse fall back to their defaults.
 */
using System;
using System.IO;
using Lorlerix.DeviceAddin.SeptentrioLBR1;
using Lorlerix.Utils;
using Xunit;

namespace AddIns3.Tests
{
    public class LBR1SettingsTests
    {
        static string ConfigPath()
        {
            // Each test gets its own new directory, so the first start never finds a config file
            // there.
            string dir = Path.Combine(Path.GetTempPath(), "addins3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "Lorlerix.DeviceAddin.SeptentrioLBR1.dll.config");
        }

        [Fact]
        public void WhatTheAddInWritesAtStartIsReadByTheNextStart()
        {
            string path = ConfigPath();
            // First start: no config file yet, so the defaults apply.
            LBR1Settings first = new LBR1Settings(new AssemblySettings(path));
            Assert.Equal("XXXXX", first.UnitID);
            Assert.Equal(9004, first.ControlPort);
            Assert.Equal(60, first.LBandWarningAge);
            Assert.Equal(90, first.LBandErrorAge);

            // StartController stores the service address; the proxy reports the unit ID.
            first.ControlHost = "127.0.0.1";
            first.ControlPort = 7003;
            first.UnitID = "LBR1-0042";
            // The file exists after the setters alone, with no save call, so setting a property
            // writes it.
            Assert.True(File.Exists(path));

            LBR1Settings next = new LBR1Settings(new AssemblySettings(path));
            Assert.Equal("127.0.0.1", next.ControlHost);
            Assert.Equal(7003, next.ControlPort);
            Assert.Equal("LBR1-0042", next.UnitID);
        }

        [Fact]
        public void UnreadableNumbersFallBackToTheDefaults()
        {
            string path = ConfigPath();
            AssemblySettings store = new AssemblySettings(path);
            store["controlPort"] = "port";
            // An empty value counts as unreadable, just as the text in controlPort does.
            store["rtcmError"] = "";
            store["ctrlError"] = "45";
            store.Save();

            LBR1Settings settings = new LBR1Settings(new AssemblySettings(path));
            Assert.Equal(9004, settings.ControlPort);
            // rtcmError holds LBandErrorAge, so its empty value yields the default 90, while
            // ctrlError's readable 45 is still taken.
            Assert.Equal(90, settings.LBandErrorAge);
            Assert.Equal(45, settings.CtrlErrorAge);
        }
    }
}
