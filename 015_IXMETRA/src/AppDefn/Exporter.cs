/*
 * Publishes type T as a singleton .NET Remoting well-known service on its own TCP channel, using
 * the type's full name as both the channel name and the object URI. The Enabled and Port setters
 * drive it. Turning it on registers the channel on the current port and then the service type, and
 * turning it off unregisters both. Port starts at -1, so Disable does nothing until a port has
 * been set.
 */
#region Using directives

using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Collections;

#endregion

namespace IXMETRA.AppDefn
{
  /// <summary>
  /// This class provides customised .NET Remoting services 
  /// for all .NET applications. It is a generalised version of
  /// the RemotingFramework
  /// http://msdn2.microsoft.com/EN-US/library/ms973857.aspx
  ///  </summary>
  public class Exporter<T>
  {// Service provider
    protected int port;
    protected bool enabled;
    protected IChannel channel;

    public Exporter()
    {
      port = -1;
      enabled = false;
      channel = null;
    }
   
    public int Port
    {
      get
      {
        return port;
      }
      set
      {
        if (port == value)
        {
          return;
        }
        // A port change first tears down the registration on the old port. Enable runs again only
        // while the exporter is on, so a disabled exporter just records the new number.
        Disable();
        port = value;
        if(enabled)
        {
          Enable();
        }
      }
    }
    
    public bool Enabled
    {
      get
      {
        return enabled;
      }
      set
      {
        if (enabled == value)
        {
          return;
        }
        enabled = value;
        if (enabled)
        {
          Enable();
        }
        else
        {
          Disable();
        }
      }
    }
     
    private void Disable()
    {
      if (port < 0)
      {
        return;
      }
      Type type = typeof(T);
      string name = type.FullName;
      if (channel != null)
      {
        try
        {
          ChannelServices.UnregisterChannel(channel);
        }
        catch (Exception ex)
        {
        }
      }
      try
      {
        RemotingConfigurationHelper.UnregisterWellKnownServiceType(type, name);
      }
      catch (Exception ex)
      {
      }
      channel = null;
    }

    private void Enable()
    {
      Type type = typeof(T);
      string name = type.FullName;
      BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
      // The Full filter level lets the server formatter deserialize every serializable type that
      // clients send, not only the restricted low-level set.
      formatter.TypeFilterLevel = TypeFilterLevel.Full;
      IDictionary properties = new Hashtable();
      properties["name"] = name;
      properties["port"] = port;
      try
      {
        channel = new TcpChannel(properties, null, formatter);
        ChannelServices.RegisterChannel(channel, false);
      }
      catch (Exception ex)
      {
        channel = null;
        // Resetting enabled makes Enabled read false after a failed channel registration, so
        // setting it to true again retries.
        enabled = false;
        return;
      }
      try
      {
        RemotingConfiguration.RegisterWellKnownServiceType(type, name, WellKnownObjectMode.Singleton);
      }
      catch (Exception ex)
      {
      }
    }
  }
}
