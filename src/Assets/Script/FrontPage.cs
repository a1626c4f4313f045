/*
 * Runs the front menu scene. Awake initializes shared services, and Start wires the sound and
 * music toggles, builds the paged stage-select grid and the achievement list, applies saved weapon
 * upgrades, then opens either the normal-mode menu at the saved stage or the logo view. GameData's
 * nowPlayMode and nowStageNumber are the shared state. Stage buttons and SetSelectStage write
 * them, and nowStageNumber also indexes stageSelectItems. Starting play runs the "gotoplay"
 * animation. GoNextScene then shows the story once for stage 0, or else shows the loading page and
 * loads the "game" scene asynchronously.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using System.Text;
using System.Collections;

public class FrontPage : MonoSingleton<FrontPage>
{
    #region [UI]
    [Header("UI")]
    [SerializeField]
    UnityEngine.Object stageSelectItemPrefab;
    [SerializeField]
    UnityEngine.Object achieveItemPrefab;
    [SerializeField]
    Toggle soundSwitch;
    [SerializeField]
    Toggle musicSwitch;
    [SerializeField]
    ObjectSwitch socialSwitch;
    [SerializeField]
    Animator normalModePanelAni;
    [SerializeField]
    Animator achievementPanelAni;
    [SerializeField]
    ScrollSnap scrollSnap;
    [SerializeField]
    string scrollSnapSound;
    [SerializeField]
    ScrollRect achieveScrollRect;
    [SerializeField]
    GameObject achieveContentRoot;
    [SerializeField]
    LangTextCtrl achieveInfoText;
    [SerializeField]
    Animator logoBulletAni;

    [SerializeField]
    [ReadOnly]
    GameObject goPlayBtn;
    [SerializeField]
    Animator goPlayAni;

    bool showStory;
    [SerializeField]
    Animator storyAni;
    [SerializeField]
    string storyBGM1;
    [SerializeField]
    string storyBGM2;

    [SerializeField]
    GameObject loadingPage;
    [SerializeField]
    Animator loadingAni;

    [SerializeField]
    EscapeBehaviour exitPageUI;
    #endregion

    #region [Setting]
    GlobalSetting gsetting;
    AudioMgr audioMgr;
    GameData gdata;
    EscapeMgr escMgr;
    /// <summary>
    /// Item i belongs to stage i. SetSelectStage indexes this list directly, so
    /// InitialSelectStagePage must fill it before any selection is made.
    /// </summary>
    List<StageSelectUICtrl> stageSelectItems = new List<StageSelectUICtrl>();
    [SerializeField]
    List<GameObject> stageSelectContentRoot = new List<GameObject>();
    /// <summary>
    /// Items per page; a stage's page is stage / capacity, e.g. stage 17 with capacity 15 is on
    /// page 1.
    /// </summary>
    [SerializeField]
    int stageSelectContentCapacity = 15;
    [SerializeField]
    float storyFadeoutSec = 2;
    /// <summary>
    /// stage select page index
    /// </summary>
    [Header("Read Only Values")]
    [SerializeField]
    [ReadOnly]
    int normalSelectPageNumber;
    /// <summary>
    /// Guard so InitialAchievePage builds its items only once, until ClearAchievePage resets it.
    /// </summary>
    bool initialAchievePage;
    [SerializeField]
    float unlockRuleUIDelay = 1;
    [SerializeField]
    ObjectSwitchGroup rulePage;
    /// <summary>
    /// Keyed by the weapon config key. Entries are created by InitialWeapon(true) and only
    /// refreshed in place by InitialWeapon(false).
    /// </summary>
    public Dictionary<string, WeaponData> allWeapons = new Dictionary<string, WeaponData>();
    [SerializeField]
    GameObject ruleDelayBlock;
    #endregion

    #region [Unity Event]
    void Awake()
    {
        MonoSingleton<InitialProxy>.Instance.Initial();
        GameSocial.SetupPlayGameServices(Resources.Load("Configs/social") as TextAsset);
    }

    void Start()
    {
        Time.timeScale = 1;

        var isTest = ScriptableSingleton<IdentificationSetting>.Instance.IsTest;
        // Test-only objects are shown only when the identification setting marks the build as a
        // test.
        for (int i = 0; i < testObjects.Count; i++)
        {
            testObjects[i].SetActive(isTest);
        }

        MonoSingleton<LangMgr>.Instance.Initial();
        audioMgr = MonoSingleton<AudioMgr>.Instance;
        gdata = MonoSingleton<GameData>.Instance;
        gsetting = ScriptableSingleton<GlobalSetting>.Instance;
        escMgr = MonoSingleton<EscapeMgr>.Instance;

        soundSwitch.isOn = GamePrefs.SoundSwitch;
        musicSwitch.isOn = GamePrefs.MusicSwitch;
        socialSwitch.IsOn = GameSocial.isLogin;
        // When not logged in to the social service, the saved login flag is cleared and saved so
        // it matches.
        if (!GameSocial.isLogin)
        {
            gdata.SocialLogin = false;
            gdata.Save();
        }

        soundSwitch.onValueChanged.AddListener(ison =>
        {
            OnSoundChanged(ison);
        });

        musicSwitch.onValueChanged.AddListener(ison =>
        {
            OnMusicChanged(ison);
        });

        MonoSingleton<AdMgr>.Instance.HideBanner();
        // This must run before the SetSelectStage call below, since that call indexes the items
        // this builds.
        InitialSelectStagePage();
        InitialAchievePage();
        MonoSingleton<IABManager>.Instance.Initial();
        MonoSingleton<IABManager>.Instance.enabled = true;
        InitialWeapon(true);

        if (gdata.nowPlayMode == PlayMode.Normal)
        {
            achievementPanelAni.gameObject.SetActive(false);
            OpenNormalModeMenu(true);
            // Snaps to the page holding the saved stage, e.g. stage 20 with capacity 15 is page 1.
            scrollSnap.SetToIndex(gdata.nowStageNumber / stageSelectContentCapacity);
            SetSelectStage(gdata.nowStageNumber);
        }
        else
        {
            normalModePanelAni.gameObject.SetActive(false);
            achievementPanelAni.gameObject.SetActive(false);
            SetLogoBullet(true);
        }

        scrollSnap.onEndSnap.AddListener(n =>
        {
            audioMgr.Play(scrollSnapSound);
        });

        gdata.frontPageCount++;
        if (GamePrefs.MusicSwitch)
        {
            audioMgr.Play(gsetting.FrontPageBGM, AudioChannel.BGM);
        }
        MonoSingleton<GameSocial>.Instance.CheckFirstTimeSocialLogin();
    }

    void Update()
    {
        // Escape opens the exit page only when nothing is on the escape manager's stack and
        // escapes are currently accepted.
        if (Input.GetKeyDown(KeyCode.Escape) && escMgr.StackCount == 0 && escMgr.AcceptEscape)
        {
            StartCoroutine(escMgr.IgnoreEscape());
            exitPageUI.gameObject.SetActive(true);
            exitPageUI.Focus();
        }
    }
    #endregion

    /// <summary>
    /// For each weapon config, splits Ability on ';' and looks up the upgrade named weapon name
    /// plus ability. A saved level above 1 sets that ability's value to AbilityWithCostList[level -
    /// 1].val, so level 3 uses entry 2, while level 1 keeps the base value. With init false, every
    /// key must already exist from an earlier init call.
    /// </summary>
    public void InitialWeapon(bool init)
    {
        var globalCfg = MonoSingleton<GlobalConfig>.Instance;
        var allwpcfg = globalCfg.GetAllWeapon();

        char[] splitter = new char[]{';'};
        foreach (var cfg in allwpcfg)
        {
            var wpcfg = cfg.Value;
            var abilities = wpcfg.Ability.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var ab in abilities)
            {
                string upgradename = wpcfg.Name + ab;
                var abLv = gdata.GetUpgradeLv(upgradename);
                if (abLv > 1)
                {
                    var upgrade = globalCfg.GetUpgrade(upgradename);
                    // Levels beyond the upgrade's list are ignored and leave the config value as
                    // it was.
                    if (abLv - 1 < upgrade.AbilityWithCostList.Count)
                    {
                        wpcfg.SetLvValue(ab, upgrade.AbilityWithCostList[abLv - 1].val);
                    }
                }
            }
            if (init)
            {
                allWeapons[cfg.Key] = new WeaponData(wpcfg);
            }
            else
            {
                allWeapons[cfg.Key].cfg = wpcfg;
            }
        }

        // The bullet data is loaded into the weapons only after all their configs have been set.
        gdata.LoadBullet(allWeapons);
    }

    /// <summary>
    /// Looks for the rule page member whose GameObject name equals the weapon's config name and
    /// shows only the first match. Unknown weapons only log a warning.
    /// </summary>
    public void OnUnlockWeapon(string weapon)
    {
        WeaponData wpdata;
        if(allWeapons.TryGetValue(weapon, out wpdata))
        {
            foreach(var m in rulePage.members)
            {
                if(m.name == wpdata.cfg.Name)
                {
                    StartCoroutine("ShowUnlockUI", m);
                    break;
                }
            }
        }
        else
        {
            Log.W("OnUnlockWeapon error: " + weapon);
        }
    }

    /// <summary>
    /// Blocks escape and shows a blocker during a real-time delay, so timeScale does not affect it.
    /// It then opens the rule page on the member, focuses the page's EscapeBehaviour if it has one,
    /// and accepts escape again.
    /// </summary>
    IEnumerator ShowUnlockUI(ObjectSwitch m)
    {
        escMgr.AcceptEscape = false;
        ruleDelayBlock.SetActive(true);

        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(unlockRuleUIDelay));
        ruleDelayBlock.SetActive(false);

        rulePage.gameObject.SetActive(true);
        rulePage.SetOn(m);
        var escBeh = rulePage.GetComponent<EscapeBehaviour>();
        if (escBeh != null)
        {
            escBeh.Focus();
        }
        escMgr.AcceptEscape = true;
    }

    /// <summary>
    /// initial stage items this page
    /// </summary>
    void InitialSelectStagePage()
    {
        #region [testing require unlock]
        // Writes a Normal stage history entry for each of the first UnlockNormalStage stages,
        // capped by NormalStageCount.
        var savedata = ScriptableSingleton<DefaultGameSaveData>.Instance;
        for (int i = 0; i < gsetting.NormalStageCount && i < savedata.UnlockNormalStage; i++)
        {
            gdata.SetStageHistory(PlayMode.Normal, i, 0, 0, false);
        }
        #endregion

        int pageIndex = 0;
        var nowContentRoot = stageSelectContentRoot[pageIndex];
        // j counts items on the current page and resets when it reaches capacity, e.g. with 15,
        // stages 0–14 go to root 0 and stage 15 starts root 1. If the roots run out, the remaining
        // items stay on the last root.
        for (int i = 0, j = 0; i < gsetting.NormalStageCount; i++, j++)
        {
            if (j == stageSelectContentCapacity)
            {
                pageIndex++;
                j = 0;
                if (pageIndex < stageSelectContentRoot.Count)
                {
                    nowContentRoot = stageSelectContentRoot[pageIndex];
                }
            }

            var item = Common.GenFromPrefab<StageSelectUICtrl>(stageSelectItemPrefab, false, nowContentRoot);
            stageSelectItems.Add(item);

            var stageHistory = gdata.GetStageHistory(PlayMode.Normal, i);
            item.Initial((i + 1).ToString(), stageHistory.star, stageHistory.locked);

            // A per-iteration copy, because the lambdas would otherwise all capture the shared
            // loop variable and see its final value.
            var sti = i;
            // Clears runtime listeners on the item before adding new ones, so each click handler
            // is registered once.
            item.stageButton.onClick.RemoveAllListeners();
            item.stageButton.onClick.AddListener(BtnClick);
            item.stageButton.onClick.AddListener(() => { SetSelectStage(sti); });

            item.playButton.onClick.RemoveAllListeners();
            item.playButton.onClick.AddListener(BtnClick);
            // Play order: click sound, record this button as the anchor for the go-play animation,
            // then start the stage.
            item.playButton.onClick.AddListener(() => { SetGoPlayBtn(item.playButton.gameObject); });
            item.playButton.onClick.AddListener(() => { GoNormalMode(sti); });
            item.gameObject.SetActive(true);
        }

        // A stage number of 0 triggers a search of Normal history from the end for the last
        // unlocked stage. That stage is selected and its page snapped. Example: stages 0–4
        // unlocked with capacity 15 gives stage 4 on page 0. If none is unlocked, the stage stays
        // 0 and no snap happens.
        if (gdata.nowStageNumber == 0)
        {
            List<StageHistory> result;
            if (gdata.StageHistoryData.TryGetValue(PlayMode.Normal.ToString(), out result))
            {
                int lastUnlockedStage = 0;
                for (int i = result.Count - 1; i >= 0; i--)
                {
                    if (!result[i].locked)
                    {
                        lastUnlockedStage = i;
                        normalSelectPageNumber = i / stageSelectContentCapacity;
                        scrollSnap.SetToIndex(normalSelectPageNumber);
                        break;
                    }
                }
                gdata.nowStageNumber = lastUnlockedStage;
            }
        }
        else
        {
            normalSelectPageNumber = gdata.nowStageNumber / stageSelectContentCapacity;
            scrollSnap.SetToIndex(normalSelectPageNumber);
        }
        // Reloads the language asset so text on the newly created items is updated.
        MonoSingleton<LangMgr>.Instance.LoadLangAssetAndUpdate(gdata.Lang);
    }

    /// <summary>
    /// Initial the achievements in this page
    /// </summary>
    void InitialAchievePage()
    {
        if (initialAchievePage)
        {
            return;
        }

        var globalCfg = MonoSingleton<GlobalConfig>.Instance;
        int totalRankPassed = 0;
        int totalRankCounts = 0;
        // Walks every AchievementType value and skips any type that has no config.
        foreach (var achType in (AchievementType[])Enum.GetValues(typeof(AchievementType)))
        {
            var config = globalCfg.GetAchieve(achType);
            if (config != null)
            {
                var achieveObj = Common.GenFromPrefab<AchieveItemUICtrl>(achieveItemPrefab, false, achieveContentRoot);
                var userLv = gdata.GetAchieveLv(achType);
                var userVal = gdata.GetHistoryRecord(GameSaveData.GetRelatedHistoryRecordType(config.AchieveType));
                // BigSpender's recorded value is divided by 10000 for Chinese languages and by
                // 1000 otherwise before it is shown.
                if (config.AchieveType == AchievementType.BigSpender)
                {
                    if(gdata.Lang == SystemLanguage.ChineseSimplified || gdata.Lang == SystemLanguage.ChineseTraditional)
                        userVal = userVal / 10000;
                    else
                        userVal = userVal / 1000;
                }

                totalRankPassed += userLv;
                totalRankCounts += config.LevelCfg.Count;

                // A user level at or past the level count means max rank, and Shootthemup shows it
                // without description or value.
                if (userLv >= config.LevelCfg.Count)
                {
                    if (config.AchieveType == AchievementType.Shootthemup)
                    {
                        achieveObj.InitialMaxRank(achieveScrollRect, userLv, config.Title);
                    }
                    else
                    {
                        achieveObj.InitialMaxRank(achieveScrollRect, userLv, config.Title, config.Description, userVal.ToString());
                    }
                }
                else
                {
                    // userLv counts levels passed, so the next goal is LevelCfg[userLv], e.g.
                    // level 2 shows the third level's condition and reward.
                    var reachCfg = config.LevelCfg[userLv];
                    switch (reachCfg.AchieveRewardType)
                    {
                        case RewardType.Normal:
                            // For BigSpender in Chinese the condition is divided by 10 and the
                            // switch exits early. Other languages fall through to the general
                            // Normal display.
                            if(config.AchieveType == AchievementType.BigSpender)
                            {
                                if(gdata.Lang == SystemLanguage.ChineseSimplified || gdata.Lang == SystemLanguage.ChineseTraditional)
                                {
                                    achieveObj.Initial(achieveScrollRect, userLv,
                                    config.Title, userVal, reachCfg.ConditionVal / 10,
                                    reachCfg.Coin, reachCfg.Token);
                                    achieveObj.SetDes(config.Description, (reachCfg.ConditionVal / 10).ToString());
                                    break;
                                }
                            }
                            achieveObj.Initial(achieveScrollRect, userLv,
                                config.Title, userVal, reachCfg.ConditionVal,
                                reachCfg.Coin, reachCfg.Token);
                            achieveObj.SetDes(config.Description, reachCfg.ConditionVal.ToString());
                            break;
                        // The special value is shown as a rounded percentage, e.g. SpVal 0.15
                        // gives "15".
                        case RewardType.DropCoin:
                            achieveObj.Initial(achieveScrollRect, userLv,
                                config.Title, userVal, reachCfg.ConditionVal, reachCfg.SpText,
                                Mathf.RoundToInt(reachCfg.SpVal * 100).ToString());
                            achieveObj.SetDes(config.Description, reachCfg.ConditionVal.ToString());
                            break;
                        case RewardType.AmmoDiscount:
                            achieveObj.Initial(achieveScrollRect, userLv,
                                config.Title, userVal, reachCfg.ConditionVal, reachCfg.SpText,
                                Mathf.RoundToInt(reachCfg.SpVal * 100).ToString());
                            achieveObj.SetDes(config.Description, reachCfg.ConditionVal.ToString());
                            break;
                    }
                }
            }
        }

        // Totals cover every configured achievement, and the drop-coin and ammo-discount bonuses
        // are shown as rounded percentages.
        achieveInfoText.SetLangKey("achievementsInfo", totalRankPassed.ToString(), totalRankCounts.ToString(),
            Mathf.RoundToInt(gdata.DropCoinBonus * 100).ToString(), Mathf.RoundToInt(gdata.AmmoDiscountBonus * 100).ToString());
        MonoSingleton<LangMgr>.Instance.LoadLangAssetAndUpdate(gdata.Lang);
        initialAchievePage = true;
    }

    /// <summary>
    /// destroy all achieve objects in this page
    /// </summary>
    void ClearAchievePage()
    {
        var childCount = achieveContentRoot.transform.childCount;
        // Destroys children from the last index down to the first.
        for (int i = childCount - 1; i >= 0; i--)
        {
            GameObject.DestroyObject(achieveContentRoot.transform.GetChild(i).gameObject);
        }
        // Also removes runtime listeners from the scroll rect and clears the guard, so
        // InitialAchievePage builds everything again.
        achieveScrollRect.onValueChanged.RemoveAllListeners();
        initialAchievePage = false;
    }

    /// <summary>
    /// Destroy all achieve objects in this page and then initial them again
    /// </summary>
    public void ReInitialAchievePage()
    {
        ClearAchievePage();
        InitialAchievePage();
    }

    public void SetLogoBullet(bool enable)
    {
        logoBulletAni.SetBool("logo_bullet", enable);
    }

    #region [Button Event]
    public void OnSoundChanged(bool isOn)
    {
        if (audioMgr != null)
        {
            audioMgr.SoundSwitch(isOn);
            BtnClick();
        }
    }

    public void OnMusicChanged(bool isOn)
    {
        if (audioMgr != null)
        {
            audioMgr.MusicSwitch(isOn);
            // Chooses play or stop from GamePrefs.MusicSwitch as read after the MusicSwitch call
            // above.
            if (GamePrefs.MusicSwitch)
            {
                audioMgr.Play(gsetting.FrontPageBGM, AudioChannel.BGM);
            }
            else
            {
                audioMgr.Stop(AudioChannel.BGM);
            }
            BtnClick();
        }
    }

    public void BtnClick()
    {
        if (audioMgr != null)
        {
            audioMgr.Play("click");
        }
    }

    public void PlayAudio(string str)
    {
        if (audioMgr != null)
        {
            audioMgr.Play(str);
        }
    }

    /// <summary>
    /// save game data
    /// </summary>
    public void SaveData()
    {
        // Weapon bullets are written into the game data before the save call.
        gdata.SaveBullet(allWeapons);
        gdata.Save();
    }

    /// <summary>
    /// show achievement panel
    /// </summary>
    public void OpenAchievement()
    {
        SetLogoBullet(false);
        achievementPanelAni.gameObject.SetActive(true);
        achievementPanelAni.SetBool("slide_stay_in", true);
    }

    /// <summary>
    /// hide achievement panel
    /// </summary>
    public void CloseAchievement()
    {
        achievementPanelAni.SetBool("slide_stay_in", false);
        SetLogoBullet(true);
    }

    /// <summary>
    /// show normal mode panel
    /// </summary>
    /// <param name="immediate">start without animation</param>
    public void OpenNormalModeMenu(bool immediate=false)
    {
        SetLogoBullet(false);
        normalModePanelAni.gameObject.SetActive(true);
        // Immediate opening fires a trigger to skip the slide. Only the animated path also
        // re-highlights the current stage, since Start does that itself.
        if (immediate)
        {
            normalModePanelAni.SetBool("slide_stay_in", true);
            normalModePanelAni.SetTrigger("immediate_in");
        }
        else
        {
            normalModePanelAni.SetBool("slide_stay_in", true);
            SetSelectStage(gdata.nowStageNumber);
        }
    }

    /// <summary>
    /// hide normal mode panel
    /// </summary>
    public void CloseNormalModeMenu()
    {
        normalModePanelAni.SetBool("slide_stay_in", false);
        SetLogoBullet(true);
    }

    /// <summary>
    /// Deselects the item at the previous nowStageNumber before storing and selecting the new one.
    /// Both numbers must be valid indexes into stageSelectItems, and the mode is forced to Normal.
    /// </summary>
    public void SetSelectStage(int stageNumber)
    {
        stageSelectItems[gdata.nowStageNumber].SetSelected(false);
        gdata.nowPlayMode = PlayMode.Normal;
        gdata.nowStageNumber = stageNumber;
        stageSelectItems[stageNumber].SetSelected(true);
    }

    public void GoNormalMode(int stageNumber)
    {
        gdata.nowPlayMode = PlayMode.Normal;
        gdata.nowStageNumber = stageNumber;
        Log.L("PlayMode: " + gdata.nowPlayMode + ": " + gdata.nowStageNumber);

        // Stage 0 sets showStory, so the next GoNextScene shows the story before loading.
        if (stageNumber == 0)
        {
            showStory = true;
        }
        GoToPlay();
    }

    /// <summary>
    /// Challenge mode always starts at stage number 0. The go-play animation is anchored to
    /// whichever button SetGoPlayBtn last stored, if any.
    /// </summary>
    public void GoChallengeMode()
    {
        gdata.nowPlayMode = PlayMode.Challenge;
        gdata.nowStageNumber = 0;
        Log.L("PlayMode: " + gdata.nowPlayMode + ": " + gdata.nowStageNumber);

        GoToPlay();
    }

    public void SetGoPlayBtn(GameObject obj)
    {
        goPlayBtn = obj;
    }

    void GoToPlay()
    {
        SetLogoBullet(false);
        // The animation's parent is activated first, then the animation is moved under the clicked
        // play button when one is recorded.
        goPlayAni.transform.parent.gameObject.SetActive(true);
        if (goPlayBtn != null)
        {
            Common.ChangGOParent(goPlayAni.gameObject, goPlayBtn);
        }
        goPlayAni.SetTrigger("gotoplay");
    }

    /// <summary>
    /// Maps a key to a music action on the BGM or BGM2 channel, and unknown keys only log a
    /// warning.
    /// </summary>
    public void ComicMusicHandler(string key)
    {
        switch (key)
        {
            case "bgm1":
                audioMgr.Play(storyBGM1, AudioChannel.BGM, true);
                break;
            case "bgm2":
                audioMgr.Play(storyBGM2, AudioChannel.BGM2, true);
                break;
            case "fadeout":
                audioMgr.FadeOut(AudioChannel.BGM, storyFadeoutSec);
                break;
            case "fadeout2":
                audioMgr.FadeOut(AudioChannel.BGM2, storyFadeoutSec);
                break;
            default:
                Log.W("[ComicMusicHandler] no this key");
                break;
        }
    }

    public void GoNextScene()
    {
        // The first call after choosing stage 0 stops the BGM, clears the flag and shows the
        // story, so the next call takes the loading path.
        if (showStory)
        {
            audioMgr.Stop(AudioChannel.BGM);
            showStory = false;
            storyAni.gameObject.SetActive(true);
        }
        else
        {
            SetLogoBullet(false);
            loadingPage.SetActive(true);
            loadingAni.SetTrigger("loading");
            // Loading starts 0.5 s after the loading trigger fires.
            Invoke("StartLoad", 0.5f);
        }
    }

    void StartLoad()
    {
        StartCoroutine(LoadNextScene());
    }

    IEnumerator LoadNextScene()
    {
        // Disables the in-app purchase manager before leaving the scene.
        MonoSingleton<IABManager>.Instance.enabled = false;
        AsyncOperation async = SceneManager.LoadSceneAsync("game");
        // Activation is held back, so the loop waits until progress reaches 0.9, where Unity
        // pauses a load whose activation is not allowed. Activation is then allowed and the
        // operation is awaited to completion.
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                break;
            }
            yield return null;
        }
        async.allowSceneActivation = true;
        yield return async;
    }

    public void AppQuit()
    {
        Application.Quit();
    }

    public void ShowSocialLeaderboard()
    {
        var social = MonoSingleton<GameSocial>.Instance;
        // The leaderboard opens only if the login callback finds the user logged in. The social
        // switch is then turned on to match.
        social.TrySocialLogin(() =>
        {
            if (GameSocial.isLogin)
            {
                socialSwitch.IsOn = true;
                social.ShowAllLeaderboard();
            }
        });
    }

    public void ShowSocialAchievement()
    {
        var social = MonoSingleton<GameSocial>.Instance;
        // Same login gate as the leaderboard, but it opens the achievement list.
        social.TrySocialLogin(() =>
        {
            if (GameSocial.isLogin)
            {
                socialSwitch.IsOn = true;
                social.ShowAchievement();
            }
        });
    }
    #endregion

    #region [Debug Key]
    [SerializeField]
    List<GameObject> testObjects = new List<GameObject>();

    /// <summary>
    /// debug key event
    /// </summary>
    /// <param name="add"></param>
    public void DebugKeyAddCoin(int add)
    {
        // Debug-only change to the coin balance, with no save call here.
        gdata.GameCoin += add;
    }

    /// <summary>
    /// debug key event
    /// </summary>
    /// <param name="add"></param>
    public void DebugKeyAddToken(int add)
    {
        gdata.GameToken += add;
    }

    /// <summary>
    /// debug key event
    /// </summary>
    public void DebugKeyResetData()
    {
        // Resets all saved game data and quits the app.
        GameSaveData.GameDataReset();
        Application.Quit();
    }

    /// <summary>
    /// For each normal stage, loads its config and counts every monster name listed in the sections
    /// of each wave's pop groups. Each count times the monster's coin value is added to the stage
    /// total, and names with no monster config are skipped. One total per stage is logged, in stage
    /// order.
    /// </summary>
    void DebugKeyCalcNormalEarnCoin()
    {
        var globalconfig = MonoSingleton<GlobalConfig>.Instance;
        var logBuilder = new StringBuilder();
        for (int si = 0; si < gsetting.NormalStageCount; si++)
        {
            gdata.LoadStage(PlayMode.Normal, si);
            var wavecfglist = gdata.stageCfg.WaveCfgList;
            int totalStageCoin = 0;
            var monsterCounter = new Dictionary<string, int>();
            int wi = 0;
            foreach (var wcfg in wavecfglist)
            {
                wi++;
                // The counter is per wave, while totalStageCoin keeps adding across all waves of
                // the stage.
                monsterCounter.Clear();
                foreach (var gname in wcfg.PopGroups)
                {
                    var gcfg = globalconfig.GetPopGroup(gname);
                    foreach (var sect in gcfg.Sections)
                    {
                        foreach (var mname in sect)
                        {
                            if (!monsterCounter.ContainsKey(mname))
                            {
                                monsterCounter[mname] = 1;
                            }
                            else
                            {
                                monsterCounter[mname]++;
                            }
                        }
                    }
                }

                foreach (var c in monsterCounter)
                {
                    var mcfg = globalconfig.GetMonster(c.Key);
                    if (mcfg != null)
                    {
                        totalStageCoin += (mcfg.Coin * c.Value);
                    }
                }
            }
            logBuilder.AppendLine(totalStageCoin.ToString());
        }
        Log.L(logBuilder.ToString());
    }
    #endregion
}
