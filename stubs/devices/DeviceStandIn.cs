// Stand-in for the devices the services talk to (GNSS receivers, demodulators, radio modems, the LD6 router board).
// It is not such a device: it listens (or connects) on a loopback port, plays the bytes of a file made for the run
// at a given pace, logs what it receives and answers requests from a reply table.
//
//   DeviceStandIn (--listen PORT | --connect HOST:PORT) [--play FILE] [--interval MS] [--chunk BYTES] [--loop]
//                 [--replies TABLE] [--log FILE]
//
// TABLE: one rule a line, "REQUEST<TAB>REPLY". A received line (up to CR/LF) that contains REQUEST is answered
// with REPLY; "\r", "\n" and "\xHH" escapes are expanded, and a REPLY of "@file" sends that file's bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DeviceStandIn
{
  static class Program
  {
    static string playFile, logFile, repliesFile;
    static int interval = 100, chunk = 0;
    static bool loop;
    static readonly List<KeyValuePair<string, byte[]>> replies = new List<KeyValuePair<string, byte[]>>();
    static readonly object logLock = new object();

    static int Main(string[] args)
    {
      int listen = -1; string connect = null;
      for (int i = 0; i < args.Length; i++)
      {
        string a = args[i];
        string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(a + " needs a value");
        switch (a)
        {
          case "--listen": listen = int.Parse(Next()); break;
          case "--connect": connect = Next(); break;
          case "--play": playFile = Next(); break;
          case "--interval": interval = int.Parse(Next()); break;
          case "--chunk": chunk = int.Parse(Next()); break;
          case "--loop": loop = true; break;
          case "--replies": repliesFile = Next(); break;
          case "--log": logFile = Next(); break;
          default: Console.Error.WriteLine("unknown argument " + a); return 1;
        }
      }
      if (listen < 0 && connect == null) { Console.Error.WriteLine("usage: DeviceStandIn (--listen PORT | --connect HOST:PORT) [--play FILE] [--interval MS] [--chunk BYTES] [--loop] [--replies TABLE] [--log FILE]"); return 1; }
      if (repliesFile != null) LoadReplies(repliesFile);

      if (connect != null)
      {
        string[] hp = connect.Split(':');
        while (true)
        {
          try { using (var c = new TcpClient(hp[0], int.Parse(hp[1]))) Serve(c); }
          catch (SocketException) { }
          Thread.Sleep(1000);
        }
      }
      var listener = new TcpListener(IPAddress.Loopback, listen);
      listener.Start();
      Log("listening on " + listen);
      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        new Thread(() => { try { Serve(client); } catch (IOException) { } catch (SocketException) { } finally { client.Close(); } }) { IsBackground = true }.Start();
      }
    }

    static void LoadReplies(string path)
    {
      string dir = Path.GetDirectoryName(Path.GetFullPath(path));
      foreach (string line in File.ReadAllLines(path))
      {
        int tab = line.IndexOf('\t');
        if (line.Length == 0 || line[0] == '#' || tab < 0) continue;
        string reply = line.Substring(tab + 1);
        byte[] bytes = reply.StartsWith("@") ? File.ReadAllBytes(Path.Combine(dir, reply.Substring(1))) : Unescape(reply);
        replies.Add(new KeyValuePair<string, byte[]>(line.Substring(0, tab), bytes));
      }
    }

    static byte[] Unescape(string s)
    {
      var bytes = new List<byte>();
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] == '\\' && i + 1 < s.Length)
        {
          char e = s[++i];
          if (e == 'r') { bytes.Add(13); continue; }
          if (e == 'n') { bytes.Add(10); continue; }
          if (e == 'x' && i + 2 < s.Length) { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; continue; }
          bytes.Add((byte)e); continue;
        }
        bytes.Add((byte)s[i]);
      }
      return bytes.ToArray();
    }

    static void Serve(TcpClient client)
    {
      Log("connected " + client.Client.RemoteEndPoint);
      NetworkStream stream = client.GetStream();
      object writeLock = new object();
      if (playFile != null)
        new Thread(() => Play(stream, writeLock)) { IsBackground = true }.Start();
      var line = new StringBuilder();
      byte[] buffer = new byte[4096];
      int n;
      while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
      {
        for (int i = 0; i < n; i++)
        {
          char c = (char)buffer[i];
          if (c == '\r' || c == '\n')
          {
            if (line.Length > 0) Answer(line.ToString(), stream, writeLock);
            line.Clear();
          }
          else line.Append(c);
        }
        if (line.Length > 0 && replies.Count > 0)
        {
          // A request without line end (binary framing): answer it as soon as a rule matches.
          string pending = line.ToString();
          if (replies.Exists(r => pending.Contains(r.Key))) { Answer(pending, stream, writeLock); line.Clear(); }
        }
      }
      Log("closed");
    }

    static void Answer(string request, NetworkStream stream, object writeLock)
    {
      Log("received " + Printable(request));
      foreach (var rule in replies)
      {
        if (!request.Contains(rule.Key)) continue;
        lock (writeLock) stream.Write(rule.Value, 0, rule.Value.Length);
        Log("answered " + Printable(Encoding.ASCII.GetString(rule.Value)));
        return;
      }
    }

    static void Play(NetworkStream stream, object writeLock)
    {
      try
      {
        byte[] data = File.ReadAllBytes(playFile);
        do
        {
          int step = chunk > 0 ? chunk : data.Length;
          for (int pos = 0; pos < data.Length; pos += step)
          {
            lock (writeLock) stream.Write(data, pos, Math.Min(step, data.Length - pos));
            Thread.Sleep(interval);
          }
        } while (loop);
      }
      catch (IOException) { }
      catch (ObjectDisposedException) { }
    }

    static string Printable(string s) => Regex.Replace(s, @"[^\x20-\x7e]", m => "\\x" + ((int)m.Value[0]).ToString("X2"));

    static void Log(string text)
    {
      string stamped = DateTime.Now.ToString("HH:mm:ss.fff") + " " + text;
      lock (logLock)
      {
        Console.WriteLine(stamped);
        if (logFile != null) File.AppendAllText(logFile, stamped + Environment.NewLine);
      }
    }
  }
}
