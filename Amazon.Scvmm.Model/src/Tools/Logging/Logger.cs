namespace Amazon.Scvmm.Tools.Utilities.Logging
{
    using log4net.Core;

    /// <summary>An <see cref="ILogger"/> writing through a log4net logger.</summary>
    public class Logger : LogImpl, ILogger
    {
        public Logger(log4net.Core.ILogger logger)
            : base(logger)
        {
        }
    }
}
