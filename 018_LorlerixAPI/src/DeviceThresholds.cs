namespace Lorlerix.API
{
  /// <summary>
  /// device thresholds are set by the current monitoring handler.
  /// This is bodgetastic but encapsulates the notion that
  /// there is one active alarm thing in the system and its
  /// instantiated on a different device
  /// </summary>
  public static class DeviceThresholds
  {
    /// <summary>
    /// Plain static fields with no locking; a later setter replaces the earlier value for every
    /// reader.
    /// </summary>
    static Thresholds lBandThresholds;
    static Thresholds mfThresholds;
    static Thresholds hfThresholds;
    static Thresholds uhfThresholds;
    public static Thresholds LBandThresholds
    {
      get { return lBandThresholds; }
      set { lBandThresholds = value; }
    }
    public static Thresholds MFThresholds
    {
      get { return mfThresholds; }
      set { mfThresholds = value; }
    }
    public static Thresholds HFThresholds
    {
      get { return hfThresholds; }
      set { hfThresholds = value; }
    }
    public static Thresholds UHFThresholds
    {
      get { return uhfThresholds; }
      set { uhfThresholds = value; }
    }
  }
}
