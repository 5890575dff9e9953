/*
 * Handlers for two drag thumbs that resize the download manager and log viewer panes. Dragging up
 * (a negative VerticalChange) grows a pane. A new height is applied only if it is positive and
 * leaves at least 180 units of this control's height. Example: 120 high with a change of -30 gives
 * 150.
 */
namespace FTP.Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public partial class Content
    {
        public Content()
        {
            InitializeComponent();
        }

        private void Thumb_DragDeltaDownload(object sender, DragDeltaEventArgs e)
        {
            double newHeight = this.downloadManager.ActualHeight - e.VerticalChange;

            if (newHeight > 0 && newHeight < (this.ActualHeight - 180))
            {
                this.downloadManager.Height = newHeight;
            }
        }

        private void Thumb_DragDeltaLog(object sender, DragDeltaEventArgs e)
        {
            double newHeight = this.logViewer.ActualHeight - e.VerticalChange;

            if (newHeight > 0 && newHeight < (this.ActualHeight - 180))
            {
                this.logViewer.Height = newHeight;
            }
        }
    }
}
