/* Clickable objects of the game scene (click NAME; drag NAME X Y; tap/hold X Y on the field):
   ruleNext (first game's directions page), ruleClose      rule pages; Escape closes them too
   tutorial1 .. tutorial3                                  tutorial pages (stage 6 while the grenade is locked)
   weapon_pistol, weapon_shotgun, weapon_machinegun, weapon_minigun   equip a gun (unlocked ones)
   reloadButton                                            reload the equipped gun
   drag_grenade, drag_nuke, drag_tacticalmine              drag NAME X Y throws it at that screen point
   tap X Y                                                 shoot (pistol, shotgun) or pick up a dropped item (drop_coin, ...)
   hold X Y SECONDS                                        fire the machinegun or minigun
   pauseButton (or key Escape), resumeButton, pauseRetry, pauseBackTitle   pause page
   pauseShop, pauseCoinShop, pauseUpgrade                  shop pages; inside: the front page's shop names, shopClose, dialogOk
   soundToggle, musicToggle, English, Chinese, Japanese, On, Off (auto-buy ammo), leaderboardButton, socialAchievementButton   pause page settings
   retryButton, nextButton, backButton, summarySkip        summary page
   tokenRewardOk, achieveRewardOk                          reward dialogs on the summary page
   reward_WEAPON, watchVideo, noVideo                      video-reward offer (only when an ad is available)
   comic                                                   story end after its last stage (hold on it to fast forward)
   debugAddCoin, debugAddToken, debugUnlockAll, debugZombieBonus, debugNextWave   test build only
   The field: 100 screen pixels a world unit, screen (360, 640) is world (0, 0); monsters come in at y 6 (screen 1240) and stop
   at the wall, y -3.5 (screen 290); the pelt weapons lie at screen (180, 70), (360, 70) and (540, 70).
*/
using System;
using System.Collections.Generic;
using System.Reflection;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;
using static Prefabs;

/// <summary>
/// Builds the game scene in code: the world-space field, the HUD, pause, rule, tutorial, summary
/// and comic pages, and runtime prefabs. It then cross-wires the managers (InGameMgr, MonsterMgr,
/// WeaponMgr, DropMgr) by member name and event listeners.
/// </summary>
public static class GameScene {
	/// <summary>
	/// Physics layer indices: monsters and enemy projectiles (8), drag handles for thrown weapons
	/// (9), the hold area (10) and pickable drops (11). Masks below combine them, for example
	/// Mask(Mon, Press) covers layers 8 and 9.
	/// </summary>
	const int Mon = 8, Press = 9, Field = 10, Item = 11;
	/// <summary>
	/// Kept static because B and Summary read it. It must be assigned before the first B call,
	/// since every button gets igm.BtnClick.
	/// </summary>
	static InGameMgr igm;
	/// <summary>
	/// Every top-level object and prefab made by Root, Pre or Build, so the final Ser pass reaches
	/// them all. It is cleared at the start of each Build so a rebuild does not revisit old
	/// objects.
	/// </summary>
	static readonly List<GameObject> roots = new List<GameObject>();

	public static void Build() {
		roots.Clear();
		var cam = Go("Main Camera", null, typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		cam.GetComponent<Camera>().orthographicSize = 6.4f;
		Go("EventSystem", null, typeof(EventSystem));
		var lang = LangMgr();
		var mm = Root<MonsterMgr>("MonsterMgr");
		var wm = Root<WeaponMgr>("WeaponMgr");
		igm = Root<InGameMgr>("InGameMgr");
		var drop = Root<DropMgr>("DropMgr");
		var field = Go("Field").transform;
		var uiGo = Panel("UI", null);
		var ui = uiGo.transform;
		roots.AddRange(new[] { field.gameObject, uiGo });

		// 7.2 by 12.8 units equals the 720 by 1280 screen at 100 pixels a unit. It stays on layer
		// 0 and is used as the valid-field bounds for weapons and presses.
		var valid = Box(W("validField", field, 0, 0), 0, 7.2f, 12.8f);
		// The hold area, 10 units tall centred at y 1.5, spans y -3.5 (the wall) to 6.5 (just past
		// the spawn line at 6). It is moved to z 10, further from the camera than the rest of the
		// field.
		Box(W("holdField", field, 0, 1.5f), Field, 7.2f, 10f).transform.position += 10 * Vector3.forward;
		var wall = W("wall", field, 0, -3.5f);
		var gate = W("gate", field, 0, -4.4f, typeof(SpriteRenderer), typeof(ShakeBehaviour));
		gate.GetComponent<ShakeBehaviour>().shakeIntensity = 0.1f;
		var spawns = new List<SpawnPoint>();
		// Three spawn points at x -2.2, 0 and 2.2 on y 6. Their probabilities 0.34 + 0.33 + 0.33
		// sum to 1.
		for (int i = 0; i < 3; i++)
			spawns.Add(Spawn("spawn" + (i + 1), field, -2.2f + 2.2f * i, 6f, i == 0 ? 0.34f : 0.33f, 0.8f, 1));
		// The special spawn is centred with a wider 3-unit x spread, and 3 divisions instead of 1.
		var special = Spawn("spawnSpecial", field, 0, 6f, 1f, 3f, 3);
		var nukePos = W("nukePosition", field, 0, 1.5f);
		var shotPoint = W("shotPoint", field, 0, 0, typeof(Animator)).GetComponent<Animator>();
		var grab = W("grab", field, 0, 0, typeof(GrabBehaviour)).GetComponent<GrabBehaviour>();
		Set(grab, "targetLayer", Mask(Item));
		Set(grab, "rangeObj", Go("grabRange", grab.transform).transform);
		// The 0.6 grab radius matches the grabRadius given to DropMgr below.
		Set(grab, "radius", 0.6f);

		var gateHP = UI("gateHP", ui, 360, 1240, 400, 30, typeof(Slider), typeof(Animator));
		var coins = Runner("gameCoins", ui, 100, 1240);
		var score = Runner("gameScore", ui, 620, 1240);
		var wave = Label("wave", UI("wavePanel", ui).transform, "", 360, 1190);
		var stage = Label("stage", UI("stagePanel", ui).transform, "", 360, 1190);
		var hurt = Hidden(UI("hurtEffect", ui, 360, 640, 720, 1280, typeof(Animator)));
		var hurtAni = hurt.GetComponent<Animator>();
		// The hurt overlay hides itself 0.3 s after its clip starts.
		hurtAni.AddClip("gethurt", 0.3f, () => hurt.SetActive(false));
		var sl = UI("slaughter", ui, 360, 900, 300, 100, typeof(SlaughterUICtrl)).GetComponent<SlaughterUICtrl>();
		var slTitle = Hidden(LangText("slaughterTitle", sl.transform, "slaughter", 360, 920).gameObject).AddComponent<Animator>();
		var slCount = Runner("slaughterCount", sl.transform, 360, 880);
		var slPlus = Hidden(Label("slaughterPlus", sl.transform, "", 360, 840).gameObject).AddComponent<Animator>();
		// The title clip runs 1 s, then shows the plus-score. The plus-score clip runs 0.8 s, then
		// hides it.
		slTitle.AddClip("slaughtertitle", 1f, sl.ShowPlusScore);
		slPlus.AddClip("moveup", 0.8f, sl.HidePlusScore);
		Fields(sl, "titleAnim", slTitle, "numberAnim", Hidden(slCount.gameObject).AddComponent<Animator>(), "numberUI", slCount,
			"plusScoreAnim", slPlus, "plusScoreUI", slPlus.GetComponent<Text>());
		var waveClear = Hidden(UI("waveClear", ui, 360, 700, 720, 100, typeof(Animator))).GetComponent<Animator>();
		LangText("waveClearText", waveClear.transform, "waveClear", 360, 700);
		// After the 1.5 s banner slide, MonsterMgr is called back to continue from the cleared
		// wave.
		waveClear.AddClip("slide", 1.5f, mm.OnWaveClearEnd);
		// Shown for 2 s, then hidden again by AutoHide.
		var rush = AutoHide(Panel("rushWarning", ui, false, 360, 800, 720, 100), "warning", 2f);
		LangText("rushWarningText", rush.transform, "rushWarning", 360, 800);
		var block = Panel("gameFieldBlock", ui);
		// Index 5, the debugWave label, is read later as MonsterMgr's debugWaveText, so this order
		// must be kept.
		var tests = new List<GameObject> {
			B("debugAddCoin", ui, 100, 40, () => igm.DebugKeyAddCoin(1000), null, "+1000 coins").gameObject,
			B("debugAddToken", ui, 250, 40, () => igm.DebugKeyAddToken(10), null, "+10 tokens").gameObject,
			B("debugUnlockAll", ui, 400, 40, igm.DebugKeyUnlockAll, null, "unlock all").gameObject,
			B("debugZombieBonus", ui, 550, 40, igm.DebugKeyCalcZombieBonus, null, "coin table").gameObject,
			B("debugNextWave", ui, 650, 100, mm.DebugToNext, null, "next wave").gameObject,
			Label("debugWave", ui, "", 40, 1190, 60).gameObject
		};

		var bar = UI("weaponPanel", ui, 360, 60, 720, 120);
		var equipGroup = UI("equipMarks", bar.transform).AddComponent<ObjectSwitchGroup>();
		var list = new List<WeaponUI>();
		var drags = new List<GameObject>();
		var marks = new List<Transform>();
		// The first four Weapons entries become bar buttons. The rest become draggable handles on
		// the field, at x -1.8, 0 and 1.8 for i 4 to 6 and y -5.7. That is screen (180, 70), (360,
		// 70) and (540, 70) with (360, 640) as world origin.
		for (int i = 0; i < Weapons.Length; i++) {
			// w is fresh each iteration, so every lambda below captures its own weapon name.
			string w = Weapons[i];
			GameObject root;
			if (i < 4) {
				root = B("weapon_" + w, bar.transform, 60 + 100 * i, 60, () => wm.SwitchEquipWeapon(w), "weapon_" + w).gameObject;
			} else {
				root = W("drag_" + w, field, -1.8f + 1.8f * (i - 4), -5.7f, typeof(PanGesture), typeof(ReleaseGesture), typeof(PressReceiver));
				// The handle's 1.2-unit collider goes on the Press layer and is moved one unit
				// toward the camera.
				Box(root, Press, 1.2f, 1.2f).transform.position += Vector3.back;
				// drags and marks are read later by index as grenade, nuke and tacticalmine, which
				// assumes Weapons[4..6] come in that order.
				drags.Add(root);
				marks.Add(Hidden(W("mark_" + w, field, 0, 0, typeof(SpriteRenderer))).transform);
			}
			var t = root.transform;
			var cd = UI("cd_" + w, t, 0, 0, 80, 80, typeof(Image), typeof(CoolDownEffect)).GetComponent<CoolDownEffect>();
			Set(cd, "image", cd.GetComponent<Image>());
			// Ser runs before AddListener so that a still-null onEnd is given an instance to
			// attach to. When the cool-down effect ends, WeaponMgr finishes the reload for this
			// weapon.
			Ser(cd.gameObject);
			cd.onEnd.AddListener(() => wm.ReloadWeaponEnd(w));
			var effect = AutoHide(UI("autoBuyEffect_" + w, t), "show", 1f);
			var wui = new WeaponUI {
				weaponUIRoot = root, name = w, weaponIcon = Spr("weapon_" + w), coolDown = cd,
				loadedBullet = Label("loaded_" + w, t), remainBulletRatio = new List<Image> { Img("remain_" + w, t) },
				bulletTexture = new Texture2D(20, 40) { name = "bullet_" + w }, visualBulletMapping = 1,
				autoBuyEffectText = Label("autoBuy_" + w, effect.transform)
			};
			// Only the four guns get an "equipped" switch, off at start. All four go into
			// equipGroup, which WeaponMgr receives as weaponObjGroup.
			if (i < 4) {
				wui.weaponObj = root.AddComponent<ObjectSwitch>();
				wui.weaponObj.obj1 = Img("equipped_" + w, t).gameObject;
				Set(wui.weaponObj, "isOn", false);
				equipGroup.members.Add(wui.weaponObj);
			}
			list.Add(wui);
		}
		B("reloadButton", bar.transform, 480, 60, () => wm.ReloadEquipWeapon(""), null, "Reload");
		var notify = UI("ammoNotify", bar.transform, 360, 160, 300, 40, typeof(AmmoNotifyUICtrl)).GetComponent<AmmoNotifyUICtrl>();
		// Each notice is an Animator whose zero-length trigger clip shows its text and whose
		// "cleannotify" clip hides it.
		Fields(notify, "noAmmoAni", Notify(notify.transform, "noAmmo", "noammo"), "reloadAni", Notify(notify.transform, "reloading", "ammoreload"), "noAmmoSound", "error");

		var shop = Shop(ui, out var shopPanel, out var shopEsc);
		var pauseBtn = B("pauseButton", ui, 660, 1180, igm.OnPauseButtonClick, null, "II");
		var pause = Panel("pausePage", ui, false);
		var pauseEsc = pause.AddComponent<EscapeBehaviour>();
		var area = UI("pauseArea", pause.transform, 360, 640, 720, 1100).transform;
		// Fills igm's null events first, so onPauseButtonClick exists for the listener on the next
		// line.
		Ser(igm.gameObject);
		// The pause button only raises igm's event. This listener opens the page, takes Escape
		// focus and pauses. Escape or Resume then goes through pauseEsc and resumes.
		igm.onPauseButtonClick.AddListener(() => { pause.SetActive(true); pauseEsc.Focus(); igm.PauseOrResume(true); });
		pauseEsc.onEscape.AddListener(() => igm.PauseOrResume(false));
		B("resumeButton", area, 360, 900, pauseEsc.OnEscape, "resume");
		B("pauseRetry", area, 360, 800, igm.RetryGame, "retry");
		B("pauseBackTitle", area, 360, 700, igm.BackTitle, "home");
		B("pauseShop", area, 160, 600, () => OpenShop(shopPanel, shopEsc, "ammoTab"), "shop");
		B("pauseCoinShop", area, 360, 600, () => OpenShop(shopPanel, shopEsc, "coinTab"), "shopCoins");
		B("pauseUpgrade", area, 560, 600, () => OpenShop(shopPanel, shopEsc, "upgradeTab"), "upgrade");
		var sound = Switch("soundToggle", area, 160, 480);
		var music = Switch("musicToggle", area, 360, 480);
		// Each menu option passes its own ObjectSwitch to the handler, at x 300, 440 and 580.
		var langMenu = Menu(area, 380, igm.OnClickSwitchLang, "English", "Chinese", "Japanese");
		var autoBuy = Menu(area, 280, igm.OnClickSwitchAutoBuyAmmo, "On", "Off");
		LangText("autoBuyLabel", area, "autoBuyAmmo", 100, 280, 160);
		var social = UI("social", area, 360, 180).AddComponent<ObjectSwitch>();
		social.obj1 = Label("socialOn", social.transform, "signed in", 360, 180).gameObject;
		social.obj2 = Label("socialOff", social.transform, "not signed in", 360, 180).gameObject;
		B("leaderboardButton", area, 200, 120, igm.ShowSocialLeaderboard, "leaderboard");
		B("socialAchievementButton", area, 520, 120, igm.ShowSocialAchievement, "achievements");
		var version = Label("version", area, "", 600, 60);

		var rule = RulePage(ui, out var ruleBlock);
		// Closing a rule page with Escape or ruleClose reports to InGameMgr through
		// RulePageByStageEnd.
		var ruleEsc = rule.GetComponent<EscapeBehaviour>();
		ruleEsc.onEscape.AddListener(igm.RulePageByStageEnd);
		// The direction switch pairs the first-game text, with a ruleNext button inside it,
		// against the existing ruleClose button as obj2, which starts hidden.
		var dir = UI("direction", rule.transform, 360, 700, 600, 600).AddComponent<ObjectSwitch>();
		dir.obj1 = LangText("ruleDirection", dir.transform, "rule_pistol", 360, 700).gameObject;
		B("ruleNext", dir.obj1.transform, 360, 300, () => { rule.gameObject.SetActive(false); igm.RulePageEnd(); }, "next");
		dir.obj2 = Hidden(rule.transform.Find("ruleClose").gameObject);
		rule.members.Add(dir);
		Set(rule, "activeObject", dir);
		// s.ToString("d2") gives "01" to "05". Each stage rule page is a switch that starts off
		// with hidden text keyed rule_01 and so on.
		for (int s = 1; s <= 5; s++) {
			var m = UI(s.ToString("d2"), rule.transform, 360, 700, 600, 600).AddComponent<ObjectSwitch>();
			Set(m, "isOn", false);
			m.obj1 = Hidden(LangText("rule_" + s.ToString("d2"), m.transform, "rule_" + s.ToString("d2"), 360, 700).gameObject);
			rule.members.Add(m);
		}

		var tut = Hidden(Panel("tutorial", ui)).AddComponent<TutorialCtrl>();
		// Get returns the shop's ammoContentRoot as object. The cast throws if it is not a
		// GameObject.
		Set(tut, "shopAmmoItemRoot", ((GameObject)Get(shop, "ammoContentRoot")).transform);
		// One flow, keyed "06" with grenade as its condition weapon. Its three pages cover
		// unlocking, buying ammo and dragging, and each text gets the "weapon_grenade" parameter.
		var flow = new TutorialCtrl.TutorialFlow { key = "06", conditionWeapon = "grenade" };
		string[] tutKeys = { "tutorial_unlock", "tutorial_buyAmmo", "tutorial_drag" };
		for (int i = 0; i < 3; i++) {
			var page = Panel("tutorial" + (i + 1), tut.transform, false);
			var p = page.AddComponent<TutorialPageCtrl>();
			var text = LangText("tutorialText" + (i + 1), page.transform, tutKeys[i], 360, 640);
			Fields(p, "eventTrigger", page.AddComponent<EventTrigger>(), "messageTextCtrl", text, "messageTextParamKeys", new List<string> { "weapon_grenade" });
			flow.tutorialPages.Add(p);
		}
		// Page one grants 150 coins before unlocking the grenade. Page two grants 50 before buying
		// its ammo, so the player's own coins are not needed.
		flow.tutorialPages[0].onExecuteTarget.AddListener(() => { tut.TutorialAddCoin(150); tut.DoUnlockWeapon("grenade"); });
		flow.tutorialPages[1].onExecuteTarget.AddListener(() => { tut.TutorialAddCoin(50); tut.DoBuyWeaponAmmo("grenade"); });
		// When the flow ends, weapon unlock states are refreshed. When the tutorial is over, the
		// same rule-page hook as Escape on the rule page is called.
		flow.tutorialEnd.AddListener(wm.UpdateUnlockStatus);
		Set(tut, "tutorials", new List<TutorialCtrl.TutorialFlow> { flow });
		tut.onTutorialOver.AddListener(igm.RulePageByStageEnd);

		var summary = Summary(ui, shop);
		var comic = Panel("comic", ui, false);
		var comicAni = comic.AddComponent<Animator>();
		comic.AddComponent<AnimatorEntry>().state = "comic";
		var ff = comic.AddComponent<FastForwardCtrl>();
		// Holding the comic drives FastForwardCtrl through pointer down and up. It gets speed
		// ratios 2 and 4 and hold times 0.5 and 1 s.
		Fields(ff, "animator", comicAni, "fastForwardSpeedRatio", new List<float> { 2, 4 }, "holdTime", new List<float> { 0.5f, 1f });
		var trigger = comic.AddComponent<EventTrigger>();
		trigger.triggers.Add(Entry(EventTriggerType.PointerDown, ff.StartHold));
		trigger.triggers.Add(Entry(EventTriggerType.PointerUp, ff.StopHold));
		LangText("comicText", comic.transform, "story_end", 360, 640, 660, 200);
		// The ending starts at once, fading the music. After 2 s page1 starts bgm_story2 with a
		// latch sound. After 3 more s page2 fades and calls ComicEnd.
		comicAni.AddClip("comic", 0f, () => { igm.ComicMusicHandler("fadeout"); comicAni.Play("page1"); });
		comicAni.AddClip("page1", 2f, () => { igm.ComicMusicHandler("bgm_story2"); igm.ComicMusicHandler("latch"); comicAni.Play("page2"); });
		comicAni.AddClip("page2", 3f, () => { igm.ComicMusicHandler("fadeout"); igm.ComicEnd(); });

		// Gate entries are listed in falling ratio order 60, 30, 0, each with a gate picture and
		// music; only the last switches to bgm_game2. hideInGameEnd names the pause button and the
		// weapon bar.
		Fields(igm, "gateRatioValue", new List<InGameMgr.GateRatioValue> { Ratio(60, "gate1", "bgm_game1"), Ratio(30, "gate2", "bgm_game1"), Ratio(0, "gate3", "bgm_game2") },
			"hideInGameEnd", new List<GameObject> { pauseBtn.gameObject, bar }, "tutorialCtrl", tut, "rulePage", rule, "ruleDelayBlock", ruleBlock,
			"pausePage", pause, "gateHPUI", gateHP.GetComponent<Slider>(), "gateHPAni", gateHP.GetComponent<Animator>(), "scoreUI", score, "coinUI", coins,
			"playerWaveUI", wave, "normalStageText", stage, "hurtEffect", hurtAni, "slaughterUI", sl, "versionUI", version, "soundSwitch", sound,
			"musicSwitch", music, "socialSwitch", social, "summaryUICtrl", summary, "gatePic", gate.GetComponent<SpriteRenderer>(),
			"pausearea", area, "pauseTriggerObj", pauseBtn.gameObject, "autoBuyAmmoMenu", autoBuy, "langMenu", langMenu, "testObjects", tests,
			"gameFieldBlock", block, "targetFlag", wall.transform, "gateShakeBeh", gate.GetComponent<ShakeBehaviour>(), "comicObj", comic,
			"comicLatchSound", "latch", "spurtingPrefab", Spurt(Pre("spurting")).gameObject, "criticalkillPrefab", CriticalKillPrefab(), "criticalPrefab", CriticalPrefab(),
			"laserPrefab", LaserPrefab(), "bulletflyPrefab", BulletFlyPrefab(), "monsterPrefab", MonsterPrefab());
		igm.dropMgr = drop;
		igm.monsterMgr = mm;
		igm.langMgr = lang;
		// InGameMgr is the event source. Game start, monster death and game end are forwarded to
		// MonsterMgr and WeaponMgr, and on game end the managers hear it in the order added.
		igm.onGameStart.AddListener(mm.onGameStart);
		igm.onMonsterDead.AddListener(mm.onMonsterDead);
		igm.onGameEnd.AddListener(mm.onGameEnd);
		igm.onGameEnd.AddListener(wm.OnGameEnd);
		igm.onGameEnd.AddListener(wm.StopHoldGunShot);
		Fields(mm, "rushWarningSound", "warning", "specialSpawnPoint", special, "supporterPrefab", SupporterPrefab(), "spawnPointList", spawns,
			"rushWarningPage", rush, "waveClearUI", waveClear, "debugWaveText", tests[5].GetComponent<Text>());
		Fields(wm, "equipWeapon", "", "validField", valid, "fuseSignalPrefab", FusePrefab(), "dropMgr", drop, "debuffPrefab", Pre("debuffFx", typeof(SpriteRenderer), typeof(Animator)),
			"shopCtrl", shop, "buyAmmoSound", "buy", "equipWeaponIconUI", Img("equipIcon", bar.transform, 620, 60),
			"equipWeaponBulletUI", UI("bulletStrip", bar.transform, 560, 60, 20, 80, typeof(BulletUICtrl)).GetComponent<BulletUICtrl>(),
			"ammoNotifyUICtrl", notify, "showPointAni", shotPoint, "grenadeDrag", drags[0].GetComponent<PanGesture>(), "nukeDrag", drags[1].GetComponent<PanGesture>(),
			"mineDrag", drags[2].GetComponent<PanGesture>(), "grenadePeltMark", marks[0], "nukePeltMark", marks[1], "minePeltMark", marks[2],
			"nukePosition", nukePos.transform, "weaponObjGroup", equipGroup);
		// Taps target monsters only. Presses also accept the drag handles. Holds add the hold
		// area, so holding on an empty part of the field still counts, and a hold that starts on
		// the Press layer is executed as a press.
		wm.targetLayer = Mask(Mon);
		wm.WeaponUIData.WeaponUIList = list;
		var press = wm.GetComponent<PressBehaviour>();
		press.targetLayer = Mask(Mon, Press);
		Set(press, "validField", valid);
		var hold = wm.GetComponent<HoldBehaviour>();
		hold.targetLayer = Mask(Mon, Press, Field);
		hold.executePressLayer = Mask(Press);
		hold.validField = valid;
		var signal = Pre("gotSignal", typeof(GotSignalCtrl), typeof(Animator));
		var got = signal.GetComponent<GotSignalCtrl>();
		got.signalText = Label("signalText", signal.transform);
		got.signalAnim = signal.GetComponent<Animator>();
		// A pickup signal rises for 0.8 s, then ends.
		got.signalAnim.AddClip("moveup", 0.8f, got.SignalEnd);
		var item = Pre("dropItem", typeof(DropItemCtrl), typeof(ParabolaBehaviour), typeof(SpriteRenderer));
		// Drops collide on the Item layer so the grab, whose mask is Item, can find them.
		Box(item, Item, 0.8f, 0.8f);
		Fields(drop, "itemPrefab", item, "signalPrefab", signal, "grabBeh", grab, "grabRadius", 0.6f, "catchSound", "buy");
		drop.dropItems = new List<DropItemConfig> { new DropItemConfig(DropItemType.Coin, 0.3f, 5, ""), new DropItemConfig(DropItemType.Bullet, 0.05f, 1, "grenade") };
		// Runs last, after all wiring. Ser only touches null members, so nothing assigned above is
		// overwritten.
		foreach (var r in roots)
			Ser(r);
	}

	/// <summary>
	/// Creates a top-level object carrying T and records it for the Ser pass.
	/// </summary>
	static T Root<T>(string name) where T : Component {
		var go = Go(name, null, typeof(T));
		roots.Add(go);
		return go.GetComponent<T>();
	}

	/// <summary>
	/// Sets the world position directly, so x and y are world units whatever the parent.
	/// </summary>
	static GameObject W(string name, Transform parent, float x, float y, params Type[] comps) {
		var go = Go(name, parent, comps);
		go.transform.position = new Vector3(x, y, 0);
		return go;
	}

	/// <summary>
	/// Puts the object on the given layer and resizes a BoxCollider2D already on it, adding one
	/// only if there is none.
	/// </summary>
	static BoxCollider2D Box(GameObject go, int layer, float w, float h) {
		go.layer = layer;
		var box = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		return box;
	}

	/// <summary>
	/// The prefab is recorded in roots so its components also go through Ser.
	/// </summary>
	static GameObject Pre(string name, params Type[] comps) {
		var go = EngineLoop.MakePrefab(new GameObject(name));
		foreach (var t in comps)
			go.AddComponent(t);
		roots.Add(go);
		return go;
	}

	/// <summary>
	/// Every button gets igm.BtnClick first and the given action second. The label is then set to
	/// text, which is empty unless passed.
	/// </summary>
	static Button B(string name, Transform parent, float x, float y, UnityAction onClick, string key = null, string text = "") {
		var b = Btn(name, parent, x, y, igm.BtnClick, key, 140);
		b.onClick.AddListener(onClick);
		b.GetComponent<Text>().text = text;
		return b;
	}

	/// <summary>
	/// Arguments are name and value pairs. Fields(wr, "ani", weakAni) makes one Set call. An odd
	/// count throws on the last name, and a name that is not a string throws on the cast.
	/// </summary>
	static void Fields(object target, params object[] kv) {
		for (int i = 0; i < kv.Length; i += 2)
			Set(target, (string)kv[i], kv[i + 1]);
	}

	/// <summary>
	/// Walks every MonoBehaviour under root, inactive ones included. For each class level without a
	/// namespace it reads only that level's own fields, so the walk stops at engine base types. A
	/// field that is null, not NonSerialized, and either public or marked SerializeField is filled:
	/// a string becomes "", and a UnityEvent or List&lt;&gt; gets a new empty instance. A null
	/// public List&lt;int&gt; becomes empty; a private string without SerializeField stays null.
	/// </summary>
	static void Ser(GameObject root) {
		foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
			for (var t = c.GetType(); t != null && t.Namespace == null; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					var ft = f.FieldType;
					if (f.GetValue(c) != null || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
						continue;
					if (ft == typeof(string))
						f.SetValue(c, "");
					else if (typeof(UnityEventBase).IsAssignableFrom(ft) || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(c, Activator.CreateInstance(ft));
				}
	}

	/// <summary>
	/// Showing the object starts its single clip through AnimatorEntry, and the end action runs
	/// when it finishes. The object is returned hidden.
	/// </summary>
	static GameObject OnShow(GameObject go, string state, float length, Action end) {
		go.AddComponent<Animator>().AddClip(state, length, end);
		go.AddComponent<AnimatorEntry>().state = state;
		return Hidden(go);
	}

	static GameObject AutoHide(GameObject go, string state, float length) {
		// For example, the rush warning stays up 2 s and then hides itself.
		return OnShow(go, state, length, () => go.SetActive(false));
	}

	static Animator Notify(Transform parent, string key, string trigger) {
		var ani = UI(key, parent, 360, 160, 300, 40, typeof(Animator)).GetComponent<Animator>();
		var text = Hidden(LangText(key + "Text", ani.transform, key, 360, 160).gameObject);
		// Both clips have length 0, so the notice text appears or disappears at once.
		ani.AddClip(trigger, 0f, () => text.SetActive(true));
		ani.AddClip("cleannotify", 0f, () => text.SetActive(false));
		return ani;
	}

	static SpawnPoint Spawn(string name, Transform parent, float x, float y, float prob, float dx, int divisions) {
		var s = W(name, parent, x, y, typeof(SpawnPoint)).GetComponent<SpawnPoint>();
		s.prob = prob;
		s.xDeviation = dx;
		// Every spawn point gets the same 0.2 y spread and 0.2 spacing; only x spread, probability
		// and divisions vary.
		s.yDeviation = 0.2f;
		s.divisionCount = divisions;
		s.interspace = 0.2f;
		return s;
	}

	/// <summary>
	/// Builds a row of option buttons, each with a "Selected" image switch that starts off. Option
	/// i sits at x 300 + 140 * i.
	/// </summary>
	static ObjectSwitchGroup Menu(Transform parent, float y, Action<ObjectSwitch> onClick, params string[] names) {
		var g = UI("menu_" + names[0], parent, 360, y, 600, 80).AddComponent<ObjectSwitchGroup>();
		for (int i = 0; i < names.Length; i++) {
			var b = B(names[i], g.transform, 300 + 140 * i, y, null, null, names[i]);
			var sw = b.gameObject.AddComponent<ObjectSwitch>();
			sw.obj1 = Img(names[i] + "Selected", b.transform, 300 + 140 * i, y).gameObject;
			Set(sw, "isOn", false);
			// sw is per iteration, so the handler receives the switch of the option clicked.
			b.onClick.AddListener(() => onClick(sw));
			g.members.Add(sw);
		}
		return g;
	}

	static InGameMgr.GateRatioValue Ratio(float ratio, string pic, string music) {
		return new InGameMgr.GateRatioValue { ratio = ratio, pic = Spr(pic), music = music };
	}

	static EventTrigger.Entry Entry(EventTriggerType id, UnityAction call) {
		var e = new EventTrigger.Entry { eventID = id };
		// The event data is dropped, so any parameterless action can serve as a trigger callback.
		e.callback.AddListener(d => call());
		return e;
	}

	/// <summary>
	/// Creates a child named "ani" holding both the Animator and the SpriteRenderer it draws into.
	/// </summary>
	static Animator Ani(GameObject go, out SpriteRenderer sr) {
		var ani = Go("ani", go.transform, typeof(Animator), typeof(SpriteRenderer));
		sr = ani.GetComponent<SpriteRenderer>();
		return ani.GetComponent<Animator>();
	}

	static Spurting Spurt(GameObject go) {
		var s = go.AddComponent<Spurting>();
		s.ani = Ani(go, out s.sprite);
		return s;
	}

	static GameObject MonsterPrefab() {
		var go = Pre("monster", typeof(MonsterCtrl), typeof(Animator), typeof(SpriteSketchFlash), typeof(ShakeBehaviour));
		var t = go.transform;
		var mc = go.GetComponent<MonsterCtrl>();
		var sr = go.GetComponent<SpriteRenderer>();
		var body = go.GetComponent<Animator>();
		var sprite = Sprite.Blank("monster", 120, 140);
		// All five body states have length 0 and set the same blank 120 by 140 sprite.
		foreach (var state in new[] { "walk", "attack", "hurt", "dead", "none" })
			body.AddClip(state, 0f, () => sr.sprite = sprite);
		go.GetComponent<ShakeBehaviour>().shakeIntensity = 0.05f;
		var hpBar = Hidden(Go("hpBar", t));
		var weak = Hidden(Go("weakPoint", t, typeof(WeakPointRange), typeof(Animator)));
		var wr = weak.GetComponent<WeakPointRange>();
		var weakAni = weak.GetComponent<Animator>();
		wr.weakui = Go("weakUI", weak.transform, typeof(SpriteRenderer)).transform;
		weakAni.AddClip("showup", 0f, () => wr.weakui.gameObject.SetActive(true));
		weakAni.AddClip("exit", 0.5f, () => wr.weakui.gameObject.SetActive(false));
		Fields(wr, "ani", weakAni);
		// Box puts the monster root on the Mon layer, where the weapon targeting masks find it.
		Fields(mc, "dropPos", Go("dropPos", t).transform, "bloodSpurting", Spurt(Go("blood", t)), "hpUI", UI("hp", hpBar.transform, 0, 0, 100, 10, typeof(Slider)).GetComponent<Slider>(),
			"weakPointRange", wr, "spriteRenderer", sr, "bodyAnim", body, "bodyCol", Box(go, Mon, 1, 1),
			"sketchFlash", go.GetComponent<SpriteSketchFlash>(), "shakeBeh", go.GetComponent<ShakeBehaviour>());
		return go;
	}

	static GameObject CriticalPrefab() {
		var go = Pre("critical", typeof(AnimEvent), typeof(Animator), typeof(SpriteRenderer));
		var ae = go.GetComponent<AnimEvent>();
		go.GetComponent<Animator>().AddClip("critical", 0.3f, () => ae.OnAnimEnd("critical"));
		return go;
	}

	static GameObject CriticalKillPrefab() {
		var go = Pre("criticalKill", typeof(CriticalKillUICtrl));
		var ck = go.GetComponent<CriticalKillUICtrl>();
		var plus = Hidden(Label("criticalPlus", go.transform).gameObject).AddComponent<Animator>();
		plus.AddClip("moveup", 0.8f, ck.ShowPlusScoreEnd);
		Fields(ck, "msgText", Hidden(Label("criticalMsg", go.transform).gameObject).GetComponent<Text>(), "plusScoreText", plus.GetComponent<Text>(), "plusScoreAnim", plus);
		return go;
	}

	static GameObject LaserPrefab() {
		var go = Pre("laser", typeof(RemoteAttackBehaviour));
		var rab = go.GetComponent<RemoteAttackBehaviour>();
		rab.animator = Ani(go, out rab.sprite);
		rab.animator.AddClip("spit_prepare", 0.6f, () => rab.OnAnimEnd("spit_prepare"));
		return go;
	}

	static GameObject BulletFlyPrefab() {
		var go = Pre("bulletFly", typeof(BulletFlyBeh));
		// The projectile also sits on the Mon layer with a 0.5 collider, so it is inside the same
		// masks that weapons target.
		Box(go, Mon, 0.5f, 0.5f);
		var bf = go.GetComponent<BulletFlyBeh>();
		var ani = Ani(go, out _);
		ani.AddClip("spit_hit", 0.3f, bf.HitEnd);
		ani.AddClip("spit_destroy", 0.3f, bf.BehEnd);
		Set(bf, "animator", ani);
		return go;
	}

	static GameObject SupporterPrefab() {
		var go = Pre("supporter", typeof(SupporterCtrl), typeof(Animator), typeof(SpriteSketchFlash), typeof(PressReceiver));
		var s = go.GetComponent<SupporterCtrl>();
		var sr = go.GetComponent<SpriteRenderer>();
		sr.sprite = Sprite.Blank("supporter", 100, 120);
		for (int i = 0; i < 2; i++) {
			var p = Go("dropPoint" + (i + 1), go.transform, typeof(SpawnPoint)).GetComponent<SpawnPoint>();
			// Two drop points sit one unit to each side and half a unit below, each with
			// probability 0.5.
			p.transform.localPosition = new Vector3(i == 0 ? -1f : 1f, -0.5f, 0);
			p.prob = 0.5f;
			p.xDeviation = 0.3f;
			s.dropSpawnPoint.Add(p);
		}
		Fields(s, "spriteRenderer", sr, "bodyAnim", go.GetComponent<Animator>(), "sketchFlash", go.GetComponent<SpriteSketchFlash>(),
			"bodyCol", Box(go, Mon, 1, 1), "pressReceiver", go.GetComponent<PressReceiver>());
		return go;
	}

	static GameObject FusePrefab() {
		var go = Pre("fuseSignal", typeof(TimerBehaviour));
		var ani = Ani(go, out _);
		// Nine 1 s clips with no callback, such as "grenade_fuse" or "nuke_blowout", plus an
		// instant "reset".
		foreach (var w in new[] { "grenade", "nuke", "tacticalmine" })
			foreach (var phase in new[] { "_fuse", "_constraint", "_blowout" })
				ani.AddClip(w + phase, 1f, null);
		ani.AddClip("reset", 0f, null);
		return go;
	}

	static SummaryUICtrl Summary(Transform ui, ShopCtrl shop) {
		var s = UI("summary", ui).AddComponent<SummaryUICtrl>();
		// The summary page plays "show" for 1 s on display, then calls SummaryEnd.
		var page = OnShow(Panel("summaryPage", s.transform), "show", 1f, s.SummaryEnd);
		var t = page.transform;
		var title = UI("summaryTitle", t, 360, 1100).AddComponent<ObjectSwitch>();
		title.obj1 = LangText("winTitle", title.transform, "win", 360, 1100).gameObject;
		title.obj2 = LangText("loseTitle", title.transform, "lose", 360, 1100).gameObject;
		var bar = UI("starBar", t, 360, 1000, 500, 30, typeof(StarProgressBarCtrl));
		// Holds three pairs in order, star transform then its Animator, so indices 0 to 5 map to
		// star1, star1Ani and on through star3Ani.
		var stars = new object[6];
		for (int i = 0; i < 3; i++) {
			var star = UI("star" + (i + 1), bar.transform, 0, 1000, 40, 40, typeof(Animator));
			star.AddComponent<ObjectSwitch>().obj1 = Img("starOn" + (i + 1), star.transform, 0, 1000).gameObject;
			Set(star.GetComponent<ObjectSwitch>(), "isOn", false);
			stars[2 * i] = star.transform;
			stars[2 * i + 1] = star.GetComponent<Animator>();
		}
		Fields(bar.GetComponent<StarProgressBarCtrl>(), "progressbar", UI("starProgress", bar.transform, 360, 1000, 500, 20, typeof(Slider)).GetComponent<Slider>(),
			"star1", stars[0], "star1Ani", stars[1], "star2", stars[2], "star2Ani", stars[3], "star3", stars[4], "star3Ani", stars[5]);
		var final = Runner("finalScore", t, 360, 920);
		final.onValueChanged.AddListener(s.UpdateEffect);
		final.onValueEnd.AddListener(s.UpdateEnd);
		var video = Panel("videoRewardWindow", t, false, 360, 400, 600, 300);
		var videoEsc = video.AddComponent<EscapeBehaviour>();
		var candidates = new List<VideoRewardItemCtrl>();
		var group = video.AddComponent<ToggleGroup>();
		// Starts at 1 and skips Weapons[0]. Candidate i sits at x 100 * i.
		for (int i = 1; i < Weapons.Length; i++) {
			var c = UI(Weapons[i], video.transform, 100 * i, 400).AddComponent<VideoRewardItemCtrl>();
			var tg = Tgl("reward_" + Weapons[i], c.transform, 100 * i, 400, false, group);
			Fields(c, "toggle", tg, "numberText", Label("rewardNumber_" + Weapons[i], tg.transform, "", 100 * i, 360));
			// Every toggle change is reported, and the item is selected only when its toggle turns
			// on.
			tg.onValueChanged.AddListener(on => { s.OnRewardChooseChanged(on); if (on) s.SetVideoRewardItem(c); });
			candidates.Add(c);
		}
		B("watchVideo", video.transform, 240, 300, s.PlayVideo, "watch");
		// Declining reports the choice first, then closes the window through its EscapeBehaviour.
		B("noVideo", video.transform, 480, 300, () => { s.GARewardVideoPopClickNoWatch(); videoEsc.OnEscape(); }, "close");
		var token = Dialog("tokenRewardDialog", t, s);
		var achieve = Dialog("achieveRewardDialog", t, s);
		var a = achieve.transform;
		var normal = UI("normalReward", a);
		var tokenObj = UI("rewardTokenObj", normal.transform);
		var special = UI("specialReward", a);
		Fields(s, "winSound", "win", "loseSound", "lose", "starSound", "star", "barSound", "bar", "newRecordSound", "newrecord", "achieveSound", "achieve",
			"endPage", page, "title", title, "waveClearMsg", LangText("waveClearMsg", t, "wavesCleared", 360, 880), "starBarCtrl", bar.GetComponent<StarProgressBarCtrl>(),
			"finalScore", final, "finalCriticalKill", Label("criticalKills", t, "", 360, 840), "finalCritialRate", Label("criticalRate", t, "", 360, 800),
			"finalCoinBonus", Label("coinBonus", t, "", 360, 760), "coinBonusRateByWave", Label("coinBonusByWave", t, "", 360, 720),
			"coinBonusRateByStar", Label("coinBonusByStar", t, "", 360, 720), "coinBonusRateByCriRate", Label("coinBonusByCritical", t, "", 360, 680),
			"coinConusTitle", LangText("coinBonusTitle", t, "coinBonus", 200, 760).gameObject, "coinConusIcon", Img("coinBonusIcon", t, 120, 760, "coin").gameObject,
			"newRecordMark", Hidden(LangText("newRecord", t, "newRecord", 560, 920).gameObject),
			"retryBtn", B("retryButton", t, 160, 200, igm.RetryGame, "retry"), "titleBtn", B("backButton", t, 360, 200, igm.BackTitle, "home"),
			"nextBtn", B("nextButton", t, 560, 200, igm.NextGame, "next"), "videoRewardWindow", video, "chooseVideoRewardWindow", videoEsc,
			"dialogUI", Get(shop, "dialogUI"), "videoRewardDialogArea", UI("videoRewardDialogArea", t), "videoRewardCandidates", candidates,
			"equipVideoReward", new List<SummaryUICtrl.VideoRewardItem> { Reward("shotgun", 10), Reward("machinegun", 30), Reward("minigun", 60) },
			"dragVideoReward", new List<SummaryUICtrl.VideoRewardItem> { Reward("grenade", 2), Reward("nuke", 1), Reward("tacticalmine", 1) },
			"rewardTokenDialog", token, "rewardTokenText", Label("rewardTokenText", token.transform, "", 360, 680),
			"rewardAchieveDialog", achieve, "rankText", Label("achieveRank", a, "", 360, 760), "achieveTitleText", LangText("achieveTitle", a, "", 360, 720),
			"normalRewardObj", normal, "specialRewardObj", special, "coinText", Label("achieveCoin", normal.transform, "", 300, 660),
			"tokenObj", tokenObj, "tokenText", Label("achieveToken", tokenObj.transform, "", 420, 660), "specialRewardText", LangText("achieveSpecial", special.transform, "", 360, 660));
		B("summarySkip", t, 360, 1200, s.SkipSummaryAnim, null, "skip");
		return s;
	}

	/// <summary>
	/// closeOnEscape is off, so the listener itself hides the dialog and asks SummaryUICtrl to
	/// check for the next achievement dialog.
	/// </summary>
	static GameObject Dialog(string name, Transform parent, SummaryUICtrl s) {
		var go = Panel(name, parent, false, 360, 640, 600, 400);
		var esc = go.AddComponent<EscapeBehaviour>();
		esc.closeOnEscape = false;
		esc.onEscape.AddListener(() => { go.SetActive(false); s.CheckAchieveRewardDialog(); });
		// The OK button's name comes from the dialog name: "tokenRewardDialog" gives
		// "tokenRewardOk".
		B(name.Replace("Dialog", "Ok"), go.transform, 360, 520, esc.OnEscape, "ok");
		return go;
	}

	static SummaryUICtrl.VideoRewardItem Reward(string item, int number) {
		return new SummaryUICtrl.VideoRewardItem { item = item, number = number };
	}
}
