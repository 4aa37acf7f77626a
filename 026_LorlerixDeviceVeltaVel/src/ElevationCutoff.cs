using System;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	public class ElevationCutoff : ElevationCutoffInfo , IWelterexInfo
	{
		#region Public Methods

		public static string Type = "elevMask";
		public static int    Ident = 1735;


		#endregion

		#region private Members

		TypeHolder<float> cutOff;
		eSatSystem constellation;

        //
        // individual cut offs
        private TypeHolder<float> gpsCutOff;
        private TypeHolder<float> gloCutOff;
        private TypeHolder<float> allCutOff;
        #endregion
		
		#region ctor

		public ElevationCutoff():base(Type)
		{
			Zero(); 
		}

		public void Zero( )
		{
			constellation = eSatSystem.none;
			cutOff	   	  = 0.0f;
            gpsCutOff = 0.0f;
            gloCutOff = 0.0f;
            allCutOff = 0.0f;
		}

		#endregion
		#region Public Methods
		
		/// <summary>
		/// Initialise from a message
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			// Unlike the other logs, this one is not zeroed first and its query or type is not
			// checked, so values from an earlier message survive a successful read that does not
			// reach setCutOff.
			bool  ok  = true;
			
			try
			{
				Bytes			buffer    = message.Data;
				BytesReader		reader    = new BytesReader(buffer);
				OrderedBinaryReader order=new OrderedBinaryReader(reader,IXMETRA.ByteOrder.PC) ;
				When=message.When;
				//
                // First entry specifies the constellation
                constellation = (eSatSystem)order.ReadULong();
                cutOff = order.ReadSingle();
                // Only an "all" entry is stored into the per-system cut-offs. A GPS- or
                // Glonass-only entry just updates Constellation and cutOff, and it is kept only
                // through setCutOff being called by other code.
                if (constellation == eSatSystem.all)
                {
                    // applies to all so set (note otherwise we don't have all three cutoff angles yet at least).
                    setCutOff(constellation,cutOff);
                }
			}
			catch(Exception err)
			{
				ok=false;
			}
			if (ok==false) Zero();
			return ok;
		}

        /// <summary>
        /// Set the elevation cut off for a particular system
        /// </summary>
        /// <param name="syst">the satellite system</param>
        /// <param name="cut">the cut off angle</param>
        public void setCutOff(eSatSystem syst, TypeHolder<float> cut)
        {
            // Systems other than gps, glonass and all are ignored silently.
            switch (syst)
            {
                case eSatSystem.gps:
                    gpsCutOff = cut;
                    break;
                case eSatSystem.glonass:
                    gloCutOff = cut;
                    break;
                case eSatSystem.all:
                    allCutOff = cut;
                    break;
                default:
                    break;
            }
        }

		#endregion
		#region Public Properties

		public eSatSystem Constellation
		{
			get{return constellation;}
		}

		
		public TypeHolder<float> GpsCutOff
		{
			get{return gpsCutOff;}
		}
		public TypeHolder<float> GloCutOff
		{
			get{return gloCutOff;}
		}
		public TypeHolder<float> AllCutOff
		{
			get{return allCutOff;}
		}
		#endregion
	}
}
