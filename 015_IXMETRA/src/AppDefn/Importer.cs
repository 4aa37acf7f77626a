/*
 * Builds a TCP remoting URL from a host, a port and the full name of T, and asks Activator for a
 * proxy of type T at it. Every failure, whether channel setup, proxy creation or a null result,
 * returns the static Null instead of throwing.
 */
#region Using directives

using System;
using System.Runtime.Remoting;
#endregion

namespace IXMETRA.AppDefn
{
  /// <summary>
  /// Connects to a service published over .NET Remoting by an Exporter
  /// and returns a proxy to it.
  ///  </summary>
  public class Importer<T>
  {// Client connector.
    /// <summary>
    /// Never assigned, so it holds default(T), which is null for reference types; all failure paths
    /// return it.
    /// </summary>
    static public T Null;
    
    public string Host;
    public int Port;
    
    public Importer()
    {
      Host = "localhost";
      Port = 9001;
    }

    public Importer(string _host, int _port)
    {
      Host = _host;
      Port = _port;
    }

    static public T Create(string host, int port)
    {// Imports the channel from the service remotely for remote operations.
      if(!ReturnChannel.Init())
      {
        return Null;
      }
      string host_port = "tcp://" + host + ":" + port.ToString() + "/" + typeof(T).FullName;
      object obj;
      try
      {
        obj = Activator.GetObject(typeof(T), host_port);
      }
      catch(System.Exception ex)
      {
        return Null;
      }
      if(obj == null)
      {
        return Null;
      }

      return (T)obj;
    }

    public T Create()
    {
      return Create(Host, Port);
    }
  }
}
