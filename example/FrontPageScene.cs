/* Clickable objects of the front page (click NAME):
   normalModeButton, normalModeClose, prevPage, nextPage   stage list (Escape closes it too)
   stage01 .. stage60 (unlocked ones), playButton          choose a stage, then play it (stage 1 shows the story first)
   challengeButton                                          survival mode
   shopButton, coinShopButton, upgradeButton, shopClose     shop pages; inside: ammoTab, coinTab, upgradeTab
   buyAmmo_WEAPON, unlock_WEAPON                            ammo shop (WEAPON: shotgun, machinegun, minigun, grenade, nuke, tacticalmine)
   coinPack_1 .. coinPack_3                                 coin packs (in-app purchase)
   upgrade_WEAPON, upgrade_gatehp, ability1 .. ability3, doUpgrade   upgrade page
   dialogOk, ruleClose                                      message dialog, weapon-unlock page
   achievementButton, achievementClose                      achievements page
   leaderboardButton, socialAchievementButton               Google Play leaderboard and achievements
   soundToggle, musicToggle                                 sound and music switches
   lang_English, lang_Chinese, lang_Japanese                language
   exitYes, exitNo                                          exit page (key Escape opens it)
   debugAddCoin, debugAddToken, debugResetData              test build only (--test-build)
*/
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneKit;
using static Prefabs;

/// <summary>
/// Builds the whole front page in code: the camera, the UI tree, the FrontPage controller and the
/// links between them, with no scene asset behind it.
/// </summary>
public static class FrontPageScene {
	/// <summary>
	/// Click handlers are lambdas that capture the local variables fp, shopPanel and shopEsc while
	/// those are still null. Because C# closures read a variable when they run, these only get
	/// their values from the later assignments (fp after the UI tree is built, the shop pair from
	/// Shop at the end). Any click handled before Build returns would see null.
	/// </summary>
	public static void Build() {
		var cam = Go("Main Camera", null, typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 0, -10);
		// A half-height of 6.4 world units gives a view 12.8 units tall, which is 1280 layout
		// pixels at 100 pixels a unit.
		cam.GetComponent<Camera>().orthographicSize = 6.4f;
		Go("EventSystem", null, typeof(EventSystem));
		MonoSingleton<IABManager>.Instance.enabled = true;
		var lang = LangMgr();
		FrontPage fp = null;
		GameObject shopPanel = null;
		EscapeBehaviour shopEsc = null;
		var ui = Panel("UI", null).transform;

		// Layout coordinates use a 720 by 1280 canvas, so x 360 is the horizontal centre; the
		// optional last number is a width.
		LangText("title", ui, "title", 360, 1150);
		var logo = Img("logo", ui, 360, 1000, "logo_eng");
		// The logo starts on the "logo_eng" sprite and gets a LangImageCtrl keyed "logo".
		logo.gameObject.AddComponent<LangImageCtrl>().langKey = "logo";
		var normal = Panel("normalModePanel", ui);
		var normalEsc = normal.AddComponent<EscapeBehaviour>();
		var achieve = Panel("achievementPanel", ui);
		var achieveEsc = achieve.AddComponent<EscapeBehaviour>();
		// Focus is called after the menu opens so that Escape reaches this panel's EscapeBehaviour
		// rather than another one.
		Btn("normalModeButton", ui, 360, 800, () => { fp.BtnClick(); fp.OpenNormalModeMenu(false); normalEsc.Focus(); }, "normalMode");
		Btn("challengeButton", ui, 360, 700, () => { fp.BtnClick(); fp.GoChallengeMode(); }, "challengeMode");
		Btn("shopButton", ui, 360, 600, () => { fp.BtnClick(); OpenShop(shopPanel, shopEsc, "ammoTab"); }, "shop");
		Btn("coinShopButton", ui, 360, 520, () => { fp.BtnClick(); OpenShop(shopPanel, shopEsc, "coinTab"); }, "shopCoins");
		Btn("upgradeButton", ui, 360, 440, () => { fp.BtnClick(); OpenShop(shopPanel, shopEsc, "upgradeTab"); }, "upgrade");
		Btn("achievementButton", ui, 360, 360, () => { fp.BtnClick(); fp.OpenAchievement(); achieveEsc.Focus(); }, "achievements");
		Btn("leaderboardButton", ui, 260, 260, () => fp.ShowSocialLeaderboard(), "leaderboard");
		// This button is made without a text key, so its label is set directly afterwards.
		Btn("socialAchievementButton", ui, 460, 260, () => fp.ShowSocialAchievement()).GetComponent<Text>().text = "Google Play";
		// obj1 and obj2 sit at the same spot; FrontPage gets this switch as socialSwitch and shows
		// one of the two labels.
		var social = UI("social", ui, 360, 200).AddComponent<ObjectSwitch>();
		social.obj1 = Label("socialOn", social.transform, "signed in", 360, 200).gameObject;
		social.obj2 = Label("socialOff", social.transform, "not signed in", 360, 200).gameObject;
		LangText("soundLabel", ui, "sound", 80, 1240, 100);
		var sound = Switch("soundToggle", ui, 80, 1200);
		LangText("musicLabel", ui, "music", 200, 1240, 100);
		var music = Switch("musicToggle", ui, 200, 1200);
		LangText("languageLabel", ui, "language", 500, 1240, 200);
		// langNames is read by the same index as Langs, so it must hold at least as many entries
		// as Langs or the loop throws.
		string[] langNames = { "English", "中文", "日本語" };
		for (int i = 0; i < Langs.Length; i++) {
			// l is declared inside the loop body, so each button's lambda captures its own
			// language and not the last one. The buttons land at x 420, 520 and 620.
			var l = Langs[i].ToString();
			Btn("lang_" + l, ui, 420 + 100 * i, 1200, () => { fp.BtnClick(); lang.LoadLangAssetAndUpdate(l); }, null, 90).GetComponent<Text>().text = langNames[i];
		}
		// Order matters: the next two lines relabel entries 0 and 1, and the whole list is handed
		// to FrontPage as testObjects.
		var tests = new List<GameObject> {
			Btn("debugAddCoin", ui, 120, 60, () => fp.DebugKeyAddCoin(1000)).gameObject,
			Btn("debugAddToken", ui, 360, 60, () => fp.DebugKeyAddToken(10)).gameObject,
			Btn("debugResetData", ui, 600, 60, () => fp.DebugKeyResetData(), "resetData").gameObject
		};
		tests[0].GetComponent<Text>().text = "+1000 coins";
		tests[1].GetComponent<Text>().text = "+10 tokens";

		var list = UI("stageList", normal.transform, 360, 640, 660, 900, typeof(ScrollRect));
		var snap = list.AddComponent<ScrollSnap>();
		var content = UI("stageContent", list.transform, 30, 1090, 660, 900);
		var layout = content.AddComponent<ScrollSnapLayout>();
		// The layout packs stage items into a 3 by 5 grid with 20-pixel gaps and padding. It is
		// given the list's RectTransform as its snap viewport.
		layout.dimension = new Vector2(3, 5);
		layout.spacing = new Vector2(20, 20);
		layout.padding = new Vector2(20, 20);
		layout.scrollSnap = (RectTransform)list.transform;
		// Without content set, the ScrollRect would have nothing to move.
		list.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
		// The page arrows move the snap one page back or forward.
		Btn("prevPage", normal.transform, 100, 140, () => snap.SnapByDiff(-1)).GetComponent<Text>().text = "<";
		Btn("nextPage", normal.transform, 620, 140, () => snap.SnapByDiff(1)).GetComponent<Text>().text = ">";
		// The back button calls the same OnEscape as the Escape key, so both go through the
		// listener below and close the menu in FrontPage.
		Btn("normalModeClose", normal.transform, 360, 140, normalEsc.OnEscape, "back");
		normalEsc.onEscape.AddListener(() => fp.CloseNormalModeMenu());

		var achieveInfo = LangText("achieveInfo", achieve.transform, "", 360, 1150, 660);
		var achieveList = UI("achieveList", achieve.transform, 360, 640, 660, 900, typeof(ScrollRect));
		var achieveContent = UI("achieveContent", achieveList.transform, 360, 640, 660, 900);
		achieveList.GetComponent<ScrollRect>().content = (RectTransform)achieveContent.transform;
		Btn("achievementClose", achieve.transform, 360, 140, achieveEsc.OnEscape, "close");
		achieveEsc.onEscape.AddListener(() => fp.CloseAchievement());

		// The hidden goPlay panel hosts a 0.5 s clip whose callback saves data before leaving the
		// scene, so progress is written before the scene changes.
		var goPlayAni = UI("goPlayEffect", Panel("goPlay", ui, false).transform, 360, 640, 200, 200, typeof(Animator)).GetComponent<Animator>();
		goPlayAni.AddClip("gotoplay", 0.5f, () => { fp.SaveData(); fp.GoNextScene(); });
		var story = Panel("story", ui, false);
		var storyAni = story.AddComponent<Animator>();
		// AnimatorEntry starts the panel in "comic" when it is shown. That clip has length 0, so
		// bgm1 starts at once. Each page then lasts 3 s: page1 swaps the text to story_02; page2
		// fades the music, starts bgm2 and shows story_03; page3 fades the music and changes
		// scene, about 9 s in total.
		story.AddComponent<AnimatorEntry>().state = "comic";
		var page = LangText("storyText", story.transform, "story_01", 360, 640, 660, 200);
		storyAni.AddClip("comic", 0f, () => { fp.ComicMusicHandler("bgm1"); storyAni.Play("page1"); });
		storyAni.AddClip("page1", 3f, () => { page.UpdateSingle("story_02", lang.GetText("story_02")); storyAni.Play("page2"); });
		storyAni.AddClip("page2", 3f, () => { fp.ComicMusicHandler("fadeout"); fp.ComicMusicHandler("bgm2"); page.UpdateSingle("story_03", lang.GetText("story_03")); storyAni.Play("page3"); });
		storyAni.AddClip("page3", 3f, () => { fp.ComicMusicHandler("fadeout2"); fp.GoNextScene(); });
		var loading = Panel("loading", ui, false);
		var loadingAni = loading.AddComponent<Animator>();
		LangText("loadingText", loading.transform, "loading", 360, 640);
		// The exit dialog is 600 by 400 and centred. "No" goes through exitEsc.OnEscape, like the
		// Escape key.
		var exit = Panel("exitPage", ui, false, 360, 640, 600, 400);
		var exitEsc = exit.AddComponent<EscapeBehaviour>();
		LangText("exitText", exit.transform, "exitConfirm", 360, 700);
		Btn("exitYes", exit.transform, 240, 560, () => fp.AppQuit(), "yes");
		Btn("exitNo", exit.transform, 480, 560, exitEsc.OnEscape, "no");
		var rule = RulePage(ui, out var ruleBlock);
		// The controller is created only after every object it refers to exists, and from here the
		// lambdas above can use it.
		fp = Go("FrontPage", ui, typeof(FrontPage)).GetComponent<FrontPage>();

		// Member names are passed as strings, so renaming a FrontPage field breaks this wiring
		// without a compile error.
		Set(fp, "stageSelectItemPrefab", Once("stageItem", StageItem));
		Set(fp, "achieveItemPrefab", Once("achieveItem", AchieveItem));
		Set(fp, "soundSwitch", sound);
		Set(fp, "musicSwitch", music);
		Set(fp, "socialSwitch", social);
		// The panel Animators are added here and not earlier, only to be handed to FrontPage.
		Set(fp, "normalModePanelAni", normal.AddComponent<Animator>());
		Set(fp, "achievementPanelAni", achieve.AddComponent<Animator>());
		Set(fp, "scrollSnap", snap);
		Set(fp, "scrollSnapSound", "scroll");
		Set(fp, "achieveScrollRect", achieveList.GetComponent<ScrollRect>());
		Set(fp, "achieveContentRoot", achieveContent);
		Set(fp, "achieveInfoText", achieveInfo);
		Set(fp, "logoBulletAni", logo.gameObject.AddComponent<Animator>());
		Set(fp, "goPlayAni", goPlayAni);
		Set(fp, "storyAni", storyAni);
		Set(fp, "storyBGM1", "bgm_story1");
		Set(fp, "storyBGM2", "bgm_story2");
		Set(fp, "loadingPage", loading);
		Set(fp, "loadingAni", loadingAni);
		Set(fp, "exitPageUI", exitEsc);
		Set(fp, "stageSelectContentRoot", new List<GameObject> { content });
		Set(fp, "rulePage", rule);
		Set(fp, "ruleDelayBlock", ruleBlock);
		Set(fp, "testObjects", tests);
		// Shop is built last and fills shopPanel and shopEsc, which the three shop buttons read
		// when clicked.
		Shop(ui, out shopPanel, out shopEsc);
		shopEsc.onEscape.AddListener(fp.SaveData);
		// The path must match the hierarchy Shop builds; if it does not, Find returns null and
		// this line throws. Switching to the upgrade tab saves data, just as closing the shop
		// does.
		shopPanel.transform.Find("tabs/upgradeTab").GetComponent<Button>().onClick.AddListener(fp.SaveData);
	}

	/// <summary>
	/// Template for one stage cell, 200 by 160, wired into a StageSelectUICtrl.
	/// </summary>
	static GameObject StageItem() {
		var go = Root("stageItem", 200, 160);
		var t = go.transform;
		go.AddComponent<CloneNames>();
		var s = go.AddComponent<StageSelectUICtrl>();
		var bg = Img("bg", t);
		s.bg = bg;
		s.bgAni = bg.gameObject.AddComponent<Animator>();
		// All three backgrounds share one blank sprite, so the states differ only by colour: white
		// when unlocked, yellow when selected, and a gray number when locked.
		s.unlockBg = s.lockBg = s.selectedBg = Spr("blank");
		s.unlockBgColor = s.unlockNumColor = Color.white;
		s.selectedBgColor = s.selectedNumColor = Color.yellow;
		s.lockNumColor = Color.gray;
		s.stageButton = Btn("stage#", t, 0, 0);
		s.text = s.stageButton.GetComponent<Text>();
		s.playButton = Btn("playButton", t, 0, -50, null, "play");
		s.unselectedObj = UI("unselected", t);
		s.lockObj = LangText("lock", t, "locked").gameObject;
		// Each of the three stars is an ObjectSwitch whose obj1 is a "*" label, assigned in order
		// to star1 through star3.
		var stars = new ObjectSwitch[3];
		for (int i = 0; i < 3; i++) {
			stars[i] = UI("star" + (i + 1), t).AddComponent<ObjectSwitch>();
			stars[i].obj1 = Label("star", stars[i].transform, "*").gameObject;
		}
		s.star1 = stars[0];
		s.star2 = stars[1];
		s.star3 = stars[2];
		return go;
	}
}
