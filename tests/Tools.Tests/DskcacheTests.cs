using Xunit;

namespace Tools.Tests
{
    public class DskcacheTests
    {
        // Wrong argument count, an opcode other than "+w"/"-w" (case matters) and a drive not in "X:"
        // form each print the usage text and exit with 1, before any WMI or registry access.
        [Theory]
        [InlineData("")]
        [InlineData("+W c:")]
        [InlineData("-w c")]
        public void BadArgumentsShowUsageAndExitWith1(string args)
        {
            string stdout, stderr;
            int rc = ExeRunner.Run("dskcache.exe", args, out stdout, out stderr);

            Assert.Equal(1, rc);
            Assert.StartsWith("dskcache [ /? | --help ] [[+ | -]w Drive_Specifier]", stdout);
            Assert.Contains("Set (+w) or clear (-w) the disk write cache value", stdout);
        }
    }
}
