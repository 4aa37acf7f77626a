/*
 * Reads a dilution-of-precision log into five DOP values plus a system count and a time system.
 * SetFrom clears the fields and rejects query messages and other types. It then reads the payload
 * in a fixed PC-byte-order sequence; any exception during reading zeroes the object and returns
 * false.
 */
using System;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	public class DOP :GPSInfo, IWelterexInfo
	{
		#region Public Methods

		public static string Type = "DOP";
		public static int    Ident = 1163;
		/// <summary>
		/// Created once by the static initialiser and shared by every caller.
		/// </summary>
		public static Message Query = new Message(Type, true);

		#endregion

		#region private Members

		private TypeHolder<float> gdop;
		private TypeHolder<float> pdop;
		private TypeHolder<float> hdop;
		private TypeHolder<float> vdop; 
		private uint nSys;
		private eDopTimeSystem sys;
		private TypeHolder<float> tdop;
		
		#endregion
		
		#region ctor

		public DOP():base(Ident,Type,Type)
		{
			Zero(); 
		}

		public void Zero( )
		{
			gdop = 0.0f;             
			pdop = 0.0f;                
			hdop = 0.0f;             
			vdop = 0.0f;                              
			tdop = 0.0f; 
			nSys = 0;				
			sys	 = eDopTimeSystem.auto;
		}

		#endregion
		#region Public Methods
		
		/// <summary>
		/// Initialise from a message
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			Zero();
			if (message.IsQuery)				return false;
			if (message.GetType() != Type)		return false;
			// Only the exception path below can turn the result false.
			bool  ok  = true;		// One day we might say that this is not OK.
			
			try
			{
				Bytes			buffer    = message.Data;
				BytesReader		reader    = new BytesReader(buffer);
				OrderedBinaryReader order=new OrderedBinaryReader(reader,IXMETRA.ByteOrder.PC) ;
				When=message.When;
				gdop =  order.ReadSingle();
				pdop =  order.ReadSingle();
				hdop =  order.ReadSingle();
				vdop =  order.ReadSingle();
				nSys =  order.ReadULong();
				sys	 = (eDopTimeSystem)order.ReadULong();
				// tdop follows nSys and sys in the payload, so it is read last even though it is
				// declared with the other DOPs.
				tdop =  order.ReadSingle();
			}
			catch(Exception err)
			{
				Zero();
				return false;
			}
			return ok;
		}

		#endregion

		#region Public Properties

		public double GDOP
		{
			get { return gdop; }
		}

		public double HDOP
		{
			get { return hdop; }
		}

		public double PDOP
		{
			get { return pdop; }
		}

		public double VDOP
		{
			get { return vdop; }
		}

		public double TDOP
		{
			get { return tdop; }
		}

		/// <summary>
		/// The unsigned count is widened to double on return.
		/// </summary>
		public double NSys
		{
			get { return  nSys; }
		}

		public eDopTimeSystem System
		{
			get { return sys; }
		}
		#endregion
	}
}
