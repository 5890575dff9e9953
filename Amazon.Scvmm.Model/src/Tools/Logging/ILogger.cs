namespace Amazon.Scvmm.Tools.Utilities.Logging
{
    using log4net;

    /// <summary>The add-in's logger: log4net's log, named after the class that asks for it.</summary>
    public interface ILogger : ILog
    {
    }
}
