/*
 * Kinds of change applied to text messages: add, remove, edit or clear.
 */
namespace FTP.Messages
{
	public enum TextMessageActionType
	{
		Add,
		Remove,
		Edit,
		Clear
	}
}
