/// <summary>
/// Award kinds, both credits and debits; value 13 is unnamed, so RevokeSteamDLCTransaction is set
/// to 14 explicitly.
/// </summary>
public enum HardAwardTypes
{
	None,
	Gems,
	Gold,
	XP,
	ItemCredit,
	NoHardAward,
	ItemDebit,
	GuildPoints,
	EventChest,
	PlayerBoost,
	DebitGems,
	DebitGold,
	SlotPart,
	RevokeSteamDLCTransaction = 14,
	GameCode,
	Glory,
	DebitGlory
}
