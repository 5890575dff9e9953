using System.Windows;
using System.Windows.Controls;
using FTP.ViewModel;
using FTP.ViewModel.LogManager;

namespace FTP.Controls
{
    public partial class LogViewer : UserControl
    {
        /// <summary>
        /// Only loads the XAML-defined content; this class adds no logic.
        /// </summary>
        public LogViewer()
        {
            InitializeComponent();
        }
    }
}
