using System;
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
    }
}
