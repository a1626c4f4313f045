/*
 * Drives the game end to end through the host's text commands. Each test may first rewrite a
 * config table in a private copy of the resources, then boots, reaches a stage or the challenge,
 * and taps, holds or drags at screen points taken from monster positions. It then checks both
 * object state and the text that `screen` prints. Game time moves only through `wait` commands, so
 * the polling helpers advance it in fixed steps and test a condition between them. Config edits
 * all come before Boot, and save edits meant for the front page go through Unlock's restart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Play of jobs 3-7, 17 and 18 of ../shared/DESIGN.md through the host, and the rules they rest on.
public class PlayTests : Play {
	/// <summary>
	/// Invariant culture keeps a dot in numbers sent inside command strings, such as "wait 0.1",
	/// whatever the machine's locale.
	/// </summary>
	static string F(float f) { return f.ToString(CultureInfo.InvariantCulture); }

	/// <summary>
	/// The condition is tested before the first wait, so one that already holds costs no game time,
	/// and once more after the loop so a wait that made it true still counts.
	/// </summary>
	static bool WaitFor(Func<bool> cond, float seconds, float step = 0.1f) {
		for (float t = 0; t < seconds && !cond(); t += step)
			Do("wait " + F(step));
		return cond();
	}

	/// <summary>
	/// Takes a fresh screen dump for each call, so the value is current after the last command.
	/// </summary>
	static string Show(string name) { return Val(Do("screen"), name); }

	// A live monster (of that kind) well inside the field, the lowest first.
	static MonsterCtrl Next(string kind = null, float seconds = 10) {
		// The lambda stores its last search in m, and polling every 0.05 s returns a monster soon
		// after one drops below y 5.6.
		MonsterCtrl m = null;
		WaitFor(() => (m = Monsters().Where(x => (kind == null || x.monsterName == kind) && x.transform.position.y < 5.6f)
			.OrderBy(x => x.transform.position.y).FirstOrDefault()) != null, seconds, 0.05f);
		Assert.NotNull(m);
		return m;
	}

	// Taps the monster (dy above its centre) until it dies.
	static void Kill(MonsterCtrl m, float dy = 0) {
		// Capped at 60 taps of 0.2 s each, so a monster that will not die fails the assert after
		// about 12 s instead of looping forever; At is read again for every tap, so a walking
		// target is followed.
		for (int i = 0; i < 60 && m.NowHP > 0; i++)
			Do("tap " + At(m, dy), "wait 0.2");
		Assert.Equal(0, m.NowHP);
	}

	// Stage 1's pop group (pg_n01) replaced by these sections, a fixed time apart.
	void StageOneGroup(float every, params string[] ticks) {
		// Reads from the current RootPath, which is the edited copy if WithResource already ran,
		// so earlier edits in the same test are kept.
		var text = File.ReadAllText(Path.Combine(Resources.RootPath, "Configs", "popgroup.csv"));
		// The block runs from its own "groupname,pg_n01" line to the next "groupname," line, so
		// another group must follow pg_n01 in the file.
		int from = text.IndexOf("groupname,pg_n01"), to = text.IndexOf("groupname,", from + 1);
		// Equal min and max frequency give the fixed pace and accelerateval 0 keeps it there; for
		// example StageOneGroup(3, "3,zombie") writes frequencymin,3, frequencymax,3 and one line
		// "3,zombie" after "tick".
		var group = "groupname,pg_n01\nfrequencymin," + F(every) + "\nfrequencymax," + F(every) + "\naccelerateval,0\npopmin,0.5\ntick\n" + string.Join("\n", ticks) + "\n";
		WithResource("Configs/popgroup", text.Substring(0, from) + group + text.Substring(to));
	}

	// Stage NUMBER unlocked in the save, seen after a restart.
	void Unlock(int number) {
		// Slot number - 1 is the stage's own zero-based index (stage01 is slot 0, as the star test
		// reads), and setting a history unlocks that slot, as StageHistoryKeepsTheBestAndUnlocks
		// checks.
		Data.SetStageHistory(PlayMode.Normal, number - 1, 0, 0, false);
		Data.Save();
		// The front page is built at boot, so the saved unlock only shows after Restart reloads
		// the data folder.
		Restart();
	}

	static string Summary(float seconds = 10) {
		string s = null;
		// Polls every 0.25 s; WaitFor runs the condition at least once, so the returned dump is
		// never null, though without a title the callers' Val checks fail rather than this helper.
		WaitFor(() => { s = Do("screen"); return Val(s, "winTitle") != null || Val(s, "loseTitle") != null; }, seconds, 0.25f);
		return s;
	}

	[Fact]
	public void Job03_ChallengeRunsTheWavesInTurnCountsThemAndPaysTheWaveBonus() {
		Boot();
		Do("click challengeButton");
		Assert.True(WaitFor(() => Scene == "game", 10));
		// Only ruleNext is pressed here, and the wave counter must read 1 half a second later.
		Do("click ruleNext", "wait 0.5");
		Assert.Equal("1", Show("wave"));
		Assert.True(ShootUntil(() => Show("wave") == "2", 20));         // z01's three zombies cleared
		Assert.True(WaitFor(() => Monsters().Any(m => m.monsterName == "spitter"), 10));   // z02 has one
		// No shooting after wave 1, so the monsters reach the gate within the 40 s.
		var end = Summary(40);                                             // the gate falls in wave 2
		Assert.NotNull(Val(end, "loseTitle"));
		Assert.Equal("Waves cleared: 1", Val(end, "waveClearMsg"));
		Assert.Equal("+20%", Val(end, "coinBonusByWave"));                 // bonuscoin of wave 2
		Assert.Equal("10!", Val(end, "coinBonus"));                        // 30 coins x 0.2, up to ten
		// The record keeps the count of waves cleared, 1, not the wave reached, 2.
		Assert.Equal(1, Data.GetHistoryRecord(HistoryRecordType.ChallengeWaveBest));
	}

	[Fact]
	public void Job04_GunsHurtKillCriticallyReloadAndTheMachinegunFiresWhileHeld() {
		StageOneGroup(3, "3,zombie");
		Boot();
		// Unlocked after Boot but before PlayStage, so the game scene's weapon bar includes it.
		Data.SetWeaponUnlock("machinegun");
		PlayStage();
		var guns = WeaponMgr.Instance.allWeapons;
		var z = Next("zombie");
		Do("tap " + At(z));
		// 20 left after a 10-point body shot means the zombie starts at 30, and the critical tap
		// below then takes exactly the remaining 20.
		Assert.Equal(20, z.NowHP);                              // a body shot: 10
		Assert.Equal(7, guns["pistol"].loadedBullet);
		// Both steps run with no wait between them, so the tap lands while the reload is still
		// under way.
		Do("click reloadButton", "tap " + At(z));
		Assert.Equal(20, z.NowHP);                              // no shot while reloading
		Assert.NotNull(Show("reloadingText"));
		Do("wait 1");
		// A full magazine of 8 after at most 1 s, matching 7 left after one shot.
		Assert.Equal(8, guns["pistol"].loadedBullet);
		Do("tap " + At(z, 0.35f));                              // the weak point: twice the damage
		Assert.Equal(0, z.NowHP);
		Assert.Equal(1, WeaponMgr.Instance.hitWithCritical);
		Do("wait 0.4");
		Assert.Equal("Critical kill!", Show("criticalMsg"));

		Do("click weapon_machinegun");
		Assert.Equal("machinegun", WeaponMgr.Instance.EquipWeapon);
		Assert.Equal(30, guns["machinegun"].loadedBullet);
		z = Next("zombie");
		Do("hold " + At(z, -0.6f) + " 0.5");                   // below the weak point all the while
		Assert.InRange(guns["machinegun"].loadedBullet, 24, 27);
		// Each machinegun round takes 4: with 26 loaded, 4 rounds were fired and HP is 30 - 16 =
		// 14.
		Assert.Equal(30 - 4 * (30 - guns["machinegun"].loadedBullet), z.NowHP);
	}

	[Fact]
	public void ASecondFingerShootsWhereItLandsNotAgainWhereTheFirstRests() {
		StageOneGroup(20, "1,zombie");
		Boot();
		PlayStage();
		var z = Next("zombie");
		// A touch begun straight on the touch manager stays down and counts as the first finger;
		// the assert after it shows it hit once, 30 to 20.
		var held = TouchScript.TouchManager.BeginTouch(Camera.main.WorldToScreenPoint(z.transform.position));
		Do("wait 0.2");
		Assert.Equal(20, z.NowHP);
		// The second tap lands 2.5 units toward the middle of the field, away from the zombie, so
		// only a repeat shot at the first finger's point could hurt it.
		Do("tap " + Screen(z.transform.position + new Vector3(z.transform.position.x > 0 ? -2.5f : 2.5f, 0, 0)), "wait 0.2");
		TouchScript.TouchManager.EndTouch(held);
		Assert.Equal(20, z.NowHP);
	}

	[Fact]
	public void Job05_AGrenadeBlastsWhereItIsDroppedAndAMinePullsBeforeItBlows() {
		Boot();
		Data.SetWeaponUnlock("grenade");
		Data.SetWeaponUnlock("tacticalmine");
		PlayStage();
		Assert.Equal("3", Show("loaded_grenade"));
		var z = Next("zombie");
		// beside where the zombie will be when it blows, half a unit clear of its body
		Do("drag drag_grenade " + Screen(z.transform.position + new Vector3(z.transform.position.x > 0 ? -1.1f : 1.1f, -1.8f, 0)));
		Assert.Equal("2", Show("loaded_grenade"));
		// Still 30 right after the drop: the blast is delayed, and the drop point lies below the
		// zombie in its path.
		Assert.Equal(30, z.NowHP);
		Assert.True(WaitFor(() => z.NowHP == 0, 2, 0.05f));

		z = Next("zombie");
		var from = z.transform.position;
		// The mine goes 1.5 units to the side and 1 below, and the 2 s wait gives the pull time to
		// act before the HP checks.
		Do("drag drag_tacticalmine " + Screen(from + new Vector3(from.x > 0 ? -1.5f : 1.5f, -1f, 0)), "wait 2");
		Assert.Equal("1", Show("loaded_tacticalmine"));
		Assert.Equal(30, z.NowHP);
		Assert.True(Mathf.Abs(z.transform.position.x - from.x) > 0.4f, "pulled sideways to the mine");
		Assert.True(WaitFor(() => z.NowHP == 0, 2, 0.05f));
	}

	[Fact]
	public void ANukeLeavesADebuffThatHurtsOverTime() {
		var upgrades = File.ReadAllText(Path.Combine(Resources.RootPath, "Configs", "upgrade.csv"));
		// Changes the 200 in the peltattack row to 1, the blast damage the later assert expects.
		WithResource("Configs/upgrade", upgrades.Replace("nuke,peltattack,ability_peltattack,absolute,upgrade_peltattack,200,", "nuke,peltattack,ability_peltattack,absolute,upgrade_peltattack,1,"));
		StageOneGroup(3, "1,zombie");
		Boot();
		Data.SetWeaponUnlock("nuke");
		PlayStage();
		var z = Next("zombie");
		// A fixed screen point; the test only needs the blast to reach the zombie.
		Do("drag drag_nuke 360 640");
		Assert.True(WaitFor(() => z.NowHP < 30, 4, 0.05f));
		Assert.Equal(29, z.NowHP);                              // the blast: 1 (its upgrade level 1)
		Assert.True(WaitFor(() => z.NowHP == 14, 5, 0.05f));    // then 3 ticks of 5
		Do("wait 2");
		// No change over another 2 s, so the debuff stops after its third tick.
		Assert.Equal(14, z.NowHP);
	}

	[Fact]
	public void TheSupporterDropsItemsWhenShot() {
		// A single bonus entry with prob 1 and a single coin drop row, so the supporter that
		// appears is this one.
		WithResource("Configs/bonus", "bonusname,bonus0\nprob,1\nshowUpT1,2\nshowUpT2,2\nstayTime,5\nspeed,1\ndrop\n,coin,1,5,\n");
		StageOneGroup(20, "1,zombie");
		Boot();
		PlayStage();
		SupporterCtrl s = null;
		// Polled once per 1/60 s so the tap can come in the same frame the supporter is made.
		Assert.True(WaitFor(() => (s = UnityEngine.Object.FindObjectOfType<SupporterCtrl>()) != null, 3, 1 / 60f));
		Assert.DoesNotContain("E:", Do("tap " + At(s), "wait 1"));	// in the frame it is made
		var coin = GameObject.Find("drop_coin");
		Assert.NotNull(coin);
		int coins = Data.GameCoin;
		// The coin is tapped at its own screen point and must add exactly 5 to GameCoin.
		Assert.Contains("Got Coin  +5", Do("tap " + Screen(coin.transform.position), "wait 0.1"));
		Assert.Equal(coins + 5, Data.GameCoin);
	}

	[Fact]
	public void ThePausePageWorksAfterHeavyFireBusiedEverySoundSource() {
		StageOneGroup(20, "1,bearbig");
		Boot();
		Data.SetWeaponUnlock("minigun");
		PlayStage();
		var m = Next("bearbig");
		// One second of minigun fire on the big bear, then pause, all before the resume click is
		// checked.
		Do("click weapon_minigun", "hold " + At(m) + " 1", "click pauseButton");
		Assert.DoesNotContain("E:", Do("click resumeButton"));
		Assert.Null(Show("resumeButton"));
	}

	[Fact]
	public void Job06_AnIdlePlayerLosesTheGateToSpitsBlastsAndBites() {
		StageOneGroup(5, "1,spitter", "1,bomber,bomber,zombie");
		Boot();
		PlayStage();
		var bar = GameObject.Find("gateHP").GetComponent<Slider>();
		var hits = new List<(int damage, bool atWall)>();
		int hp = 100;
		// The gate bar is sampled every 0.02 s until the game ends or 40 s pass.
		for (float t = 0; t < 40 && InGameMgr.Instance.InGame; t += 0.02f) {
			Do("wait 0.02");
			// The slider is read as a percent: a value of 0.92 gives 92, so a drop from 100 is
			// recorded as a hit of 8.
			int now = Mathf.RoundToInt(bar.value * 100);
			if (now < hp)
				hits.Add((hp - now, UnityEngine.Object.FindObjectsOfType<MonsterCtrl>().Any(m => m.HasStatus(MonsterCtrl.Status.Arrive))));
			hp = now;
		}
		Assert.Equal(0, hp);
		Assert.Contains((8, false), hits);                      // a spit from afar
		Assert.Contains(hits, h => h.damage >= 25);             // a bomber's blast
		Assert.Contains(hits, h => h.damage == 5);              // a zombie's bite
		Assert.NotNull(Val(Summary(), "loseTitle"));
	}

	[Fact]
	public void ABomberKnockedBackDuringItsFuseBlowsOnceWhenItComesBack() {
		var monsters = File.ReadAllText(Path.Combine(Resources.RootPath, "Configs", "monster.csv"));
		// Raises the bomber's value after its name from 20 to 60.
		WithResource("Configs/monster", monsters.Replace("\nbomber,20,", "\nbomber,60,"));    // lives through a critical shotgun hit
		StageOneGroup(20, "1,bomber");
		Boot();
		Data.SetWeaponUnlock("shotgun");
		PlayStage();
		// The 1 s wait follows the switch, before the bomber is targeted.
		Do("click weapon_shotgun", "wait 1");
		var b = Next("bomber");
		Assert.True(WaitFor(() => b.HasStatus(MonsterCtrl.Status.Arrive), 10, 0.02f));
		Do("tap " + At(b), "wait 0.05");
		Assert.False(b.HasStatus(MonsterCtrl.Status.Arrive));  // knocked back
		Assert.True(WaitFor(() => b.HasStatus(MonsterCtrl.Status.Arrive), 1, 0.02f));
		Do("wait 2");
		Assert.Equal(0, b.NowHP);
		// Exact float match: 0.75 means exactly one 25-point blast, so a second blast on its
		// return would show as 0.5.
		Assert.Equal(0.75f, GameObject.Find("gateHP").GetComponent<Slider>().value);  // one blast of 25
	}

	[Fact]
	public void Job07_AKillPaysCoinsWithTheDropBonusScoresCountsBigOnesAndDropsAPickup() {
		StageOneGroup(3, "1,zombie", "1,horsebig");
		Boot();
		// Set after Boot and before play, so the kills use a 1.5x coin factor.
		Data.DropCoinBonus = 0.5f;
		PlayStage();
		// Replaced once the game scene has loaded, so every drop is the single coin entry.
		UnityEngine.Object.FindObjectOfType<DropMgr>().dropItems = new List<DropItemConfig> { new DropItemConfig(DropItemType.Coin, 1, 5, "") };
		Kill(Next("zombie"));
		Assert.Equal(15, Data.GameCoin);                        // 10 x 1.5
		Do("wait 1");
		var s = Do("screen");
		Assert.Equal("15", Val(s, "gameCoins"));
		Assert.Equal("100", Val(s, "gameScore"));
		var coin = GameObject.Find("drop_coin");
		Assert.NotNull(coin);
		Assert.Contains("Got Coin  +5", Do("tap " + At(coin.transform)));
		Assert.Equal(20, Data.GameCoin);
		Kill(Next("horsebig"));
		// 20 before the kill plus 40 x 1.5 = 60 gives 80.
		Assert.Equal(80, Data.GameCoin);                        // 40 x 1.5
		Assert.NotNull(Val(Summary(), "winTitle"));
		Assert.Equal(1, Data.GetHistoryRecord(HistoryRecordType.BigHorseKillCount));
	}

	[Fact]
	public void Job17_TheStoryComesBeforeStageOneThenTheRulePagesAndStageSixTeachesTheGrenade() {
		Boot();
		// One second in, the story shows and the scene is still the front page; the game scene
		// follows within 15 s.
		Do("click stage01", "click playButton", "wait 1");
		Assert.Equal("The monsters are coming for our town.", Show("storyText"));
		Assert.Equal("frontpage", Scene);
		Assert.True(WaitFor(() => Scene == "game", 15, 0.5f));
		Assert.Equal("Pistol: tap to shoot. Unlimited ammo.", Show("ruleDirection"));
		Do("click ruleNext");
		Assert.Equal("Tap the monsters to shoot them. Don't let them break the gate!", Show("rule_01"));
		Assert.False(InGameMgr.Instance.InGame);
		Do("click ruleClose", "wait 0.5");
		Assert.True(InGameMgr.Instance.InGame);

		// Slot 5 unlocks stage06 while still in game; going back to the title builds the front
		// page with it.
		Data.SetStageHistory(PlayMode.Normal, 5, 0, 0, false);
		Do("click pauseButton", "click pauseBackTitle");
		Assert.True(WaitFor(() => Scene == "frontpage", 5));
		Do("wait 0.5", "click stage06", "click playButton");
		Assert.True(WaitFor(() => Scene == "game", 10));
		Do("wait 0.5");
		Assert.StartsWith("Unlock the", Show("tutorialText1"));
		Do("click tutorial1");
		Assert.True(Data.IsWeaponUnlock("grenade"));
		Assert.StartsWith("Buy ammo", Show("tutorialText2"));
		Do("click tutorial2");
		Assert.StartsWith("Drag the", Show("tutorialText3"));
		Assert.False(InGameMgr.Instance.InGame);
		Do("click tutorial3", "wait 0.5");
		Assert.True(InGameMgr.Instance.InGame);
		Assert.NotNull(GameObject.Find("drag_grenade"));
		// More than the 3 shown at the start of the other grenade test, so the tutorial adds ammo.
		Assert.True(WeaponMgr.Instance.allWeapons["grenade"].loadedBullet > 3);
	}

	[Fact]
	public void Job18_HoldingOnTheStoryEndComicSpeedsItUpInSteps() {
		StageOneGroup(1, "1,zombie");
		// Read from the copy StageOneGroup just made; stage 30's row now names w01 instead of w06,
		// and the test expects one kill to end it.
		var stages = File.ReadAllText(Path.Combine(Resources.RootPath, "Configs", "stage_normal.csv")).Replace("\n30,w06,", "\n30,w01,");
		WithResource("Configs/stage_normal", stages);
		Boot();
		Unlock(30);
		PlayStage("stage30");
		Kill(Next("zombie"));
		Assert.True(WaitFor(() => Show("comicText") != null, 6));
		// 5 s of comic: 0.5 s at 1x, 1 s at 2x, then 4x, is over in under 2.5 s of holding; at 1x or 2x it is not
		Do("hold 360 640 2.5");
		// Gone after 2.5 s of holding: 0.5 + 1 + 2.5 / 4 = 2.125 s with the 4x step, while 1x then
		// 2x alone would need 0.5 + 4.5 / 2 = 2.75 s.
		Assert.Null(Show("comicText"));
		Assert.NotNull(Val(Summary(), "winTitle"));
	}

	[Fact]
	public void StarsAndTheCoinBonusAtGameEndFollowScoreAndCriticalRate() {
		StageOneGroup(4, "3,zombie");                           // kills over 3 s apart: no slaughter
		Boot();
		PlayStage();
		Kill(Next("zombie"), 0.35f);                            // critical kills: 2 hits of 20 each
		Kill(Next("zombie"), 0.35f);
		Kill(Next("zombie"));                                   // 3 body hits of 10
		var end = Summary();
		// score 3 x 100 + 2 x 50 = 400 >= star 3 at 300 + 0.6 x 150; 4 of 7 hits critical
		Assert.Equal(3, Data.GetStageHistory(PlayMode.Normal, 0).star);
		Assert.Equal(400, Data.GetStageHistory(PlayMode.Normal, 0).score);
		Assert.Equal("2/3", Val(end, "criticalKills"));
		// 4 of 7 hits is 57.14%, shown to one decimal.
		Assert.Equal("57.1%", Val(end, "criticalRate"));
		Assert.Equal("+130%", Val(end, "coinBonusByStar"));
		// 0.5 x 57.1 = 28.6, shown rounded to 29.
		Assert.Equal("+29%", Val(end, "coinBonusByCritical"));
		Assert.Equal("50!", Val(end, "coinBonus"));             // 30 x (1 + 0.3 + 0.5 x 0.571) = 47.6, up to ten
		Assert.True(WaitFor(() => Show("rewardTokenText") != null, 5));
		// Tokens shown match the three stars.
		Assert.Equal("x 3", Show("rewardTokenText"));
	}

	[Fact]
	public void AchievementsRankUpAtGameEndAndPayCoinsTokensOrABonus() {
		StageOneGroup(1, "1,zombie");
		Boot();
		// One kill takes the count from 49 to 50.
		Data.SetHistoryRecord(HistoryRecordType.MonsterKillCount, 49);
		Data.SetAchieveLv(AchievementType.KillingMachine, 1);
		Data.SetHistoryRecord(HistoryRecordType.CriticalKillCount, 2);
		// 999 is one short of a thousand, so BigSpender stays at rank 0.
		Data.SetHistoryRecord(HistoryRecordType.CoinSpend, 999);   // BigSpender counts thousands
		PlayStage();
		Kill(Next("zombie"), 0.35f);
		Assert.Equal(10, Data.GameCoin);
		var end = Summary();
		int bonus = int.Parse(Val(end, "coinBonus").TrimEnd('!'));
		Assert.Equal(10 + bonus + 100 + 50 + 200, Data.GameCoin);  // StarsCollector I, Veteran I, KillingMachine II
		Assert.Equal(3 + 1, Data.GameToken);                       // three stars, KillingMachine II
		Assert.Equal(0.05f, Data.DropCoinBonus, 3);                // Terminator I
		Assert.Equal(2, Data.GetAchieveLv(AchievementType.KillingMachine));
		Assert.Equal(1, Data.GetAchieveLv(AchievementType.Terminator));
		Assert.Equal(0, Data.GetAchieveLv(AchievementType.BigSpender));

		Assert.True(WaitFor(() => Show("rewardTokenText") != null, 5));
		Do("click tokenRewardOk");
		var dialogs = new List<string>();
		// Each pass records the dialog on screen as rank, coin, token and special text, then
		// presses OK, until no achieveRank remains; the expected order is the order the dialogs
		// appear.
		for (string s; Val(s = Do("screen"), "achieveRank") != null; Do("click achieveRewardOk"))
			dialogs.Add(Val(s, "achieveRank") + " " + (Val(s, "achieveCoin") ?? "") + " " + (Val(s, "achieveToken") ?? "") + (Val(s, "achieveSpecial") ?? ""));
		Assert.Equal(new[] { "1 100 ", "1 50 ", "1  Coin drop +5%", "2 200 1" }, dialogs);
	}

	[Fact]
	public void TheSecondPopGroupOfALateWaveFollowsTheFirstByItsDelay() {
		WithResource("Configs/stage_zombie", "wave,script,bonus,bonuscoin\n1,z07,bonus0,0.1\n");
		Boot();
		// Twenty seconds on the front page before the challenge starts.
		Do("wait 20", "click challengeButton");                   // late in the play time
		Assert.True(WaitFor(() => Scene == "game", 10));
		Do("click ruleNext");
		Assert.True(WaitFor(() => InGameMgr.Instance.InGame, 2, 0.02f));
		// z07: pg_c07a from 1.5 s, pg_c07b 1-2 s later, its bear in its second section 1-1.5 s after that
		Do("wait 5.6");
		Assert.Contains(Monsters(), m => m.monsterName == "bearbig");
	}

	[Fact]
	public void QuickKillsMakeASlaughterThatAddsEachKillsMassScore() {
		StageOneGroup(1.5f, "3,zombie");
		Boot();
		PlayStage();
		// A magazine of 8 covers only two zombies at 3 body shots each, leaving 2 rounds.
		Kill(Next("zombie"));
		Kill(Next("zombie"));
		// The reload lets the third kill come in time; reloading between kills keeps Kill from
		// tapping during a reload.
		Do("click reloadButton");
		Kill(Next("zombie"));
		Assert.Equal("3", Show("slaughterCount"));
		Do("wait 1.2");
		var s = Do("screen");
		Assert.Equal("+60", Val(s, "slaughterPlus"));
		// 3 x 20 = 60 shown as slaughterPlus, added to 300.
		Assert.Equal("360", Val(s, "gameScore"));               // 3 x 100, and 20 a kill in the slaughter
	}
}
