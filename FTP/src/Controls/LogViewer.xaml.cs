/*
 * Code-behind for a log view that keeps its text box scrolled to the end whenever its text
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using FTP.ViewModel;

namespace FTP.Controls
{
    public partial class LogViewer : UserControl
    {
        public LogViewer()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).ScrollToEnd();
        }
    }
}
