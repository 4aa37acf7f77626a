/*
 * Holds the list of beam definitions. It starts from seven built-in defaults and replaces them
 * with the contents of an XML file when one can be read. The path constructor opens the file
 * through IFileSystem and writes the defaults back out when the file is missing, corrupt or
 * unreadable as beam data. A file without permission is left alone. ReadContentFrom and
 * WriteContentTo define the layout: a Beams element holding one Beam element per definition.
 */
using System;
using System.Collections.Generic;
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;
using System.Xml.Linq;

namespace Dravonix.Work
{
    public class LBandBeamsConfig : ILBandBeamsConfig, IQuickXML
    {
        static string RootName = "LBandBeamsConfig";

        ArrayList<LBandBeam> beams;

        string configPath;
        IFileSystem fileSystem;

        /// <summary>
        /// Sets neither configPath nor fileSystem, both of which WriteToXDoc requires.
        /// </summary>
        public LBandBeamsConfig()
        {
            beams = new ArrayList<LBandBeam>();
            Reset();
        }

        public LBandBeamsConfig(string configPath, IFileSystem fileSystem)
        {
            this.configPath = configPath;
            this.fileSystem = fileSystem;
            beams = new ArrayList<LBandBeam>();
            Reset();

            XDocument xDoc;
            OpenResult openResult = fileSystem.OpenXMLFile(configPath, out xDoc);

            if (openResult == OpenResult.Success)
            {
                // Passing false makes a bad file return false instead of throwing. The partly read
                // list is then replaced by the defaults, and these are saved to the path.
                bool success = ReadContentFrom(xDoc.Root, false);
                if (!success)
                {
                    Reset();
                    XDocument newDoc = WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newDoc);
                }
            }
            else
            {
                // NotFound and Corrupt both save the defaults already loaded by Reset. Any other
                // result keeps the defaults without writing.
                if (openResult == OpenResult.NotFound)
                {
                    XDocument newDoc = WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newDoc);
                }
                else if (openResult == OpenResult.NoPermission)
                {
                    //just ignore this and run with the defaults
                }
                else if (openResult == OpenResult.Corrupt)
                {
                    XDocument newDoc = WriteToXDoc();
                    fileSystem.WriteXMLFile(configPath, newDoc);
                }
            }   
        }

        /// <summary>
        /// Replaces the list with the seven default beams. It runs before any load, so the defaults
        /// stand when the file gives nothing usable.
        /// </summary>
        void Reset()
        {
            beams.Clear();
            beams.Add(new LBandBeam("AORE", SLongitude.FromDegrees(-15.5)));
            beams.Add(new LBandBeam("AORW", SLongitude.FromDegrees(-54)));
            beams.Add(new LBandBeam("25E", SLongitude.FromDegrees(25)));
            beams.Add(new LBandBeam("143E", SLongitude.FromDegrees(143.5)));
            beams.Add(new LBandBeam("POR", SLongitude.FromDegrees(178)));
            beams.Add(new LBandBeam("IOR", SLongitude.FromDegrees(64.5)));
            beams.Add(new LBandBeam("98W", SLongitude.FromDegrees(-98)));
        }

        /// <summary>
        /// Replaces the list with the beams of cfg, in their order.
        /// </summary>
        public void Copy(ILBandBeamsConfig cfg)
        {
            beams.Clear();
            beams.List.AddRange(cfg.Beams);
        }

        /// <summary>
        /// Clears the list first, so after a failure it holds only the beams read before the error.
        /// Each beam reads with throwIfFails true, so one bad Beam element stops the whole read.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            beams.Clear();

            try
            {
                QuickXML xReader = QuickXML.Reader(element);

                XElement xBeams = xReader.FindSingle(element, "Beams", true);

                IEnumerable<XElement> xBeamCollection = xReader.FindAll(xBeams, "Beam");
                foreach (XElement xBeam in xBeamCollection)
                {
                    LBandBeam beam = new LBandBeam();
                    beam.ReadContentFrom(xBeam, true);
                    this.beams.Add(beam);
                }
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                {
                    throw ex;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a document whose root is named by RootName and fills it from the current beams.
        /// It writes the document to configPath itself before returning it.
        /// </summary>
        XDocument WriteToXDoc()
        {
            XDocument doc = QuickXML.CreateDocument(RootName);

            WriteContentTo(doc.Root);

            fileSystem.WriteXMLFile(configPath, doc);

            return doc;
        }

        public void WriteContentTo(XElement element)
        {
            //Create XML

            QuickXML xWriter = QuickXML.Writer(element);
            XElement xBeams = xWriter.AddTag(element, "Beams");

            foreach (LBandBeam beam in beams)
            {
                XElement beamTag = xWriter.AddTag(xBeams, "Beam");
                beam.WriteContentTo(beamTag);
            }
        }

        public IArray<LBandBeam> Beams
        {
            get { return beams; }
        }

        /// <summary>
        /// Returns the first beam whose name compares equal under string.Compare. When no beam
        /// matches it returns false and a default beam with a null name.
        /// </summary>
        public bool FindLBandBeamDef(string name, out LBandBeam beamDef)
        {
            beamDef = new LBandBeam();

            foreach (LBandBeam b in beams)
            {
                if (string.Compare(b.Name, name) == 0)
                {
                    beamDef = b;
                    return true;
                }
            }

            return false;
        }
    }
}
