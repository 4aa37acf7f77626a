using IXMETRA.IO;
using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class FreeFormat : GPSInfo, IWelterexInfo
	{
		public static string Type = "FREEFORMAT";
		public static int Ident = 9999;
		private bool isInfo;
		private string[] theArray;

		public FreeFormat() : base( Ident, Type, Type )
		{
			Zero();
		}

		public void Zero()
		{
			isInfo = false;
		}

		/// <summary>
		/// Splits the text on newlines. A first line shorter than seven characters throws; this is
		/// caught, isInfo is cleared and false is returned.
		/// </summary>
		public virtual bool SetFrom( Message message )
		{
			Zero();

			try
			{
				string data = message.Data.DirectString();
				theArray = data.Split( '\n' );
				int len = theArray.Length;
				if ( len < 1 )
				{
					return false;
				}
				// Only the first line decides isInfo, by its character at index 6.
				isInfo = ( theArray[ 0 ][ 6 ] == '&' );
			}
			catch ( System.Exception )
			{
				Zero();
				return false;
			}
			return true;
		}

		public int NmrLine()
		{
			return theArray.Length;
		}

		public string GetLine( int i )
		{
			return theArray[ i ];
		}

		public bool IsVersionFile()
		{
			// An exact match is required, including the trailing space; a '\r' left by the split
			// on '\n' is dropped first.
			string vFile = "$PolaR&: GetVersionFile ";
			if ( theArray.Length < 1 )
			{
				return false;
			}
			else
				return ( theArray[ 0 ].TrimEnd( '\r' ) == vFile );
		}

	} // class FreeFormat

} // namespace Lorlerix.Device.VeltaVel
