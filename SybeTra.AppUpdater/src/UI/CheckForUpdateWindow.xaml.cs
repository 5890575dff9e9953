/*
 * Code-behind for an update-check window whose only runtime setup is showing the supplied
 * application icon.
 */
using System.Windows;
using System.Windows.Media;

namespace SybeTra.AppUpdater.UI
{
    /// <summary>
    /// Interaction logic for CheckForUpdate.xaml
    /// </summary>
    public partial class CheckForUpdate
    {
        public CheckForUpdate()
        {
            InitializeComponent();
        }

        public CheckForUpdate(ImageSource appIcon)
            : this()
        {
            ApplicationIcon.Source = appIcon;
        }
    }
}
