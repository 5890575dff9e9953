/*
 * Base for the icon views: item containers use the "IconsItem" style resource keyed on the runtime
 * type.
 */
namespace FTP.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class IconsView : ItemsView
    {
        protected override object ItemContainerDefaultStyleKey
        {
            get
            {
                return new ComponentResourceKey(GetType(), "IconsItem");
            }
        }
    }
}
