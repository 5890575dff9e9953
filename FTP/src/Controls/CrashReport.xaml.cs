namespace FTP.Controls
{
    /// <summary>
    /// The crash report shown on an unhandled exception (ErrorReportingViewModel).
    /// </summary>
    public partial class CrashReport
    {
        public CrashReport()
        {
            InitializeComponent();
        }
    }
}
