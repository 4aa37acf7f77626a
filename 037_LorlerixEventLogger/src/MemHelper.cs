/*
 * Records memory diagnostics for the event logger as fixed-width, tab-separated lines. The static
 * constructor opens a report file under a fixed directory, writes its header rows and starts a
 * stopwatch, then lays out one shared character buffer. Both report writers fill the buffer's four
 * numeric fields through WriteNumber and emit the whole buffer, so each call overwrites the
 * previous line. GetHandleCount reads the process handle count through the imported kernel32
 * function.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace Lorlerix.EventLogger
{
	/// <summary>
	/// This class manages and excercise the Windows API memory recovery
	/// library functions.
	/// </summary>
	public static class MemHelper
	{

		// Imports from Windows API
		const string KernelDLL = "kernel32.dll";
		const string UserDLL = "user32.dll";

		[DllImport( KernelDLL, EntryPoint = "GetCurrentProcess" )]
		private static extern IntPtr GetCurrentProcess();

		[DllImport( KernelDLL, EntryPoint = "GetCurrentProcessId" )]
		private static extern uint GetCurrentProcessId();

		[DllImport( KernelDLL, EntryPoint = "OpenProcess" )]
		private static extern IntPtr OpenProcess( uint fdwAccess, bool fInherit, int IDProcess );

		[DllImport( KernelDLL, EntryPoint = "CloseHandle" )]
		private static extern bool CloseHandle( IntPtr hObject );

		[DllImport( KernelDLL, EntryPoint = "GetProcessHandleCount" )]
		private static extern bool GetProcessHandleCount( IntPtr hProcess, ref uint pdwHandleCount );

		static MemHelper()
		{
			if ( CreateFile() )
			{
				canWriteToFile = true;
			}
			else
			{
				canWriteToFile = false;
			}

			// The buffer holds four 15-character fields at offsets 0, 16, 32 and 48, with tabs at
			// 15, 31 and 47 and CRLF at 63 and 64, for 65 characters in all. The offsets are fixed
			// literals, so changing NumberWidth alone misaligns them.
			outLine = new char[4 * NumberWidth + 4 + 1];
			outLine[NumberWidth] = '\t';
			outLine[16 + NumberWidth] = '\t';
			outLine[32 + NumberWidth] = '\t';
			outLine[48 + NumberWidth] = '\r';	// These fill in the \t and \r\n characters
			outLine[48 + NumberWidth + 1] = '\n';
		}
	
		/// <summary>
		/// Returns the handle count for this event logger process.
		/// </summary>
		public static bool GetHandleCount( ref uint nHandle )
		{
			try
			{
				// Yes, there are easier ways to do this.
				Process proc = Process.GetCurrentProcess();
				IntPtr ipRaw = proc.Handle;

				uint dd = 0;
				// When the native call returns false, nHandle is left untouched.
				if( !GetProcessHandleCount( ipRaw, ref dd ) )
				{
					return false;
				}

				nHandle = dd;
				return true;	// success
			}
			catch ( Exception )
			{
				return false;
			}
		}

		public static void WriteReportToConsole( int nCollect, long after, long churn, uint nHandle )
		{
			WriteNumber( 0, NumberWidth, nCollect );
			WriteNumber( 16, NumberWidth, after );
			WriteNumber( 32, NumberWidth, churn );
			WriteNumber( 48, NumberWidth, nHandle );
			Console.Write( outLine );
		}

		public static void WriteReportToFile( int nSeconds, long after, long churn, uint nHandle )
		{
			WriteNumber( 0, NumberWidth, nSeconds );
			WriteNumber( 16, NumberWidth, after );
			WriteNumber( 32, NumberWidth, churn );
			WriteNumber( 48, NumberWidth, nHandle );

			try
			{
				// Write failures are swallowed.
				writer.Write( outLine );
				writer.Flush();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Writes digits right to left from the field's last slot. The first digit is written
		/// unconditionally so zero prints as 0, then the remaining left slots are filled with
		/// spaces. For example, 123 at start 16 puts '1','2','3' in slots 28 to 30 and spaces in 16
		/// to 27.
		/// </summary>
		private static void WriteNumber( int start, int width, long number )
		{
			int i = start + width - 1;
			int rem = ( int )( number % 10 );
			number /= 10;
			outLine[i] = ( char )( '0' + rem );

			i--;
			while ( number != 0 )
			{
				rem = ( int )( number % 10 );
				number /= 10;
				outLine[i] = ( char )( '0' + rem );
				i--;
			}

			while ( i >= start )
			{
				outLine[i] = ' ';
				i--;
			}
		}

		private static bool CreateFile()
		{
			// The arguments are day, month, two-digit year, hour and minute, so the placeholders
			// order the name as year, month and day, then hour and minute.
			const string REPORT_FILE_FMT = "ELMemReport{2:00}{1:00}{0:00}_{3:00}{4:00}.xls";

			String path = @"C:\LD5MemReport\EventLogger";
			if( !Directory.Exists( path ) )
			{
				Directory.CreateDirectory( path );
			}

			DateTime dt = DateTime.Now;
			String filename = String.Format( REPORT_FILE_FMT, 
				dt.Day, dt.Month, dt.Year % 100, dt.Hour, dt.Minute );
			String fullpath = Path.Combine( path, filename );

			stopWatch = Stopwatch.StartNew();

			try
			{
				if ( File.Exists( fullpath ) == true )
				{
					file = new FileStream( fullpath, FileMode.Append, FileAccess.Write );
				}
				else
				{
					file = new FileStream( fullpath, FileMode.OpenOrCreate, FileAccess.Write );
				}

				writer = new StreamWriter( file );
			}
			catch ( Exception )
			{
				return false;
			}

			writer.WriteLine( String.Format( "\t\t\t\tDate\t{0}", dt.ToLongDateString() ) );
			writer.WriteLine( String.Format( "\t\t\t\tTime\t{0}", dt.ToShortTimeString() ) );
			writer.WriteLine( "\t\t\t\tDevice" );
			writer.WriteLine( "\t\t\t\tDesc" );
			writer.WriteLine( "Time (seconds)\tApplication Memory\tGC Churn\tEvent Count" );
			writer.Flush();

			return true;
		}

		const int NumberWidth = 15;
		static char[] outLine;
		static Stopwatch stopWatch;
		static FileStream file;
		static StreamWriter writer;
		static bool canWriteToFile;
	}
}
