/*
 * Gives the rest of the program disk access by wrapping System.IO calls and turning exceptions
 * into result codes, so callers branch on OpenResult or WriteResult instead of catching. The read
 * methods first check that the file exists and report NotFound without opening it. The four write
 * and append methods each pass a lambda to a shared helper. That helper creates a missing parent
 * directory, runs the write, and reports Created or Overwritten according to whether the file
 * existed beforehand. XML writing goes through QuickXML.Save and reports its outcome the same way.
 */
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
            // Resolves to a fixed subfolder of the machine-wide application data directory; the
            // path is fixed at construction and the folder is not created here.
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
            // Any load failure leaves doc null, and the check below reports that as Corrupt.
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
            bool fileExists = File.Exists(path);
            bool saveOk = QuickXML.Save(path, doc);
            // Existence is checked before saving, so a successful save over an existing file
            // reports Overwritten and a save of a new file reports Created.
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

        /// <summary>
        /// Open a text file.
        /// </summary>
        public OpenResult OpenTextFile(string path, out string text)
        {
            text = null;
            if (!File.Exists(path))
            {
                return OpenResult.NotFound;
            }
            try
            {
                // Access denials become NoPermission, and every other exception collapses into
                // Corrupt.
                text = File.ReadAllText(path);
            }
            catch (System.UnauthorizedAccessException)
            {
                return OpenResult.NoPermission;
            }
            catch (System.Exception)
            {
                return OpenResult.Corrupt;
            }
            return OpenResult.Success;
        }

        /// <summary>
        /// Open a binary file for reading.
        /// </summary>
        public OpenResult OpenBinaryFile(string path, out Stream stream)
        {
            stream = null;
            if (!File.Exists(path))
            {
                return OpenResult.NotFound;
            }
            try
            {
                // On success the stream is returned open, so the caller owns it and must dispose
                // it.
                stream = File.OpenRead(path);
            }
            catch (System.UnauthorizedAccessException)
            {
                return OpenResult.NoPermission;
            }
            catch (System.Exception)
            {
                return OpenResult.Corrupt;
            }
            return OpenResult.Success;
        }

        /// <summary>
        /// Write a text file.
        /// </summary>
        public WriteResult WriteTextFile(string path, string text)
        {
            return Write(path, () => File.WriteAllText(path, text));
        }

        /// <summary>
        /// Write a binary file.
        /// </summary>
        public WriteResult WriteBinaryFile(string path, Bytes bytes)
        {
            return Write(path, () => WriteBytes(path, FileMode.Create, bytes));
        }

        /// <summary>
        /// Append to a text file.
        /// </summary>
        public WriteResult AppendTextFile(string path, string toAdd)
        {
            return Write(path, () => File.AppendAllText(path, toAdd));
        }

        /// <summary>
        /// Append to a binary file.
        /// </summary>
        public WriteResult AppendBinaryFile(string path, Bytes bytes)
        {
            return Write(path, () => WriteBytes(path, FileMode.Append, bytes));
        }

        private static void WriteBytes(string path, FileMode mode, Bytes bytes)
        {
            // FileMode.Create truncates an existing file, while FileMode.Append creates a missing
            // file and writes at its end.
            using (FileStream file = new FileStream(path, mode, FileAccess.Write))
            {
                file.Write(bytes.Data, 0, bytes.Length);
            }
        }

        private static WriteResult Write(string path, System.Action write)
        {
            // Checked before the write, since afterwards the file would always exist.
            bool fileExists = File.Exists(path);
            try
            {
                // A bare file name has an empty directory part, so nothing is created and the
                // relative path is resolved against the current directory; for logs\a.txt, a
                // missing logs folder is created first.
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                write();
            }
            catch (System.Exception)
            {
                // A failure in creating the directory and a failure in the write itself both map
                // to Error.
                return WriteResult.Error;
            }
            if (fileExists)
            {
                return WriteResult.Overwritten;
            }
            return WriteResult.Created;
        }
    }
}
