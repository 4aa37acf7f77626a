/*
 * Talks to a local data logger through the telegram socket. Starting the proxy asks for the
 * current log rollover setting. Each reply whose Three is zero is parsed into the cached rollover
 * and announced through rolloverReceived. setMaxAgeDays sends a new setting that is built from
 * that cache.
 */
using System;
using Lorlerix.API;

namespace Lorlerix.PE
{
  public class DataLoggerProxy : TelegramProxy
  {
    public event EventHandler<EventArgs> rolloverReceived;

    public DataLoggerProxy(int port) : base("127.0.0.1", port)
    {
    }

    public override void startProxy()
    {
      base.startProxy();
      getCurrentRollover();
    }

    public void getCurrentRollover()
    {
      sendTelegram((int)TelegramCategory.DataLoggerTelegram,
             (int)DataLogger_Telegrams.LogRollover,
             0);
    }

    public int getMaxAgeDays()
    {
      // Max age is held in minutes and integer division truncates, so 2000 minutes reads as 1 day.
      return rollover.MaxAge / MINS_PER_DAY;
    }

    public void setMaxAgeDays(int days)
    {
      LogRollover rollr = new LogRollover();
      // Keeps the check frequency from the last received setting, which is zero until a reply
      // arrives.
      rollr.CheckFrequency = rollover.CheckFrequency;
      // Example: 3 days becomes 3 * 1440 = 4320 minutes.
      rollr.MaxAge = days * MINS_PER_DAY;

      sendTelegram((int)TelegramCategory.DataLoggerTelegram,
                   (int)DataLogger_Telegrams.LogRollover,
                   0,
                   ThriftUtil.ToBytes(rollr));
    }

    protected override void handleTelegram(Telegram telegram)
    {
      Bytes bytes = telegram.Body;
      int three = telegram.Three;

      if(three != 0)
        return;

      // Reads into the existing cached object and overwrites both fields; One and Two are not
      // checked.
      ThriftUtil.FromBytes(bytes.Data, ref rollover);

      if(rolloverReceived != null)
      {
        rolloverReceived(this, new EventArgs());
      }
    }

    private const int MINS_PER_DAY = 60 * 24;
    private LogRollover rollover = new LogRollover();
  }
}
