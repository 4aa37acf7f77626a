using System;
using System.Diagnostics;
using System.IO;

namespace Tools.Tests
{
    // Runs a built console program of this checkout (under mono when the tests run on Mono).
    static class ExeRunner
    {
        public static string BinDir
        {
            // CodeBase, not Location: the test runner may load a shadow copy of this assembly.
            get { return Path.GetDirectoryName(new Uri(typeof(ExeRunner).Assembly.CodeBase).LocalPath); }
        }

        public static int Run(string exeName, string args, out string stdout, out string stderr)
        {
            string exe = Path.Combine(BinDir, exeName);
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                var outp = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(30000))
                {
                    p.Kill();
                    throw new TimeoutException(exeName + " did not exit");
                }
                stdout = outp.Result;
                stderr = err.Result;
                return p.ExitCode;
            }
        }
    }
}
