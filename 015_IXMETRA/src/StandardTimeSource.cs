/*
 * Measures time as milliseconds since a reference DateTime given to the constructor, and converts
 * both ways between such values and DateTime, using DateTime.Now as the current time. CalcInfo
 * subscriptions are accepted and discarded.
 */
using System;
namespace IXMETRA
{

	/// <summary>
	/// Summary description for StandardTimeSource.
	/// </summary>
	public class StandardTimeSource : ITimeSource
	{
		private DateTime refTime;


		public StandardTimeSource( DateTime _refTime )
		{
			refTime = _refTime;
		}

		public double AgeMS
		{
			get { return ConvertToMS( DateTime.Now ); }
		}

		public DateTime Now
		{
			get { return DateTime.Now; }
		}

		public DateTime ConvertToDateTime( double ageMS )
		{
			TimeSpan elapsed = TimeSpan.FromMilliseconds( ageMS );
			return refTime + elapsed;
		}

		public double ConvertToMS( DateTime when )
		{
			// Times before refTime give negative values; one second earlier gives -1000.
			TimeSpan elapsed = when - refTime;
			return elapsed.TotalMilliseconds;
		}

		public event EventHandler CalcInfo
		{
			add { }
			remove { }
		}
	}
}
