/*
 * Holds one player's statistics as an IPlayerStats record, made of ulong counters, DateTime stamps
 * and string-keyed dictionaries of ulong counts. Both constructors run Init first, which swaps any
 * null dictionary for a new empty one, so every dictionary property is non-null once construction
 * ends. The copy constructor then takes the scalar values from the source by value. It takes each
 * dictionary by reference only when the source's is non-null, and otherwise keeps the empty one
 * from Init.
 */
namespace ValvaVia
{
	using System;
	using System.Collections.Generic;

	public class FatePlayerStatsDocument : IPlayerStats
	{
		/// <summary>
		/// Counters are unsigned 64-bit values, so they run from 0 to 18446744073709551615, and
		/// each one starts at 0 on a new instance.
		/// </summary>
		public ulong LifetimeGoldEarned { get; set; }
		public ulong LifetimeGoldSpent { get; set; }
		public ulong LifetimeGemsEarned { get; set; }
		public ulong LifetimeGemsSpent { get; set; }
		public ulong SessionCount { get; set; }
		/// <summary>
		/// A DateTime property that is never assigned keeps default(DateTime), which is
		/// DateTime.MinValue; nothing here converts times between zones.
		/// </summary>
		public DateTime LastSessionOnLocalTime { get; set; }
		public ulong LastSessionToken { get; set; }
		public DateTime InstallationOnLocalTime { get; set; }
		public DateTime AccountCreationOnLocalTime { get; set; }
		public DateTime AccountRegistrationOnLocalTime { get; set; }
		/// <summary>
		/// The property setters accept null, so Init's guarantee holds only until some caller
		/// assigns null to a dictionary.
		/// </summary>
		public Dictionary<string, ulong> GamesPlayed { get; set; }
		public Dictionary<string, ulong> GamesPlayedUntilWin { get; set; }
		public Dictionary<string, ulong> GamesWon { get; set; }
		public Dictionary<string, ulong> CardPacksBought { get; set; }
		public Dictionary<string, ulong> CardPacksOpened { get; set; }
		public Dictionary<string, ulong> QuestsCompleted { get; set; }
		public Dictionary<string, ulong> UIViewed { get; set; }
		public ulong DamageDone { get; set; }
		public ulong CrystalDamageDone { get; set; }
		public ulong HeroesKilled { get; set; }
		public Dictionary<string, ulong> EggsHatched { get; set; }
		public Dictionary<string, ulong> RecipesCrafted { get; set; }
		public Dictionary<string, ulong> MiscStats { get; set; }
		public Dictionary<string, ulong> LevelGroupStartTime { get; set; }
		public Dictionary<string, ulong> LevelGroupFinishCount { get; set; }
		public Dictionary<string, ulong> QuestGamesPlayed { get; set; }
		public Dictionary<string, ulong> QuestGamesPlayedUntilWin { get; set; }
		public Dictionary<string, ulong> QuestGamesWon { get; set; }
		public Dictionary<string, ulong> QuestFirstWins { get; set; }
		public Dictionary<string, ulong> QuestMiscStats { get; set; }
		public ulong QuestDamageDone { get; set; }
		public ulong QuestCrystalDamageDone { get; set; }
		public ulong QuestHeroesKilled { get; set; }
		public DateTime FirstSessionOnLocalTime { get; set; }
		public DateTime FirstPurchaseOnLocalTime { get; set; }
		public DateTime LastPurchaseOnLocalTime { get; set; }
		public DateTime FirstHardCurrencySpendOnLocalTime { get; set; }
		public DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }
		public DateTime LastHardCurrencySpendOnLocalTime { get; set; }
		public DateTime LastSoftCurrencySpendOnLocalTime { get; set; }
		public ulong RealCurrencySpent { get; set; }
		public ulong HardCurrencyPurchased { get; set; }
		public Dictionary<string, ulong> ClientActionCount { get; set; }


		/// <summary>
		/// Init runs before the copying, so a null dictionary in other leaves this instance with an
		/// empty one instead of null. If other is null, the first read of other.LifetimeGoldEarned
		/// throws NullReferenceException, after Init has already run.
		/// </summary>
		public FatePlayerStatsDocument (IPlayerStats other)
		{
			Init ();
			// Scalar and DateTime values are copied by value, so later changes to other's counters
			// do not affect this instance.
			LifetimeGoldEarned = other.LifetimeGoldEarned;
			LifetimeGoldSpent = other.LifetimeGoldSpent;
			LifetimeGemsEarned = other.LifetimeGemsEarned;
			LifetimeGemsSpent = other.LifetimeGemsSpent;
			SessionCount = other.SessionCount;
			LastSessionOnLocalTime = other.LastSessionOnLocalTime;
			LastSessionToken = other.LastSessionToken;
			InstallationOnLocalTime = other.InstallationOnLocalTime;
			AccountCreationOnLocalTime = other.AccountCreationOnLocalTime;
			AccountRegistrationOnLocalTime = other.AccountRegistrationOnLocalTime;
			// Assigning the reference makes both objects share one dictionary. For example, if
			// other.GamesPlayed holds {"a": 3}, incrementing "a" to 4 through this instance also
			// shows 4 through other.
			if (other.GamesPlayed != null) {
				GamesPlayed = other.GamesPlayed;
			}
			if (other.GamesPlayedUntilWin != null) {
				GamesPlayedUntilWin = other.GamesPlayedUntilWin;
			}
			if (other.GamesWon != null) {
				GamesWon = other.GamesWon;
			}
			if (other.CardPacksBought != null) {
				CardPacksBought = other.CardPacksBought;
			}
			if (other.CardPacksOpened != null) {
				CardPacksOpened = other.CardPacksOpened;
			}
			if (other.QuestsCompleted != null) {
				QuestsCompleted = other.QuestsCompleted;
			}
			if (other.UIViewed != null) {
				UIViewed = other.UIViewed;
			}
			// Damage and kill totals are plain ulong values, so they need no null check.
			DamageDone = other.DamageDone;
			CrystalDamageDone = other.CrystalDamageDone;
			HeroesKilled = other.HeroesKilled;
			if (other.EggsHatched != null) {
				EggsHatched = other.EggsHatched;
			}
			if (other.RecipesCrafted != null) {
				RecipesCrafted = other.RecipesCrafted;
			}
			if (other.MiscStats != null) {
				MiscStats = other.MiscStats;
			}
			if (other.LevelGroupStartTime != null) {
				LevelGroupStartTime = other.LevelGroupStartTime;
			}
			if (other.LevelGroupFinishCount != null) {
				LevelGroupFinishCount = other.LevelGroupFinishCount;
			}
			if (other.QuestGamesPlayed != null) {
				QuestGamesPlayed = other.QuestGamesPlayed;
			}
			if (other.QuestGamesPlayedUntilWin != null) {
				QuestGamesPlayedUntilWin = other.QuestGamesPlayedUntilWin;
			}
			if (other.QuestGamesWon != null) {
				QuestGamesWon = other.QuestGamesWon;
			}
			if (other.QuestFirstWins != null) {
				QuestFirstWins = other.QuestFirstWins;
			}
			if (other.QuestMiscStats != null) {
				QuestMiscStats = other.QuestMiscStats;
			}
			// The quest-mode totals are value-typed, so they too are copied without a guard.
			QuestDamageDone = other.QuestDamageDone;
			QuestCrystalDamageDone = other.QuestCrystalDamageDone;
			QuestHeroesKilled = other.QuestHeroesKilled;
			// Every purchase and spend timestamp is copied as it stands, including MinValue when
			// the source never set it.
			FirstSessionOnLocalTime = other.FirstSessionOnLocalTime;
			FirstPurchaseOnLocalTime = other.FirstPurchaseOnLocalTime;
			LastPurchaseOnLocalTime = other.LastPurchaseOnLocalTime;
			FirstHardCurrencySpendOnLocalTime = other.FirstHardCurrencySpendOnLocalTime;
			FirstSoftCurrencySpendOnLocalTime = other.FirstSoftCurrencySpendOnLocalTime;
			LastHardCurrencySpendOnLocalTime = other.LastHardCurrencySpendOnLocalTime;
			LastSoftCurrencySpendOnLocalTime = other.LastSoftCurrencySpendOnLocalTime;
			RealCurrencySpent = other.RealCurrencySpent;
			HardCurrencyPurchased = other.HardCurrencyPurchased;
			// This is the last dictionary guard. A null here keeps the empty ClientActionCount
			// that Init created.
			if (other.ClientActionCount != null) {
				ClientActionCount = other.ClientActionCount;
			}
		}

		/// <summary>
		/// A new instance has empty dictionaries, zero counters and MinValue timestamps.
		/// </summary>
		public FatePlayerStatsDocument ()
		{
			Init ();
		}

		/// <summary>
		/// Init only fills properties that are null and never clears a dictionary that already
		/// exists. It can therefore be called again, such as after a caller has set a dictionary to
		/// null, without losing recorded counts. The checks do not depend on each other, so their
		/// order does not matter.
		/// </summary>
		public void Init ()
		{
			// Each block creates a dictionary only when the property is null, using the default
			// string comparer, so keys are case-sensitive.
			if (GamesPlayed == null) {
				GamesPlayed = new Dictionary<string, ulong> ();
			}
			if (GamesPlayedUntilWin == null) {
				GamesPlayedUntilWin = new Dictionary<string, ulong> ();
			}
			if (GamesWon == null) {
				GamesWon = new Dictionary<string, ulong> ();
			}
			if (CardPacksBought == null) {
				CardPacksBought = new Dictionary<string, ulong> ();
			}
			if (CardPacksOpened == null) {
				CardPacksOpened = new Dictionary<string, ulong> ();
			}
			if (QuestsCompleted == null) {
				QuestsCompleted = new Dictionary<string, ulong> ();
			}
			if (UIViewed == null) {
				UIViewed = new Dictionary<string, ulong> ();
			}
			if (EggsHatched == null) {
				EggsHatched = new Dictionary<string, ulong> ();
			}
			if (RecipesCrafted == null) {
				RecipesCrafted = new Dictionary<string, ulong> ();
			}
			if (MiscStats == null) {
				MiscStats = new Dictionary<string, ulong> ();
			}
			if (LevelGroupStartTime == null) {
				LevelGroupStartTime = new Dictionary<string, ulong>();
			}
			if (LevelGroupFinishCount == null) {
				LevelGroupFinishCount = new Dictionary<string, ulong>();
			}
			if (QuestGamesPlayed == null) {
				QuestGamesPlayed = new Dictionary<string, ulong>();
			}
			if (QuestGamesPlayedUntilWin == null) {
				QuestGamesPlayedUntilWin = new Dictionary<string, ulong>();
			}
			if (QuestGamesWon == null) {
				QuestGamesWon = new Dictionary<string, ulong>();
			}
			if (QuestFirstWins == null) {
				QuestFirstWins = new Dictionary<string, ulong>();
			}
			if (QuestMiscStats == null) {
				QuestMiscStats = new Dictionary<string, ulong>();
			}
			// ClientActionCount gets the same null-to-empty treatment as the others, so every
			// dictionary property is covered.
			if (ClientActionCount == null) {
				ClientActionCount = new Dictionary<string, ulong>();
			}
		}
	}
}
