/*
 * Drives the menus through the host as a player would. Boot and Restart start the program, and
 * true gives the test build with its debug buttons. Do sends commands such as click, hold, key and
 * wait and returns the text they produce. Val picks a named value out of that text and gives null
 * when the element isn't shown. Saved edits the save before the program starts, while setting Data
 * fields after Boot changes the running game directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menus around play (jobs 8 to 16 and 19 of ../shared/DESIGN.md), driven through the host as a player would.
public class MenuTests : Play {
	// A save made before the program starts.
	static void Saved(Action<GameData> edit) {
		Data.Load();
		edit(Data);
		Data.Save();
	}

	static int Ammo(string weapon) {
		var w = WeaponMgr.Instance.allWeapons[weapon];
		return w.loadedBullet + w.remainBullet;
	}

	/// <summary>
	/// Reads AudioMgr's private m_fixedSrc field, which maps each AudioChannel to its AudioSource.
	/// Renaming that field breaks this lookup at run time, not at compile time.
	/// </summary>
	static AudioSource Channel(AudioChannel ac) {
		var f = typeof(AudioMgr).GetField("m_fixedSrc", BindingFlags.NonPublic | BindingFlags.Instance);
		return ((Dictionary<AudioChannel, AudioSource>)f.GetValue(AudioMgr.Instance))[ac];
	}

	static bool Heard(AudioSource s) {
		// The sound and music switches mute a source rather than stop it, so a source counts as
		// heard only when it is playing and not muted.
		return s.isPlaying && !s.mute;
	}

	// Lets the game run until it is over (the gate falls if nobody shoots) and its summary is up; returns the log.
	static string PlayToTheEnd() {
		var log = "";
		// At most 60 one-second waits, so the game must end within a minute with nobody shooting.
		// Another 1.5 seconds then bring up the summary.
		for (int i = 0; i < 60 && InGameMgr.Instance.InGame; i++)
			log += Do("wait 1");
		Assert.False(InGameMgr.Instance.InGame);
		return log + Do("wait 1.5");
	}

	[Fact]
	public void Job08_CoinsBuyAmmoAndWeaponsOnTheFrontPageAndInGameAndAnEmptyGunBuysItsOwn() {
		Boot();
		Data.GameCoin = 2000;
		// From 2000 coins, the shotgun unlock and one ammo pack leave 1760, 240 for the two. The
		// front page then shows 22 shotgun rounds.
		var front = Do("click shopButton", "click unlock_shotgun", "wait 1.5", "click ruleClose", "click buyAmmo_shotgun", "wait 1", "screen");
		Assert.Equal("22", Val(front, "ammo_shotgun"));
		Assert.Equal("1760", Val(front, "coins"));
		Assert.True(Data.IsWeaponUnlock("shotgun"));
		Do("click shopClose");
		PlayStage();
		// The pause shop sells another pack and the machine gun, and On turns auto-buy on before
		// resuming. The total 2000 − 200 − 40 − 40 − 500 = 1220 counts the shotgun unlock as 200,
		// each pack as 40 and the machine gun as 500. Each pack adds 10 rounds, 22 to 32.
		Do("click pauseButton", "click pauseShop", "click buyAmmo_shotgun", "click unlock_machinegun", "wait 1.5", "click ruleClose",
			"click shopClose", "click On", "click resumeButton");
		Assert.Equal(32, Ammo("shotgun"));
		Assert.True(Data.IsWeaponUnlock("machinegun"));
		Assert.Equal(2000 - 200 - 40 - 40 - 500, Data.GameCoin);
		// Holding the pointer at 360,700 for 8 seconds empties the machine gun. With auto-buy on
		// it buys its own pack for 40, so the spend record holds all five buys: 820.
		var empty = Do("click weapon_machinegun", "hold 360 700 8", "screen");
		Assert.Equal("-40", Val(empty, "autoBuy_machinegun"));
		Assert.Equal(200 + 40 + 40 + 500 + 40, Data.GetHistoryRecord(HistoryRecordType.CoinSpend));
	}

	[Fact]
	public void AmmoBoughtOnTheFrontPageIsInTheSaveAtOnce() {
		Boot();
		Data.GameCoin = 2000;
		Do("click shopButton", "click unlock_shotgun", "wait 1.5", "click ruleClose", "click buyAmmo_shotgun");
		// Restart begins a new run, so seeing 22 rounds after it shows the purchase was saved at
		// once.
		Assert.Equal("22", Val(Restart() + Do("click shopButton", "screen"), "ammo_shotgun"));
	}

	[Fact]
	public void Job09_AGateUpgradeGivesTheNextGameAStrongerGateAndAWeaponUpgradeAppliesInPlay() {
		Boot();
		Data.GameCoin = 200;
		// The 200 coins pay for the second ability's upgrade and then the gate's, leaving 0. The
		// gate page then shows LV2 and 160 as afterValue.
		var page = Do("click upgradeButton", "click ability2", "click doUpgrade", "click upgrade_gatehp", "click doUpgrade", "screen");
		Assert.Equal("LV2", Val(page, "abilityLv1"));
		Assert.Equal("160", Val(page, "afterValue"));
		Assert.Equal(0, Data.GameCoin);
		Do("click shopClose");
		PlayStage();
		// The weapon upgrade shows in play as 10 loaded pistol rounds.
		Assert.Equal(10, WeaponMgr.Instance.allWeapons["pistol"].loadedBullet);
		var gate = GameObject.Find("gateHP").GetComponent<Slider>();
		// Waits in 0.1-second steps, at most 20 seconds, for the first hit on the gate. The slider
		// value times 130 gives the gate's hit points, rounded to 3 places so float error can't
		// break the check that damage comes in steps of 5.
		for (int i = 0; i < 200 && gate.value == 1; i++)
			Do("wait 0.1");
		float hp = gate.value * 130;
		Assert.True(hp < 130);
		Assert.Equal(0, Math.Round(hp, 3) % 5);
	}

	[Fact]
	public void Job10_TheAchievementsPageShowsRanksAndProgress() {
		// The save holds rank 1 of Killing Machine and 20 kills, so the page shows 20/50 and a
		// progress of 20 / 50 = 0.4.
		Saved(d => {
			d.SetAchieveLv(AchievementType.KillingMachine, 1);
			d.SetHistoryRecordAdd(HistoryRecordType.MonsterKillCount, 20);
		});
		Boot();
		var page = Do("click achievementButton", "screen");
		Assert.Equal("Killing Machine", Val(page, "achTitle_20"));
		Assert.Equal("1", Val(page, "rank_20"));
		Assert.Equal("Kill 50 monster(s)", Val(page, "achDesc_20"));
		Assert.Equal("20/50", Val(page, "progressText_20"));
		Assert.Equal("0.4", Val(page, "progress_20"));
		Assert.Equal("200", Val(page, "rewardCoin_20"));
		Assert.StartsWith("Ranks 1/53", Val(page, "achieveInfo"));
	}

	[Fact]
	public void Job11_SwitchesAndLanguageChangeWhatThePlayerGetsOnTheFrontPageAndInGame() {
		Boot();
		// Switching to Chinese changes the title text, the logo sprite and the font. Both switches
		// then read off, and they stay off on the pause page after a switch to Japanese in game.
		var zh = Do("click lang_Chinese", "click soundToggle", "click musicToggle", "screen");
		Assert.Equal("守城大作战", Val(zh, "title"));
		Assert.Equal("logo_cht", GameObject.Find("logo").GetComponent<Image>().sprite.name);
		Assert.Equal("Chinese", GameObject.Find("title").GetComponent<Text>().font.name);
		Assert.Equal("off", Val(zh, "soundToggle"));
		Assert.Equal("off", Val(zh, "musicToggle"));
		PlayStage();
		var pause = Do("click pauseButton", "click Japanese", "click On", "screen");
		Assert.Equal("再開", Val(pause, "resumeButton"));
		Assert.Equal("Japanese", GameObject.Find("resumeButton").GetComponent<Text>().font.name);
		Assert.Equal("off", Val(pause, "soundToggle"));
		Assert.Equal("off", Val(pause, "musicToggle"));
		// The On and Off buttons on the pause page set and clear Data.AutoBuyAmmo.
		Assert.True(Data.AutoBuyAmmo);
		Do("click Off");
		Assert.False(Data.AutoBuyAmmo);
	}

	[Fact]
	public void Job12_EscapeOpensTheExitPageOnTheFrontPagePausesInGameAndClosesThePageOnTop() {
		Boot();
		// On the front page, a first Escape opens the exit page and a second one closes it.
		Assert.Equal("Quit the game?", Val(Do("key Escape", "screen"), "exitText"));
		Assert.Null(Val(Do("key Escape", "screen"), "exitText"));
		PlayStage();
		// In game, Escape pauses with timeScale 0. With the shop open over the pause, Escape
		// closes only the shop, and the next Escape resumes with timeScale back at 1.
		var paused = Do("key Escape", "wait 0.6", "screen");
		Assert.Equal("Resume", Val(paused, "resumeButton"));
		Assert.Equal(0f, Time.timeScale);
		var shop = Do("click pauseShop", "key Escape", "screen");
		Assert.Null(Val(shop, "ammoTab"));
		Assert.NotNull(Val(shop, "resumeButton"));
		var resumed = Do("key Escape", "screen");
		Assert.Null(Val(resumed, "resumeButton"));
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void Job13_ProgressAndSettingsSurviveARestartAndADataResetWipesThem() {
		Boot(true);
		// debugAddCoin gives 1000 coins and the gate upgrade takes 100, hence 900 after the
		// restart. Stage 1's history is written straight into Data so that its unlock and 2 stars
		// are checked too.
		Data.SetStageHistory(PlayMode.Normal, 1, 500, 2);
		Do("click debugAddCoin", "click upgradeButton", "click upgrade_gatehp", "click doUpgrade", "click shopClose",
			"click soundToggle", "click lang_Japanese");
		var again = Restart(true) + Do("screen");
		Assert.Equal("900", Val(again, "coins"));
		Assert.Equal(2, Data.GetUpgradeLv("gatehpgatehp"));
		Assert.False(Data.GetStageHistory(PlayMode.Normal, 1).locked);
		Assert.Equal(2, Data.GetStageHistory(PlayMode.Normal, 1).star);
		Assert.Equal("off", Val(again, "soundToggle"));
		Assert.Equal("ゲートディフェンス", Val(again, "title"));
		// After debugResetData and a restart, the coins, the upgrade level, the stage lock and the
		// language are back to their first values.
		Do("click debugResetData");
		var wiped = Restart(true) + Do("screen");
		Assert.Equal("0", Val(wiped, "coins"));
		Assert.Equal(1, Data.GetUpgradeLv("gatehpgatehp"));
		Assert.True(Data.GetStageHistory(PlayMode.Normal, 1).locked);
		Assert.Equal("Gate Defence", Val(wiped, "title"));
	}

	[Fact]
	public void Job14_TheCoinPageListsThePacksOfConfigsIabAndAnUnpaidBuyGivesNothingAndLeavesTheShopFree() {
		// The coin page lists one pack per row of this iab table, shows each price after US, and
		// has no third pack because the table holds two.
		WithResource("Configs/iab", "itemid,coins,productid,price\ncoinA,500,coinA,1.99\ncoinB,2000,coinB,5.49\n");
		Boot();
		var page = Do("click coinShopButton", "screen");
		Assert.Equal("500", Val(page, "coins_1"));
		Assert.Equal("US 1.99", Val(page, "cost_1"));
		Assert.Equal("2000", Val(page, "coins_2"));
		Assert.Equal("US 5.49", Val(page, "cost_2"));
		Assert.Null(Val(page, "coinPack_3"));
		// The purchase isn't paid, so the log shows it, the cancel dialog comes up and no coins
		// are given. Two Escapes then close the dialog and the coin page.
		var bought = Do("click coinPack_1", "screen");
		Assert.Contains("[Soomla] buy coinA: not paid", bought);
		Assert.Equal("The purchase was cancelled.", Val(bought, "dialogText"));
		Assert.Null(Val(bought, "iapMessageText"));
		Assert.Equal(0, Data.GameCoin);
		Assert.Null(Val(Do("key Escape", "key Escape", "screen"), "coinTab"));
	}

	[Fact]
	public void Job15_SocialButtonsFindNobodySignedInAndTheGameEndReportsReachTheSignIn() {
		Boot();
		// Both social buttons try to sign in, fail and open nothing. At the end of a lost game the
		// score and the achievement progress are still sent, and they fail at the sign-in.
		var tried = Do("click leaderboardButton", "click socialAchievementButton", "screen");
		Assert.Equal(2, tried.Split('\n').Count(l => l.StartsWith("[PlayGames] sign-in: not signed in")));
		Assert.DoesNotContain("[PlayGames] show", tried);
		Assert.Equal("not signed in", Val(tried, "socialOff"));
		PlayStage();
		var end = PlayToTheEnd();
		Assert.Contains("[PlayGames] report score lb_killingmachine 0: not signed in", end);
		Assert.Contains("[PlayGames] report progress ach_riseup_1 100: not signed in", end);
	}

	[Fact]
	public void Job16_WithNoAdToShowTheGamesGoOnAndTheBannerComesAndGoesWithThePause() {
		Boot();
		PlayStage();
		// Each pause logs that there is no banner to show. Each retry starts a new game manager
		// that is in game and raises interstitialCount by one. The loop stops one short of
		// InterstitialCount, and going back to the title brings the count up to it.
		int every = ScriptableSingleton<GlobalSetting>.Instance.InterstitialCount;
		for (int i = 1; i < every; i++) {
			var igm = InGameMgr.Instance;
			var pause = Do("click pauseButton");
			Assert.Contains("[Ads] banner: none", pause);
			Do("click pauseRetry", "wait 1", "click ruleClose", "wait 0.5");
			Assert.NotSame(igm, InGameMgr.Instance);
			Assert.True(InGameMgr.Instance.InGame);
			Assert.Equal(i, Data.interstitialCount);
		}
		// Resuming hides the banner again.
		Assert.Contains("[Ads] banner hidden", Do("click pauseButton", "click resumeButton"));
		Do("click pauseButton", "click pauseBackTitle", "wait 2");
		Assert.Equal("frontpage", Scene);
		Assert.Equal(every, Data.interstitialCount);
	}

	[Fact]
	public void Job19_TheTestBuildAloneHasTheDebugButtonsThatAddCoinsAndTokensAndUnlockAllStages() {
		// The normal build has no debug buttons. After Restart(true) they add 1000 coins and 10
		// tokens, and unlocking all stages in game leaves no locked stage on the front page.
		Assert.Null(Val(Boot() + Do("screen"), "debugAddCoin"));
		Restart(true);
		var rich = Do("click debugAddCoin", "click debugAddToken", "wait 1", "screen");
		Assert.Equal("1000", Val(rich, "coins"));
		Assert.Equal("10", Val(rich, "tokens"));
		PlayStage();
		Do("click debugUnlockAll", "click pauseButton", "click pauseBackTitle", "wait 2");
		Assert.Equal("frontpage", Scene);
		Assert.DoesNotContain("lock: Locked", Do("screen"));
	}

	[Fact]
	public void TheAmmoShopRefusesWhatTheCoinsOrThePouchCannotTake() {
		// The save has the shotgun unlocked, which gives the 12 rounds shown. With 39 coins, both
		// the 40-coin pack and the nuke are refused and nothing changes.
		Saved(d => d.SetWeaponUnlock("shotgun"));
		Boot();
		Data.GameCoin = 39;
		var poor = Do("click shopButton", "click buyAmmo_shotgun", "click unlock_nuke", "wait 1", "screen");
		Assert.Equal("Not enough coins!", Val(poor, "messageText"));
		Assert.Equal("12", Val(poor, "ammo_shotgun"));
		Assert.Equal(39, Data.GameCoin);
		Assert.False(Data.IsWeaponUnlock("nuke"));
		Data.GameCoin = 120;
		// With 120 coins, two packs go through (12 to 22 to 32, for 80 coins). The third is
		// refused because the stock is full, leaving 40 coins.
		var full = Do("click buyAmmo_shotgun", "click buyAmmo_shotgun", "click buyAmmo_shotgun", "wait 1", "screen");
		Assert.Equal("You can't carry more!", Val(full, "messageText"));
		Assert.Equal("32", Val(full, "ammo_shotgun"));
		Assert.Equal(40, Data.GameCoin);
	}

	[Fact]
	public void TheUpgradePageWantsTheCoinsAndTokensOfTheNextLevelAndStopsAtTheLast() {
		Boot();
		Data.GameCoin = 99;
		Data.SetUpgradeLv("gatehpgatehp", 2);
		Data.SetUpgradeLv("pistolstiff", 4);
		// With 99 coins, the upgrade the page opens on is refused: pistol attack stays at level 1
		// and the coins are untouched.
		Do("click upgradeButton", "click doUpgrade");
		Assert.Equal(1, Data.GetUpgradeLv("pistolattack"));
		Assert.Equal(99, Data.GameCoin);
		Data.GameCoin = 250;
		// Gate level 3 needs 1 token. With 250 coins but no token, the level stays at 2 and no
		// coins are spent.
		var tokens = Do("click upgrade_gatehp", "click doUpgrade", "screen");
		Assert.Equal("1", Val(tokens, "requireToken"));
		Assert.Equal(2, Data.GetUpgradeLv("gatehpgatehp"));
		Assert.Equal(250, Data.GameCoin);
		// Pistol stiff, set to level 4 above, is at its last level, so its page shows MAX and has
		// no doUpgrade button.
		var max = Do("click upgrade_pistol", "click ability3", "screen");
		Assert.Equal("MAX", Val(max, "levelMax"));
		Assert.Null(Val(max, "doUpgrade"));
		Assert.Equal(4, Data.GetUpgradeLv("pistolstiff"));
	}

	[Fact]
	public void TheFrontPageMusicLoopsOnItsChannelAndOnlyTheMusicSwitchSilencesIt() {
		Boot();
		// The front music loops on the BGM channel. The sound switch mutes the click sound but not
		// the music, and only the music switch mutes the BGM.
		var bgm = Channel(AudioChannel.BGM);
		Assert.Equal("bgm_front", bgm.clip.name);
		Assert.True(Heard(bgm));
		Assert.True(bgm.loop);
		Do("click soundToggle");
		Assert.True(Heard(bgm));
		Assert.Contains(AudioMgr.Instance.GetComponents<AudioSource>(), s => s.isPlaying && s.mute && s.clip.name == "click");
		Do("click musicToggle");
		Assert.False(Heard(bgm));
		// In a stage the BGM channel keeps playing but stays muted until the music switch is
		// turned back on.
		Do("click stage01", "click playButton", "wait 1");
		Assert.True(bgm.isPlaying);
		Assert.False(Heard(bgm));
		Do("click musicToggle");
		Assert.True(Heard(bgm));
	}
}
