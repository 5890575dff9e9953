/*
 * Connection and activity states; Idle is zero and the rest follow as 1 to 3.
 */
namespace FTP.Messages
{
	public enum Status
	{
		Idle = 0,
		Connected,
		NotConnected,
		Working
	}
}
