using SybeTra.Mvvm;
using FTP.Messages;

namespace FTP.ViewModel.Preferences
{
    public class PaneViewModel : ViewModelBase
    {
        #region Construction
        #endregion

        #region Properties
        /// <summary>
        /// The text to show in the pane.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Additional text information about the options.
        /// </summary>
        public string Information { get; set; }

        /// <summary>
        /// Icon for when the pane has not been selected.
        /// </summary>
        public string NormalIcon { get; set; }

        /// <summary>
        /// Icon for when the pane has been selected.
        /// </summary>
        public string SelectedIcon { get; set; }
        #endregion

        #region Methods
        protected void OnPreferenceChanged(string preferenceName)
        {
            var message = new PreferenceChangedMessage(preferenceName);
            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(message);
        }
        #endregion
    }
}
