namespace Amazon.Scvmm.AddIn.Ec2View.InstanceUserControls.Resources
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Provides details about an instance.</summary>
    public partial class InstanceDetailsTemplate
    {
        /// <summary>Header used for the DataGrid that is populated with this data.</summary>
        public static readonly DependencyProperty InstanceDetailsHeaderProperty =
            DependencyProperty.Register("InstanceDetailsHeader", typeof(string), typeof(InstanceDetailsTemplate));

        /// <summary>Initializes a new instance of the <see cref="InstanceDetailsTemplate" /> class.</summary>
        public InstanceDetailsTemplate()
        {
            this.InitializeComponent();
        }

        /// <summary>Gets or sets the instance details header.</summary>
        public string InstanceDetailsHeader
        {
            get
            {
                // No metadata is registered, so the header is null until set. XAML and bindings
                // bypass these accessors, so logic added here would not run.
                return (string)this.GetValue(InstanceDetailsHeaderProperty);
            }

            set
            {
                this.SetValue(InstanceDetailsHeaderProperty, value);
            }
        }
    }
}
