using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tools.Tests
{
    public class CoinstallerTests
    {
        // Coinstaller runs LD6_router.exe from the router folder, passing on the arguments after the
        // folder and echoing the router's output. With one extra argument it starts the routing service
        // afterwards (Mono has no service control: that step throws); with two it stops the service
        // first (errors swallowed) and exits normally.
        [Theory]
        [InlineData("x")]
        [InlineData("x y")]
        public void RunsRouterInItsFolderAndEchoesItsOutput(string extra)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ld6router-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(ExeRunner.BinDir, "LD6_router.exe"), Path.Combine(folder, "LD6_router.exe"));
                string stdout, stderr;
                int rc = ExeRunner.Run("Coinstaller.exe", "\"" + folder + "\" " + extra, out stdout, out stderr);

                string[] words = extra.Split(' ');
                Assert.Contains("LD6_router args: " + words.Length, stdout);
                for (int i = 0; i < words.Length; ++i)
                    Assert.Contains("arg[" + i + "]: " + words[i], stdout);
                Assert.Contains("cwd: " + Path.GetFullPath(folder), stdout);

                bool mono = Type.GetType("Mono.Runtime") != null;
                if (words.Length == 2)
                    Assert.Equal(0, rc);
                else if (mono)
                {
                    Assert.NotEqual(0, rc);
                    Assert.Contains("ServiceController", stderr);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A router that writes more to its error output than a pipe holds must still run to its end.
        [Fact]
        public void RouterWritingMuchToItsErrorOutputRunsToTheEnd()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ld6router-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string router = Path.Combine(folder, "LD6_router.exe");
                File.WriteAllText(router, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' e >&2\necho router done\n");
                using (Process chmod = Process.Start("chmod", "+x \"" + router + "\""))
                    chmod.WaitForExit();
                string stdout, stderr;
                int rc = ExeRunner.Run("Coinstaller.exe", "\"" + folder + "\" x y", out stdout, out stderr);

                Assert.Equal(0, rc);
                Assert.Contains("router done", stdout);
                Assert.Contains(new string('e', 1000), stderr);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
