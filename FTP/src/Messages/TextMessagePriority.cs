/*
 * Five priority levels, declared so that higher priorities have larger underlying values.
 */
namespace FTP.Messages
{
	public enum TextMessagePriority
	{
		VeryLow,
		Low,
		Normal,
		High,
		VeryHigh
	}
}
