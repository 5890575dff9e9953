using System.Windows;
using System.Windows.Controls;
using FTP.ViewModel;

namespace FTP.Controls
{
    /// <summary>
    /// Interaction logic for DuplicateDialog.xaml
    /// </summary>
    public partial class DuplicateDialog : DpiAwareWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DuplicateDialog"/> class.
        /// </summary>
        public DuplicateDialog()
        {
            // Builds the visual tree from DuplicateDialog.xaml; the dialog adds no behaviour in
            // code.
            InitializeComponent();
        }
    }
}
