namespace Lorlerix {
  /// <summary>
  /// Control class contains all the telegram constants. The hexadecimal or decimal value specified for each telegram
  /// is unique. Thus using the constants any telegram can be accessed simply.
  /// </summary>
  public class Control_Telegrams {
    /// <summary>
    /// Used by Telegram.Matches as the wildcard value for any header position.
    /// </summary>
    public const sbyte MatchAny = -128;
    public const sbyte TelegramControl = 1; 
    public const sbyte Subscribe = 0;
    public const sbyte Unsubscribe = 1;
    public const sbyte Poll = 2;
    public const sbyte StopPoll = 3;
    public const sbyte AvailableTelegramsRequest = 4;
    public const sbyte AvailableTelegramsResponse = 5;
    /// <summary>
    /// The values repeat across groups, for example Heartbeat and Poll are both 2, so a value only
    /// has meaning together with its category.
    /// </summary>
    public const sbyte Heartbeat = 2; 
    public const sbyte LoginControl = 3;
    public const sbyte Login = 0;
    public const sbyte LoginResponse = 1;
  }

  /// <summary>
  /// Telegram categories.
  /// </summary>
  public class TelegramCategory {
    public const sbyte ControlTelegram = 1;
    public const sbyte CMTelegram = 2;
    public const sbyte VerifixTelegram = 3;
    public const sbyte LBandTelegram = 4;
    public const sbyte GNSSTelegram = 5;
    public const sbyte MFTelegram = 6;
    public const sbyte UHFTelegram = 7;
    public const sbyte RouterTelegram = 8;
    public const sbyte EventLoggerTelegram = 9;
    public const sbyte DataLoggerTelegram = 10;
    public const sbyte EventTelegram = 11;
    public const sbyte CardManagerTelegram = 12;
    public const sbyte CrossServiceTelegram = 13;
    public const sbyte RTCMTelegram = 14;
    public const sbyte ServiceServerTelegram = 15;
    public const sbyte HardwareSpecificTelegram = 16;
    public const sbyte AsteRxTelegram = 17;
  }
}
