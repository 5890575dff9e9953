/*
 * Layout choices for showing items: tiles, details, or one of four icon sizes.
 */
namespace FTP.Controls
{
    public enum ViewType
    {
        Tiles,
        Details,
        SmallIcons,
        MediumIcons,
        LargeIcons,
        ExtraLargeIcons
    }
}
