/*
 * Nickname change outcomes: Success or a specific Fail_ reason, with None as zero.
 */
namespace ValvaVia
{
	public enum NicknameResultStatus
	{
		None,
		Success,
		Fail_NameTaken,
		Fail_NameRestricted,
		Fail_NameMissing,
		Fail_Error,
		Fail_ChangedRecently,
		Fail_SameFriendlyName
	}
}
