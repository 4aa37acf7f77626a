using System;
using IXMETRA.IO;

namespace Lorlerix.API.Tools
{
  /// <summary>
  /// Helpers for reading telegram payloads.
  /// </summary>
  public static class Utils
  {
    public delegate void ReaderDelegate(OrderedBinaryReader reader);

    public static void ReadTelegram(Telegram telegram, ReaderDelegate readerMethod)
    {
      try
      {
        // Any exception from the reader is swallowed, so a short or malformed telegram is simply
        // ignored, even partway through reading.
        readerMethod(telegram.Reader);
      }
      catch(Exception) // could be async messages causing us not to read as much as we expect :(
      {
      }
    }

  }
}
