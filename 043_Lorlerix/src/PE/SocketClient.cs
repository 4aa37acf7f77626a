/*
 * Runs one background thread per client. That thread connects a TCP socket to the given host and
 * port, feeds every received byte into a TelegramDecoder and sends queued telegrams. Callers add
 * telegrams with sendMessage from any thread, and the queue is shared with the worker under a
 * mutex. When a connection fails or the peer closes it, the worker drops the socket, waits one
 * second and reconnects, until Cancel sets the flag. Decoded telegrams reach TelegramReceived
 * subscribers on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;

namespace Lorlerix.PE
{
  /// <summary>
  /// The class is used for the transfer of data from console to PE or vice versa.
  /// </summary>
  public class SocketClient
  {
    // ---------- Event Declaration -----------------------
    private TelegramHandler telegramEvent;
    public event TelegramHandler TelegramReceived
    {
      add
      {
        telegramEvent += value;
      }
      remove
      {
        telegramEvent -= value;
      }
    }

    private Mutex mutex = new Mutex();
    private List<Telegram> messages = new List<Telegram>();

    private TelegramDecoder decoder = new TelegramDecoder();

    public SocketClient(string _host, int _port)
    {
      host = _host;
      port = _port;
      IsCancelled = false;

      // The decoder is wired before the thread starts, so no byte can be decoded without the
      // handler attached.
      decoder.TelegramReceived += TelegramDecoded;

      // The worker starts in the constructor, so connecting begins as soon as the object exists.
      thread = new Thread(DoWork);
      thread.Start(this);
    }

    public string Host
    {
      get
      {
        return host;
      }
    }

    public int Port
    {
      get
      {
        return port;
      }
    }


    public void sendMessage(Telegram t)
    {
      mutex.WaitOne();
      messages.Add(t);
      mutex.ReleaseMutex();
    }

    public void Cancel()
    {
      IsCancelled = true;
    }

    public bool IsCancelled
    {
      get;
      private set;
    }

    public static void DoWork(object data)
    {
      SocketClient This = (SocketClient)data;
      // Each pass runs one connection until it ends; exceptions are swallowed so the loop goes on
      // to reconnect.
      for (; ; )
      {
        try
        {

          if (This.IsCancelled)
          {
            break;
          }

          This.doSocket();
        }
        catch (Exception)
        {

        }
        finally
        {
          if (!This.IsCancelled)
          {
            if (This.socket.Connected)
            {
              This.socket.Disconnect(true);
            }

            This.socket = null;

            Thread.Sleep(1000);
          }
        }
      }
    }

    public void doSocket()
    {
      List<Socket> readFrom = new List<Socket>();
      List<Socket> checkWriteFrom = new List<Socket>();
      List<Socket> error = new List<Socket>();

      // A null socket means a new connection is needed, either on the first run or after the
      // finally block cleared it.
      if (socket == null)
      {
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(host, port);
      }

      byte[] buffer = new byte[1024];

      for (; ; )
      {
        if (IsCancelled)
        {
					socket.Close();
          return;
        }

        readFrom.Clear();
        checkWriteFrom.Clear();

        readFrom.Add(socket);

        mutex.WaitOne();
        // The socket joins the write set only when something is queued, so Select does not wake
        // for writability on an idle link.
        if (messages.Count > 0)
        {
          checkWriteFrom.Add(socket);
        }
        mutex.ReleaseMutex();

        // The timeout is in microseconds: 50000 waits at most 50 ms, which also bounds how long a
        // Cancel or a newly queued telegram waits.
        Socket.Select(readFrom, checkWriteFrom, error, 50000);
        if (readFrom.Count > 0)
        {
          int len = socket.Receive(buffer);
          if (len > 0)
          {
            for (int i = 0; i < len; ++i)
            {
              decoder.AddByte(buffer[i]);
            }
          }
          else
          {
            // A zero-length receive means the peer closed the connection; returning lets DoWork
            // reconnect.
            socket.Close();
            return;
          }
        }

        if (checkWriteFrom.Count > 0)
        {
          mutex.WaitOne();
          // Only one telegram is sent per pass, the oldest first; the rest wait for later passes.
          Telegram t = messages[0];
          messages.RemoveAt(0);
          mutex.ReleaseMutex();

          Bytes bytes = t.Encode();
          socket.Send(bytes.Data, bytes.Count, SocketFlags.None);
        }
      }
    }

    private void TelegramDecoded(Telegram telegram)
    {
      try
      {
        // Handler exceptions are swallowed so that a failing subscriber cannot break the receive
        // loop.
        if (telegramEvent != null)
        {
          telegramEvent(telegram);
        }
      }
      catch (Exception)
      {
      }
    }

    private string host;
    private int port;

    private Socket socket;

    private Thread thread;
  }
}
