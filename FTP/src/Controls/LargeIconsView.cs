/*
 * An icon view with items 115 wide and 130 high.
 */
namespace FTP.Controls
{
    public class LargeIconsView : IconsView
    {
        public LargeIconsView()
        {
            ItemWidth = 115;
            ItemHeight = 130;
        }
    }
}
