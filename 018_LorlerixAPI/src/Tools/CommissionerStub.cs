/*
 * Connects a commissioner to a remote client through telegrams. Incoming telegrams that pass the
 * ID filter are dispatched by message type to init, run-script, stop-script and kill-threshold
 * handling. The commissioner's start, complete and progress events go back to the client as
 * telegrams, along with a keep-alive that Cycle sends periodically. Apart from the init reply,
 * nothing is sent until the client has requested init, which sets the gate that SendTelegram
 * checks.
 */
using System;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using System.IO;

namespace Lorlerix.API.Tools
{
  public class CommissionerStub
  {
    /// <summary>
    /// Keep-alive period in milliseconds, compared against IXMETRA.Timer.AgeMS.
    /// </summary>
    public const int StayAliveInterval = 8000;
    /// <summary>
    /// The default ID pair passed to the filter in the constructor; SetFilter replaces it.
    /// </summary>
    public const int OneID = 66;
    public const int TwoID = 89;

    // remote commissioning
    delegate void WriterDelegate(OrderedBinaryWriter writer);
    /// <summary>
    /// SendInitTelegram sets this flag and nothing clears it. It gates every telegram sent through
    /// SendTelegram.
    /// </summary>
    bool hasSentInit;
    double lastStayAliveTelegramSentTime;

    int counter;

    ICommissioner commissioner;
    TelegramDevice teleDevice;
    TelegramFilter filter;


    IMessage lastProgressMessage;
    bool lastProgressResult;
    

    public CommissionerStub()
    {
      // these are the numbers that this commissioner accepts from the
      // remote client node. Make sure the client's numbers are the
      // opposite way round ;-)
      filter = new TelegramFilter(OneID, TwoID);
      lastStayAliveTelegramSentTime = 0;
    }

    public void SetFilter(int oneID, int twoID)
    {
      filter.Set(oneID, twoID);
    }

    public ICommissioner Commissioner
    {
      get
      {
        return commissioner;
      }
      set
      {
        SetCommissioner(value);
      }
    }
    void SetCommissioner(ICommissioner commissioner)
    {
      // Assigning the current commissioner again returns early, so the handlers are never
      // subscribed twice.
      if (this.commissioner == commissioner)
      {
        return;
      }

      // The stub detaches from the previous commissioner before switching, so that commissioner's
      // events stop reaching it.
      if (this.commissioner != null)
      {
        this.commissioner.CommissioningStarting -= new EventHandler(HandleCommissioningStarting);
        this.commissioner.CommissioningComplete -= new EventHandler(HandleCommissioningComplete);
        this.commissioner.ScriptProgress -= new CommissioningProgressHandler(HandleScriptProgress);
      }

      this.commissioner = commissioner;

      if (commissioner == null)
      {
        return;
      }

      commissioner.CommissioningStarting += new EventHandler(HandleCommissioningStarting);
      commissioner.CommissioningComplete += new EventHandler(HandleCommissioningComplete);
      commissioner.ScriptProgress +=new CommissioningProgressHandler(HandleScriptProgress);
    }


    public TelegramDevice TelegramDevice
    {
      get
      {
        return teleDevice;
      }
      set
      {
        SetDevice(value);
      }
    }
    void SetDevice(TelegramDevice _device)
    {
      if (teleDevice == _device)
      {
        return;
      }

      if (teleDevice != null)
      {
        teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram);
      }
      teleDevice = _device;

      if (teleDevice != null)
      {
        teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
      }
    }

    /// <summary>
    /// Interface to IXMETRA Dispatcher
    /// </summary>
    public void Cycle()
    {
      // For example, if AgeMS is 20000 and the last send was at 11000, 9000 ms have passed, which
      // exceeds 8000, so a keep-alive goes out. A negative difference, where the clock reads below
      // the stored time, also triggers a send.
      double SinceLastTelegramSent = IXMETRA.Timer.AgeMS - lastStayAliveTelegramSentTime;
      if (SinceLastTelegramSent < 0 || SinceLastTelegramSent > StayAliveInterval)
      {
        lastStayAliveTelegramSentTime = IXMETRA.Timer.AgeMS;
        SendTelegram(RemoteCommissionerMessageType.StayAlive, StayAliveWriter);
      }
    }

    #region IXMETRA.Telegram Dispatching

    protected void HandleTelegram(Telegram telegram)
    {
      // Telegrams whose IDs fail the filter are dropped before any other check.
      if (!filter.Matches(telegram))
      {
        // its not for us
        return;
      }

      // Without a commissioner, no request is acted on, not even init.
      if (commissioner == null)
      {
        return;
      }
      // The message type comes from header field three; types not listed here are ignored.
      switch ((RemoteCommissionerMessageType)telegram.Head.three)
      {
        case RemoteCommissionerMessageType.InitRequest:
        {
            SendInitTelegram();
            break;
        }
        // RunScript and KillThresholdUpdate read their payload through Utils.ReadTelegram. That
        // call swallows any exception from the reader, so a short or malformed payload has no
        // effect.
        case RemoteCommissionerMessageType.RunScript:
        {
          // run commands
            Utils.ReadTelegram(telegram, RunScriptReader);
            break;
        }
        case RemoteCommissionerMessageType.StopScript:
        {
          // break commands
          commissioner.StopScript();
          break;
        }
        case RemoteCommissionerMessageType.KillThresholdUpdate:
        {
          // auto-kill threshold
            Utils.ReadTelegram(telegram, KillThresholdReader);
          break;
        }
      }
    }

    void RunScriptReader(OrderedBinaryReader reader)
    {
      // The payload is a single string of script XML, passed to the commissioner unchanged.
      string scriptXml = reader.ReadString();
      commissioner.RunScript(scriptXml);
    }
    void KillThresholdReader(OrderedBinaryReader reader)
    {
      // The payload is a double in seconds; for example, 120.0 gives a two-minute kill threshold.
      double killThreshold = reader.ReadDouble();
      commissioner.KillThreshold = TimeSpan.FromSeconds(killThreshold);
    }
    
    void SendInitTelegram()
    {
      if (teleDevice == null || commissioner == null)
      {
        return;
      }
      Bytes bytes = new Bytes();
      bytes.Capacity = 1024;
      BytesWriter bwriter = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter);

      // The init payload is the kill threshold in seconds as a double, followed by the original
      // and executed command counts.
      writer.Write(commissioner.KillThreshold.TotalSeconds);
      CountsWriter(writer);

      // The init telegram is built in its own Bytes buffer and sent directly, so it bypasses the
      // hasSentInit check in SendTelegram. Setting the flag afterwards opens that gate for all
      // later telegrams.
      Telegram initTele = filter.Create(1);
      initTele.Add(bytes);
      teleDevice.SendTelegram(initTele);
      hasSentInit = true;
    }

    void SendTelegram(RemoteCommissionerMessageType type, WriterDelegate writerMethod)
    {
      if (!hasSentInit)
      {
        return;
      }
      if (teleDevice == null)
      {
        return;
      }

      // The telegram's type number is the message type. The optional writer fills the payload
      // before the writer is closed and the telegram is sent.
      Telegram tele = filter.Create((int)type);

      OrderedBinaryWriter outbuffer = tele.Writer;
      if (writerMethod != null)
      {
        writerMethod(outbuffer);
      }
      outbuffer.Close();
      teleDevice.SendTelegram(tele);
    }

    void StayAliveWriter(OrderedBinaryWriter writer)
    {
      // The keep-alive payload is a counter that increases with each send, starting at 1.
      counter++;
      writer.Write(counter);
    }

    void CountsWriter(OrderedBinaryWriter writer)
    {
      writer.Write(commissioner.OriginalCommandCount);
      writer.Write(commissioner.ExecutedCommandCount);
    }

    void ScriptProgressWriter(OrderedBinaryWriter writer)
    {
      CountsWriter(writer);
      writer.Write(lastProgressResult);
      // The progress payload holds the two counts, the success flag and the command message, in
      // that order.
      StdMessage.WriteTo(writer, lastProgressMessage);
    }

    #endregion

    #region notifications from commissioner

    void HandleCommissioningStarting(object sender, EventArgs args)
    {
      SendTelegram(RemoteCommissionerMessageType.CommissioningStarting, CountsWriter);
    }

    void HandleCommissioningComplete(object sender, EventArgs args)
    {
      SendTelegram(RemoteCommissionerMessageType.CommissioningComplete, CountsWriter);
    }

    void HandleScriptProgress(ICommissioningMonitor commissioner, IMessage message, bool successful)
    {
      // These are stored in fields because WriterDelegate receives only the writer;
      // ScriptProgressWriter reads them back while SendTelegram runs.
      lastProgressMessage = message;
      lastProgressResult = successful;
      SendTelegram(RemoteCommissionerMessageType.ScriptProgress, ScriptProgressWriter);
    }
    #endregion

  }
}
