namespace Lorlerix {
  /// <summary>
  /// DataLogger class contains all the telegram constants. The hexadecimal or decimal value specified for each telegram
  /// is unique. Thus using the constants any telegram can be accessed simply.
  /// </summary>
  public class DataLogger_Telegrams
  {
    /// <summary>
    /// Both constants are 0, so Header2 and LogRollover select the same telegram.
    /// </summary>
    public const sbyte Header2 = 0; 
    public const sbyte LogRollover = 0;
  }
}
