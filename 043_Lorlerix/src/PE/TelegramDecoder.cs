/*
 * Turns a byte stream into telegrams with a state machine that AddByte feeds one byte at a time.
 * It looks for the first marker character, checks the rest of the marker, then gathers header text
 * up to the seventh comma and parses it as a TelegramHeader. It then collects BodyLength body
 * bytes, whose CRC must match before TelegramReceived fires. Any mismatch drops the partial data
 * and returns to searching. One Telegram instance is reused and refilled for every telegram, so
 * handlers should copy what they keep.
 */
using System;
using Lorlerix.SocketComms;

namespace Lorlerix.PE {
  public delegate void TelegramHandler(Telegram telegram);

  public class TelegramDecoder {
    public TelegramDecoder()
    {
      numCommas = 0;
      status = Status.Searching;
      header = new Bytes();
      body = new Bytes();
      telegram = new Telegram();
      Reset();
    }

    public void Reset()
    {
      SuccessReset();
      telegram.Empty();
    }

    public Status AddByte(byte ch)
    {
      // CompleteTelegram only reports on the previous byte; the next byte starts a new search.
      if(status == Status.CompleteTelegram)
      {
        status = Status.Searching;
      }

      switch(status)
      {
        case Status.Searching:   
          if(ch == markerChars[0])
          {
            // Clears the previous telegram's body now that a new one begins.
            telegram.Empty();
            header.Add(ch);
            status = Status.InHeader;
          }
          break;

        case Status.InHeader:
          // The first bytes must equal markerChars exactly, and commas inside the marker count
          // toward the seven.
          if(header.Count < markerChars.Length)
          {
            if(ch != markerChars[header.Count])
            {
              Reset();
              status = Status.Searching;
            }
            else
            {
              header.Add(ch);
              if(ch == ',')
                numCommas++;
            }
          }
          else
          {
            header.Add(ch);
            
            if (ch == ',')
              numCommas++;

            // The seventh comma ends the header text, which is then parsed as a whole.
            if (numCommas == 7)
            {
              ThriftUtil.FromBytes(header.Data, ref telegramHeader);

              if(telegramHeader.BodyLength < 0)
              {
                Reset();
                status = Status.Searching;
              }
              else if(telegramHeader.BodyLength == 0)
              {
                // A header with zero body length is delivered at once, with no body bytes.
                telegram.SetHeader(telegramHeader);
                OnTelegramReceived();
                SuccessReset();
                status = Status.CompleteTelegram;
              }
              else
              {
                status = Status.InBody;
              }
            }
          }
          break;

        case Status.InBody:
          body.Add(ch);
          if(body.Count == telegramHeader.BodyLength)
          {
            // A telegram with a wrong CRC is discarded without notice.
            int calculatedCrc = (int)Crc32.Compute(body.Data, body.Count);

            if(calculatedCrc == telegramHeader.Crc)
            {
              byte[] bytes = new byte[body.Count];
              Array.Copy(body.Data, bytes, body.Count);

              telegram.SetHeader(telegramHeader);
              telegram.SetBody(bytes);
              OnTelegramReceived();
              SuccessReset();
              status = Status.CompleteTelegram;
            }
            else
            {
              Reset();
              status = Status.Searching;
            }
          }
          break;
      }

      return status;
    }

    public enum Status
    {
      Searching,
      InHeader,
      InBody,
      CompleteTelegram
    }

    public Telegram Telegram
    {
      get
      {
        return telegram;
      }
    }

    public event TelegramHandler TelegramReceived;
    protected void OnTelegramReceived()
    {
      OnTelegramReceived(telegram);
    }

    public void OnTelegramReceived(Telegram teleOut)
    {
      TelegramHandler handler = TelegramReceived;
      if (handler != null)
        handler(teleOut);
    }

    /// <summary>
    /// Clears the buffers and comma count; the caller sets status and the telegram is left alone.
    /// </summary>
    private void SuccessReset()
    {
      numCommas = 0;
      header.Clear();
      body.Clear();
    }

    // Members
    private uint numCommas;
    private Status status;
    private Bytes header;
    private Bytes body;
    private Lorlerix.SocketComms.TelegramHeader telegramHeader = new TelegramHeader();
    private Telegram telegram;

    private const string markerChars = "64,-87,";
  }
}
