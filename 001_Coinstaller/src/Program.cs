/*
 * Runs LD6_router.exe from the directory named by the first argument, forwards the remaining
 * arguments to it and echoes its output here. Three arguments stop a running service first;
 * exactly two start the service after the router exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace Coinstaller
{
    class Program
    {
        private const string serviceName = @"ld6 routing service";
        static void Main(string[] args)
        {
            // Each argument after the first gets a leading space, so {"dir","a","b"} yields " a
            // b".
            string serviceArgs = "";
            for (int i = 1; i < args.Length; ++i)
                serviceArgs += " " + args[i];
            // Any failure, such as a missing service, is silently ignored.
            try
            {
                ServiceController svc = new ServiceController(serviceName);
                if (args.Length == 3
                    && ServiceControllerStatus.Running == svc.Status)
                    svc.Stop();
            }
            catch { }

            Environment.CurrentDirectory = Path.GetFullPath(args[0]);
            ProcessStartInfo psi = new ProcessStartInfo("LD6_router.exe", serviceArgs);
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            Process routerProc = Process.Start(psi);
            routerProc.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                    Console.Error.WriteLine(e.Data);
            };
            // Reading stderr asynchronously keeps either pipe from filling and stalling the router
            // while stdout is read.
            routerProc.BeginErrorReadLine();
            String line = routerProc.StandardOutput.ReadLine();
            while (line != null)
            {
                Console.WriteLine(line);
                line = routerProc.StandardOutput.ReadLine();
            }
            // Returns only after the router exits.
            routerProc.WaitForExit();

            if (args.Length == 2)
            {
                ServiceController svc = new ServiceController(serviceName);
                svc.Start();
            }
        }
    }
}
