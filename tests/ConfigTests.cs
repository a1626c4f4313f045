/*
 * Checks how GlobalConfig reads its comma-separated tables. The first test loads the tables as
 * they are and checks that the names they share with each other exist. The others give a small
 * table under a Configs path through WithResource, call Initial, and read back what the parser
 * made of rows, columns, blanks and ';'-separated cells.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

public class ConfigTests : Play {
	static GlobalConfig Cfg { get { return GlobalConfig.Instance; } }

	[Fact]
	public void ShippedConfigsLoadAndEveryNameTheyShareExists() {
		Assert.True(Cfg.Initial());
		foreach (var w in new[] { "pistol", "shotgun", "machinegun", "minigun", "grenade", "nuke", "tacticalmine" }) {
			var wc = Cfg.GetWeapon(w);
			// Each ability in a weapon's ';'-separated Ability list needs an upgrade keyed by the
			// weapon name followed by that ability. The gate's upgrade key repeats gatehp as both
			// target and ability.
			foreach (var ab in wc.Ability.Split(';'))
				Assert.NotNull(Cfg.GetUpgrade(w + ab));
		}
		Assert.NotNull(Cfg.GetUpgrade("gatehpgatehp"));
		// Every AchievementType except None must have a config, and None must have none.
		foreach (AchievementType t in Enum.GetValues(typeof(AchievementType)))
			Assert.Equal(t != AchievementType.None, Cfg.GetAchieve(t) != null);
		// Each normal stage must hold exactly one wave whose bonus exists. The zombie stage must
		// hold several waves, one bonus-coin entry per wave, and only monsters the monster table
		// knows.
		for (int n = 0; n < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount; n++) {
			var stage = new StageConfig("stage_normal", n);
			Assert.Single(stage.WaveCfgList);
			Assert.NotNull(Cfg.GetBonus(stage.GetBonusCfg(0)));
		}
		var zombie = new StageConfig("stage_zombie");
		Assert.True(zombie.WaveCfgList.Count > 1);
		Assert.Equal(zombie.WaveCfgList.Count, zombie.BonusCoinCfg.Count);
		foreach (var wave in zombie.WaveCfgList)
			foreach (var pg in wave.PopGroups)
				foreach (var section in Cfg.GetPopGroup(pg).Sections)
					Assert.All(section, m => Assert.NotNull(Cfg.GetMonster(m)));
	}

	[Fact]
	public void WaveTableIsReadByColumnAndPopGroupSubRowsAddToSections() {
		// The wave table is read by column: a row's first cell names the field, and columns a and
		// b are the waves. Rows after popgroup with a blank first cell list groups per column, so
		// b gets g1 then g2 while a gets only g1. A wavewarning of 0 or 1 reads as false or true.
		WithResource("Configs/wave", "wave,a,b\nfrequencymin,1,2\nfrequencymax,3,4\naccelerateval,0,0.5\npopmin,0.5,1\n" +
			"wavedelay,1,2\nwaveenddelay,1,1\nwavewarning,0,1\npopgroup\n,g1,g1\n,,g2\n");
		// In popgroup, each groupname row begins a group and rows after tick give a count and
		// monsters. As asserted below, 3,zombie puts zombie in sections 0 to 2, and 2;2,bomber
		// puts bomber in sections 1 and 2. A popmin row inside a block sets that group's PopMin.
		WithResource("Configs/popgroup", "groupname,g1\ntick\n3,zombie\n2;2,bomber\ngroupname,g2\npopmin,2\ntick\n1,spitter,zombie\n");
		Assert.True(Cfg.Initial());
		var b = Cfg.GetWave("b");
		Assert.Equal(new[] { "g1", "g2" }, b.PopGroups);
		Assert.Equal(2f, b.FrequencyMin);
		Assert.True(b.WaveWarning);
		Assert.False(Cfg.GetWave("a").WaveWarning);
		var g1 = Cfg.GetPopGroup("g1").Sections;
		Assert.Equal(new[] { "zombie" }, g1[0]);
		Assert.Equal(new[] { "zombie", "bomber" }, g1[1]);
		Assert.Equal(new[] { "zombie", "bomber" }, g1[2]);
		Assert.Equal(2f, Cfg.GetPopGroup("g2").PopMin);
	}

	[Fact]
	public void UpgradeLevelsStopAtTheFirstBlankAndCostsSplitCoinAndToken() {
		// Levels are read from lv1 onward until the first blank value, so lv3 is dropped even
		// though its cost 99;9 is filled in. A cost such as 30;2 splits into 30 coins and 2
		// tokens.
		WithResource("Configs/upgrade", "target,ability,abilitytext,displaytype,description,lv1,lv1cost,lv2,lv2cost,lv3,lv3cost\n" +
			"gatehp,gatehp,t,absolute,d,100,0;0,150,30;2,,99;9\n");
		Assert.True(Cfg.Initial());
		var up = Cfg.GetUpgrade("gatehpgatehp").AbilityWithCostList;
		Assert.Equal(2, up.Count);
		Assert.Equal(150f, up[1].val);
		Assert.Equal(30, up[1].coin);
		Assert.Equal(2, up[1].token);
	}

	[Fact]
	public void AchievementBlocksAndBonusDropsAreParsed() {
		// Rows after level give an achievement's levels, with the second cell as the condition
		// (10, 20). A blank reward cell reads as Normal, and dropcoin reads as DropCoin. With only
		// this block, Veteran has no config. In the bonus table, each drop row gives an item type
		// and, in its last cell, a name such as grenade.
		WithResource("Configs/achievement", "title,t1,Big Spender\ndescription,d1\nlevel\n1,10,5,0,,0\n2,20,0,1,dropcoin,0.1\n");
		WithResource("Configs/bonus", "bonusname,b\nprob,0.5\nstayTime,4\ndrop\n,coin,0.8,5,\n,bullet,0.3,2,grenade\n");
		Assert.True(Cfg.Initial());
		var a = Cfg.GetAchieve(AchievementType.BigSpender);
		Assert.Equal(new[] { 10, 20 }, a.LevelCfg.Select(l => l.ConditionVal));
		Assert.Equal(RewardType.Normal, a.LevelCfg[0].AchieveRewardType);
		Assert.Equal(RewardType.DropCoin, a.LevelCfg[1].AchieveRewardType);
		Assert.Null(Cfg.GetAchieve(AchievementType.Veteran));
		var bonus = Cfg.GetBonus("b");
		Assert.Equal(0.5f, bonus.prob);
		Assert.Equal(4f, bonus.stayTime);
		Assert.Equal(DropItemType.Bullet, bonus.dropItems[1].type);
		Assert.Equal("grenade", bonus.dropItems[1].name);
	}

	[Fact]
	public void AMissingOrMalformedTableFailsTheLoad() {
		// A weapon table that lacks its other columns makes Initial return false, and afterwards
		// even wave w01 is not found.
		WithResource("Configs/weapon", "name,type\npistol,shot\n");
		Assert.False(Cfg.Initial());
		Assert.Null(Cfg.GetWave("w01"));
	}

	[Fact]
	public void SoundVolumesReadTheSameUnderACommaDecimalLocale() {
		WithResource("Configs/sound", "click,0.5\n");
		// de-DE writes decimals with a comma, yet 0.5 must still be read as one half. The old
		// culture is restored in finally so that later tests run under it. The single sound row
		// gives the only AudioBalance entry.
		var was = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			Assert.True(Cfg.Initial());
		} finally {
			CultureInfo.CurrentCulture = was;
		}
		Assert.Equal(0.5f, Cfg.AudioBalance.Single().Volume);
	}
}
