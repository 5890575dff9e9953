/*
 * An icon view with wide, short items, 240 by 22.
 */
namespace FTP.Controls
{
    public class SmallIconsView : IconsView
    {
        public SmallIconsView()
        {
            ItemWidth = 240;
            ItemHeight = 22;
        }
    }
}
