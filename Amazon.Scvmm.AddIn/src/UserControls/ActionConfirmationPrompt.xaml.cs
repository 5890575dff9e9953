/*
 * A confirmation prompt control whose yes and no handlers pass the user's choice to the
 * ActionConfirmationViewModel held in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Amazon.Scvmm.ViewModel.Objects;

namespace Amazon.Scvmm.AddIn.UserControls
{
    /// <summary>
    /// Interaction logic for ActionConfirmationPrompt.xaml.
    /// </summary>
    public partial class ActionConfirmationPrompt : UserControl
    {
        /// <summary>
        /// Returns null when DataContext is unset or holds another type, so both handlers expect
        /// the view model to be assigned before the user clicks.
        /// </summary>
        protected ActionConfirmationViewModel ViewModel
        {
            get
            {
                return DataContext as ActionConfirmationViewModel;
            }
        }
                
        public ActionConfirmationPrompt()
        {
            InitializeComponent();
        }
        
        private void OnConfirmAction(object sender, RoutedEventArgs e)
        {
            ViewModel.YesAction();
        }
        
        private void OnDeclineAction(object sender, RoutedEventArgs e)
        {
            ViewModel.NoAction();
        }
    }
}
