/*
 * Abstract base for IDevice implementations: subclasses supply IsOpen, SendBytes and Cycle. They
 * report incoming data through ReceiveBytes or ReceiveInput, and outgoing data through
 * EchoSendBytes. Incoming data goes first to OnBytes subscribers as raw Bytes and then to
 * TimedInputReceived subscribers. ReceiveBytes wraps the data in a pooled TimedInput stamped with
 * Timer.AgeMS. Close clears the OnBytes handlers and calls Dispose(true), which here only sets the
 * disposed flag. Deriving from MarshalByRefObject lets a device be used by reference across
 * application domains.
 */
using System;

namespace IXMETRA.IO
{
		/// <summary>
		/// Summary description for Device.
		/// </summary>
		public abstract class Device : MarshalByRefObject, IDevice, IDisposable
		{
				#region Protected Fields
				protected bool disposed = false;
				#endregion

				#region Private Fields
				private BytesHandler onBytes = null;
				private BytesHandler onSendBytes = null;

				private System.EventHandler isOpenChanged;
				
				private TimedInputHandler inputReceived = null;

				/// <summary>
				/// Reusable TimedInput wrappers, constructed with 10, which ReceiveBytes obtains
				/// and returns on each delivery.
				/// </summary>
				MemoryPool<TimedInput> timedPool = new MemoryPool<TimedInput>( 10 );
				#endregion

				#region Public Properties
				abstract public bool IsOpen { get; }

				/// <summary>
				/// Shared by all devices; this class only stores and returns it.
				/// </summary>
				static TimerThread asyncActionThread;
				#endregion

				#region Public Events
				public event EventHandler IsOpenChanged
				{
						add    { isOpenChanged += value; }
						remove { isOpenChanged -= value; }
				}

				public event BytesHandler OnBytes
				{
						add    { onBytes += value; }
						remove { onBytes -= value; }
				}

				public event TimedInputHandler TimedInputReceived
				{
						add    { inputReceived += value; }
						remove { inputReceived -= value; }
				}

				public event BytesHandler OnSendBytes
				{
						add    { onSendBytes += value; }
						remove { onSendBytes -= value; }
				}
				#endregion

				#region Public Methods
				public Device()
				{
				}

				public virtual void Close()
				{
						// remove device reference
						onBytes = null;

						// Only OnBytes is cleared; TimedInputReceived, OnSendBytes and
						// IsOpenChanged subscribers stay attached.
						Dispose( true );
						GC.SuppressFinalize( this );
				}
				
				/// <summary>
				/// send some data via a device, such as a telemetry processor.
				/// </summary>
				/// <param name="bytes"></param>
				abstract public void SendBytes( Bytes bytes );

				/// <summary>
				/// Convenience method to send a string via SendBytes.
				/// </summary>
				/// <param name="text"></param>
				public void SendString( string text )
				{
						Bytes bytes = new Bytes( );
						bytes.Add( text );
						// The text goes through the subclass's SendBytes like any other payload.
						SendBytes( bytes );
				}

				/// <summary>
				/// Simple call to write connection.
				/// </summary>
				public Bytes Send
				{
						// Write-only, so assigning to Send is another way to call SendBytes.
						set { SendBytes( value ); }
				}
		
				/// <summary>
				/// Remove any handler set to process
				/// incoming data.
				/// </summary>
				public void ClearOnBytes()
				{
						onBytes = null;
				}

				/// <summary>
				/// Call Cycle.
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="args"></param>
				public void CycleHandler( object sender, EventArgs args )
				{
						Cycle();
				}

				public static TimerThread AsyncActionThread
				{
						get { return asyncActionThread; }
						set { asyncActionThread = value; }
				}
				#endregion

				#region Protected Methods
				/// <summary>
				/// Cycle needs to be called regularly on the device thread.
				/// </summary>
				abstract public void Cycle();

				protected void ReceiveBytes( Bytes bytes )
				{
						if ( bytes == null )
								return;

						if ( onBytes != null )
								onBytes.Invoke( bytes );

						// Copied to a local so an unsubscribe between the null check and the call
						// cannot leave a null delegate.
						TimedInputHandler	input = inputReceived;
						if ( input != null )
						{
								double ageMS = Timer.AgeMS;
								TimedInput timedInput = timedPool.Obtain();
								timedInput.AssignDirect( ageMS, bytes );

								// The same TimedInput goes back to the pool as soon as the
								// handlers return, so subscribers must copy anything they need
								// instead of keeping the object.
								input.Invoke( timedInput );
								timedPool.Recover( timedInput );
						}
				}

				protected void ReceiveInput( TimedInput input )
				{
						// Unlike ReceiveBytes, the caller's TimedInput is passed straight through,
						// with no pooling and no new timestamp.
						if ( input == null )
								return;

						if ( onBytes != null )
								onBytes.Invoke( input.Bytes );

						TimedInputHandler handler = inputReceived;
						if ( handler != null )
								handler.Invoke( input );
				}

				protected void EchoSendBytes( Bytes bytes )
				{
						if ( bytes == null )
								return;

						if ( onSendBytes != null )
								onSendBytes.Invoke( bytes );
				}
				#endregion

				#region Private Methods
				protected virtual void OnIsOpenChanged()
				{
						EventHandler hand = isOpenChanged;
						// The arguments carry IsOpen as read at the moment of notification.
						if ( hand != null )
								hand( this, new ValueArgs<bool>( IsOpen ) );
				}
				#endregion
	
				#region Interface IDisposable
				void IDisposable.Dispose( )
				{
						Close();
				}
				#endregion

				#region Protected Detail

				protected virtual void Dispose( bool disposing )
				{
						// Repeat calls return at once and do nothing further.
						if ( disposed )
								return;

						// alloc/release resource here
						if ( disposing )
						{
								// Only the disposing path sets the flag; a call with false leaves
								// it unchanged.
								disposed = true;
						}
				}
				#endregion
		}
}
