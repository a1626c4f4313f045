/*
 * Checks GameData saving and loading on each test's own data folder: a test sets defaults or
 * values, calls Save, then Reload resets the engine and loads from the same folder, so only what
 * reached disk comes back. Missing files, repeated saves, stage history rules and a full reset are
 * covered.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class SaveTests : Play {
	// What a new run of the program sees: a fresh GameData loading the same folder.
	GameData Reload() {
		UnityEngine.EngineLoop.Reset();
		UnityEngine.Application.SetDataPath(dir);
		var g = Data;
		g.Load();
		return g;
	}

	[Fact]
	public void ANewSaveStartsFromTheDefaults() {
		var defaults = ScriptableSingleton<DefaultGameSaveData>.Instance;
		// Defaults are set before Load, which uses them to fill a save that does not exist yet.
		defaults.GameCoin = 123;
		defaults.UnlockWeapons = new List<string> { "pistol", "shotgun" };
		defaults.UpgradeAbility = new List<DefaultGameSaveData.UpgradeLv> { new DefaultGameSaveData.UpgradeLv { key = "gatehpgatehp", value = 2 } };
		Data.Load();
		Assert.Equal(123, Data.GameCoin);
		Assert.True(Data.IsWeaponUnlock("shotgun"));
		Assert.False(Data.IsWeaponUnlock("minigun"));
		Assert.Equal(2, Data.GetUpgradeLv("gatehpgatehp"));
		// An upgrade not in the default list still reads level 1.
		Assert.Equal(1, Data.GetUpgradeLv("pistolattack"));
	}

	[Fact]
	public void EveryPartSurvivesARestart() {
		Data.Load();
		Data.GameCoin = 777;
		Data.GameToken = 5;
		Data.AutoBuyAmmo = false;
		Data.Lang = UnityEngine.SystemLanguage.Japanese;
		Data.DropCoinBonus = 0.25f;
		Data.SetWeaponUnlock("nuke");
		Data.SetStageHistory(PlayMode.Normal, 2, 900, 3);
		Data.SetStageHistory(PlayMode.Challenge, 0, 40, 0);
		Data.SetUpgradeLv("pistolattack", 3);
		Data.SetAchieveLv(AchievementType.Veteran, 2);
		Data.SetHistoryRecordAdd(HistoryRecordType.MonsterKillCount, 12);
		Data.Save();
		var g = Reload();
		Assert.Equal(777, g.GameCoin);
		Assert.Equal(5, g.GameToken);
		Assert.False(g.AutoBuyAmmo);
		Assert.Equal(UnityEngine.SystemLanguage.Japanese, g.Lang);
		Assert.Equal(0.25f, g.DropCoinBonus);
		Assert.True(g.IsWeaponUnlock("nuke"));
		Assert.Equal(900, g.GetStageHistory(PlayMode.Normal, 2).score);
		Assert.Equal(3, g.GetStageHistory(PlayMode.Normal, 2).star);
		Assert.Equal(40, g.GetStageHistory(PlayMode.Challenge, 0).score);
		Assert.Equal(3, g.GetUpgradeLv("pistolattack"));
		Assert.Equal(2, g.GetAchieveLv(AchievementType.Veteran));
		Assert.Equal(12, g.GetHistoryRecord(HistoryRecordType.MonsterKillCount));
	}

	[Fact]
	public void AWeaponUnlockedAloneIsSaved() {
		Data.Load();
		// The first Save stores a state without the minigun; the second must write a change to the
		// unlocks alone.
		Data.Save();
		Data.SetWeaponUnlock("minigun");
		Data.Save();
		Assert.True(Reload().IsWeaponUnlock("minigun"));
	}

	[Fact]
	public void ASaveWithMissingPartsKeepsWhatItHas() {
		ScriptableSingleton<DefaultGameSaveData>.Instance.GameCoin = 50;
		Data.Load();
		Data.GameCoin = 20;
		Data.Save();
		// One of the save's files is removed by hand; the coins must still load as 20, not the
		// default 50.
		File.Delete(Path.Combine(dir, "gamesave_upgrade"));
		Assert.Equal(20, Reload().GameCoin);
	}

	[Fact]
	public void StageHistoryKeepsTheBestAndUnlocks() {
		Data.Load();
		Assert.True(Data.GetStageHistory(PlayMode.Normal, 3).locked);
		Data.SetStageHistory(PlayMode.Normal, 3, 500, 2);
		// A worse result after a better one leaves the best score and stars in place.
		Data.SetStageHistory(PlayMode.Normal, 3, 300, 1);
		var h = Data.GetStageHistory(PlayMode.Normal, 3);
		Assert.False(h.locked);
		Assert.Equal(500, h.score);
		Assert.Equal(2, h.star);
		Assert.True(Data.GetStageHistory(PlayMode.Normal, 4).locked);
	}

	[Fact]
	public void ResetWipesTheSave() {
		Data.Load();
		Data.GameCoin = 999;
		Data.Save();
		GameSaveData.GameDataReset();
		// Only checks that the reset coin value differs from the saved 999.
		Assert.NotEqual(999, Reload().GameCoin);
	}
}
