/*
 * Holds one telegram: a TelegramHeader with three selector bytes plus an optional body. Matches
 * compares the selectors, with MatchAny acting as a wildcard on either side. Encode fills in the
 * body length and CRC, serializes the header and appends the body, which gives the bytes that
 * SocketClient sends.
 */
using System;

namespace Lorlerix.PE {
  public class Telegram {
    public Telegram(){
    }

    public Telegram(sbyte one, sbyte two, sbyte three)
    {
      header.HeaderOne = one;
      header.HeaderTwo = two;
      header.HeaderThree = three;
    }

    public Telegram(sbyte one, sbyte two, sbyte three, Bytes _body)
    {
      header.HeaderOne = one;
      header.HeaderTwo = two;
      header.HeaderThree = three;

      // The body is copied, so later changes to the caller's Bytes do not alter this telegram.
      body = _body.Clone();
    }

    public bool Matches()
    {
      return Matches(Lorlerix.Control_Telegrams.MatchAny, Lorlerix.Control_Telegrams.MatchAny, Lorlerix.Control_Telegrams.MatchAny);
    }

    public bool Matches(sbyte one)
    {
      return Matches(one, Lorlerix.Control_Telegrams.MatchAny, Lorlerix.Control_Telegrams.MatchAny);
    }

    public bool Matches(sbyte one, sbyte two)
    {
      return Matches(one, two, Lorlerix.Control_Telegrams.MatchAny);
    }

    /// <summary>
    /// A field is skipped when either side is MatchAny. Example: a header of (2, 0, 1) matches (2)
    /// and (2, 0, 1) but not (3) or (2, 0, 5).
    /// </summary>
    public bool Matches(sbyte one, sbyte two, sbyte three)
    {
      if(header.HeaderOne != Lorlerix.Control_Telegrams.MatchAny &&
         one != Lorlerix.Control_Telegrams.MatchAny &&
         header.HeaderOne != one)
        return false;

      if(header.HeaderTwo != Lorlerix.Control_Telegrams.MatchAny &&
         two != Lorlerix.Control_Telegrams.MatchAny &&
         header.HeaderTwo != two)
        return false;

      if(header.HeaderThree != Lorlerix.Control_Telegrams.MatchAny &&
         three != Lorlerix.Control_Telegrams.MatchAny &&
         header.HeaderThree != three)
        return false;

      return true;
    }

    public int One
    {
      get
      {
        return (int)header.HeaderOne;
      }
    }

    public int Two
    {
      get
      {
        return (int)header.HeaderTwo;
      }
    }

    public int Three
    {
      get
      {
        return (int)header.HeaderThree;
      }
    }

    public void SetHeader(Lorlerix.SocketComms.TelegramHeader _header)
    {
      header.HeaderOne = _header.HeaderOne;
      header.HeaderTwo = _header.HeaderTwo;
      header.HeaderThree = _header.HeaderThree;
    }

    /// <summary>
    /// Replaces the body contents and creates the list on first use.
    /// </summary>
    public void SetBody(byte[] bytes)
    {
      if(body == null)
        body = new Bytes();
      else
        body.Clear();

      body.AddRange(bytes);
    }

    public Bytes Body
    {
      get
      {
        return body;
      }
    }

    public void Empty()
    {
      if(body != null)
        body.Clear();
    }

    public Bytes Encode()
    {
      Bytes buff = new Bytes();

      // Length and CRC are recomputed on every encode, so they match the body at that moment; the
      // count is cast to short.
      header.BodyLength = 0;
      if(Body != null)
        header.BodyLength = (short)Body.Count;

      // An empty or null body gets a CRC of zero, and no body bytes follow the header.
      header.Crc = 0;
      if(header.BodyLength > 0)
        header.Crc = (int)Crc32.Compute(body.Data, body.Count);

      buff.AddRange(ThriftUtil.ToBytes(header));

      // The body follows the header directly; the receiver uses BodyLength to find where it ends.
      if(header.BodyLength > 0)
        buff.AddRange(body);

      return buff;
    }

    private Bytes body;

    private Lorlerix.SocketComms.TelegramHeader header = new Lorlerix.SocketComms.TelegramHeader();
  }
}
