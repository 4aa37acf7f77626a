/*
 * Tests three helpers of the utilities library against real temporary files: a regex matcher that
 * returns hint texts loaded from XML, a directory walker and copier, and a settings store saved to
 * a config file. Each test instance creates its own uniquely named folder under the temp path in
 * the constructor, and Dispose deletes it recursively, so no test sees another's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lorlerix.Utils;
using Xunit;

namespace Utils.Tests
{
    public class LorlerixUtilsTests : IDisposable
    {
        /// <summary>
        /// The Guid in N format has no dashes, so the folder name is letters and digits only, and a
        /// new name is drawn for each instance.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "lu" + Guid.NewGuid().ToString("N"));

        public LorlerixUtilsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void RegexMatcherGivesEveryMatchingHintAndReloadReplacesThem()
        {
            RegexMatcher matcher = new RegexMatcher();
            // The second hint sits inside a Group element and has padded text, and Other is not a
            // Hint. The expected results show that nested hints are found, text is trimmed and
            // other elements are ignored.
            string hints = "<Hints><Hint regex='^GNSS 1__Comms__'>Check the cable.</Hint>" +
                "<Group><Hint regex='No data__$'> Restart the receiver. </Hint></Group><Other>ignored</Other></Hints>";
            new RegexMatcherLoader(matcher).Load(new MemoryStream(Encoding.UTF8.GetBytes(hints)));

            // Both patterns match this key, one anchored at the start and one at the end, and the
            // hints come back in document order.
            Assert.Equal(new List<string> { "Check the cable.", "Restart the receiver." }, matcher.FindMatches("GNSS 1__Comms__No data__"));
            Assert.Empty(matcher.FindMatches("GNSS 2__Comms__Late__"));

            // Loading again into the same matcher replaces the earlier hints instead of adding to
            // them, as the next two assertions show.
            new RegexMatcherLoader(matcher).Load(new MemoryStream(Encoding.UTF8.GetBytes("<Hints><Hint regex='Late'>Wait.</Hint></Hints>")));
            Assert.Equal(new List<string> { "Wait." }, matcher.FindMatches("GNSS 2__Comms__Late__"));
            Assert.Empty(matcher.FindMatches("GNSS 1__Comms__No data__"));
        }

        [Fact]
        public void WalkTreeSkipsFilteredFoldersAndCopyTreeCopiesEverything()
        {
            string live = Path.Combine(root, "live");
            Directory.CreateDirectory(Path.Combine(live, "Logs"));
            Directory.CreateDirectory(Path.Combine(live, "cfg", "empty"));
            File.WriteAllText(Path.Combine(live, "top.xml"), "t");
            File.WriteAllText(Path.Combine(live, "cfg", "a.ini"), "a");
            File.WriteAllText(Path.Combine(live, "Logs", "x.log"), "x");

            List<string> seen = new List<string>();
            // The filter receives directory paths, so returning false for Logs keeps x.log out.
            // The callback gets paths relative to the root.
            FileUtils.WalkTree(live, seen.Add, dir => Path.GetFileName(dir).ToLowerInvariant() != "logs");
            // Sorted because the order of the walk is not part of the check.
            seen.Sort();
            Assert.Equal(new List<string> { Path.Combine("cfg", "a.ini"), "top.xml" }, seen);

            string copy = Path.Combine(root, "copy");
            FileUtils.CopyTree(live, copy);
            // Changing a file and copying over the existing copy shows that CopyTree overwrites
            // files already in the target.
            File.WriteAllText(Path.Combine(live, "top.xml"), "changed");
            FileUtils.CopyTree(live, copy);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(copy, "top.xml")));
            // CopyTree takes no filter, so Logs is copied as well, and the next check shows that
            // an empty folder is created too.
            Assert.Equal("x", File.ReadAllText(Path.Combine(copy, "Logs", "x.log")));
            Assert.True(Directory.Exists(Path.Combine(copy, "cfg", "empty")));
        }

        [Fact]
        public void AssemblySettingsKeepsSavedValues()
        {
            string path = Path.Combine(root, "addin.dll.config");
            AssemblySettings settings = new AssemblySettings(path);
            // Before anything is saved, an unknown key reads as null, and Read returns the default
            // it is given.
            Assert.Null(settings["userfrequency"]);
            Assert.Equal("30", settings.Read("ctrlError", "30"));
            settings["userfrequency"] = "283.5";
            settings["userbitrate"] = "100";
            // Saving a second time with a changed value must update the entry, not add another
            // one: the reread holds exactly two settings.
            settings.Save();
            settings["userbitrate"] = "200";
            settings.Save();

            AssemblySettings reread = new AssemblySettings(path);
            Assert.Equal("283.5", reread.Read("userfrequency", "0"));
            Assert.Equal("200", reread["userbitrate"]);
            Assert.True(reread.Settings.Contains("userbitrate"));
            Assert.Equal(2, reread.Settings.Count);
        }
    }
}
