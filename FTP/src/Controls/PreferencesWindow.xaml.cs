using System.ComponentModel;
using FTP.ViewModel.Preferences;

namespace FTP.Controls
{
    /// <summary>
    /// The preferences; closed without OK, the settings are reloaded as they were saved.
    /// </summary>
    public partial class PreferencesWindow : DpiAwareWindow
    {
        public PreferencesWindow()
        {
            DataContext = new PreferencesViewModel(this);
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var viewModel = (PreferencesViewModel)DataContext;
            if (viewModel.CloseWindow != true)
            {
                viewModel.Load();
            }
            viewModel.Dispose();
            base.OnClosing(e);
        }
    }
}
