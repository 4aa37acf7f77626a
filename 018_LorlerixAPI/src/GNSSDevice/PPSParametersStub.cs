using System;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using System.Diagnostics;

namespace Lorlerix.API.GNSSDevice
{
	
	/// <summary>
	/// This is an example of how to send parameters to a Proxy object through
	/// the telegram/telegramdevice interface.
	/// 
	/// Because the GNSSDevice.dll has a dependency on Lorlerix.API.dll, the PPSParameters
	/// object has the potential of being sent to a proxy, we need to create a Stub containing
	/// the actual interface to the dll.
	/// </summary>
	public class PPSParametersStub
	{
		// define message types
		public const int	OneID = 66;		// same as Proxy
		/// <summary>
		/// Both message identifiers must match the ones the proxy passes to its own filter, or
		/// neither side will accept the other's telegrams.
		/// </summary>
		public const int	TwoID = 83;		// same as Proxy	
		
		// local storage 1
		IPPSParametersConfig				pps;					// parameters for Stub to talk to true device object

		// local storage 2
		IXMETRA.IO.TelegramDevice				teleDevice = null;		// my telegram device
		/// <summary>
		/// Created once in the constructor and reused for both creating outgoing telegrams and
		/// matching incoming ones.
		/// </summary>
		IXMETRA.IO.TelegramFilter 				filter;					// my filter
		
		// constructor for class, in this case only filter
		public PPSParametersStub()
		{
			// define the filter
			filter = new TelegramFilter(OneID, TwoID);
		}
		
		//===================== telegram communication methods ==========

		/// <summary>
		/// Accessor method to set the PPS parameters hooked up to the Stub
		/// </summary>
		public IPPSParametersConfig PPSParameters
		{
			get { return pps; }
			set { SetPPS(value); }
		}
		
		/// <summary>
		/// Accessor method to set the local storage
		/// </summary>
		private void SetPPS(IPPSParametersConfig _pps)
		{
			// check to see if storage has changed
			if (pps == _pps)
				return;
			
			// if already have a PPS parameter object and attached event send me to it,
			// release the attached event delegate
			if(pps != null)
				pps.ParametersChangedFromDevice -= HandlePPSParametersChanged;
			
			// set the storage and add event delegate, check first
			pps = _pps;
			
			// A null parameters object is allowed; it detaches the old handler and leaves nothing
			// attached, so later sends return early.
			if(pps == null)
				return;

			// sets send me data when this event is called
			pps.ParametersChangedFromDevice += HandlePPSParametersChanged;
		}
		
		/// <summary>
		/// Sent to here by event from the PPSParameters
		/// class. Subsequently send a dataUpdate messages.
		/// </summary>
		private void HandlePPSParametersChanged()
		{
			// call this to send message
			SendDataUpdate();
		}

		/// <summary>
		/// Method to send my parameters with telegram, by
		/// reading the data from PPSParameters to a message. Just write data to the message
		/// body as a matter of order, no magic. makes a copy of data since GC
		/// will releease pps data once lease expires
		/// </summary>
		private void SendDataUpdate()
		{
			// check valid PPS and TelegramDevice
			if (pps == null)
				return;
			// Without a telegram device there is nowhere to send, so a change from the device is
			// dropped rather than queued.
			if (teleDevice == null)
				return;
			
			// debug
			Trace.WriteLine("______________Sending data update", "PPS Stub");

			// use the filter helper to create a telegram with the DataUpdate message type
			IXMETRA.IO.Telegram telegram = filter.Create((int)RemotePPSParamMessageType.DataUpdate);

			// get the telegram body as a kind of ordered writer
			OrderedBinaryWriter writer = telegram.Writer;

			// write data to body of telegram, must be in order, byteorder.PC
			writer.Write(pps.DelayNS); 				
			// Field order and widths (one double, then three 16-bit values) must match the proxy's
			// ReadData exactly, since the body carries no field tags.
			writer.Write((short)  pps.Interval);   				
			writer.Write((short)  pps.Polarity);   				
			writer.Write((short)  pps.TimingAlignment);   		 

			// closes the writer and reader (but not telegram class)
			writer.Close();

			// send the telegram onwards.. to the next telegram device, where it will be
			// processed by our proxy cq real TelegramReceived
			teleDevice.SendTelegram(telegram);
			
		} // 
		
		/// <summary>
		/// Accessor method to set the local teleDevice
		/// </summary>
		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}
		
		/// <summary>
		/// Accessor method to set the local teleDevice
		/// </summary>
		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			// check if its already set
			if (teleDevice == _teleDevice)
				return;
			
			// if already have a telegramdevice release the event
			if(teleDevice != null)
				teleDevice.TelegramReceived -= HandleTelegramReceived;
			
			// set the class storage
			teleDevice = _teleDevice;
			
			// add the handle telegram received function as an event handler. the teleDevice
			// class will send telegrams via this event, held on its event list
			if(teleDevice != null)
				teleDevice.TelegramReceived += HandleTelegramReceived;
		}
		
		/// <summary>
		/// Handles the telegram being received, which is registered with the
		/// teleDevice as an event delegate
		/// </summary>
		private void HandleTelegramReceived(Telegram telegram)
		{
			// check to see if it matches my filter
			if(!filter.Matches(telegram))
				return;
						
			// if you got here you know the telegram matches, get the message type out of
			// telegram header to find out which type of message this is and handle accordingly
			RemotePPSParamMessageType mt = (RemotePPSParamMessageType) telegram.Head.three;
			// Init and DataUpdate are the stub's own outgoing types; if one is echoed back it is
			// ignored here.
			switch(mt)
			{
				case RemotePPSParamMessageType.Init:
				case RemotePPSParamMessageType.DataUpdate:
					break;
				// The proxy sends RequestInit repeatedly until it has data, so each one answers
				// with a fresh full Init message.
				case RemotePPSParamMessageType.RequestInit:
					// debug
					Trace.WriteLine("______________Handling Init request", "PPS Stub");

					// handle this message type
					HandleInitRequest();
					return;
				// Only this case reads the body, and it writes straight into the real parameters
				// object.
				case RemotePPSParamMessageType.UpdateMethodCall:
					// debug
					Trace.WriteLine("______________Handling update", "PPS Stub");  			

					// set my message received
					HandleUpdateMethodCall(telegram);
					break;
			} // switch		
		} // 		
		
		/// <summary>
		/// For unit case, set the contents of telegram to PPSParameters. Caller
		/// of this can also add try/catch blocks if it wants
		/// </summary>
		private void HandleUpdateMethodCall(Telegram telegram)
		{
			// body reader for telegram
			OrderedBinaryReader reader = telegram.Reader;

			// The read assumes the stub's parameters object is set; a null one or a short body
			// throws and is logged, so a bad telegram never reaches the caller.
			try
			{
				pps.DelayNS					= reader.ReadDouble();
				pps.Interval				= (PPSInterval) reader.ReadInt16();
				pps.Polarity				= (MarkerPolarity) reader.ReadInt16();
				pps.TimingAlignment			= (PPSTimingAlignment) reader.ReadInt16();
				// Update is called only after all four fields are assigned, so the device sees one
				// consistent set rather than a partial change.
				pps.Update();
			} // try
			catch(Exception except)
			{
				// report event
				EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", except.ToString(), EventType.Error);
			} // catch
		} // 
		
		/// <summary>
		/// Handles an init request
		/// </summary>
		private void HandleInitRequest()
		{
			// send initial data
			SendInitDataMessage();
		} // 
	
		/// <summary>
		/// Sends an init message (to PPSParametersProxy)
		/// </summary>
		private void SendInitDataMessage()
		{
			// check valid PPS and TelegramDevice
			if (pps == null)
				return;
			if (teleDevice == null)
				return;
			
			// debug
			Trace.WriteLine("______________Sending Init data", "PPS Stub");

			// create a telegram with Init data message type
			IXMETRA.IO.Telegram telegram = filter.Create((int)RemotePPSParamMessageType.Init);
	
			// to output the telegram body, we have to make our own writer in this case
			// because we don't seem to know the length of the telegram until we get
			// here (in opposite direction we use BytesReader on the inc telegram body
			// to get random access to the telegram).
			Bytes bytes = new Bytes();
			// The body is built in a separate byte buffer and appended, unlike SendDataUpdate,
			// which writes through the telegram's own writer; both must give the same byte layout.
			BytesWriter bytesWriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bytesWriter, Telegram.Order);
	
			// write data to body of telegram, must be in order, byteorder.PC
			writer.Write(pps.DelayNS); 				
			// Same field order as SendDataUpdate and the proxy's ReadData; reordering here alone
			// would corrupt the proxy's values.
			writer.Write((short)  pps.Interval);   				
			writer.Write((short)  pps.Polarity);   				
			writer.Write((short)  pps.TimingAlignment);   					

			// close writer
			writer.Close();
			
			// add to telegram
			telegram.Add(bytes);
	
			// send the telegram on its way
			teleDevice.SendTelegram(telegram);
			
		} // 
		
	} // 
} // 
