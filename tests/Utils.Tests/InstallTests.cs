/*
 * Runs Install.exe under mono against scratch folders to check three things. A script of XML steps
 * runs in order, a failing step unwinds the earlier ones unless --norewind is given, and each run
 * leaves a log beside the script. Each test writes its script as Upgrade.inst in the scratch root
 * and starts a sleep process whose id goes to the installer with --live. It then expects the
 * installer to end that process, write nothing else to its error output and exit within a minute.
 * The assembly attribute stops the tests in this assembly from running in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Utils.Tests
{
    public class InstallTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "inst" + Guid.NewGuid().ToString("N"));

        public InstallTests()
        {
            // A payload to install and an app folder to update: a readme to replace, a config
            // folder where a.cfg already exists but b.cfg does not, a settings file, an ini line
            // to rewrite and a leftover tmp file.
            Directory.CreateDirectory(Path.Combine(root, "payload", "config"));
            Directory.CreateDirectory(Path.Combine(root, "app", "config"));
            Write("payload/lib.dll", "new lib");
            Write("payload/readme.txt", "new readme");
            Write("payload/config/a.cfg", "new a");
            Write("payload/config/b.cfg", "new b");
            Write("app/readme.txt", "old readme");
            Write("app/config/a.cfg", "user a");
            Write("app/settings.xml", "<settings><version>1.0</version></settings>");
            // Read-only, so the RemoveReadOnly step has work to do before settings.xml is backed
            // up and edited.
            File.SetAttributes(Path.Combine(root, "app/settings.xml"), FileAttributes.ReadOnly);
            Write("app/app.ini", "Host=10.0.0.1");
            Write("app/old.tmp", "junk");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(root, file), text);
        }

        private string Read(string file)
        {
            // Trim drops the newline that echo adds to exec.txt.
            return File.ReadAllText(Path.Combine(root, file)).Trim();
        }

        /// <summary>
        /// Going by the checks below, Copy overwrites, CopyExisting with a missing source does not
        /// stop the run, and ReplaceContent keeps the old readme as readme.txt.bak. MergeContent
        /// adds b.cfg but leaves the user's a.cfg, and settings.xml.bak keeps version 1.0. In the
        /// Exec command line, &amp;gt; is the XML escape for the shell's &gt;.
        /// </summary>
        private const string Steps =
            "<RemoveReadOnly path='app/settings.xml' />" +
            "<Backup name='keep settings' source='app/settings.xml' />" +
            "<CreateTree base='app/data' children='logs' />" +
            "<Copy source='payload/lib.dll' destination='app' />" +
            "<CopyExisting source='payload/missing.dll' destination='app' />" +
            "<ReplaceContent source='payload/readme.txt' destination='app/readme.txt' />" +
            "<MergeContent source='payload/config' destination='app/config' />" +
            "<XmlUpdate file='app/settings.xml' select='/settings/version' newValue='2.0' expected='true' />" +
            "<Regex file='app/app.ini' regex='^Host=.*' newValue='Host=127.0.0.1' />" +
            "<Remove source='app/old.tmp' />" +
            "<Exec exe='/bin/sh' cmdline='-c \"echo done &gt; app/exec.txt\"' />";

        private static Process Start(string program)
        {
            // Every program started here is given the argument 60, so with sleep it runs for a
            // minute unless something ends it.
            ProcessStartInfo info = new ProcessStartInfo(program, "60");
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs Install.exe as 038 does (--live with the caller's pid) on a script in root and
        /// returns once the installer has exited.
        /// </summary>
        private void RunInstall(string script, params string[] options)
        {
            RunInstallFrom(root, script, options);
        }

        private void RunInstallFrom(string workingDirectory, string script, params string[] options)
        {
            // The script always goes into root, whatever working folder the installer is started
            // in.
            File.WriteAllText(Path.Combine(root, "Upgrade.inst"), "<Install>" + script + "</Install>");
            using (Process caller = Start("sleep"))
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Install.exe");
                ProcessStartInfo info = new ProcessStartInfo("mono",
                    "\"" + exe + "\" --live " + caller.Id + " " + string.Join(" ", options) + " \"" + Path.Combine(root, "Upgrade.inst") + "\"");
                info.UseShellExecute = false;
                info.WorkingDirectory = workingDirectory;
                info.RedirectStandardError = true;
                using (Process install = Process.Start(info))
                {
                    // Error output is read to its end before the wait, so a full pipe cannot stall
                    // the installer; ReadToEnd returns once the installer closes that stream.
                    string errors = install.StandardError.ReadToEnd();
                    Assert.True(install.WaitForExit(60000), "installer did not finish");
                    // Mono's WinForms writes this line itself when X input methods can't be set up.
                    Assert.True(errors.Replace("Could not set X locale modifiers", "").Trim() == "", errors);
                }
                // The caller sleeps for 60 s, so exiting within 5 s means the installer ended it.
                Assert.True(caller.WaitForExit(5000), "caller was not killed");
            }
        }

        [Fact]
        public void BatchInstallRunsEveryStepAndArchivesTheLog()
        {
            // A random name keeps KillProcess from matching some other running program; matchexe
            // is given the name with .exe although the copied file has none.
            string name = "slp" + new Random().Next(100000, 999999);
            File.Copy("/bin/sleep", Path.Combine(root, name));
            using (Process target = Start(Path.Combine(root, name)))
            {
                // /bin/false fails, but canfail lets the run go on to KillProcess; --archive names
                // the folder that gets a copy of the log.
                RunInstall(Steps + "<Exec name='optional' exe='/bin/false' canfail='true' />" +
                    "<KillProcess matchexe='" + name + ".exe' />", "--archive", Path.Combine(root, "archive"));
                Assert.True(target.WaitForExit(5000), "KillProcess left the program running");
            }

            Assert.Equal("new lib", Read("app/lib.dll"));
            Assert.True(Directory.Exists(Path.Combine(root, "app/data/logs")));
            Assert.Equal("new readme", Read("app/readme.txt"));
            Assert.Equal("old readme", Read("app/readme.txt.bak"));
            Assert.Equal("user a", Read("app/config/a.cfg"));
            Assert.Equal("new b", Read("app/config/b.cfg"));
            Assert.Contains("<version>2.0</version>", Read("app/settings.xml"));
            Assert.Contains("1.0", Read("app/settings.xml.bak"));
            Assert.Equal("Host=127.0.0.1", Read("app/app.ini"));
            Assert.False(File.Exists(Path.Combine(root, "app/old.tmp")));
            Assert.Equal("done", Read("app/exec.txt"));

            // The log lies next to the script and is named with the machine name plus a part that
            // the wildcard matches.
            string log = Directory.GetFiles(root, "Upgrade." + Environment.MachineName + ".*.log")[0];
            Assert.Contains("Install succeeded", File.ReadAllText(log));
            Assert.True(File.Exists(Path.Combine(root, "archive", Path.GetFileName(log))));
        }

        [Fact]
        public void PatternsAreMatchedUnderABaseTakenFromTheScriptFolder()
        {
            Write("app/a.tmp", "junk");
            // Started from the temp folder, so base='payload' and base='app' can only be found
            // relative to the script's folder. '|' separates two patterns, and *.tmp removes both
            // old.tmp and a.tmp.
            RunInstallFrom(Path.GetTempPath(), "<Copy base='payload' source='*.dll|readme.txt' destination='app/config' />" +
                "<Remove base='app' source='*.tmp' />");

            Assert.Equal("new lib", Read("app/config/lib.dll"));
            Assert.Equal("new readme", Read("app/config/readme.txt"));
            Assert.False(File.Exists(Path.Combine(root, "app/old.tmp")));
            Assert.False(File.Exists(Path.Combine(root, "app/a.tmp")));
            Assert.Contains("Install succeeded", File.ReadAllText(Directory.GetFiles(root, "Upgrade.*.log")[0]));
        }

        [Fact]
        public void FailingStepUnwindsTheEarlierSteps()
        {
            // The last step selects a node that does not exist while expected is true, so it fails
            // after all the other steps have run.
            RunInstall(Steps + "<XmlUpdate name='must match' file='app/settings.xml' select='/settings/none' newValue='x' expected='true' />");

            // After the unwind, the old readme is back and the new one is kept as
            // readme.txt.failed, a.cfg is unchanged, the merged b.cfg is gone and settings.xml.bak
            // has been removed.
            Assert.Equal("old readme", Read("app/readme.txt"));
            Assert.Equal("new readme", Read("app/readme.txt.failed"));
            Assert.Equal("user a", Read("app/config/a.cfg"));
            Assert.False(File.Exists(Path.Combine(root, "app/config/b.cfg")));
            Assert.False(File.Exists(Path.Combine(root, "app/settings.xml.bak")));
            string log = File.ReadAllText(Directory.GetFiles(root, "Upgrade.*.log")[0]);
            Assert.Contains("Unwinding step 'keep settings'", log);
            Assert.Contains("Install failed", log);
        }

        [Fact]
        public void NoRewindLeavesTheEarlierStepsInPlace()
        {
            // The same kind of failing last step, but with --norewind the replaced readme and the
            // merged b.cfg stay, and the log has no unwinding.
            RunInstall(Steps + "<XmlUpdate file='app/settings.xml' select='/none' newValue='x' expected='true' />", "--norewind");

            Assert.Equal("new readme", Read("app/readme.txt"));
            Assert.Equal("new b", Read("app/config/b.cfg"));
            Assert.DoesNotContain("Unwinding", File.ReadAllText(Directory.GetFiles(root, "Upgrade.*.log")[0]));
        }
    }
}
