namespace Lorlerix.API.Tools
{
    /// <summary>
    /// The NMEA 0183 checksum: the exclusive-or of the characters between '$' (or '!') and '*',
    /// written as "*" and two upper-case hex digits.
    /// </summary>
    public static class NMEAChecksum
    {
        public static string GetChecksum(string sentence)
        {
            int start = 0;
            if (sentence.Length > 0 && (sentence[0] == '$' || sentence[0] == '!'))
                start = 1;
            int end = sentence.IndexOf('*');
            if (end < 0)
                end = sentence.Length;
            int sum = 0;
            for (int i = start; i < end; i++)
                sum ^= sentence[i];
            return "*" + sum.ToString("X2");
        }
    }
}
