/*
 * Accepts TCP connections on a port and wraps each accepted Socket in a ClientSocketDevice with
 * its own Ident. The byte events of every client are re-raised through this server. Everything is
 * driven by Cycle, which the owner calls repeatedly, either directly or through EventCycle. Cycle
 * lets the nested Listener accept connections, cycles each client, then prunes closed or idle
 * clients. Each change to the client list refreshes a cached array of client IDs and fires
 * ClientsChanged.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Net;
using System.Net.Sockets;
#endregion

namespace IXMETRA.IO
{
  /// <summary>
  /// Defines a section of a server socket, that maintains a listener for
  /// incoming connection requests from client devices.
  /// </summary>
  public class ServerSocketDevice : Device, IBytesServer
  {
    protected int port;
    protected Listener listener;

    public ServerSocketDevice(int _port) : this(_port, true)
    {
    }
    
    public ServerSocketDevice(int _port, bool asyncMode)
    {
      port = _port;
      // The listener starts at once. If binding fails, the Listener object still exists but never
      // gets a parent, so IsOpen reads false.
      listener = new Listener(asyncMode);
      listener.Start(this);
    }
    
    public override void Close()
    {
      // Handlers are detached before each client is closed, so a closing client cannot raise
      // events back into this server.
      foreach (ClientSocketDevice client in clients)
      {
        client.OnBytes -= new BytesHandler(ReceiveBytes);
        client.IDBytes -= new OnIDBytes(ReceiveIDBytes);
        client.Close();
      }
      clients.Clear();
      // Fired after the list is cleared, so subscribers see an empty Clients array.
      OnClientsChanged();
      
      if (IsOpen)
      {
        if (listener != null)
        { // Stop the acceptance of new connection requests by this server socket.
          listener.Stop();
          listener = null;
        }
        OnIsOpenChanged();
      }
      // The base class is closed last, after the clients and the listening socket.
      base.Close();
    }
    
    public bool IsTheSameAs(int _port)
    {
      return port == _port;
    }

    public override bool IsOpen
    {
      get
      {
        return listener != null && listener.IsListening;
      }
    }

    public override void SendBytes(Bytes bytes)
    {
      SendBytesToAll(bytes);
    }
        
    public override void Cycle()
    {
      if (listener != null)
      {
        listener.Cycle();
      }
      foreach (ClientSocketDevice client in clients)
      {
        client.Cycle();
      }
      ClearClosed();
    }

    public int Port
    {
      get
      {
        return port;
      }
    }

    /// <summary>
    /// Transmits a block of bytes to all our clients.
    /// </summary>
    public void SendBytesToAll(Bytes bytes)
    {
      foreach (ClientSocketDevice client in clients)
      {
        client.SendBytes(bytes);
      }
    }

    /// <summary>
    /// Transmits a block of bytes to all our clients, excepting
    /// a named individual.
    /// </summary>
    public void SendBytesToAllExcept(int clientID, Bytes bytes)
    {
      foreach (ClientSocketDevice client in clients)
      {
        if (client.Ident != clientID)
        {
          client.SendBytes(bytes);
        }
      }
    }

    /// <summary>
    /// Transmits a block of bytes to one named client.
    /// </summary>
    public void SendBytesToClient(int clientID, Bytes bytes)
    {
      // Every client whose Ident matches is sent the bytes. Idents come from nextClientID, so
      // normally one client matches, and an unknown ID sends nothing.
      foreach (ClientSocketDevice client in clients)
      {
        if (client.Ident == clientID)
        {
          client.SendBytes(bytes);
        }
      }
    }
        
    public void DropClient(int clientID)
    {
      foreach (ClientSocketDevice client in clients)
      {
        if (client.Ident == clientID)
        {
          // The client stays in the list here. ClearClosed removes it during a later Cycle once it
          // reports that it is not open.
          client.Close();
        }
      }
    }
    
    /// <summary>
    /// The first accepted client gets Ident 1, the next 2, and so on. Idents are not reused within
    /// one server instance.
    /// </summary>
    protected int nextClientID = 1;
        
    public void AddClient(Socket socket)
    {
      ClientSocketDevice client = new ClientSocketDevice(socket);
      client.Ident = nextClientID++;
      client.OnBytes += new BytesHandler(ReceiveBytes);
      client.IDBytes += new OnIDBytes(ReceiveIDBytes);
      clients.Add(client);
      OnClientsChanged();
    }

    public int NmrClient
    {
      get
      {
        return clients.Count;
      }
    }

    public int GetClientID(int i)
    {
      // Indexes the live client list directly, so i must be in the range 0 to NmrClient-1.
      return clients[i].Ident;
    }
    
    public void EventCycle(object sender, EventArgs args)
    {
      Cycle();
    }

    //----------------------------------------------------------------
    // Support for event IDBytes
    //----------------------------------------------------------------

    protected OnIDBytes idBytes;
    
    public event OnIDBytes IDBytes
    {// Client sent an ID tagged block of bytes
      add
      {
        idBytes = (OnIDBytes)Delegate.Combine(idBytes, value);
      }
      remove
      {
        idBytes = (OnIDBytes)Delegate.Remove(idBytes, value);
      }
    }

    public virtual void ReceiveIDBytes(int ident, Bytes bytes)
    {
      // The delegate is copied to a local first, so a handler removed on another thread between
      // the null check and the call cannot make the call hit null.
      OnIDBytes da = idBytes;
      if (da != null)
      {
        da(ident, bytes);
      }
    }
    
    //----------------------------------------------------------------
    // Support for event ClientsChanged
    //----------------------------------------------------------------
    
    protected int[] clientIDs = new int[0];
    protected EventHandler clientsChanged;
    
    public int[] Clients
    {
      get
      {
        // The same array instance is returned each time. AssertClientList overwrites it in place
        // when the client count is unchanged, so a caller holding it sees later changes.
        return clientIDs;
      }
    }

    public event EventHandler ClientsChanged
    {// Fires when a client has been added or dropped.
      add
      {
        clientsChanged = (EventHandler)Delegate.Combine(clientsChanged, value);
      }
      remove
      {
        clientsChanged = (EventHandler)Delegate.Remove(clientsChanged, value);
      }
    }

    public void OnClientsChanged()
    {
      AssertClientList();

      EventHandler da = clientsChanged;
      if (da != null)
      {
        da(this, EventArgs.Empty);
      }
    }
    
    private void AssertClientList()
    {
      int n = clients.Count;
      if (n != clientIDs.Length)
      {
        // A new array is allocated only when the count differs. Otherwise the existing one is
        // refilled, for example three clients replaced by three others.
        clientIDs = new int[n];
      }
      for (int i = 0; i < n; i++)
      {
        clientIDs[i] = clients[i].Ident;
      }
    }
    
    //----------------------------------------------------------------
    // Support for the Listener class
    //----------------------------------------------------------------

    protected List<ClientSocketDevice> clients = new List<ClientSocketDevice>(0);

    /// <summary>
    /// Restarts the listener when it is not listening and reports whether listening succeeded.
    /// </summary>
    private bool Open()
    {
      if (IsOpen)
      {
        return true;
      }
      listener.Start(this);
      OnIsOpenChanged();
      return IsOpen;
    }
    private void ClearClosed()
    {
      bool dirty = false;
      int n = clients.Count;
      // Iterating from the end means that RemoveAt(i) only shifts entries that have already been
      // visited.
      for (int i = n - 1; i >= 0; i--)
      {
        ClientSocketDevice client = clients[i];
        if (client.IsOpen)
        {
          // An open client with no activity for more than 15 seconds is asked to check its
          // connection. For example, a client last active 20 seconds ago is checked, and one
          // active 10 seconds ago is not.
          if ((DateTime.Now - client.LastActivity).TotalSeconds > 15)
          {
            client.CheckSocketConnection();
          }
        }
        else
        {
          client.OnBytes -= new BytesHandler(ReceiveBytes);
          client.IDBytes -= new OnIDBytes(ReceiveIDBytes);
          client.Close();
          clients.RemoveAt(i);
          dirty = true;
        }
      }
      if (dirty)
      {
        OnClientsChanged();
      }
    }
    
    //*****************************************************
    /// <summary>
    ///  A server socket support class that maintains a listener socket
    /// for incoming TCP/IP client connection requests.
    /// </summary>
    public class Listener
    {
      /// <summary>
      /// Static counter that gives each asynchronous listener's accept thread a distinct ID,
      /// starting at 1000.
      /// </summary>
      private static int nextID = 1000;
      private bool isAsync;
      private bool accepting;
      /// <summary>
      /// Socket accepted on the background thread. It is handed to the parent on the next Cycle
      /// once accepting is false.
      /// </summary>
      private Socket toAdd;
      private ServerSocketDevice parent;
      private Socket listener;
      private int port = -1;
      private ClockTick wait = new ClockTick();
      private TimerThread acceptThread;

      public Listener(bool asyncMode)
      {
        isAsync = asyncMode;
      }
      
      public bool IsListening
      {// Tells if the server socket is working normally.
        get
        {
          return parent != null;
        }
      }
      
      public void Start(ServerSocketDevice _parent)
      {// Opens the listening socket.
        try
        {
          if (isAsync)
          {
            acceptThread = new TimerThread("Server accept thread", nextID++, 20);
            acceptThread.Start();
          }
          listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
          // Blocking in asynchronous mode, where Accept waits on the background thread.
          // Non-blocking in synchronous mode, where Accept throws SocketException at once when
          // nothing is pending.
          listener.Blocking = isAsync;

          port = _parent.Port;
          IPEndPoint serverPoint = new IPEndPoint(IPAddress.Any, port);
          listener.Bind(serverPoint);
          // Requests the largest possible backlog value for pending connections.
          listener.Listen(int.MaxValue);
          accepting = false;
          // The parent is set only after bind and listen succeed, so IsListening stays false after
          // a failure.
          parent = _parent;
        }
        catch (Exception ex)
        {
          listener = null;
        }
      }

      public void OnAccept(IAsyncResult ar)
      {
        try
        {
          if (listener != null)
          {
            toAdd = listener.EndAccept(ar);
          }
        }
        catch (Exception ex)
        {
        }
        // Cleared even when EndAccept throws, so Cycle can schedule another accept.
        accepting = false;
      }

      public void Stop()
      {// Closes the listening socket.
        if (parent == null) 
        { // We are not open.
          return;
        }
        try
        {
          // Closing the socket before stopping and joining the thread makes a blocking Accept on
          // that thread return with an exception, so Join can finish.
          listener.Close();
          if (acceptThread != null)
          {
            acceptThread.Stop();
            acceptThread.Join();
            acceptThread = null;
          }
          listener = null;
        }
        catch (Exception ex)
        {
        }
        // Cleared even if closing threw, so the listener always reads as not listening afterwards.
        parent = null;
      }
            
      public void Cycle()
      {
        if (parent == null)
        {
          return;
        }
        if (isAsync)
        {
          // At most one accept is in flight. toAdd is written by the background thread only while
          // accepting is true, and read here only once it is false.
          if (!accepting)
          {
            if (toAdd != null)
            {
              parent.AddClient(toAdd);
              toAdd = null;
            }
            accepting = true;
            // A blocking Accept is scheduled on the timer thread, and accepting stays true until
            // it returns.
            acceptThread.TheTimer.FireASAP(new EventHandler(ConnectAsynchronously));
            return;
          }
        }
        else
        {
          if (!wait.HasExpired)
          {
            return;
          }
          // Synchronous mode polls for a connection only after the wait expires, then rearms it
          // 250 ticks ahead.
          wait.Init(new ClockTick().Tick + 250);
          AttemptConnect(false);
        }
      }

      public void AttemptConnect(bool calledAsynchrously)
      {// Accepts next pending connection, if any.
        try
        {
          Socket connectingSocket = null;
          if (calledAsynchrously)
          {
            connectingSocket = listener.Accept();
            toAdd = connectingSocket;
          }
          else
          {
            try
            {
              connectingSocket = listener.Accept();
              // Synchronous mode adds the client directly on the caller's thread. Asynchronous
              // mode leaves it in toAdd for Cycle.
              parent.AddClient(connectingSocket);
            }
            catch (SocketException ex)
            {// No connection was pending (if in subsequent probes!).
            }
          }
        }
        catch (SocketException ex)
        {// Connection was apparently aborted.
        }
        catch (Exception ex)
        {// Something worse, assume dead socket.
        }
      }
      
      private void ConnectAsynchronously(object sender, EventArgs args)
      {
        AttemptConnect(true);
        // Cleared after the attempt, whether or not a socket arrived, so the next Cycle hands over
        // toAdd and schedules the next accept.
        accepting = false;
      }
    }
    //*****************************************************
  }
}
