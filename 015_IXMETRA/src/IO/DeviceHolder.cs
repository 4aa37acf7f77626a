/*
 * Gives a replaceable IDevice a stable IDevice front, so subscribers attach once and keep
 * receiving events when the inner device is swapped. SetDevice moves the holder's handlers from
 * the old device to the new one and recomputes IsOpen, raising IsOpenChanged only on a real
 * change. Incoming timed input is raised again as both OnBytes and TimedInputReceived, and
 * outgoing echoes as OnSendBytes. Close detaches the device and disposes it only when the holder
 * owns it.
 */
using System;
namespace IXMETRA.IO
{
	/// <summary>
	/// Summary description for DeviceHolder.
	/// </summary>
	public sealed class DeviceHolder : IDevice, IDisposable
	{
		#region Private State
		IDevice device;
		bool ownsDevice;

		/// <summary>
		/// Cached copy of the inner device's open state; false whenever no device is set.
		/// </summary>
		bool isOpen = false;
		EventHandler isOpenChanged;

		BytesHandler	onBytes = null;
		BytesHandler onSendBytes = null;
		TimedInputHandler inputReceived = null;
		#endregion

		#region Construction and Destruction
		public DeviceHolder()
		{
			isOpen = false;
			
		}
		public DeviceHolder( IDevice value )
		{
			isOpen = false;
			SetDevice( value );
		}

		public DeviceHolder( IDevice value, bool ownsDevice )
		{
			isOpen = false;
			SetDevice( value );
			// Ownership is set after SetDevice, which does not read it.
			this.ownsDevice = ownsDevice;
		}
		#endregion

		public bool OwnsDevice
		{
			set { ownsDevice = value; }
			get { return ownsDevice; }
		}

		#region Interface IDevice
		public bool IsOpen
		{
			get { return isOpen; }
		}

		public event EventHandler IsOpenChanged
		{
			add    { isOpenChanged += value; }
			remove { isOpenChanged -= value; }
		}

		public void SendBytes( Bytes bytes )
		{
			// Sends are dropped silently while no device is attached.
			if ( device != null)
				device.SendBytes( bytes );
		}

		public event BytesHandler OnBytes
		{
			add    { onBytes += value; }
			remove { onBytes -= value; }
		}

		public event BytesHandler OnSendBytes
		{
			add    { onSendBytes += value; }
			remove { onSendBytes -= value; }
		}

		public event TimedInputHandler TimedInputReceived
		{
			add    { inputReceived += value; }
			remove { inputReceived -= value; }
		}

		public void HandleBytes( TimedInput input )
		{
			// The holder subscribes only to the device's TimedInputReceived, so both OnBytes and
			// TimedInputReceived here are fed from the same input and stay in step.
			BytesHandler handler = onBytes;
			if ( handler != null )
				handler( input.Bytes );

			TimedInputHandler inHandler = inputReceived;
			if ( inHandler != null )
				inHandler( input );
		}

		public void HandleSendBytes( Bytes bytes )
		{ 
			BytesHandler handler = onSendBytes;
			if ( handler != null )
				handler( bytes );
		}

		void HandleOpenChanged( object sender, EventArgs args )
		{
			SetIsOpen( (device != null) ? device.IsOpen : false );
		}

		void SetIsOpen( bool _isOpen )
		{
			// Equal values return early, so subscribers hear only real transitions.
			if ( isOpen == _isOpen)
				return;
			
			// set state
			isOpen = _isOpen;
      
			// notify
			if ( isOpenChanged != null )
				isOpenChanged( this, new ValueArgs<bool>( isOpen ) );
		}
		#endregion

		#region Public Detail

		public IDevice Device
		{
			set { SetDevice( value ); }
			get { return device;  }
		}

		void SetDevice( IDevice value )
		{
			// Setting the same device again, including null over null, changes nothing and raises
			// no event.
			if ( device == value )
				return;			// no action

			if ( device != null )
			{
				// A new delegate instance still removes the earlier subscription, because delegate
				// equality compares target and method.
				device.IsOpenChanged -= new EventHandler( HandleOpenChanged );
				device.TimedInputReceived -= new TimedInputHandler( HandleBytes );
				device.OnSendBytes -= new BytesHandler( HandleSendBytes );
			}

			device = value;
 
			if ( device != null )
			{
				device.IsOpenChanged += new EventHandler( HandleOpenChanged );
				device.TimedInputReceived += new TimedInputHandler( HandleBytes );

				device.OnSendBytes += new BytesHandler( HandleSendBytes );
			}

			// Example: replacing an open device with a closed one turns isOpen from true to false
			// and raises IsOpenChanged once.
			SetIsOpen( (device != null) ? device.IsOpen : false );
		}

		public void Close()
		{
			if ( device != null )
			{
				// Close, if we own a mapped port (a multiplexor usually)
				IDevice toClose = device;
				// Goes through the property so handlers are removed and IsOpenChanged is raised
				// before any disposal.
				Device = null;

				// Without ownership the device is only detached and stays usable by anyone else
				// holding it.
				if ( ownsDevice )
					toClose.Dispose();
			}

			GC.SuppressFinalize( this );
		}
		#endregion

		#region Interface IDisposable
		void IDisposable.Dispose( )
		{
			Close();
		}
		#endregion
	}
}
