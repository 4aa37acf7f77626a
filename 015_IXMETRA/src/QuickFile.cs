/*
 * Writes text or raw bytes to files, either through streams kept open between calls or by opening
 * and closing the file on each call. Append, Write and their Line variants reuse writers cached in
 * static dictionaries until Close or Closedown; Flash and FlashLine open, write and close, and the
 * TPFlash variants run a Flash on the thread pool. A path starting with '!' is an id resolved
 * through SetKnownPath, and if it is not registered nothing is written. Opening retries while the
 * file is reported as in use by another process.
 */
using System;
using System.IO;
using System.Threading;
using IEnumerable = System.Collections.IEnumerable;

namespace IXMETRA
{
    /// <summary>
    /// A class that writes simple bits of text out to a file.
    /// 
    /// Only writes out to file in real time, has no Load function.
    /// </summary>
	public class QuickFile
	{
		#region Variables

        /// <summary>
        /// Keyed by the path exactly as passed in.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, Stream> BinaryWriters;
        /// <summary>
        /// Keyed by path with any leading '!' removed, so '!log' and 'log' share one writer.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, StreamWriter> Writers;

        #endregion

        #region Logic

		/// <summary>
		/// If the path cannot be opened, the bytes are dropped without error.
		/// </summary>
		public static void Append( string path, IO.Bytes bytes, bool flush )
		{
            Stream stream = ObtainBinary(path, true);
            if (stream == null) return;
            stream.Write( bytes.Data, 0, bytes.Length );
			if( flush ) stream.Flush();
		}
		public static void Append( string path, string content, bool flush )
		{
            StreamWriter writer = Obtain(path, true);
            if (writer == null) return;
			writer.Write( content );
			if( flush ) writer.Flush();
		}
        public static void AppendLine( string path, string content, bool flush )
		{
            StreamWriter writer = Obtain(path, true);
			if (writer == null) return;
			writer.WriteLine( content );
			if( flush ) writer.Flush();
		}

        /// <summary>
        /// Creates or truncates the file and writes in one go; with zero bytes nothing happens and
        /// an existing file keeps its contents. Known paths are not resolved here.
        /// </summary>
        public static void Write( string path, IO.Bytes bytes, bool flush )
        {
			string dir = System.IO.Path.GetDirectoryName( path );
			if( !string.IsNullOrEmpty( dir ) && !System.IO.Directory.Exists( dir ) ) System.IO.Directory.CreateDirectory( dir );

			if( bytes.Length > 0 )
			{
				using (FileStream stream = File.Open(path, FileMode.Create))
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(bytes.Data, 0, bytes.Length);
				}
			}
        }
		/// <summary>
		/// The append flag applies only when the writer is first opened; a writer already cached
		/// for this path, as after Append, is reused without truncating.
		/// </summary>
		public static void Write( string path, string content, bool flush )
		{
            StreamWriter writer = Obtain(path, false);
            if (writer == null) return;
			writer.Write( content );
			if( flush ) writer.Flush();
		}
        public static void WriteLine( string path, string content, bool flush )
		{
            StreamWriter writer = Obtain(path, false);
			if (writer == null) return;
			writer.WriteLine( content );
			if( flush ) writer.Flush();
		}

        /// <summary>
        /// Appends and closes at once without caching a stream; an empty buffer writes nothing.
        /// </summary>
        public static void Flash(string path, IO.Bytes bytes)
        { 
			string dir = System.IO.Path.GetDirectoryName( path );
			if( !string.IsNullOrEmpty( dir ) && !System.IO.Directory.Exists( dir ) ) System.IO.Directory.CreateDirectory( dir );
			
			if( bytes.Length > 0 )
			{
				using (FileStream stream = File.Open(path, FileMode.Append))
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(bytes.Data, 0, bytes.Length);
				}
			}
		}
		public static void Flash( string path, string content )
		{
			StreamWriter writer = Open( path, true );
			if( writer == null ) return;
			writer.Write( content );
			writer.Flush();
			writer.Close();
		}
        public static void FlashLine( string path, string content )
		{
			StreamWriter writer = Open( path, true );
			if( writer == null ) return;
			writer.WriteLine(content);
			writer.Flush();
			writer.Close();
		}

		static void TPFlash( object obj )
		{
			Info info = obj as Info;
			if( info == null ) return;

			if( info.IsText )
			{
				if( info.IsLine )
					FlashLine( info.Path, info.Content );
				else
					Flash( info.Path, info.Content );
			}
			else
				Flash( info.Path, info.Bytes );
		}
		/// <summary>
		/// Returns immediately; thread-pool items can run in any order, so several queued writes to
		/// one file may land out of sequence.
		/// </summary>
		public static void TPFlash( string path, IO.Bytes bytes )
		{ System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( TPFlash ), new Info( path, bytes ) ); }
		public static void TPFlash( string path, string content )
		{ System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( TPFlash ), new Info( path, content, false ) ); }
		public static void TPFlashLine( string path, string content )
		{ System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( TPFlash ), new Info( path, content, true ) ); }

		#region Info

		/// <summary>
		/// One queued write: text writes leave Bytes null, byte writes leave Content null, and
		/// IsText chooses between them.
		/// </summary>
		private class Info
		{
			string path, content;
			IO.Bytes bytes;
			bool isLine, isText;

			public Info( string _path, string _content, bool _isLine ) { path = _path; content = _content; bytes = null; isLine = _isLine; isText = true; }
			public Info( string _path, IO.Bytes _bytes ) { path = _path; content = null; bytes = _bytes; isLine = false; isText = false; }

			public string Path { get { return path; } }
			public string Content { get { return content; } }
			public IO.Bytes Bytes { get { return bytes; } }
			public bool IsLine { get { return isLine; } }
			public bool IsText { get { return isText; } }
		}

		#endregion

        /// <summary>
        /// Text writers are looked up without the '!' and binary streams by the raw path, matching
        /// how each was cached; a found text writer ends the search.
        /// </summary>
        public static void Close( string path )
        {
            string rawPath = path;
            if( IsOnlyKnown( path ) ) path = path.Substring( 1 );

            StreamWriter writer = null;
            if( Writers != null && Writers.TryGetValue( path, out writer ) )
            {
                writer.Flush(); writer.Close();
                Writers.Remove( path );
                return;
            }


            if (BinaryWriters != null)
            {
                Stream writer2;
                if (BinaryWriters.TryGetValue(rawPath, out writer2))
                {
                    writer2.Flush(); writer2.Close();
                    BinaryWriters.Remove(rawPath);
                }
            }
        }

        /// <summary>
        /// Errors from any one stream are ignored so the rest still close; later calls recreate
        /// both tables and reopen files.
        /// </summary>
        public static void Closedown()
        {
			if( Writers != null )
			{
				foreach( StreamWriter writer in Writers.Values )
					try { writer.Flush(); writer.Close(); }
					catch( Exception ) { }
				Writers = null;
			}

			if( BinaryWriters != null )
			{
				foreach( Stream writer in BinaryWriters.Values )
					try { writer.Flush(); writer.Close(); }
					catch( Exception ) { }
				BinaryWriters = null;
			}
		}
		#region Paths

		/// <summary>
		/// Removing first lets re-registration replace a path instead of throwing on a duplicate
		/// key. Register ids without the '!', since lookups strip it.
		/// </summary>
		public static void SetKnownPath( string pathID, string path )
		{
			ClearKnownPath( pathID );
			if( KnownPaths == null ) KnownPaths = new System.Collections.Generic.Dictionary<string, string>();
			KnownPaths.Add( pathID, path );
		}
		public static void ClearKnownPath( string pathID )
		{
			if( KnownPaths == null ) return;
			KnownPaths.Remove( pathID );
		}
		public static bool GetKnownPath( string pathID, out string path )
		{
			path = null;
			if( KnownPaths == null ) return false;

			if( IsOnlyKnown( pathID ) ) pathID = pathID.Substring( 1 );

			if( !KnownPaths.TryGetValue( pathID, out path ) ) return false;

			return true;
		}

		#endregion

		#region Support

		static System.Collections.Generic.Dictionary<string, string> KnownPaths;

		/// <summary>
		/// A path still starting with '!' after lookup is an unregistered id, so null is returned.
		/// </summary>
		static StreamWriter Open( string path, bool append )
		{
			string newPath;
			if( GetKnownPath( path, out newPath ) ) path = newPath;

			if( IsOnlyKnown( path ) ) return null; // If Only Known Do Not Open A File.


			string dir = System.IO.Path.GetDirectoryName( path );
			if( !string.IsNullOrEmpty( dir ) && !System.IO.Directory.Exists( dir ) ) System.IO.Directory.CreateDirectory( dir );

			StreamWriter result = null;

			bool retry = false; int count = 0;
			// Retries only while the IOException message mentions another process, at most 10
			// attempts with Sleep(0) between; any other IOException or the last failure leaves
			// result null, and non-IO exceptions propagate.
			do { try { retry = false; result = new StreamWriter( path, append ); } catch( System.IO.IOException e ) { bool isInUse = e.Message.Contains( "another process" ); if( isInUse ) { if( ++count < 10 ) { retry = true; System.Threading.Thread.Sleep( 0 ); } } } }
			while( retry );

			return result;
		}

        static Stream OpenBinary(string path, bool append)
        {
            string newPath;
            if (GetKnownPath(path, out newPath)) path = newPath;

            if (IsOnlyKnown(path)) return null; // If Only Known Do Not Open A File.


            string dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

            Stream result = null;

            bool retry = false; int count = 0;
            // Always appends, and shares read access so others can read the file while it stays
            // open.
            do { try { retry = false; result = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read); } catch (System.IO.IOException e) { bool isInUse = e.Message.Contains("another process"); if (isInUse) { if (++count < 10) { retry = true; System.Threading.Thread.Sleep(0); } } } }
            while (retry);

            return result;
        }

		static StreamWriter Obtain( string path, bool append )
		{
            if( Writers == null ) Writers = new System.Collections.Generic.Dictionary<string, StreamWriter>();

			string key = path;
			if( IsOnlyKnown( path ) ) key = path.Substring( 1 );

			StreamWriter found = null;
			// A cached writer is returned whatever the append argument.
			if( Writers.TryGetValue( key, out found ) ) return found;

			found = Open(path, append);
			if( found != null ) Writers.Add( key, found );
			return found;
		}

        static Stream ObtainBinary(string path, bool append)
        {
            if (BinaryWriters == null) BinaryWriters = new System.Collections.Generic.Dictionary<string, Stream>();

            Stream found = null;
            if (BinaryWriters.TryGetValue(path, out found)) return found;

            found = OpenBinary(path, append);
            if (found != null) BinaryWriters.Add(path, found);
            return found;
        }

		/// <summary>
		/// Null or empty is never treated as an id.
		/// </summary>
		static bool IsOnlyKnown( string pathID )
		{
			if( string.IsNullOrEmpty( pathID ) ) return false;
			return pathID[ 0 ] == '!';
		}

        #endregion

        #endregion
	}
}
