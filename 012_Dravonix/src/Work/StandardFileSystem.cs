using System.IO;
using System.Xml.Linq;
using IXMETRA;
using IXMETRA.Sharp;
using IXMETRA.IO;

namespace Dravonix.Work
{
    /// <summary>
    /// Standard implementation of the disk access interface.
    /// </summary>
    public class StandardFileSystem : IFileSystem
    {
        private string commonFilesDir;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public StandardFileSystem()
        {
            // All users of the machine share this folder under common application data.
            commonFilesDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Lorlerix\\Dravonix\\");
        }

        /// <summary>
        /// Path to a shared directory for column layouts etc.
        /// </summary>
        public string CommonFilesPath
        {
            get { return commonFilesDir; }
        }

        /// <summary>
        /// Open an XML file.
        /// </summary>
        public OpenResult OpenXMLFile(string path, out XDocument doc)
        {
            doc = null;
            if (!File.Exists(path))
            {
                return OpenResult.NotFound;
            }
            try
            {
                doc = XDocument.Load(path);
            }
            catch (System.Exception)
            {
            }
            if (doc == null)
            {
                return OpenResult.Corrupt;
            }
            return OpenResult.Success;
        }

        /// <summary>
        /// Write an XML file.
        /// </summary>
        public WriteResult WriteXMLFile(string path, XDocument doc)
        {
            // Checked before saving, since the save creates the file and would hide whether it was
            // new.
            bool fileExists = File.Exists(path);
            bool saveOk = QuickXML.Save(path, doc);
            if (saveOk && fileExists)
            {
                return WriteResult.Overwritten;
            }
            if (saveOk)
            {
                return WriteResult.Created;
            }
            return WriteResult.Error;
        }
    }
}
