/*
 * Describes a package folder as a manifest.xml plus the files its entries list, and moves files
 * into and out of such a folder. CreateManifest serializes a Manifest with XmlSerializer and
 * copies or encrypts each entry's file beside it. ReadManifest deserializes the XML and records
 * the folder in SourcePath, and ExtractFromManifest uses that SourcePath to copy, decrypt or
 * expand each entry into a target folder. SourcePath is not stored in the XML, so a manifest must
 * come from ReadManifest before it is extracted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Lorlerix.Utils;

namespace Lorlerix.LD6.Infrastructure
{
    public class ManifestEntry
    {
        public enum EntryType { Configuration, AddIn, FILE }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create entries while reading a
        /// manifest.
        /// </summary>
        public ManifestEntry()
        {
            Name = "";
            Location = "";
            Type = EntryType.Configuration;
            Encrypted = false;
        }
        public ManifestEntry(string name, string location, EntryType type, bool encrypted)
        {
            Name = name;
            Location = location;
            Type = type;
            Encrypted = encrypted;
        }
        public ManifestEntry(string name, string location, string fileName, EntryType type, bool encrypted)
            : this(name, location, type, encrypted)
        {
            FileName = fileName;
        }
        /// <summary>
        /// Shorthand for a plain file: the file name doubles as the entry name, the type is FILE
        /// and encryption is off.
        /// </summary>
        public ManifestEntry(string location, string fileName)
            : this(fileName, location, fileName, EntryType.FILE, false)
        {
        }

        public string Name { get; set; }
        public string Location { get; set; }
        public string FileName { get; set; }
        public EntryType Type { get; set; }
        public bool Encrypted { get; set; }

    }

    public class Manifest
    {
        public enum ManifestContents { Configuration, Upgrade, IOR_FILES_ONLY, LD6 }

        public Manifest()
        {
            Description = "";
            Version = "";
            Date = DateTime.Now;
            Entries = new List<ManifestEntry>();
            SourcePath = "";
            ContentType = ManifestContents.LD6;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public DateTime Date { get; set; }
        public List<ManifestEntry> Entries { get; set; }
        public ManifestContents ContentType { get; set; }

        /// <summary>
        /// Left out of the XML, so the folder a manifest came from is never saved; ReadManifest
        /// sets it on every read.
        /// </summary>
        [XmlIgnore()]
        public string SourcePath { get; set; }

        /// <summary>
        /// Returns null when the folder has no manifest.xml; deserialization errors reach the
        /// caller.
        /// </summary>
        public static Manifest ReadManifest(string path)
        {
            Manifest manifest = null;
            string manifestFile = Path.Combine(path, "manifest.xml");
            if (File.Exists(manifestFile))
            {
                using (FileStream zin = new FileStream(manifestFile, FileMode.Open, FileAccess.Read))
                {
                    manifest = ReadManifest(zin, path);
                }
            }
            return manifest;
        }

        public static Manifest ReadManifest(Stream inputStream, string path)
        {
            Manifest manifest = null;
            XmlSerializer xs = new XmlSerializer(typeof(Manifest));
            manifest = (Manifest)xs.Deserialize(inputStream);
            manifest.SourcePath = path;
            return manifest;
        }

        /// <summary>
        /// Creates the folder, overwrites any existing manifest.xml, then places each entry's file
        /// in the folder under only its file name. Two entries whose Locations share a file name
        /// therefore end up at the same path.
        /// </summary>
        public static void CreateManifest(Manifest manifest, string path)
        {
            Directory.CreateDirectory(path);
            XmlSerializer xs = new XmlSerializer(typeof(Manifest));
            string manifestpath = Path.Combine(path, "manifest.xml");
            using (FileStream zout = new FileStream(manifestpath, FileMode.Create))
            {
                xs.Serialize(zout, manifest);
            }

            foreach (ManifestEntry entry in manifest.Entries)
            {
                string dstpath = Path.Combine(path, Path.GetFileName(entry.Location));
                if (entry.Encrypted)
                {
                    RijndaelSimple.EncryptFile(entry.Location, dstpath);
                }
                else
                {
                    File.Copy(entry.Location, dstpath, true);
                }
            }
        }

        /// <summary>
        /// A null outputFolder sends each file back to the folder of its own Location. Each source
        /// is looked up in SourcePath by the file name of Location, the same name CreateManifest
        /// stored it under.
        /// </summary>
        public static void ExtractFromManifest(Manifest manifest, string outputFolder)
        {
            foreach (ManifestEntry entry in manifest.Entries)
            {
                string outfolder = outputFolder;
                if (outfolder == null)
                    outfolder = Path.GetDirectoryName(entry.Location);
                Directory.CreateDirectory(outfolder);
                string filename = Path.GetFileName(entry.Location);
                string srcpath  = Path.Combine(manifest.SourcePath, filename);
                string dstpath = Path.Combine(outfolder, filename);
                // AddIn is tested first, so an add-in's Encrypted flag is ignored. Only files
                // directly inside the add-in folder are copied, not its subfolders.
                if (entry.Type == ManifestEntry.EntryType.AddIn)
                {//Add-in folder
                    Directory.CreateDirectory(dstpath);
                    foreach (string file in Directory.GetFiles(srcpath))
                    {
                        string addInFileName = Path.GetFileName(file);
                        string srcfile = Path.Combine(srcpath, addInFileName);
                        string dstfile = Path.Combine(dstpath, addInFileName);
                        File.Copy(srcfile, dstfile, true);
                    }
                }
                else if (entry.Encrypted == true)
                {
                    // Unlike the plain copy below, which overwrites in place, this path deletes an
                    // existing target first and lets DecryptFile create it.
                    if (File.Exists(dstpath))
                    {
                        File.Delete(dstpath);
                    }
                    RijndaelSimple.DecryptFile(srcpath, dstpath);
                }
                else
                {//Normal file
                    File.Copy(srcpath, dstpath, true);
                }
            }
        }

        /// <summary>
        /// Extracts each entry back into the directory of its own Location.
        /// </summary>
        public static void ExtractFromManifest(Manifest manifest)
        {
            Manifest.ExtractFromManifest(manifest, null);
        }
    }
}
