using System.Linq;
using GARSAREX;
using GARSAREX.Support;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace GARSAREX.Tests
{
    public class BuildTests
    {
        [Fact]
        public void LocalizedStringsComeFromTheResource()
        {
            // 1 day, 2 hours, 3 minutes, 4 seconds
            Assert.Matches("^1 Days, +2 Hours, 3 Minutes, 4 Seconds$", Functions.GetLengthOfTime(86400 + 2 * 3600 + 3 * 60 + 4));
            Assert.Equal("Power small transformator temp error", Localizer.GetEventName(0x9001));
        }

        [Fact]
        public void CreatingAConnectionIsLogged()
        {
            MemoryTarget target = new MemoryTarget("memory") { Layout = "${message}" };
            LoggingConfiguration config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            LogManager.Configuration = config;
            GARSAREX_Logger.LoggingEnabled = true;
            try
            {
                new GARSAREX_TcpConnection("127.0.0.1", 1);
            }
            finally
            {
                GARSAREX_Logger.LoggingEnabled = false;
            }
            Assert.Contains("Connection created.", target.Logs.ToList());
        }
    }
}
