/*
 * An icon view with square items, 84 by 84.
 */
namespace FTP.Controls
{
    public class MediumIconsView : IconsView
    {
        public MediumIconsView()
        {
            ItemWidth = 84;
            ItemHeight = 84;
        }
    }
}
