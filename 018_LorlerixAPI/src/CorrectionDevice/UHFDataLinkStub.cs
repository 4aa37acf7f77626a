/*
 * Bridges a local UHF data link configuration object and a remote peer over a telegram device.
 * Incoming telegrams that pass the filter are dispatched on the third field of their head. An init
 * request gets a full snapshot reply, and update messages are parsed and written into the link's
 * settings. Going the other way, each change event raised by the link becomes a telegram carrying
 * only that field. Cycle must be called periodically so that a numbered stay-alive goes out. The
 * link and the device can both be swapped, and each swap moves the event subscriptions from the
 * old object to the new one.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using System.IO;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
	public class UHFDataLinkStub
	{
		/// <summary>
		/// Milliseconds, compared in Cycle against differences of IXMETRA.Timer.AgeMS.
		/// </summary>
		public const int StayAliveInterval = 8000; //8 seconds

		/// <summary>
		/// Default character codes for the filter, which both matches incoming telegrams and stamps
		/// outgoing ones; SetFilter can replace them.
		/// </summary>
		public const int OneID = (int)'B';
		public const int TwoID = (int)'X';

		/// <summary>
		/// AgeMS reading at the last stay-alive; starting at 0.0 means the first one goes out once
		/// AgeMS exceeds the interval.
		/// </summary>
		private double lastStayAliveTelegramSentTime;
		/// <summary>
		/// Stay-alive sequence number, incremented before each write so the first stay-alive
		/// carries 1.
		/// </summary>
		private int counter;
		
		private IUHFDataLinkConfig uhfLink;


		private TelegramDevice teleDevice;
		private TelegramFilter filter;


		public UHFDataLinkStub()
		{
			filter = new TelegramFilter( OneID, TwoID );

			lastStayAliveTelegramSentTime = 0.0;
		}

		/// <summary>
		/// Changes the IDs on the existing filter object, so it affects both later matching and
		/// later telegram creation.
		/// </summary>
		public void SetFilter( int oneID, int twoID )
		{
			filter.Set( oneID, twoID );
		}
		
		public IUHFDataLinkConfig UHFDataLink
		{
			get { return uhfLink; }
			set { SetUHFDataLink(value); }
		}

		/// <summary>
		/// Assigning the same instance does nothing, so handlers are never attached twice. The old
		/// link's six handlers are detached before the swap so that it no longer triggers sends,
		/// and assigning null only detaches.
		/// </summary>
		private void SetUHFDataLink( IUHFDataLinkConfig link )
		{
			if ( uhfLink == link )	return;

			if ( uhfLink != null )
			{
				// Removing a freshly created delegate works because C# delegate removal matches on
				// target and method, not on the delegate instance.
				uhfLink.ProtocolChanged -= new DataUpdateHandler(HandleProtocolChanged);
				uhfLink.SquelchChanged -= new DataUpdateHandler(HandleSquelchChanged);
				uhfLink.ModulationChanged -= new DataUpdateHandler(HandleModulationChanged);
				uhfLink.ErrorCorrectionChanged -= new DataUpdateHandler(HandleErrorCorrectionChanged);
				uhfLink.ChannelSpacingChanged -= new DataUpdateHandler(HandleChannelSpacingChanged);
				uhfLink.LinkNameChanged -= new DataUpdateHandler(HandleLinkNameChanged);
			}

			uhfLink = link;

			if ( uhfLink == null )		return;

			uhfLink.ProtocolChanged += new DataUpdateHandler(HandleProtocolChanged);
			uhfLink.SquelchChanged += new DataUpdateHandler(HandleSquelchChanged);
			uhfLink.ModulationChanged += new DataUpdateHandler(HandleModulationChanged);
			uhfLink.ErrorCorrectionChanged += new DataUpdateHandler(HandleErrorCorrectionChanged);
			uhfLink.ChannelSpacingChanged += new DataUpdateHandler(HandleChannelSpacingChanged);
			uhfLink.LinkNameChanged += new DataUpdateHandler(HandleLinkNameChanged);
		}

		public IXMETRA.IO.TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetDevice(value); }
		}

		/// <summary>
		/// Follows the same pattern as SetUHFDataLink: a repeated assignment is ignored, and
		/// otherwise the receive handler moves from the old device to the new one.
		/// </summary>
		private void SetDevice( TelegramDevice _device )
		{
			if ( teleDevice == _device )	return;

			if ( teleDevice != null )
			{
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram);
			}
			teleDevice = _device;
			if ( teleDevice != null )
			{
				teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
			}
		}

		public void Cycle()
		{
			// Example: last send at 10000 and now 18001 gives an age of 8001, which is over 8000,
			// so a stay-alive is sent. A negative age, where AgeMS is below the stored time, also
			// forces a send so the schedule restarts instead of stalling. The timestamp is updated
			// even when no device is set and nothing goes out.
			double age = IXMETRA.Timer.AgeMS - lastStayAliveTelegramSentTime;
			if ( age > StayAliveInterval || age < 0.0 )
			{
				lastStayAliveTelegramSentTime = IXMETRA.Timer.AgeMS;
				SendTelegram( RemoteUHFDataLinkMessageType.StayAlive, new WriterDelegate(StayAliveWriter) );
			}
		}


		#region Receive Handler Methods

		protected void HandleTelegram( Telegram telegram )
		{
			// Telegrams that fail the filter, or that arrive with no link attached, are dropped.
			// Message types other than the six listed cases fall through the switch and are
			// ignored.
			if ( !filter.Matches(telegram) )
				return;

            if (uhfLink == null)
            {
                return;
            }

			switch ( (RemoteUHFDataLinkMessageType)telegram.Head.three )
			{
				case RemoteUHFDataLinkMessageType.InitRequest:
				{
					// Replies with the full current state instead of parsing a payload; an
					// exception from CollectionWriter here is not wrapped by Utils.ReadTelegram
					// and leaves this handler.
					SendInitTelegram();
					break;
				}

				case RemoteUHFDataLinkMessageType.ProtocolUpdate:
				{
					// Each reader reads one value and then assigns it, and runs inside
					// Utils.ReadTelegram, so a truncated payload is discarded and leaves the link
					// unchanged.
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(ProtocolReader) );
					break;
				}
				case RemoteUHFDataLinkMessageType.SquelchUpdate:
				{
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(SquelchReader) );
					break;
				}
				case RemoteUHFDataLinkMessageType.ModulationUpdate:
				{
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(ModulationReader) );
					break;
				}
				case RemoteUHFDataLinkMessageType.ErrorCorrectionUpdate:
				{
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(ErrorCorrectionReader) );
					break;
				}
				case RemoteUHFDataLinkMessageType.LinkNameUpdate:
				{
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(LinkNameReader) );
					break;
				}
			}
		}

		private void ProtocolReader( OrderedBinaryReader reader )
		{
			string protocol = reader.ReadString();
            uhfLink.Protocol = protocol;
		}

		private void SquelchReader( OrderedBinaryReader reader )
		{
			// Squelch travels as a 16-bit value cast to the enum, matching SquelchWriter.
			SquelchLevel squelch = (SquelchLevel)reader.ReadShort();
			uhfLink.Squelch = squelch;
		}

		private void ModulationReader( OrderedBinaryReader reader )
		{
			string modulation = reader.ReadString();
			uhfLink.Modulation = modulation;
		}

		private void ErrorCorrectionReader( OrderedBinaryReader reader )
		{
			string errorCorrection = reader.ReadString();
			uhfLink.ErrorCorrection = errorCorrection;
		}

		private void LinkNameReader( OrderedBinaryReader reader )
		{
			string linkName = reader.ReadString();
			uhfLink.LinkName = linkName;			
		}

		#endregion

		#region Send methods

		/// <summary>
		/// Builds the payload in a separate buffer with 1024 bytes of capacity and appends it to
		/// the telegram. The write order is protocol, supported protocols, squelch, modulation,
		/// supported modulations, error correction, supported error corrections, channel spacing
		/// and link name. The receiver parses in this order, so any reordering must be mirrored
		/// there.
		/// </summary>
		private void SendInitTelegram()
		{
            if (teleDevice == null || uhfLink == null)
            {
                return;
            }

			Bytes bytes = new Bytes();
			bytes.Capacity = 1024;
			BytesWriter bytesWriter = new BytesWriter( bytes );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( bytesWriter );

			ProtocolWriter( writer );
			CollectionWriter<string>( uhfLink.SupportedProtocols, writer );
			SquelchWriter( writer );
			ModulationWriter( writer );
			CollectionWriter<string>( uhfLink.SupportedModulations, writer );
			ErrorCorrectionWriter( writer );
			CollectionWriter<string>( uhfLink.SupportedErrorCorrections, writer );
			ChannelSpacingWriter( writer );
			LinkNameWriter( writer );

			// The telegram is created only once the payload is complete, and its type is set to
			// InitData through the filter.
			Telegram telegram = filter.Create( (int)RemoteUHFDataLinkMessageType.InitData );
			telegram.Add( bytes );

			teleDevice.SendTelegram( telegram );
		}
		
		private delegate void WriterDelegate( OrderedBinaryWriter writer );

		/// <summary>
		/// Creates a telegram typed through the filter, lets the given writer method fill the
		/// payload, closes the writer and sends. With no device attached nothing is built, so
		/// change events and stay-alives are dropped.
		/// </summary>
		private void SendTelegram( RemoteUHFDataLinkMessageType type, WriterDelegate writerMethod )
        {
            if (teleDevice == null)
            {
                return;
            }

			Telegram telegram = filter.Create( (int)type );

			OrderedBinaryWriter writer = telegram.Writer;

			writerMethod( writer );

			writer.Close();

			teleDevice.SendTelegram( telegram );
		}

		private void StayAliveWriter( OrderedBinaryWriter writer )
		{
            counter++;
			writer.Write( counter );
		}

		private void ProtocolWriter( OrderedBinaryWriter writer ) 
		{
			writer.Write( uhfLink.Protocol );
		}

		private void SquelchWriter( OrderedBinaryWriter writer )
		{
			writer.WriteShort( (short)uhfLink.Squelch );
		}

		private void ModulationWriter( OrderedBinaryWriter writer ) 
		{
			writer.Write( uhfLink.Modulation );
		}
		
		private void ErrorCorrectionWriter( OrderedBinaryWriter writer ) 
		{
			writer.Write( uhfLink.ErrorCorrection );			
		}
		
		private void ChannelSpacingWriter( OrderedBinaryWriter writer ) 
		{
			writer.Write( uhfLink.ChannelSpacing );			
		}

		private void LinkNameWriter( OrderedBinaryWriter writer ) 
		{
			writer.Write( uhfLink.LinkName );
		}

		/// <summary>
		/// Writes a 16-bit element count, then each element through the flattener found for T;
		/// three protocols, for example, give a count of 3 and then three items. With no flattener
		/// it throws before writing anything, so a count never appears without its items.
		/// </summary>
		private void CollectionWriter<T>( ICollection<T> collection, OrderedBinaryWriter writer )
		{
			IFlattener<T> flattener = Flattenable.FindFlattener<T>();
			if ( flattener == null )
				throw new InvalidDataException( "Collection type not supported for flattening" );

			writer.Write( (short)collection.Count );
			foreach ( T element in collection )
			{
				flattener.WriteItem( writer, element );
			}
		}

		#endregion

		#region Event Handler Methods

		/// <summary>
		/// Each change handler sends only the changed field, reusing the writer method that
		/// SendInitTelegram uses for that field.
		/// </summary>
		private void HandleProtocolChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.ProtocolChanged, new WriterDelegate(ProtocolWriter) );
		}

		private void HandleSquelchChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.SquelchChanged, new WriterDelegate(SquelchWriter) );
		}

		private void HandleModulationChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.ModulationChanged, new WriterDelegate(ModulationWriter) );
		}

		private void HandleErrorCorrectionChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.ErrorCorrectionChanged, new WriterDelegate(ErrorCorrectionWriter) );
		}

		private void HandleChannelSpacingChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.ChannelSpacingChanged, new WriterDelegate(ChannelSpacingWriter) );
		}

		private void HandleLinkNameChanged() 
		{
			SendTelegram( RemoteUHFDataLinkMessageType.LinkNameChanged, new WriterDelegate(LinkNameWriter) );
		}

		#endregion
	}
}
