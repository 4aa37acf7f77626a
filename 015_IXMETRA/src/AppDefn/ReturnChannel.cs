/*
 * Registers one TCP remoting channel per process on port 0, so the channel listens on a
 * system-chosen port. It returns true if the channel is registered now or was registered earlier,
 * and false if registration throws.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;



namespace IXMETRA.AppDefn
{
	public class ReturnChannel
	{
		static bool initialised = false;
		
		static public bool Init()
		{
			if(initialised)
			{
				return true;
			}
			int port = 0;
			IDictionary properties = new Hashtable();
			properties["port"] = port;
			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			formatter.TypeFilterLevel = TypeFilterLevel.Low;
			IChannel channel = new TcpChannel(properties, null, formatter);

			try
			{
				ChannelServices.RegisterChannel(channel, false);
			}
			catch(Exception e)
			{
				return false;
			}
			// The flag is set only after registration succeeds, so a failed attempt is retried on
			// the next call.
			initialised = true;
			return true;
		}
		
		 
	}
}
