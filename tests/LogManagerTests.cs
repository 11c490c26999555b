/*
 * Checks LogManager: one logger per type, log output set up from a log4net config file and a log
 * path, no change when the config file is missing, and the colored console appender. Dispose
 * resets log4net after each test so one test's setup does not reach the next.
 */
using bravelia.Logging;
using System;
using System.IO;
using Xunit;

namespace bravelia.Tests
{
    public class LogManagerTests : IDisposable
    {
        /// <summary>
        /// A new temporary folder per test, since xUnit makes an instance per test.
        /// </summary>
        private readonly string mFolder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>Leaves log4net unconfigured, as a new process finds it.</summary>
        public void Dispose()
            => log4net.LogManager.ResetConfiguration();

        [Fact]
        public void OneLoggerAType()
        {
            Assert.Same(LogManager.GetLogger(typeof(LogManagerTests)), LogManager.GetLogger(typeof(LogManagerTests)));
            Assert.NotSame(LogManager.GetLogger(typeof(LogManagerTests)), LogManager.GetLogger(typeof(FrameTests)));
        }

        [Fact]
        public void ConfigureLogOutputWritesToTheNamedFileInANewFolder()
        {
            string config = Path.Combine(mFolder, "log4net.config");
            // The file path comes from the LogFileName global property, which configureLogOutput
            // sets, as the missing-config test checks.
            File.WriteAllText(config, @"<log4net>
  <appender name=""file"" type=""log4net.Appender.FileAppender"">
    <file type=""log4net.Util.PatternString"" value=""%property{LogFileName}"" />
    <layout type=""log4net.Layout.PatternLayout"" value=""%level %message%newline"" />
  </appender>
  <root><level value=""ALL"" /><appender-ref ref=""file"" /></root>
</log4net>");
            string logFile = Path.Combine(mFolder, "logs", "app.log");

            LogManager.configureLogOutput(config, logFile);
            LogManager.GetLogger(typeof(LogManagerTests)).Warn("to the file");
            // Resetting closes the file appender so the text is on disk before it is read.
            log4net.LogManager.ResetConfiguration();

            Assert.Equal("WARN to the file" + Environment.NewLine, File.ReadAllText(logFile));
        }

        [Fact]
        public void ConfigFileThatDoesNotExistChangesNothing()
        {
            string logFile = Path.Combine(mFolder, "logs", "app.log");
            LogManager.configureLogOutput(Path.Combine(mFolder, "missing.config"), logFile);
            // A missing config leaves the logs folder uncreated and LogFileName not set to this
            // path.
            Assert.False(Directory.Exists(Path.GetDirectoryName(logFile)));
            Assert.NotEqual(logFile, log4net.GlobalContext.Properties["LogFileName"]);
        }

        [Fact]
        public void ColoredConsoleAppenderPrintsEvents()
        {
            // Reset first so only the appender added here prints.
            log4net.LogManager.ResetConfiguration();
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                LogManager.addColoredConsoleAppender();
                LogManager.GetLogger(typeof(LogManagerTests)).Info("hello");
            }
            finally
            {
                // Restored in finally so a failure doesn't leave later output going into the
                // StringWriter.
                Console.SetOut(stdout);
            }
            Assert.Contains("INFO  hello", console.ToString());
        }
    }
}
