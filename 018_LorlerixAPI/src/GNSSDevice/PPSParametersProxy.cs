using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Sharp;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lorlerix.API.GNSSDevice
{
	
	/// <summary>
	/// Example of using the Telegram and TelegramDevice classes. This Proxy
	/// examples shows firstly how a proxy sends a message to a stub to get the
	/// stub to send initial data with annother message type. The Stub also needs 
	/// to tell the proxy when there is a data update. The proxy also needs to 
	/// make use of the Update method to asyncronously tell the other end of a 
	/// data update.
	/// 
	/// NB Stub doesn't use a timeout, so you don't need one here..
	/// </summary>
	public class PPSParametersProxy : IPPSParametersConfig, IPPSParameters					// _V2
	{
		// absolute timeout in MS
		public const int 	RequestInterval = 2000;
		
		// internal event delegate
		DataUpdateHandler					ParametersChangedFromDeviceEvent = null;
		/// <summary>
		/// Raised only by Update, for local changes; ParametersChangedFromDeviceEvent is raised
		/// only when data arrives from the stub.
		/// </summary>
		DataUpdateHandler					ParametersChangedEvent = null;
		
		// local storage
		PPSInterval							interval;					// parameters for Proxy to talk to
		MarkerPolarity						polarity;
		double								delayNS;
		PPSTimingAlignment					timingAlignment;
		
		// local storage
		PPSParameters						tempParams = null;			// used for Update method

		/// <summary>
		/// Starts at zero, so the first RequestInit is sent only once Timer.AgeMS has reached
		/// RequestInterval.
		/// </summary>
		double								lastInitRequestTimeMS;		// last time we requested init data
		/// <summary>
		/// Stays false until the first Init telegram is read; DataUpdate telegrams and Update calls
		/// are ignored before that.
		/// </summary>
		bool								isInit = false;				// whether this is init or not
		IXMETRA.IO.TelegramDevice				teleDevice = null;			// my telegram device
		/// <summary>
		/// Uses the same two identifiers as the stub's OneID and TwoID; they must change together.
		/// </summary>
		IXMETRA.IO.TelegramFilter 				filter;						// my filter
		
		// constructor for class, in this case only filter
		public PPSParametersProxy()
		{
			// create our temporary storage class
			tempParams = new PPSParameters();
			
			// define the filter (same message identifiers as the Stub)
			filter = new TelegramFilter(66, 83);
		}
		
		//===================== telegram communication methods
		
		/// <summary>
		/// Check whether we are away to request the inital telegram to the PPS stub
		/// </summary>
		public void Cycle(object sender, EventArgs args)
		{
			// we don't have init data in this case
			if(!isInit)
				RequestInit();
		} // 

		/// <summary>
		/// Require unsolicited telegram to stub which we sent to the teleDevice
		/// </summary>
		private void RequestInit()
		{
			// check teleDevice is set
			if (teleDevice == null)
				return;
			
			// check timeout
			if (Timer.AgeMS - lastInitRequestTimeMS < RequestInterval)
				return;

			// make telegram using filter
			IXMETRA.IO.Telegram telegram = filter.Create((int) RemotePPSParamMessageType.RequestInit);
	
			// send the telegram on its way
			teleDevice.SendTelegram(telegram);

			// set the last up loaded time to now
			lastInitRequestTimeMS = Timer.AgeMS;
		} 
		
		/// <summary>
		/// Accessor method to set the local storage
		/// </summary>
		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}
		
		/// <summary>
		/// Accessor method to set the local storage
		/// </summary>
		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			// check to see if storage has changed
			if (teleDevice == _teleDevice)
				return;
			
			// if already have a telegramdevice release the event
			if(teleDevice != null)
				teleDevice.TelegramReceived -= HandleTelegramReceived;
			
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

			// get the message type out of
			// telegram header to find out which type of message this is and handle accordingly			
			RemotePPSParamMessageType mt = (RemotePPSParamMessageType) telegram.Head.three;
			// Any message type other than Init and DataUpdate, including this side's own
			// RequestInit and UpdateMethodCall, is ignored.
			switch(mt)
			{
				default:
					return;
				case RemotePPSParamMessageType.Init:
					// debug
					Trace.WriteLine("______________Handling Init", "PPS Proxy");

					// set data
					HandleInitData(telegram.Body);	
					return;
				case RemotePPSParamMessageType.DataUpdate:
					// debug
					Trace.WriteLine("______________Handling Update", "PPS Proxy");  			
	
					// set my message received
					HandleDataUpdate(telegram.Body);	
					return;
			} // switch		
		} // 		
			
		/// <summary>
		/// Set the contents of bytes only if an init has been sent
		/// </summary>
		private void HandleDataUpdate(Bytes bytes)
		{
			// not an init so don't set
			if(!isInit)
				return;

			// ReadData assigns fields one by one, so a body that is too short can leave the first
			// fields updated and the rest stale before the exception is logged.
			try
			{
				// read data 
				ReadData(bytes);
				
				// update data
				OnParametersChangedFromDevice();

				// sync temp params
				SetTempParamsFromLocal();

			} // try
			catch(Exception except)
			{
				// report event
				EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", except.ToString(), EventType.Error);
			} // catch
		} // 						
		
		/// <summary>
		/// Set the contents of bytes as an init
		/// </summary>
		private void HandleInitData(Bytes bytes)
		{	
			// already init
			if(isInit)
				return;

			// isInit is set only after a full read succeeds, so a broken Init leaves the proxy
			// asking again on the next Cycle.
			try
			{
				// read data 
				ReadData(bytes);

				// set as valid
				isInit = true;
				
				// update data
				OnParametersChangedFromDevice();

				// sync temp params
				SetTempParamsFromLocal();
			} // try
			catch(Exception except)
			{
				// report event
				EventLogger.TheEventLog.ReportEvent("Remoting", "Caught exception", except.ToString(), EventType.Error);
			} // catch
		} // 				

		/// <summary>
		/// Reads data from bytes
		/// </summary>
		private void ReadData(Bytes bytes)
		{
			// wrap a reader around the body of the telegram
			BytesReader bytesReader = new BytesReader(bytes);
			// Telegram.Order is used here, so the byte order must match what the stub's writer
			// uses.
			OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader, Telegram.Order);

			// note order and values as above - one to one for this example
			// but you can make the inner data anything you want.
			delayNS								= reader.ReadDouble();
			interval							= (PPSInterval) reader.ReadInt16();
			polarity							= (MarkerPolarity) reader.ReadInt16();
			timingAlignment						= (PPSTimingAlignment) reader.ReadInt16();
		} // 	
		
		/// <summary>
		/// Sync temp params with local storage
		/// </summary>
		private void SetTempParamsFromLocal()
		{
			// Copies received values into the pending set, so any unsent edits made through the
			// setters are overwritten by device data.
			tempParams.DelayNS = delayNS;
			tempParams.Interval = interval;
			tempParams.Polarity = polarity;
			tempParams.TimingAlignment = timingAlignment;
		} // 			
		
		//==================== Interface functions
		
		public PPSInterval Interval
		{
			get { return interval; }
			set { SetPPSInterval(value); }
		} // 
		
		/// <summary>
		/// Set pps interval in temp storage
		/// </summary>
		private void SetPPSInterval(PPSInterval value)
		{
			// Setters change only the pending set; the getter keeps returning the last value from
			// the device until the stub sends an update back.
			tempParams.Interval = value;
		} // 
			
		public MarkerPolarity Polarity
		{
			get { return polarity; }
			set { SetPolarity(value); }
		} // 
		
		/// <summary>
		/// Set polarity to temp storage
		/// </summary>
		private void SetPolarity(MarkerPolarity value)
		{
			tempParams.Polarity = value;
		} // 			
		
		public double DelayNS
		{
			get { return delayNS; }
			set { SetDelayNS(value);  }
		} // 			
		
		/// <summary>
		/// Set delay ns to temp storage
		/// </summary>
		private void SetDelayNS(double value)
		{
			tempParams.DelayNS = value;
		} // 
		
		public PPSTimingAlignment TimingAlignment
		{
			get { return timingAlignment; }
			set { SetTimingAlignment(value); }
		} // 
			
		/// <summary>
		/// Set timing alingnment to temp storage
		/// </summary>
		private void SetTimingAlignment(PPSTimingAlignment value)
		{
			tempParams.TimingAlignment = value;
		} // 		
		
		public event DataUpdateHandler ParametersChanged
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { ParametersChangedEvent += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { ParametersChangedEvent -= value; }
		}
		
		/// <summary>
		/// Call delegate list
		/// </summary>
		private void OnParametersChanged()
		{
			// notify delegates
			DataUpdateHandler h = ParametersChangedEvent;
			if(h != null)
				h();
		} // 
		
		
		public event DataUpdateHandler ParametersChangedFromDevice
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add { ParametersChangedFromDeviceEvent += value; }
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove { ParametersChangedFromDeviceEvent -= value; }
		}
		
		/// <summary>
		/// Call delegate list
		/// </summary>
		private void OnParametersChangedFromDevice()
		{
			// notify delegates
			DataUpdateHandler h = ParametersChangedFromDeviceEvent;
			if(h != null)
				h();
		} // 
		
		
		/// <summary>
		/// Note Update only works when Init has already been received
		/// </summary>
		public void Update()
		{
			// check to see valid tele device
			if (teleDevice == null)
				return;

			// only continue if isynit
			if (!isInit)
				return;
			
			// debug
			Trace.WriteLine("______________Sending update", "PPS Proxy");  			

			// make telegram, with filter
			IXMETRA.IO.Telegram telegram = filter.Create((int)RemotePPSParamMessageType.UpdateMethodCall);

			// get the writer for the telegram body
			OrderedBinaryWriter writer = telegram.Writer;
	
			// write properties as a binary sequence, must be done in order
			writer.Write(tempParams.DelayNS); 				
			// Sends the pending values, not the fields the getters return, in the same order the
			// stub's HandleUpdateMethodCall reads them.
			writer.Write((short)  tempParams.Interval);   				
			writer.Write((short)  tempParams.Polarity);   				
			writer.Write((short)  tempParams.TimingAlignment); 					

			// close the writer - only closes the writer that was used in the program, the reader is not closed
			writer.Close();
					
			// send the telegram using the telegram device
			teleDevice.SendTelegram(telegram);
			
			// notify the local delegates of the change
			OnParametersChanged();
		} // 
		
		/// <summary>
		/// Has no body; calling it does nothing.
		/// </summary>
		public void UpdateFromDevice()
		{
		} // 
	} // 
} // 
