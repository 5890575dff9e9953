/*
 * An items view whose containers use the "TilesItem" style resource keyed on the runtime type,
 * with items 260 by 56.
 */
namespace FTP.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class TilesView : ItemsView
    {
        protected override object ItemContainerDefaultStyleKey
        {
            get
            {
                return new ComponentResourceKey(GetType(), "TilesItem");
            }
        }

        public TilesView()
        {
            ItemWidth = 260;
            ItemHeight = 56;
        }
    }
}
