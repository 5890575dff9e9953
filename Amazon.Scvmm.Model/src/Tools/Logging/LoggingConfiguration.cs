/*
 * Sets up log4net once per process so that the add-in writes to a rolling log file under the
 * user's local application data folder.
 */
namespace Amazon.Scvmm.Tools.Utilities.Logging
{
    using System;
    using System.IO;

    using log4net.Appender;
    using log4net.Config;
    using log4net.Layout;

    /// <summary>Sends the add-in's log to %LOCALAPPDATA%\Amazon\Scvmm\addin.log.</summary>
    public static class LoggingConfiguration
    {
        private static bool configured;

        public static string LogFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon", "Scvmm", "addin.log"); }
        }

        public static void ConfigureLogging()
        {
            // Only the first call configures; later calls return at once, so the appender is never
            // added twice.
            if (configured)
            {
                return;
            }

            configured = true;
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            // The file rolls over at 1 MB, and up to five old files are kept beside the current
            // one.
            var appender = new RollingFileAppender
            {
                File = LogFile,
                AppendToFile = true,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "1MB",
                Layout = layout
            };
            appender.ActivateOptions();
            // The appender is attached at the root, so every logger, including those LogCreation
            // hands out, writes to this file.
            BasicConfigurator.Configure(appender);
        }
    }
}
