/*
 * Icon size choices; the values run 0, 1 and 2, then jump to 4 and 5, skipping 3.
 */
namespace FTP.Shared.Icons
{
	public enum IconSize
	{
		Medium,
		Small,
		Large,
		ExtraLarge = 4,
		Thumbnail = 5
	}
}
