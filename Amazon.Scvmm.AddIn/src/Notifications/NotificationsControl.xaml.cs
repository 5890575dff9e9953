namespace Amazon.Scvmm.AddIn.Notifications
{
    using System.Windows.Controls;

    /// <summary>Control to display notifications.</summary>
    public partial class NotificationsControl
    {
        /// <summary>Initializes a new instance of the <see cref="NotificationsControl" /> class.</summary>
        public NotificationsControl()
        {
            // Loads the markup-defined content; this class adds no behavior itself.
            this.InitializeComponent();
        }
    }
}
