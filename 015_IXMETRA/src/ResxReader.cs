namespace IXMETRA
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using IXMETRA.IO;
    /// <summary>
    /// Reads embedded .resources streams by stream name and entry key. Each reader comes in a
    /// bool/out form and a plain form, and every failure yields null, false or an empty string
    /// rather than an exception.
    /// </summary>
    public class ResxReader
    {
        //---------------------------------------
        // Use the following code to embed an
        // icon as a resource in your app:
        //
        // 1) Place the ico file in a Folder
        // with a unique name such as "Resources".
        // __COPY THE FILE TO THIS FOLDER!!!!!!!!
        // Make sure it has the name WHOLE and
        // the extension .ico.
        // The final location should be
        // Folder\Resources\Whole.ico.
        //
        // 2) In your main exe project, goto:
        // PROJECT\'project name' PROPERTIES...
        // to open the properties dialog.
        //
        // 3) In the Resources Tab, use the
        // Add Resource button to open a
        // browser.  
        // Navigate to the Resources folder, then
        // the icon file. ADD.
        // The Whole.ico file should now be in
        // the list of resources.
        //
        // 4) Build or run; the icon has been
        // copied to the file 'Resources.resx'
        //
        // 5) If you are using a project name of
        // the same name as the namespace, then
        // call ResxReader.ReadIcon(projectname, "Whole.ico);
        // else call ResxReader.ReadIcon("Resources", "Whole.ico");
        // The rslt is an Icon object. This is the second
        // parameter of the Forms constructor.
        //
        // 6) If you wish also to have the icon at compile time
        // (for designer support) add a line to your Project\'nmspc'.designer.cs 
        //              this.Icon = global::namespace.Properties.Resources.Whole;
        //
        //  Bitmaps and files (e.g. Html files) can be similarly
        //  stored as resources
        //---------------------------------------
        public static bool ReadIcon(string streamName, string fileName, out Icon icon)
        {
            // The entry assembly is the running exe, so these overloads find resources compiled
            // into the application rather than into this library.
            icon = ReadIcon(streamName, fileName, Assembly.GetEntryAssembly());
            return (icon != null);
        }
        public static Icon ReadIcon(string streamName, string fileName)
        {
            return ReadIcon(streamName, fileName, Assembly.GetEntryAssembly());
        }
        /// <summary>
        /// GetCallingAssembly returns the assembly of the method that called this one, so "Local"
        /// reads resources built into the caller's own assembly.
        /// </summary>
        public static bool ReadLocalIcon(string streamName, string fileName, out Icon icon)
        {
            icon = ReadIcon(streamName, fileName, Assembly.GetCallingAssembly());
            return (icon != null);
        }
        public static Icon ReadLocalIcon(string streamName, string fileName)
        {
            return ReadIcon(streamName, fileName, Assembly.GetCallingAssembly());
        }
        public static bool ReadBitmap(string streamName, string fileName, out Bitmap bitmap)
        {
            bitmap = ReadBitmap(streamName, fileName, Assembly.GetEntryAssembly());
            return (bitmap != null);
        }
        public static Bitmap ReadBitmap(string streamName, string fileName)
        {
            return ReadBitmap(streamName, fileName, Assembly.GetEntryAssembly());
        }
        public static bool ReadLocalBitmap(string streamName, string fileName, out Bitmap bitmap)
        {
            bitmap = ReadBitmap(streamName, fileName, Assembly.GetCallingAssembly());
            return (bitmap != null);
        }
        public static Bitmap ReadLocalBitmap(string streamName, string fileName)
        {
            return ReadBitmap(streamName, fileName, Assembly.GetCallingAssembly());
        }
        public static bool ReadFile(string streamName, string fileName, out System.IO.Stream stream)
        {
            return ReadFile(streamName, fileName, out stream, Assembly.GetEntryAssembly());
        }
        /// <summary>
        /// Returns null when the resource is missing or holds a type with no stream form.
        /// </summary>
        public static System.IO.Stream ReadFile(string streamName, string fileName)
        {
            Stream stream;
            ReadFile(streamName, fileName, out stream, Assembly.GetEntryAssembly());
            return stream;
        }
        public static bool ReadLocalFile(string streamName, string fileName, out System.IO.Stream stream)
        {
            return ReadFile(streamName, fileName, out stream, Assembly.GetCallingAssembly());
        }
        public static System.IO.Stream ReadLocalFile(string streamName, string fileName)
        {
            Stream stream;
            ReadFile(streamName, fileName, out stream, Assembly.GetCallingAssembly());
            return stream;
        }
        /// <summary>
        /// On any failure str stays string.Empty, so callers that ignore the bool get an empty
        /// string, never null.
        /// </summary>
        public static bool ReadString(string streamName, string fileName, out string str)
        {
            str = string.Empty;
            object obj = ReadObject(streamName, fileName);
            if (obj == null) return false;
            string text = obj as string;
            if (text != null)
            {
                str = text;
                return true;
            }
            return false;
        }
        public static string ReadString(string streamName, string fileName)
        {
            string str;
            ReadString(streamName, fileName, out str);
            return str;
        }
        public static object ReadObject(string streamName, string fileName)
        {
            return ReadObject(streamName, fileName, Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// Looks up the resource named "&lt;module name without
        /// extension&gt;.&lt;streamName&gt;.resources" and returns the first entry whose key
        /// matches fileName, ignoring case. For a module "App.exe" and streamName
        /// "Properties.Resources", the name is "App.Properties.Resources.resources".
        /// </summary>
        public static object ReadObject(string streamName, string fileName, Assembly assem)
        {
            if (assem == null) return null;
            Stream stream = null;
            ResourceReader reader = null;
            try
            {
                string name = assem.ManifestModule.Name;
                // Only the last period is cut off, so "My.App.exe" becomes "My.App". The test is >
                // 0 rather than >= 0, so a name that starts with its only period is kept whole.
                int periodIndex = name.LastIndexOf('.');
                if (periodIndex > 0)
                {
                    name = name.Substring(0, periodIndex);
                }
                string manifest = name + "." + streamName + ".resources";
                stream = assem.GetManifestResourceStream(manifest);
                if (stream == null)
                {
                    string[] names = assem.GetManifestResourceNames();
                    foreach (string xname in names)
                    {
                    }
                }
                // When the stream is null, the ResourceReader constructor throws. The catch below
                // turns that into a null result.
                reader = new ResourceReader(stream);
                IDictionaryEnumerator de = reader.GetEnumerator();
                while (de.MoveNext())
                {
                    string key = (string)de.Key;
                    // The third argument true makes the key comparison ignore case, so "whole.ico"
                    // matches "Whole.ico".
                    if (string.Compare(key, fileName, true) == 0)
                    {
                        return de.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                // Closing the reader also closes the manifest stream it wraps, so the stream needs
                // no separate cleanup.
                if (reader != null) reader.Close();
            }
            return null;
        }
        public static Icon ReadIcon(string streamName, string fileName, Assembly assem)
        {
            object obj = ReadObject(streamName, fileName, assem);
            if (obj == null) return null;
            return obj as Icon;
        }

        public static Bitmap ReadBitmap(string streamName, string fileName, Assembly assem)
        {
            object obj = ReadObject(streamName, fileName, assem);
            if (obj == null) return null;
            return obj as Bitmap;
        }

        /// <summary>
        /// Accepts three stored forms: a Stream is returned as is, a string is turned into bytes
        /// through Bytes.Add, and a byte array is wrapped. Any other type gives false with stream
        /// set to null.
        /// </summary>
        public static bool ReadFile(string streamName, string fileName, out System.IO.Stream stream, Assembly assem)
        {
            stream = null;
            object obj = ReadObject(streamName, fileName, assem);
            if (obj == null) return false;
            Stream sm = obj as Stream;
            if (sm != null)
            {
                stream = sm;
                return true;
            }
            string text = obj as string;
            if (text != null)
            {
                // The byte encoding of the text is whatever Bytes.Add(string) uses.
                Bytes bytes = new Bytes();
                bytes.Add(text);
                stream = new MemoryStream(bytes.Data);
                return true;
            }
            byte[] data = obj as byte[];
            if (data == null) return false;
            stream = new MemoryStream(data);
            return true;
        }
    }
}
