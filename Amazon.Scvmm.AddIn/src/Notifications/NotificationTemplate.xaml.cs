namespace Amazon.Scvmm.AddIn.Notifications
{
    using System.Windows.Controls;

    /// <summary>Notification template</summary>
    public partial class NotificationTemplate
    {
        /// <summary>Initializes a new instance of the <see cref="NotificationTemplate" /> class.</summary>
        public NotificationTemplate()
        {
            // Loads the markup-defined content; this class adds no behavior itself.
            this.InitializeComponent();
        }
    }
}
