/*
 * Builds the game's UI in code. Small factories (Panel, Img, Label, Btn, Tgl, Runner and others)
 * create positioned RectTransform objects with components. Larger builders (Dialog, RulePage,
 * Shop, UpgradePage and the item prototypes) assemble these and fill each controller's serialized
 * fields by name through SceneKit.Set. Once caches a prototype per key and rebuilds it when the
 * cached object has been destroyed. Prototype names contain "#", which CloneNames replaces on each
 * clone at Start. AnimatorEntry plays a named animator state whenever its object is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SceneKit;

public static class Prefabs {
	/// <summary>
	/// The order matters: it sets rule page order, the weapon sprite list and the upgrade toggle
	/// positions. Each name also forms sprite names such as "weapon_" + name.
	/// </summary>
	public static readonly string[] Weapons = { "pistol", "shotgun", "machinegun", "minigun", "grenade", "nuke", "tacticalmine" };
	/// <summary>
	/// Each language loads its font from "Fonts/" plus the enum name, for example "Fonts/English".
	/// </summary>
	public static readonly SystemLanguage[] Langs = { SystemLanguage.English, SystemLanguage.Chinese, SystemLanguage.Japanese };

	static readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();

	public static GameObject Root(string name, float w = 200, float h = 100) {
		return EngineLoop.MakePrefab(UI(name, null, 0, 0, w, h));
	}

	public static GameObject Once(string key, Func<GameObject> make) {
		GameObject go;
		// Unity's overloaded == treats a destroyed object as null, so a destroyed prototype is
		// rebuilt and replaces the stale entry.
		if (!made.TryGetValue(key, out go) || go == null)
			made[key] = go = make();
		return go;
	}

	/// <summary>
	/// The defaults centre a panel of 720 by 1280 at its half-size point (360, 640), filling the
	/// layout.
	/// </summary>
	public static GameObject Panel(string name, Transform parent, bool active = true, float x = 360, float y = 640, float w = 720, float h = 1280) {
		var go = UI(name, parent, x, y, w, h);
		go.SetActive(active);
		return go;
	}

	public static Sprite Spr(string name) {
		return Resources.Load<Sprite>("Sprites/" + name);
	}

	public static Image Img(string name, Transform parent, float x = 0, float y = 0, string sprite = "blank") {
		var img = UI(name, parent, x, y, 80, 80, typeof(Image)).GetComponent<Image>();
		img.sprite = Spr(sprite);
		return img;
	}

	public static NameSpriteData WeaponSprites() {
		var d = new NameSpriteData();
		var list = new List<NameSprite>();
		foreach (var w in Weapons)
			list.Add(new NameSprite { name = w, sprite = Spr("weapon_" + w) });
		// Set returns its target, so this returns d after its private list field is assigned.
		return Set(d, "nameSpriteList", list);
	}

	public static Text Label(string name, Transform parent, string text = "", float x = 0, float y = 0, float w = 300, float h = 40) {
		var t = UI(name, parent, x, y, w, h, typeof(Text)).GetComponent<Text>();
		t.text = text;
		return t;
	}

	public static LangTextCtrl LangText(string name, Transform parent, string key, float x = 0, float y = 0, float w = 400, float h = 40) {
		var l = Label(name, parent, "", x, y, w, h).gameObject.AddComponent<LangTextCtrl>();
		l.langKey = key;
		return l;
	}

	public static IntegerRunner Runner(string name, Transform parent, float x = 0, float y = 0) {
		var r = UI(name, parent, x, y, 160, 40, typeof(Text), typeof(IntegerRunner)).GetComponent<IntegerRunner>();
		r.maxTimeLimit = 0.5f;
		return r;
	}

	/// <summary>
	/// The Text sits on the button object itself, so item builders can read it back with
	/// GetComponent&lt;Text&gt;. LangTextCtrl is added only when a key is given.
	/// </summary>
	public static Button Btn(string name, Transform parent, float x, float y, UnityAction onClick = null, string key = null, float w = 200, float h = 80) {
		var b = UI(name, parent, x, y, w, h, typeof(Button), typeof(Text)).GetComponent<Button>();
		if (onClick != null)
			b.onClick.AddListener(onClick);
		if (key != null)
			b.gameObject.AddComponent<LangTextCtrl>().langKey = key;
		return b;
	}

	public static Toggle Tgl(string name, Transform parent, float x, float y, bool on = false, ToggleGroup group = null) {
		var t = UI(name, parent, x, y, 80, 80, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		t.isOn = on;
		t.group = group;
		return t;
	}

	public static Toggle Switch(string name, Transform parent, float x, float y) {
		var t = Tgl(name, parent, x, y);
		// The "Off" image is created as a child of the toggle at the same coordinates and handed
		// to ToggleExtension.
		t.gameObject.AddComponent<ToggleExtension>().HideImageInOn = Img(name + "Off", t.transform, x, y);
		return t;
	}

	/// <summary>
	/// Returns the same object so it can be nested inside Set calls, as with iapCoin and levelMax.
	/// </summary>
	public static GameObject Hidden(GameObject go) {
		go.SetActive(false);
		return go;
	}

	public static LangMgr LangMgr() {
		var lm = Go("LangMgr", null, typeof(LangMgr)).GetComponent<LangMgr>();
		Set(lm, "langAsset", Resources.Load("Lang/lang") as TextAsset);
		// Only the "logo" key has per-language sprites.
		var sprites = new List<LangSpriteData> { new LangSpriteData { key = "logo", eng = Spr("logo_eng"), cht = Spr("logo_cht"), jap = Spr("logo_jap") } };
		var fonts = new List<LangFontData>();
		foreach (var l in Langs)
			fonts.Add(new LangFontData { lang = l, font = Resources.Load<Font>("Fonts/" + l) });
		Set(lm, "langSprite", sprites);
		Set(lm, "langFont", fonts);
		return lm;
	}

	public static DialogUICtrl Dialog(Transform parent) {
		var go = Panel("dialog", parent, false, 360, 640, 600, 400);
		var esc = go.AddComponent<EscapeBehaviour>();
		var d = go.AddComponent<DialogUICtrl>();
		Set(d, "textUI", Label("dialogText", go.transform, "", 360, 680, 560, 200));
		// The OK button calls the panel's EscapeBehaviour.OnEscape.
		Btn("dialogOk", go.transform, 360, 500, esc.OnEscape, "ok");
		return d;
	}

	/// <summary>
	/// Adds one ObjectSwitch per weapon, all off, each holding its rule text as obj1. delayBlock is
	/// a separate hidden full-size panel under the same parent and is handed back through the out
	/// parameter.
	/// </summary>
	public static ObjectSwitchGroup RulePage(Transform parent, out GameObject delayBlock) {
		var go = Panel("rulePage", parent, false);
		var esc = go.AddComponent<EscapeBehaviour>();
		var g = go.AddComponent<ObjectSwitchGroup>();
		foreach (var w in Weapons) {
			var m = UI(w, go.transform, 360, 700, 600, 600).AddComponent<ObjectSwitch>();
			Set(m, "isOn", false);
			m.obj1 = LangText("rule_" + w, m.transform, "rule_" + w, 360, 700).gameObject;
			g.members.Add(m);
		}
		Btn("ruleClose", go.transform, 360, 300, esc.OnEscape, "ok");
		delayBlock = Panel("ruleDelayBlock", parent, false);
		return g;
	}

	public static ShopCtrl Shop(Transform parent, out GameObject panel, out EscapeBehaviour panelEsc) {
		var go = Panel("shop", parent);
		var t = go.transform;
		var shop = go.AddComponent<ShopCtrl>();
		Set(shop, "sprites", WeaponSprites());
		var coinSprites = new IntegerSpriteData();
		Set(coinSprites, "spriteList", new List<IntegerSprite> { new IntegerSprite { integer = int.MaxValue, sprite = Spr("coin") } });
		Set(shop, "coinSprites", coinSprites);
		Set(shop, "gameCoinUI", Runner("coins", t, 120, 1240));
		Set(shop, "gameTokenUI", Runner("tokens", t, 320, 1240));
		// The panel and its EscapeBehaviour go back to the caller through out parameters, which
		// are the arguments OpenShop needs.
		panel = Panel("shopPanel", t, false);
		panelEsc = panel.AddComponent<EscapeBehaviour>();
		var p = panel.transform;
		var ammoPage = Panel("ammoPage", p, true, 360, 600, 720, 1000);
		var coinPage = Panel("coinPage", p, false, 360, 600, 720, 1000);
		var upPage = Panel("upgradePage", p, false, 360, 600, 720, 1000);
		var pages = new List<GameObject> { ammoPage, coinPage, upPage };
		var tabs = UI("tabs", p, 360, 1150, 720, 80).AddComponent<ObjectSwitchGroup>();
		string[] tabNames = { "ammoTab", "coinTab", "upgradeTab" }, tabKeys = { "ammo", "shopCoins", "upgrade" };
		// Tab buttons sit at x = 120 + 200i (120, 320, 520). Each TabUICtrl gets its own page plus
		// the other two. Only switch 0 starts on and becomes activeObject, which matches ammoPage
		// being the only page created active.
		for (int i = 0; i < pages.Count; i++) {
			var b = Btn(tabNames[i], tabs.transform, 120 + 200 * i, 1150, null, tabKeys[i]);
			var sw = b.gameObject.AddComponent<ObjectSwitch>();
			var tab = b.gameObject.AddComponent<TabUICtrl>();
			Set(tab, "myContent", pages[i]);
			// FindAll runs immediately, so the lambda reads the current value of i, not its value
			// after the loop.
			Set(tab, "otherContent", pages.FindAll(x => x != pages[i]));
			Set(tab, "switchGroup", tabs);
			Set(sw, "isOn", i == 0);
			tabs.members.Add(sw);
			b.onClick.AddListener(tab.Focus);
		}
		Set(tabs, "activeObject", tabs.members[0]);
		Btn("shopClose", p, 660, 1240, panelEsc.OnEscape, "close", 100);
		var msg = Panel("message", t, false, 360, 200, 600, 60);
		Set(shop, "messageAni", msg.AddComponent<Animator>());
		Set(shop, "messageUI", LangText("messageText", msg.transform, "", 360, 200));
		var iap = Panel("iapMessage", t, false, 360, 260, 600, 60);
		Set(shop, "iapMessageUI", LangText("iapMessageText", iap.transform, "", 360, 260));
		Set(shop, "waitingUI", Panel("waiting", t, false));
		Set(shop, "dialogUI", Dialog(t));
		// Hidden returns the GameObject, so GetComponent fetches the Text again for the field.
		Set(shop, "iapCoinText", Hidden(Label("iapCoin", t, "", 360, 580).gameObject).GetComponent<Text>());
		Set(shop, "ammoContentRoot", ammoPage);
		Set(shop, "coinContentRoot", coinPage);
		// Through Once, repeated Shop builds share the same item prototypes for as long as those
		// prototypes exist.
		Set(shop, "shopAmmoItemPrefab", Once("ammoItem", ShopAmmoItem));
		Set(shop, "shopCoinItemPrefab", Once("coinItem", ShopCoinItem));
		UpgradePage(upPage, shop);
		return shop;
	}

	/// <summary>
	/// tab must be a tab name created by Shop ("ammoTab", "coinTab" or "upgradeTab"). Any other
	/// name makes Find return null and the GetComponent call throw. The panel is activated before
	/// its tab is focused.
	/// </summary>
	public static void OpenShop(GameObject panel, EscapeBehaviour esc, string tab) {
		panel.SetActive(true);
		esc.Focus();
		panel.transform.Find("tabs/" + tab).GetComponent<TabUICtrl>().Focus();
	}

	/// <summary>
	/// CloneNames fills "#" with the item's Weapon. Buy and unlock share position (580, 0). The
	/// lockStatusInfo and unlockStatusInfo lists group the objects shown in the locked and unlocked
	/// states.
	/// </summary>
	public static GameObject ShopAmmoItem() {
		var go = Root("ammoItem_#", 660, 120);
		var t = go.transform;
		go.AddComponent<CloneNames>();
		var c = go.AddComponent<ShopAmmoItemUICtrl>();
		Set(c, "ammoItemBg", go.AddComponent<Image>());
		Set(c, "lockStatusBgColor", Color.gray);
		Set(c, "unlockStatusBgColor", Color.white);
		Set(c, "ammoItemIcon", Img("ammoIcon", t, 60));
		Set(c, "nowNumberUI", Runner("ammo_#", t, 150));
		Set(c, "maxNumberUI", Label("max_#", t, "", 230));
		Set(c, "itemNumberUI", Label("pack_#", t, "", 330));
		Set(c, "coinNumberUI", Label("price_#", t, "", 430));
		var buy = Btn("buyAmmo_#", t, 580, 0, c.OnBuyBtnClick);
		var unlock = Btn("unlock_#", t, 580, 0, c.OnBuyUnlockBtnClick);
		var locked = Label("locked_#", t, "", 330);
		Set(c, "buyBtnText", buy.GetComponent<Text>());
		Set(c, "unlockBtnText", unlock.GetComponent<Text>());
		Set(c, "lockedMsgText", locked);
		Set(c, "buyAmmoSound", "buy");
		Set(c, "buyAmmoErrorSound", "error");
		Set(c, "lockStatusInfo", new List<GameObject> { unlock.gameObject, locked.gameObject });
		Set(c, "unlockStatusInfo", new List<GameObject> { buy.gameObject });
		return go;
	}

	/// <summary>
	/// This item has no stage or ammo controller, so CloneNames uses sibling index + 1. The clone
	/// at index 2, for example, gets a button named "coinPack_3".
	/// </summary>
	public static GameObject ShopCoinItem() {
		var go = Root("coinItem_#", 660, 120);
		var t = go.transform;
		go.AddComponent<CloneNames>();
		var c = go.AddComponent<ShopCoinItemCtrl>();
		Set(c, "coinIconUI", Img("coinIcon", t, 60, 0, "coin"));
		Set(c, "coinNumberUI", Label("coins_#", t, "", 200));
		Set(c, "realMoneyUI", Label("cost_#", t, "", 330));
		var bonus = Label("bonus_#", t, "", 430);
		Set(c, "bonusObj", bonus.gameObject);
		Set(c, "bonusTextUI", bonus);
		var buy = Btn("coinPack_#", t, 580, 0, c.OnBuyBtnClick);
		Set(c, "buyBtnText", buy.GetComponent<Text>());
		return go;
	}

	/// <summary>
	/// The hierarchy matters: description, progress and both reward groups sit under "detail", and
	/// the token group sits inside "normalReward". Deactivating a parent therefore hides all of its
	/// children too.
	/// </summary>
	public static GameObject AchieveItem() {
		var go = Root("achieve_#", 660, 160);
		var t = go.transform;
		go.AddComponent<CloneNames>();
		var a = go.AddComponent<AchieveItemUICtrl>();
		var abr = go.AddComponent<ActiveByRect>();
		Set(a, "activeByRect", abr);
		Set(a, "rankIcon", Img("rankIcon", t));
		Set(a, "rankIconLv0", Hidden(Img("rankIconLv0", t).gameObject).GetComponent<Image>());
		Set(a, "rankText", Label("rank_#", t));
		Set(a, "achieveTitle", LangText("achTitle_#", t, ""));
		var detail = UI("detail", t);
		var d = detail.transform;
		Set(a, "detailObj", detail);
		Set(a, "achieveDes", LangText("achDesc_#", d, ""));
		Set(a, "progressBar", UI("progress_#", d, 0, 0, 300, 20, typeof(Slider)).GetComponent<Slider>());
		Set(a, "progressText", Label("progressText_#", d));
		var normal = UI("normalReward", d);
		Set(a, "normalRewardObj", normal);
		Set(a, "coinText", Label("rewardCoin_#", normal.transform));
		var token = UI("rewardToken", normal.transform);
		Set(a, "tokenObj", token);
		Set(a, "tokenText", Label("rewardToken_#", token.transform));
		var special = UI("specialReward", d);
		Set(a, "specialRewardObj", special);
		Set(a, "specialRewardText", LangText("specialReward_#", special.transform, ""));
		Set(a, "maxRankText", Label("maxRank_#", t, "MAX").gameObject);
		var record = UI("maxRankRecord", t);
		Set(a, "maxRankRecordObj", record);
		Set(a, "maxRankRecordText", LangText("maxRankRecord_#", record.transform, ""));
		return go;
	}

	/// <summary>
	/// The targets are the seven weapons plus "gatehp", giving eight toggles in one group at x = 50
	/// + 88i, from 50 up to 666. Only index 0 starts on, matching the initial selectedTarget.
	/// </summary>
	public static UpgradePageUICtrl UpgradePage(GameObject page, ShopCtrl shop) {
		var p = page.transform;
		var up = page.AddComponent<UpgradePageUICtrl>();
		Set(up, "shopCtrl", shop);
		Set(up, "weaponIcon", Img("weaponIcon", p, 120, 1000));
		var group = page.AddComponent<ToggleGroup>();
		var targets = new List<UpgradeTargetUICtrl>();
		var all = new List<string>(Weapons) { "gatehp" };
		for (int i = 0; i < all.Count; i++) {
			var tg = Tgl("upgrade_" + all[i], p, 50 + 88 * i, 1060, i == 0, group);
			var u = tg.gameObject.AddComponent<UpgradeTargetUICtrl>();
			u.target = all[i];
			u.toggle = tg;
			// "gatehp" is at index 7, which equals Weapons.Length, so it gets the "blank" sprite
			// instead of a weapon sprite.
			u.icon = Img("icon_" + all[i], tg.transform, 50 + 88 * i, 1060, i < Weapons.Length ? "weapon_" + all[i] : "blank");
			u.lockIcon = LangText("lock_" + all[i], tg.transform, "locked", 50 + 88 * i, 1020).gameObject;
			tg.onValueChanged.AddListener(u.OnUpgradeTargetChanged);
			// The listener casts its argument to UpgradeTargetUICtrl before passing it to the
			// page.
			u.onSelected.AddListener(m => up.OnTargetSelectionChanged((UpgradeTargetUICtrl)m));
			targets.Add(u);
		}
		var abGroup = UI("abilities", p, 360, 800, 720, 300).AddComponent<ToggleGroup>();
		var abilities = new List<UpgradeAbilityUICtrl>();
		var arrows = new List<GameObject>();
		var names = new List<LangTextCtrl>();
		// Three ability toggles at y = 900, 810 and 720. abilityNumber is 0-based while the object
		// names are 1-based. Arrows and name labels go on the page, not inside the toggles.
		for (int i = 0; i < 3; i++) {
			var n = (i + 1).ToString();
			var tg = Tgl("ability" + n, abGroup.transform, 120, 900 - 90 * i, i == 0, abGroup);
			var a = tg.gameObject.AddComponent<UpgradeAbilityUICtrl>();
			a.abilityNumber = i;
			a.toggle = tg;
			a.icon = Img("abilityIcon" + n, tg.transform, 120, 900 - 90 * i);
			a.lvText = Label("abilityLv" + n, tg.transform, "", 220, 900 - 90 * i, 100);
			a.toLvText = Label("abilityNext" + n, tg.transform, "", 320, 900 - 90 * i, 100);
			tg.onValueChanged.AddListener(a.OnUpgradeAbilityChanged);
			a.onSelected.AddListener(m => up.OnAbilitySelectionChanged((UpgradeAbilityUICtrl)m));
			abilities.Add(a);
			arrows.Add(Img("arrow" + n, p, 520, 900 - 90 * i).gameObject);
			names.Add(LangText("abilityName" + n, p, "", 420, 900 - 90 * i, 200));
		}
		Set(up, "abilityGroup", abGroup);
		Set(up, "targetList", targets);
		Set(up, "abilityUIList", abilities);
		Set(up, "summaryArrow", arrows);
		Set(up, "weaponSummaryText", names);
		Set(up, "nowValue", Label("nowValue", p, "", 560, 800, 120, 300));
		Set(up, "afterValue", Label("afterValue", p, "", 660, 800, 120, 300));
		var able = UI("upgradeable", p, 360, 400, 720, 300);
		Set(up, "upgradeable", able);
		Set(up, "upgradeDes", LangText("upgradeDes", able.transform, "", 360, 500, 660));
		Set(up, "requireCoin", Label("requireCoin", able.transform, "", 200, 420, 150));
		Set(up, "requireToken", Label("requireToken", able.transform, "", 400, 420, 150));
		Set(up, "upgradeBtn", Btn("doUpgrade", able.transform, 360, 320, up.OnUpgradeClick, "upgrade"));
		Set(up, "levelMax", Hidden(Label("levelMax", p, "MAX", 360, 400).gameObject));
		Set(up, "selectedTarget", targets[0]);
		Set(up, "selectedAbility", abilities[0]);
		return up;
	}
}

/// <summary>
/// The key is chosen in Start. By default it is sibling index + 1. With a StageSelectUICtrl it is
/// that control's text number padded to two digits ("7" becomes "07"). With a ShopAmmoItemUICtrl it
/// is the weapon name.
/// </summary>
public class CloneNames : MonoBehaviour {
	void Start() {
		string key = (transform.GetSiblingIndex() + 1).ToString();
		var stage = GetComponent<StageSelectUICtrl>();
		var ammo = GetComponent<ShopAmmoItemUICtrl>();
		if (stage != null)
			key = Common.IntParse(stage.text.text).ToString("d2");
		else if (ammo != null)
			key = ammo.Weapon;
		// The search includes inactive descendants and the root itself, so every "#" in the clone
		// is renamed.
		foreach (var t in GetComponentsInChildren<Transform>(true))
			t.gameObject.name = t.gameObject.name.Replace("#", key);
	}
}

public class AnimatorEntry : MonoBehaviour {
	public string state;

	/// <summary>
	/// Plays the state on every enable, not just the first. It needs an Animator on the same
	/// object.
	/// </summary>
	void OnEnable() {
		GetComponent<Animator>().Play(state);
	}
}
