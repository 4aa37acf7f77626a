using System;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.AsteRx
{
	/// <summary>
	/// the application's status
	/// </summary>
	public class RxState
	{
		public const int MeasCheckInterval = 5000;	// Time in ms between each time DataStatus is Updated of inputs
		public const int IOCheckInterval = 5000;		// Time in ms between I/O status checks 
		public const int MinChangeInterval = 1000;		// Time in ms between changes in I/O status	

		public event EventHandler StateChanged;

		private ErrorLevelMode ioError;			// I/O error status
		private ErrorLevelMode measError;        // input measurement error status

		private Int32 nMeas;			// number of measurements processed in the last input cycle
		private Double msMeas;			// time of the current measurement cycle
		private Double msIO;			// time of the last I/O block
		
		/// <summary>
		/// parameterless constructor
		/// </summary>
		public RxState()
		{
			// Both levels start at Warning, so the first accepted block can clear the I/O alarm
			// straight to None.
			this.ioError	= ErrorLevelMode.Warning;	// raise the alarms until we
			this.measError       = ErrorLevelMode.Warning;        // have evidence that the
			//      scheduling conditions are met
			this.nMeas	= 0;
			this.msMeas	= 0.0;
			this.msIO	= 0.0;
		}


		/// <summary>
		/// checks for I/O and measurement errors
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">additional arguments</param>
		public void Cycle(Object sender, EventArgs args)
		{
			// Timer.AgeMS going backwards (negative difference) restarts the measurement clock
			// instead of raising an alarm.
			Double diffMS = Timer.AgeMS - msMeas;

			if (diffMS < 0.0)
			{
				this.msMeas = Timer.AgeMS;
			}
			else if (diffMS > MeasCheckInterval)
			{
				SetMeasError(ErrorLevelMode.Warning);
			}

			// The I/O check is separate, so a stale measurement warning is raised even when the
			// I/O clock is reset below.
			diffMS = Timer.AgeMS - msIO;

			if (diffMS < 0.0)
			{
				this.msIO = Timer.AgeMS;
				// A clock reset skips the I/O check for this cycle only.
				return;
			}
			
			// The negative test can never be true here, because negative differences already
			// returned above.
			if (diffMS > IOCheckInterval || diffMS < 0.0)
			{
				SetIOError(ErrorLevelMode.Warning);
			}
		}

		/// <summary>
		/// update the state's properties according to an incoming measurement set
		/// </summary>
		/// <param name="_nMeas"></param>
		public void Update(Int32 _nMeas)
		{
			// history management
			msMeas = Timer.AgeMS;

			// to record if anything changed
			bool bChange = false;


			// Only a change in the count fires the event here; a change in level fires its own
			// event through SetMeasError.
			if (this.nMeas != _nMeas)
			{
				this.nMeas = _nMeas;
				bChange = true;
			}

			// determine measurements state
			if (this.nMeas <= 1)
				SetMeasError(ErrorLevelMode.Fault);
			else if (this.nMeas < 5)
				SetMeasError(ErrorLevelMode.Error);
			else
				SetMeasError(ErrorLevelMode.Normal);

			// signal the change, if any
			if (bChange)
				OnStateChanged();
		}

		/// <summary>
		/// update the state's properties according to an incoming block
		/// </summary>
		/// <param name="block">incoming block</param>
		public void HandleBlock(ParserBlock block)
		{
			switch (block.TheMode)
			{
				// May have been dropped by the I/O handler Watchdog timer
				case Parser.Mode.BlockDropped:
					// A dropped block raises a Warning, cleared by the next accepted block.
					SetIOError(ErrorLevelMode.Warning);
					break;
					// May have been rejected by the messaage filter
				case Parser.Mode.BlockRejected:
					SetIOError(ErrorLevelMode.Fault);
					break;
					// May have been handled OK by the message filter
				case Parser.Mode.BlockAccepted:
					// A pending Warning or Fault is cleared; an accepted block leaves Normal as
					// it is.
					if (this.ioError == ErrorLevelMode.Warning || this.ioError == ErrorLevelMode.Fault)
						SetIOError(ErrorLevelMode.None);
					break;
			}

			// Any block, whatever its mode, resets the I/O age that Cycle measures.
			this.msIO = Timer.AgeMS;
		}


		// INTERNAL SUPPORT

		/// <summary>
		/// set the I/O error mode
		/// </summary>
		/// <param name="mode">error mode</param>
		private void SetIOError(ErrorLevelMode mode)
		{
			// Setting the same level again raises no event, so handlers run only on real
			// transitions.
			if (this.ioError == mode)
				return;

			this.ioError = mode;

			OnStateChanged();
		}

		/// <summary>
		/// set the measmurements error mode
		/// </summary>
		/// <param name="mode">error mode</param>
		private void SetMeasError(ErrorLevelMode mode)
		{
			if (this.measError == mode)
				return;

			this.measError = mode;

			OnStateChanged();
		}

		#region GET ACCESSORS

		public ErrorLevelMode IOError
		{
			get { return this.ioError; }
		}
		public ErrorLevelMode MeasError
		{
			get { return this.measError; }
		}

		public Int32 NmrMeas
		{
			get { return this.nMeas; }
		}

		#endregion


		/// <summary>
		/// cascade the state changed event up the chain
		/// </summary>
		private void OnStateChanged()
		{
			EventHandler handler = this.StateChanged;

			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
