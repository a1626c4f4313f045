/*
 * Checks WeaponData's ammunition rules one weapon at a time. AddBullet fills the stock or the
 * magazine, Reload moves rounds from stock to magazine, ConsumeBullet waits on the firing period
 * and on Lock, and Data saves and restores stocks. Every test gets its weapons through Weapon,
 * which loads the global config before any WeaponData reads it.
 */
using System.Collections.Generic;
using Brivavan;
using UnityEngine;
using Xunit;

public class AmmoTests : Play {
	static WeaponData Weapon(string name) {
		GlobalConfig.Instance.Initial();
		var w = new WeaponData(GlobalConfig.Instance.GetWeapon(name));
		return w;
	}

	[Fact]
	public void ThePistolNeverRunsOut() {
		// The pistol keeps nothing in stock: after 50 are added and a reload is done, the magazine
		// is full and remainBullet is 0. An empty pistol magazine still doesn't count as empty.
		var p = Weapon("pistol");
		p.AddBullet(50);
		p.Reload();
		Assert.Equal(p.cfg.LoadedMax, p.loadedBullet);
		Assert.Equal(0, p.remainBullet);
		p.loadedBullet = 0;
		Assert.False(p.IsEmptyBullet());
	}

	[Fact]
	public void ReloadTakesFromTheCarryAndTheCarryHasALimit() {
		var s = Weapon("shotgun");
		// Without the second argument the stock is capped at CarryMax. Passing true (next call)
		// adds past the cap, so 5 more gives CarryMax + 5.
		s.AddBullet(s.cfg.CarryMax + 10);
		Assert.Equal(s.cfg.CarryMax, s.remainBullet);
		s.AddBullet(5, true);
		Assert.Equal(s.cfg.CarryMax + 5, s.remainBullet);
		s.loadedBullet = 1;
		s.Reload();
		Assert.Equal(s.cfg.LoadedMax, s.loadedBullet);
		// With 1 round left in the magazine, the reload takes only LoadedMax − 1 from stock.
		Assert.Equal(s.cfg.CarryMax + 5 - (s.cfg.LoadedMax - 1), s.remainBullet);
		s.remainBullet = 2;
		s.loadedBullet = 0;
		// With only 2 rounds in stock, the magazine gets those 2 rather than staying empty.
		s.Reload();
		Assert.Equal(2, s.loadedBullet);
		s.loadedBullet = s.remainBullet = 0;
		// Unlike the pistol, the shotgun counts as empty once both magazine and stock are 0.
		Assert.True(s.IsEmptyBullet());
	}

	[Fact]
	public void ExplosivesAreLoadedDirectly() {
		var g = Weapon("grenade");
		// For the grenade, AddBullet puts rounds straight into the magazine. Each ConsumeBullet
		// takes one until none is left.
		g.AddBullet(2);
		Assert.Equal(2, g.loadedBullet);
		Assert.True(g.ConsumeBullet());
		Assert.True(g.ConsumeBullet());
		Assert.False(g.ConsumeBullet());
	}

	[Fact]
	public void AShotWaitsForItsPeriodAndALockedGunDoesNotFire() {
		var p = Weapon("pistol");
		p.Reload();
		Assert.True(p.ConsumeBullet());
		// A second shot straight away fails because PeriodTime hasn't passed. Running the engine
		// loop just past it allows the next shot, but not once Lock is set.
		Assert.False(p.ConsumeBullet());
		EngineLoop.Run(p.cfg.PeriodTime + 0.05f);
		Assert.True(p.ConsumeBullet());
		p.Lock = true;
		EngineLoop.Run(p.cfg.PeriodTime + 0.05f);
		Assert.False(p.ConsumeBullet());
	}

	[Fact]
	public void SavedAmmoSkipsThePistolAndStartsFromInitBullet() {
		// Data.Load reads the save first, and LoadBullet gives the shotgun its InitBullet as
		// stock. After saving 3 loaded and 4 in stock, a load restores 7. The pistol's 9 is left
		// as it was because the pistol is skipped.
		Data.Load();
		var weapons = new Dictionary<string, WeaponData> { { "pistol", Weapon("pistol") }, { "shotgun", Weapon("shotgun") } };
		Data.LoadBullet(weapons);
		Assert.Equal(weapons["shotgun"].cfg.InitBullet, weapons["shotgun"].remainBullet);
		weapons["shotgun"].loadedBullet = 3;
		weapons["shotgun"].remainBullet = 4;
		Data.SaveBullet(weapons);
		weapons["shotgun"].remainBullet = 0;
		weapons["pistol"].remainBullet = 9;
		Data.LoadBullet(weapons);
		Assert.Equal(7, weapons["shotgun"].remainBullet);
		Assert.Equal(0, weapons["shotgun"].loadedBullet);      // the saved 7 are the whole stock
		Assert.Equal(9, weapons["pistol"].remainBullet);
	}
}
