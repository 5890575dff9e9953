/*
 * Shows items as fixed 260 by 56 tiles, styled through a "TilesItem" resource keyed on the runtime
 * type.
 */
namespace FTP.Controls
{
    public class TilesView : ItemsView
    {
        protected override object ItemContainerDefaultStyleKey
        {
            get { return new System.Windows.ComponentResourceKey(this.GetType(), "TilesItem"); }
        }

        public TilesView()
        {
            this.ItemWidth = 260d;
            this.ItemHeight = 56d;
        }
    }
}
