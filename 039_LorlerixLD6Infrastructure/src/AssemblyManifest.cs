/*
 * Builds one XML summary. The root carries the application name and a UTC round-trip timestamp.
 * Each TakeSnapshot call appends a Location element holding one File element per .dll or .exe
 * found. Failures are collected in Errors rather than thrown, so a snapshot always returns but may
 * list fewer files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Lists the programs and libraries of an application (name, versions, size, date) from the
    /// folders or files it is installed in.
    /// </summary>
    public class AssemblyManifest
    {
        private List<Exception> errors = new List<Exception>();

        public AssemblyManifest(string appName)
        {
            Summary = new XDocument(new XElement("AssemblyManifest",
                new XAttribute("Name", appName),
                new XAttribute("Date", DateTime.UtcNow.ToString("o"))));
        }

        public XDocument Summary { get; private set; }

        public IEnumerable<Exception> Errors
        {
            get { return errors; }
        }

        public void TakeSnapshot(string location)
        {
            // Added before the scan, so a location that cannot be read still appears, empty.
            XElement snapshot = new XElement("Location", new XAttribute("Path", location));
            Summary.Root.Add(snapshot);
            try
            {
                // A path naming an existing file is taken alone. Otherwise the path is searched as
                // a folder, subfolders included, and a missing folder throws into the outer catch.
                string[] files = File.Exists(location)
                    ? new string[] { location }
                    : Directory.GetFiles(location, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    // ToLowerInvariant makes ".DLL" and ".Exe" match too. A single file with any
                    // other extension leaves its Location empty.
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == ".dll" || ext == ".exe")
                    {
                        try
                        {
                            snapshot.Add(Describe(file));
                        }
                        catch (Exception e)
                        {
                            errors.Add(e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errors.Add(e);
            }
        }

        private static XElement Describe(string file)
        {
            FileInfo info = new FileInfo(file);
            XElement element = new XElement("File",
                new XAttribute("Path", file),
                new XAttribute("Size", info.Length),
                new XAttribute("Modified", info.LastWriteTimeUtc.ToString("o")));
            string fileVersion = FileVersionInfo.GetVersionInfo(file).FileVersion;
            if (fileVersion != null)
            {
                element.Add(new XAttribute("FileVersion", fileVersion));
            }
            try
            {
                // GetAssemblyName throws BadImageFormatException for a file that is not a managed
                // assembly. Any other exception reaches TakeSnapshot, which drops that file and
                // records the error.
                element.Add(new XAttribute("Assembly", AssemblyName.GetAssemblyName(file).FullName));
            }
            catch (BadImageFormatException)
            {
                // Not a managed assembly: listed by its file details only.
            }
            return element;
        }
    }
}
