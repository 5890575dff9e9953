using System;
using Microsoft.Shell;
using Microsoft.Win32;

namespace FTP
{
    public class Startup
    {
        // Unique identifier for your application, e.g. guid
        public const string Unique = "SybeTra.Steed";

        [STAThread]
        public static void Main()
        {
            // Only the first instance runs the app; a later launch exits here without creating a
            // window.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                // Uses the same identifier so taskbar grouping matches the single-instance name.
                NativeMethods.SetCurrentProcessExplicitAppUserModelID(Unique);

                var application = new App();
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations.
                SingleInstance<App>.Cleanup();
            }
        }
    }
}
