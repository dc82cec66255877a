/*
 * Checks how ReadStartupArgs fills Utils.StartupArgs from command-line words.
 */
using PanaceaLib;
using Xunit;

namespace Panacea.Tests
{
    public class StartupArgsTests
    {
        [Fact]
        public void CommandLineIsReadAsKeyValuePairs()
        {
            // The URL keeps its later '='. A bare word and "Readers=" both give an empty string,
            // and an absent key reads as null.
            Utils.ReadStartupArgs(new[] { "server=http://127.0.0.1:5000/?a=b", "showwindowed", "Readers=" });

            Assert.Equal("http://127.0.0.1:5000/?a=b", Utils.StartupArgs["server"]);
            Assert.Contains("showwindowed", Utils.StartupArgs.AllKeys);
            Assert.Equal("", Utils.StartupArgs["showwindowed"]);
            Assert.Equal("", Utils.StartupArgs["Readers"]);
            Assert.Null(Utils.StartupArgs["email"]);
        }
    }
}
