namespace IXMETRA
{
    /// <summary>
    /// Millisecond counts for timer periods. Internal to this assembly: the IXMETRA library holds
    /// no such class.
    /// </summary>
    internal static class Time
    {
        public const int MS_SECOND = 1000;
        public const int MS_MINUTE = 60 * MS_SECOND;
    }
}
