using System;
using System.Diagnostics;
using System.IO;

namespace Install
{
    public static class ProcessTool
    {
        /// <summary>
        /// The running processes of the program matchexe names, e.g. "App.exe" or "App" (any
        /// folder in front is ignored).
        /// </summary>
        public static Process[] GetProcesses(string matchexe)
        {
            string name = Path.GetFileName(matchexe);
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 4);
            return Process.GetProcessesByName(name);
        }
    }
}
