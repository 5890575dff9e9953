namespace Amazon.Scvmm.AddIn.Settings
{
    using System.Windows.Controls;

    /// <summary>The add-in's settings: AWS credentials and default region, confirmations, about.</summary>
    public partial class AddInSettingsView : UserControl
    {
        public AddInSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
