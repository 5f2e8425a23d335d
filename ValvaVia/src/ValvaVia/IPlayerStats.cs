/*
 * Describes a player stats record: lifetime gold and gem totals, session data, local-time
 * timestamps, combat totals and many per-key counters held as string-to-ulong dictionaries.
 * Quest-prefixed members mirror the general game and combat counters for quest play. Every
 * property has a public setter, so a whole dictionary can be replaced, not just updated in place.
 */
using System;
using System.Collections.Generic;

namespace ValvaVia
{
	public interface IPlayerStats
	{
		ulong LifetimeGoldEarned { get; set; }

		ulong LifetimeGoldSpent { get; set; }

		ulong LifetimeGemsEarned { get; set; }

		ulong LifetimeGemsSpent { get; set; }

		ulong SessionCount { get; set; }

		DateTime LastSessionOnLocalTime { get; set; }

		ulong LastSessionToken { get; set; }

		DateTime InstallationOnLocalTime { get; set; }

		DateTime AccountCreationOnLocalTime { get; set; }

		DateTime AccountRegistrationOnLocalTime { get; set; }

		/// <summary>
		/// Each dictionary maps a string key to an unsigned count, so a count can never go below
		/// zero.
		/// </summary>
		Dictionary<string, ulong> GamesPlayed { get; set; }

		Dictionary<string, ulong> GamesPlayedUntilWin { get; set; }

		Dictionary<string, ulong> GamesWon { get; set; }

		Dictionary<string, ulong> CardPacksBought { get; set; }

		Dictionary<string, ulong> CardPacksOpened { get; set; }

		Dictionary<string, ulong> QuestsCompleted { get; set; }

		Dictionary<string, ulong> UIViewed { get; set; }

		ulong DamageDone { get; set; }

		ulong CrystalDamageDone { get; set; }

		ulong HeroesKilled { get; set; }

		Dictionary<string, ulong> EggsHatched { get; set; }

		Dictionary<string, ulong> RecipesCrafted { get; set; }

		Dictionary<string, ulong> MiscStats { get; set; }

		/// <summary>
		/// LevelGroupStartTime holds ulong values, not DateTime like the other time members, so
		/// callers convert themselves.
		/// </summary>
		Dictionary<string, ulong> LevelGroupStartTime { get; set; }

		Dictionary<string, ulong> LevelGroupFinishCount { get; set; }

		Dictionary<string, ulong> QuestGamesPlayed { get; set; }

		Dictionary<string, ulong> QuestGamesPlayedUntilWin { get; set; }

		Dictionary<string, ulong> QuestGamesWon { get; set; }

		Dictionary<string, ulong> QuestFirstWins { get; set; }

		Dictionary<string, ulong> QuestMiscStats { get; set; }

		ulong QuestDamageDone { get; set; }

		ulong QuestCrystalDamageDone { get; set; }

		ulong QuestHeroesKilled { get; set; }

		DateTime FirstSessionOnLocalTime { get; set; }

		DateTime FirstPurchaseOnLocalTime { get; set; }

		DateTime LastPurchaseOnLocalTime { get; set; }

		DateTime FirstHardCurrencySpendOnLocalTime { get; set; }

		DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }

		DateTime LastHardCurrencySpendOnLocalTime { get; set; }

		DateTime LastSoftCurrencySpendOnLocalTime { get; set; }

		ulong RealCurrencySpent { get; set; }

		ulong HardCurrencyPurchased { get; set; }

		Dictionary<string, ulong> ClientActionCount { get; set; }

		/// <summary>
		/// Init is the only method; every other member is a property.
		/// </summary>
		void Init();
	}
}
