/*
 * Runs one play session of a stage in which monsters attack a gate, from scene load to the result
 * screen and the next scene. Start links the singleton managers, restores settings, builds the
 * effect pools, and then either shows rule pages or marks the session Ready. The UpdateBeh
 * coroutine turns Ready into InGame and ends the game when gate HP reaches zero, while SetWin ends
 * it as a win. MonsterDead, HurtGate and CureGate feed score, coins and HP during play, and
 * HandleGameResult turns those counters into stars, coins, history records and achievements.
 * Leaving goes through ShowAdToNextScene, which preloads the next scene and activates it only once
 * an interstitial has closed or been skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TouchScript;
using UnityEngine.SceneManagement;
using System.Text;
using Brivavan;
using GameAnalyticsSDK;

/// <summary>
/// The InGameMgr takes care of managing the game:
/// Scene lifecycle, won/lost, triggering cutscenes
/// </summary>
public class InGameMgr : MonoSingleton<InGameMgr> {
	/// <summary>
	/// One gate-health band. ratio is a percentage threshold that FindGateRatio divides by 100, pic
	/// is the gate sprite for the band, and music is the BGM key played while health stays in it.
	/// </summary>
	[System.Serializable]
	public class GateRatioValue {
		public float ratio;
		public Sprite pic;
		public string music;
	}
	/// <summary>
	/// Declaration order matters. OnGameEnd, SetWin and RulePageByStageEnd compare statuses with
	/// &lt;, so Init, RulePage and Ready count as before play, and Win and GameOver count as after
	/// GameEnd.
	/// </summary>
	private enum Status {
		Init,        //初始状态
		RulePage,    //规则介绍页面（新手引导用）
		Ready,       //载入完成
		InGame,      //游戏中
		GameEnd,     //游戏结束
		Win,         //胜利
		GameOver,    //失败
	}
	//*************** Read Only Values ***************
	[Header("Read Only Values")]
	[ReadOnly]
	[SerializeField]
	int gateHP = 50;
	/// <summary>
	/// gateNowHP stays within 0..gateHP, because HurtGate clamps it at zero and CureGate clamps it
	/// at the limit. gateHP itself is replaced from the upgrade table by UpdateGateHPLimit.
	/// </summary>
	[ReadOnly]
	[SerializeField]
	int gateNowHP = 50;

	/// <summary>
	/// Raw coins from this session's kills. Each kill already credits them to GameData;
	/// HandleGameResult multiplies the total to get the end-of-stage bonus, which is paid on top.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	int earnGameCoin;

	/// <summary>
	/// -1 means no band has been chosen yet. The first UpdateGateHPUI therefore always sees a
	/// change, sets the gate sprite and starts the band's music.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	int gateRatioIndex = -1;

	/// <summary>
	/// Scene to load on leaving. OnInterstitialClosed falls back to frontpage while it is still
	/// empty.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	string nextScene = string.Empty;

	/// <summary>
	/// Displayed and saved score: Score plus the critical and mass extras of kills that were not
	/// self-destructs.
	/// </summary>
	[ReadOnly]
    [SerializeField]
    int finalScore;
    /// <summary>
    /// Sum of Score over every monster that died, self-destructed or not. Together with
    /// stageScoreStarExtra it sets the star thresholds in CalcStarScore, so self-destructs raise
    /// the bar without adding to finalScore.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    int stageScoreBasic;
    /// <summary>
    /// Sum of ScoreCriticalExtra over every dead monster whose CriticalKillLimit is above zero,
    /// whether or not it was critically killed.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    int stageScoreStarExtra;
    [SerializeField]
    [ReadOnly]
    int monsterKillNum;
    [SerializeField]
    [ReadOnly]
    int criticalKillNum;
    /// <summary>
    /// Counts dead monsters that could be critically killed; criticalKillNum counts only those that
    /// were. Their quotient is the critical-kill ratio sent to analytics on a win.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    int criticalKillAllNum;
    /// <summary>
    /// Kills that fell inside a slaughter chain. The first kill of a chain is only counted when the
    /// second kill arrives.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    int slaughterNum;
    [ReadOnly]
    [SerializeField]
    int bigHorseKillNum;
    [SerializeField]
    [ReadOnly]
    int bigAlpacaKillNum;
    [ReadOnly]
    [SerializeField]
    int bigBearKillNum;
    [SerializeField]
    [ReadOnly]
    int bigRabbitKillNum;
    [SerializeField]
    [ReadOnly]
    int bigIronKillNum;
    /// <summary>
    /// Waves cleared. The wave label shows this value plus one, i.e. the wave now being fought.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    int playerWaveClearNum;

    [ReadOnly]
    [SerializeField]
    Status status = Status.Init;
    /// <summary>
    /// Time.time up to which the next kill continues the current chain; each counted kill moves it
    /// slaughterValidTime ahead. Time.time stops while timeScale is 0, so a pause does not use up
    /// the window.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    float slaughterEndTime;
    /// <summary>
    /// Number of kills in the current chain. A kill after the window resets it to 1, and
    /// slaughterInTurnExtraScore to that kill's mass extra.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    public int slaughterInTurnCounter;
    /// <summary>
    /// Mass extra score gathered by the current chain. It is paid into finalScore retroactively for
    /// the chain's first kill when the second kill lands.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    public int slaughterInTurnExtraScore;
    /// <summary>
    /// Set only by SetWin. Reaching zero gate HP leaves it false, so that ending is scored as a
    /// loss.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    bool gameWin;
    /// <summary>
    /// True when this win opened a next stage that was locked before. BackTitle then advances
    /// nowStageNumber.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    bool newUnlockStage = false;
    [ReadOnly]
    [SerializeField]
    bool allowInterstitialAd = true;
    /// <summary>
    /// Gate for LoadNextScene: the preloaded scene activates only after OnInterstitialClosed sets
    /// this.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    bool goNextScene = false;

    /// <summary>
    /// Y position of targetFlag, captured once in Start.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    float wallY;
	public int EarnGameCoin {
		get {
			return earnGameCoin;
		}
	}
	public Transform TargetFlag {
        get {
            return targetFlag;
        }
        private set {
            targetFlag = value;
        }
    }
    public float WallY { 
        get {
            return wallY;
        }
    }
    /// <summary>
    /// True only between OnGameStart and OnGameEnd.
    /// </summary>
    public bool InGame {
        get {
            return status == Status.InGame;
        }
    }
    /// <summary>
    /// False while paused through PauseOrResume. The Escape handler and OnApplicationPause act only
    /// when it is true.
    /// </summary>
    public bool IsPlay { get; private set; }
    public bool AllowInterstitialAd {
        get {
            return allowInterstitialAd;
        }
        set {
            allowInterstitialAd = value;
        }
    }

    /**********Serialized Value**********/
    [Header("InGame Params")]
    [SerializeField]
    float gateHPWarningRatio = 0.3f;
    [SerializeField]
    float unlockRuleUIDelay = 1f;
    /// <summary>
    /// Seconds after a kill during which another kill continues the slaughter chain.
    /// </summary>
    public float slaughterValidTime = 3f;
    /// <summary>
    /// Delay in scaled seconds between OnGameEnd and the comic or the result handling. It elapses
    /// only while timeScale is above zero.
    /// </summary>
    public float gameEndDelayTime = 1f;
    [SerializeField]
    float comicFadeoutSec = 2;

    /// <summary>
    /// Deactivated once in Start. hideInGameEnd objects are deactivated in OnGameEnd.
    /// </summary>
    [SerializeField]
    List<GameObject> hideInGameStart = new List<GameObject>();
    [SerializeField]
    List<GameObject> hideInGameEnd = new List<GameObject>();
    /// <summary>
    /// Bands searched in list order by FindGateRatio, so list them from highest to lowest ratio.
    /// UpdateBGM and UpdateGateHPUI index into this list, so it must not be empty.
    /// </summary>
    [SerializeField]
    List<GateRatioValue> gateRatioValue = new List<GateRatioValue>();
    /***********************************/
    [Header("UI")]
    [SerializeField]
    TutorialCtrl tutorialCtrl;
    [SerializeField]
    ObjectSwitchGroup rulePage;
    [SerializeField]
    GameObject ruleDelayBlock;
    [SerializeField]
    GameObject pausePage;
    [SerializeField]
    Slider gateHPUI;
    [SerializeField]
    Animator gateHPAni;
    [SerializeField]
    IntegerRunner scoreUI;
    [SerializeField]
    IntegerRunner coinUI;
    [SerializeField]
    Text playerWaveUI;
    [SerializeField]
    Text normalStageText;
    [SerializeField]
    Animator hurtEffect;
    [SerializeField]
    SlaughterUICtrl slaughterUI;
    [SerializeField]
    Text versionUI;
    [SerializeField]
    Toggle soundSwitch;
    [SerializeField]
    Toggle musicSwitch;
    [SerializeField]
    ObjectSwitch socialSwitch;
    [SerializeField]
    SummaryUICtrl summaryUICtrl;
    [SerializeField]
    SpriteRenderer gatePic;
    [SerializeField]
    RectTransform pausearea;
    [SerializeField]
    GameObject pauseTriggerObj;
    [SerializeField]
    ObjectSwitchGroup autoBuyAmmoMenu;
    [SerializeField]
    ObjectSwitchGroup langMenu;
    [SerializeField]
    GameObject uniWebViewObj;
    [SerializeField]
    GameObject webViewCloseBtn;
    /// <summary>
    /// Active only when IdentificationSetting reports a test build.
    /// </summary>
    [SerializeField]
    List<GameObject> testObjects = new List<GameObject>();
    //*********InGame Mgr Component*********
    AudioMgr audioMgr;
	GameData gdata;
    WeaponMgr weaponMgr;
    public DropMgr dropMgr;
    IABManager iabMgr;
    AdMgr adMgr;
    GlobalConfig gcfg;
    public LangMgr langMgr;
    EscapeMgr escMgr;
    /// <summary>
    /// Its NowWave selects the challenge-mode coin bonus in HandleGameResult.
    /// </summary>
    public MonsterMgr monsterMgr;
    /************************************/
    [Header("Events")]
    public UnityEvent onGameStart;
    public UnityEvent onGameEnd;
    public UnityEvent onMonsterDead;
    public UnityEvent onPauseButtonClick;
    /*************Object Pools************/
    [SerializeField]
    GameObject gameFieldBlock;
    [SerializeField]
    Transform targetFlag;

    /// <summary>
    /// Each prefab gets a pool built in Start with this object as owner. The Get...FromPool methods
    /// hand out instances, and the matching Discard methods return them.
    /// </summary>
    [SerializeField]
    UnityEngine.Object spurtingPrefab;
    AutoMonoPool spurtingPool;
    [SerializeField]
    UnityEngine.Object criticalkillPrefab;
    AutoMonoPool criticalkillPool;
    [SerializeField]
    UnityEngine.Object criticalPrefab;
    AutoMonoPool criticalPool;
    [SerializeField]
    UnityEngine.Object laserPrefab;
    AutoMonoPool laserPool;
    [SerializeField]
    UnityEngine.Object bulletflyPrefab;
    AutoMonoPool bulletflyPool;
    [SerializeField]
    UnityEngine.Object monsterPrefab;
    AutoMonoPool monsterPool;

    /// <summary>
    /// Shaken on every HurtGate call.
    /// </summary>
    [SerializeField]
    ShakeBehaviour gateShakeBeh;
    

    #region Monobehaviour

    /// <summary>
    /// Awake runs before OnEnable, so adMgr is already set when OnEnable subscribes to its
    /// interstitial events.
    /// </summary>
    void Awake() {
        //此处不能用InitialProxy.SingleInstance，会引发Unity的Bug
        MonoSingleton<InitialProxy>.Instance.Initial();
        adMgr = MonoSingleton<AdMgr>.Instance;//GameCenter登陆动作，必须在Awake里
    }

    /// <summary>
    /// A closed ad and a failed load both end in OnInterstitialClosed, so a failed load does not
    /// leave the pending scene change waiting.
    /// </summary>
    void OnEnable() {
        adMgr.onInterstitialClosed.AddListener(OnInterstitialClosed);
        adMgr.onInterstitialFailedToLoad.AddListener(OnInterstitialClosed);
    }

    /// <summary>
    /// Mirrors OnEnable, so the handler is not left registered on the ad manager after this object
    /// is disabled.
    /// </summary>
    void OnDisable() {
        adMgr.onInterstitialClosed.RemoveListener(OnInterstitialClosed);
        adMgr.onInterstitialFailedToLoad.RemoveListener(OnInterstitialClosed);
    }

    // Use this for initialization
    void Start() {
        // Test-only objects follow the build's test flag.
        bool isTest = ScriptableSingleton<IdentificationSetting>.Instance.IsTest;
        for (int i = 0; i < testObjects.Count; i++) {
            testObjects[i].SetActive(isTest);
        }

        audioMgr = MonoSingleton<AudioMgr>.Instance;
        gdata = MonoSingleton<GameData>.Instance;
        weaponMgr = MonoSingleton<WeaponMgr>.Instance;
        gcfg = MonoSingleton<GlobalConfig>.Instance;
        escMgr = MonoSingleton<EscapeMgr>.Instance;


        adMgr.HideBanner();
        // The pause area shrinks by the ad height, matching the banner that PauseOrResume shows
        // while paused.
        pausearea.sizeDelta = new Vector2(pausearea.sizeDelta.x, pausearea.sizeDelta.y - adMgr.AdHeight);

        // Any coin change, including the per-kill rewards in MonsterDead, refreshes the coin
        // counter through UpdateCoinUI.
        gdata.GameCoinChanged.AddListener(UpdateCoinUI);

        //载入游戏
        gdata.LoadStage(gdata.nowPlayMode, gdata.nowStageNumber);
        // With true, gateNowHP is filled to the new limit without touching the UI. The bar, band,
        // sprite and music are first applied by UpdateGateHPUI further down.
        UpdateGateHPLimit(true);

        weaponMgr.InitialWeapon();


        //读取存档
        coinUI.SetNumber(gdata.GameCoin, false);
        versionUI.text = "V " + ScriptableSingleton<IdentificationSetting>.Instance.GetVersion();

        /*****************Object Pool********************/

        iabMgr = MonoSingleton<IABManager>.Instance;
        // LoadNextScene disables the IAB manager again before leaving the scene.
        iabMgr.enabled = true;

        // The toggles are set before their listeners are added. Restoring the saved state
        // therefore does not call OnSoundChanged or OnMusicChanged, nor play their click sound.
        soundSwitch.isOn = GamePrefs.SoundSwitch;
        musicSwitch.isOn = GamePrefs.MusicSwitch;
        socialSwitch.IsOn = GameSocial.isLogin;
        soundSwitch.onValueChanged.AddListener((bool ison) => {
            OnSoundChanged(ison);
        });
        musicSwitch.onValueChanged.AddListener((bool ison) => {
            OnMusicChanged(ison);
        });

        // Menu entries are matched by GameObject name. Auto-buy entries must be named on or off in
        // any letter case. Language entries must carry a SystemLanguage name, which
        // OnClickSwitchLang parses back.
        string autoBuyAmmoCode = gdata.AutoBuyAmmo ? "on" : "off";
        foreach(ObjectSwitch menu in autoBuyAmmoMenu.members) {
            if(menu.name.ToLower() == autoBuyAmmoCode) {
                autoBuyAmmoMenu.SetOn(menu);
                break;
            }
        }
        foreach(ObjectSwitch menu in langMenu.members) {
            if(menu.name.ToLower() == gdata.Lang.ToString().ToLower()) {
                langMenu.SetOn(menu);
                break;
            }
        }
        // In a Chinese-only build, every language entry not named exactly Chinese is hidden.
        if(ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly) {
            foreach(ObjectSwitch menu in langMenu.members) {
                if(menu.name != "Chinese") {
                    menu.gameObject.SetActive(false);
                }
            }
        }

        IsPlay = true;
        wallY = targetFlag.transform.position.y;
        // The pools exist only from this point, so the Get...FromPool methods must not be called
        // before Start has run.
        spurtingPool = new AutoMonoPool(spurtingPrefab, this.gameObject);
        criticalkillPool = new AutoMonoPool(criticalkillPrefab, this.gameObject);
        criticalPool = new AutoMonoPool(criticalPrefab, this.gameObject);
        laserPool = new AutoMonoPool(laserPrefab, this.gameObject);
        bulletflyPool = new AutoMonoPool(bulletflyPrefab, this.gameObject);
        monsterPool = new AutoMonoPool(monsterPrefab, this.gameObject);
        /*************************************************/

        Dictionary<string, MonsterConfig> monsters = gcfg.GetAllMonster();
        // Loads one animator controller per monster config from Resources at
        // 2DAni/<AnimCtrl>/<AnimCtrl>. A missing asset stores null, which GetMonsterAniCtrl then
        // returns.
        foreach(var monster in monsters) {
            monsterAniCtrl[monster.Key] = Resources.Load("2DAni/" + monster.Value.AnimCtrl + "/" + monster.Value.AnimCtrl) as RuntimeAnimatorController;
        }

        foreach (GameObject obj in hideInGameStart) {
            obj.SetActive(false);
        }

        // Challenge mode shows a wave counter starting at 1. Other modes show the one-based stage
        // number, so stage index 0 reads 1.
        if (gdata.nowPlayMode == PlayMode.Challenge) {
            playerWaveUI.text = "1";
            playerWaveUI.transform.parent.gameObject.SetActive(true);
            normalStageText.transform.parent.gameObject.SetActive(false);
        } else {
            playerWaveUI.transform.parent.gameObject.SetActive(false);
            normalStageText.text = (gdata.nowStageNumber + 1).ToString();
            normalStageText.transform.parent.gameObject.SetActive(true);
        }
        

        tutorialCtrl.Initial();

        //Check正式游戏之前的Rule Sheet
        if (gdata.InGameDirectionCount > 0) {
            // While introduction pages are still owed, the rule page comes first, and RulePageEnd
            // continues to the per-stage check afterwards. Otherwise that check runs at once and
            // may move straight to Ready.
            rulePage.gameObject.SetActive(true);
            EscapeBehaviour escBeh = rulePage.GetComponent<EscapeBehaviour>();
            if (escBeh != null) {
                escBeh.Focus();
            }
        } else {
            rulePage.gameObject.SetActive(false);
            CheckRulePageByStage();
        }

        // First UI refresh. gateRatioIndex changes from -1 here, which sets the gate sprite and
        // starts the BGM.
        UpdateGateHPUI();
        langMgr = MonoSingleton<LangMgr>.Instance;
        langMgr.Initial();
        // Time.timeScale is global and survives scene loads, so a session left paused would
        // otherwise start frozen.
        Time.timeScale = 1f;
        StartCoroutine(UpdateBeh());

        if (gdata.nowPlayMode == PlayMode.Normal) {
            // The stage label is zero-padded and one-based: index 4 gives Stage05.
            GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusStart, gdata.nowPlayMode.ToString(), "Stage" + (gdata.nowStageNumber + 1).ToString("d2"));
        } else {
            GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusStart, gdata.nowPlayMode.ToString());
        }
    }

    /// <summary>
    /// 更新逻辑
    /// </summary>
    void Update() {
        // Escape opens the pause only while playing, with no escape-handled screen on escMgr's
        // stack and escapes currently accepted.
        if (status == Status.InGame && Input.GetKeyDown(KeyCode.Escape) && IsPlay && escMgr.StackCount == 0 && escMgr.AcceptEscape) {
            StartCoroutine(escMgr.IgnoreEscape(0.5f));
            onPauseButtonClick.Invoke();
        }
    }
    #endregion
    /*
     * System EventListener
     */

    IEnumerator UpdateBeh() {
        // Polled once per frame until GameEnd. A Ready status becomes InGame one frame after
        // OnGameReady, and zero gate HP ends the game with gameWin still false. SetWin ends the
        // game directly, and the loop exits on its next check.
        while (status != Status.GameEnd) {
            switch (status) {
                case Status.InGame:
                    if (gateNowHP <= 0) {
                        OnGameEnd();
                        yield break;
                    }
                    break;
                case Status.Ready:
                    OnGameStart();
                    break;
            }
            yield return null;
        }
    }

    private void OnApplicationPause(bool pauseStatus) {
        // If the app is backgrounded during play, the pause page opens and PauseOrResume saves. In
        // any other state, only bullets and data are saved; gdata is null-checked because Start
        // assigns it.
        if (pauseStatus) {
            if (InGame && IsPlay) {
                pausePage.SetActive(true);
                PauseOrResume(true);
            } else {
                if (gdata != null) {
                    gdata.SaveBullet(weaponMgr.allWeapons);
                    gdata.Save();
                }
            }
        }
    }

    /// <summary>
    /// 游戏暂停或继续，该函数无任何UI动画显示控制
    /// </summary>
    /// <param name="pause"></param>
    public void PauseOrResume(bool pause) {
        // Bullets and game data are saved on both pause and resume.
        IsPlay = !pause;
        gdata.SaveBullet(weaponMgr.allWeapons);
        gdata.Save();
        if (pause) {
            audioMgr.Pause(AudioChannel.Any);
            gameFieldBlock.SetActive(true);
            // Market items are requested only while the list is still empty.
            if (iabMgr.marketItems.Count == 0) {
                iabMgr.RefreshMarketItems();
            }
            adMgr.ShowBanner();
            // timeScale 0 freezes Time.time, WaitForSeconds and Invoke. ShowUnlockUI waits in real
            // seconds, so it still runs while paused.
            Time.timeScale = 0f;
        } else {
            gameFieldBlock.SetActive(false);
            weaponMgr.UpdateUnlockStatus();
            Time.timeScale = 1f;
            audioMgr.Resume(AudioChannel.Any);
            adMgr.HideBanner();
            // Drops touches still registered from the pause screen, so gameplay does not receive
            // them after resuming.
            TouchManager.Instance.ActiveTouches.Clear();
        }
    }

    public void OnPauseButtonClick() {
        onPauseButtonClick.Invoke();
    }

    /*
     * UI Event Listener
     */
    //重玩
    public void RetryGame() {
        // Each exit saves bullets and data before the scene change begins.
        gdata.SaveBullet(weaponMgr.allWeapons);
        gdata.Save();
        ShowAdToNextScene("game");
    }

    //回主页
    public void BackTitle() {
        gdata.SaveBullet(weaponMgr.allWeapons);
        gdata.Save();
        // Stage index 3 becomes 4 when this win unlocked stage 4, so the front page opens on the
        // new stage.
        if (newUnlockStage) {
            gdata.nowStageNumber++;//解锁了新的Stage，前面逻辑没有增加自动通关下一关
        }
        ShowAdToNextScene("frontpage");
    }

    //下一关
    public void NextGame() {
        gdata.SaveBullet(weaponMgr.allWeapons);
        gdata.Save();
        // The next stage is loaded by index. Availability is not checked here; HandleGameResult
        // passes allowRetry to the summary UI.
        gdata.nowStageNumber++;
        ShowAdToNextScene("game");
    }

    /// <summary>
    /// Counts scene changes toward the interstitial interval. With an InterstitialCount setting of
    /// 3, the first two changes proceed at once. The third requests an ad, and a successful request
    /// resets the count and waits for the ad-closed event; a failed or disallowed request proceeds
    /// at once.
    /// </summary>
    void ShowAdToNextScene(string scene) {
        audioMgr.StopAll();
        nextScene = scene;

        gdata.interstitialCount++;
        // The load starts before the ad decision, so the scene preloads while an ad is up.
        StartCoroutine("LoadNextScene");
        if (gdata.interstitialCount < ScriptableSingleton<GlobalSetting>.Instance.InterstitialCount) {
            OnInterstitialClosed();
        } else if (AllowInterstitialAd && adMgr.RequestInterstitial()) {
            gdata.interstitialCount = 0;
        } else {
            //没有成功展示广告
            OnInterstitialClosed();
        }
    }

    void OnInterstitialClosed() {
        if (nextScene.Length <= 0) {
            Log.W("nextScene Error! go to frontpage");
            nextScene = "frontpage";
        }
        goNextScene = true;
    }

    IEnumerator LoadNextScene() {
        // The IAB manager is switched off before the load; Start of the next scene's manager
        // enables it again.
        MonoSingleton<IABManager>.Instance.enabled = false;
        AsyncOperation loading = SceneManager.LoadSceneAsync(nextScene);
        // With activation off, Unity holds progress at 0.9 and isDone stays false. The first loop
        // therefore ends at 0.9, and the second holds activation until goNextScene is set.
        loading.allowSceneActivation = false;
        //preload until the scene is ready to be activated
        while (!loading.isDone && loading.progress < 0.9f) {
            yield return null;
        }
        //wait for the ad to be closed
        while (!goNextScene) {
            yield return null;
        }
        loading.allowSceneActivation = true;
        yield return loading;
    }

    public void RulePageEnd() {
        // Counts down the introduction pages still owed. The per-stage check below may then show a
        // stage page or go to Ready.
        gdata.InGameDirectionCount--;
        //作为新手引导的规则页面结束，不需要直接进入游戏，需要继续Check是否有Sheet要显示
        CheckRulePageByStage();
    }

    public void CheckRulePageByStage() {
        // Only a Normal-mode stage with a saved score of 0 gets a per-stage introduction. The
        // first choice is a tutorial flow keyed by the two-digit stage name (index 2 gives 03);
        // the fallback is a rule page member with that name. With neither, or in other modes, the
        // session goes straight to Ready.
        bool showedRulePage = false;
        //疯狂模式没有曝光Sheet
        if (gdata.nowPlayMode == PlayMode.Normal) {
            int history_score = gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber).score;
            if (history_score == 0) {
                string nowstagefilename = (gdata.nowStageNumber + 1).ToString("d2");
                if (tutorialCtrl.SetTutorialFlow(nowstagefilename)) {
                    showedRulePage = true;
                } else {
                    foreach (ObjectSwitch m in rulePage.members) {
                        if (m.name == nowstagefilename) {
                            showedRulePage = true;
                            rulePage.gameObject.SetActive(true);
                            rulePage.SetOn(m);
                            EscapeBehaviour escBeh = rulePage.GetComponent<EscapeBehaviour>();
                            if (escBeh != null) {
                                escBeh.Focus();
                            }
                            break;
                        }
                    }
                }
            }
        }
        if (!showedRulePage) {
            OnGameReady();
        }
    }

    public void RulePageByStageEnd() {
        // The rule page is also opened during play by ShowUnlockUI. The guard ensures that closing
        // it then does not push status back to Ready.
        if (status < Status.InGame) {
            OnGameReady();
        }
    }
    //---------------------------------------
    public void OnSoundChanged(bool isOn) {
        // audioMgr is assigned in Start; a toggle event arriving earlier is ignored.
        if (audioMgr != null) {
            audioMgr.SoundSwitch(isOn);
            BtnClick();
        }
    }

    public void OnMusicChanged(bool isOn) {
        if (audioMgr != null) {
            audioMgr.MusicSwitch(isOn);
            // Forcing the update restarts the current band's BGM when music is switched on; when
            // it is off, UpdateBGM stops the BGM channel.
            UpdateBGM(true);
            BtnClick();
        }
    }

    public void ShowSocialLeaderboard() {
        GameSocial gsocial = MonoSingleton<GameSocial>.Instance;
        // The callback opens the board only when the login succeeded. It also marks the social
        // switch on so the settings reflect the login.
        gsocial.TrySocialLogin(() => {
            if (GameSocial.isLogin) {
                socialSwitch.IsOn = true;
                gsocial.ShowAllLeaderboard();
            }
        });
    }

    public void ShowSocialAchievement() {
        GameSocial gsocial = MonoSingleton<GameSocial>.Instance;
        gsocial.TrySocialLogin(() => {
            if (GameSocial.isLogin) {
                socialSwitch.IsOn = true;
                gsocial.ShowAchievement();
            }
        });
    }

    public void BtnClick() {
        if (audioMgr != null) {
            audioMgr.Play("click");
        }
    }

    public void PlaySound(string sound) {
        if (audioMgr != null) {
            audioMgr.Play(sound);
        }
    }
    /// <summary>
    /// 调整城门HP上限，并修正当前HP比例。
    /// </summary>
    /// <param name="init">true：初始化，以满HP重置城门HP的初始值</param>
    public void UpdateGateHPLimit(bool init) {
        // Reads the gate HP upgrade table at the saved level minus one, so level 1 uses the first
        // entry, and rounds the value. With init false, gateNowHP is kept as is, and only the bar
        // and band are recomputed against the new limit.
        UpgradeConfig ucfg = MonoSingleton<GlobalConfig>.Instance.GetUpgrade("gatehpgatehp");
        gateHP = Mathf.RoundToInt(ucfg.AbilityWithCostList[gdata.GetUpgradeLv("gatehpgatehp") - 1].val);
        if (init) {
            gateNowHP = gateHP;
        } else {
            UpdateGateHPUI();
        }
    }

    /// <summary>
    /// 收到武器开放Event
    /// </summary>
    /// <param name="weapon"></param>
    public void OnUnlockWeapon(string weapon) {
        WeaponData wdata;
        // The unlock page is the rule page member named after the weapon config's Name. A known
        // weapon without such a member shows nothing.
        if (weaponMgr.allWeapons.TryGetValue(weapon, out wdata)) {
            foreach (ObjectSwitch obj in rulePage.members) {
                if (obj.name == wdata.cfg.Name) {
                    StartCoroutine("ShowUnlockUI", obj);
                    break;
                }
            }
        } else {
            Log.W("OnUnlockWeapon error: " + weapon);
        }
    }

    IEnumerator ShowUnlockUI(ObjectSwitch m) {
        // Escape is refused and input is blocked for unlockRuleUIDelay real seconds, so the page
        // cannot be skipped before it appears, even while timeScale is 0.
        escMgr.AcceptEscape = false;
        ruleDelayBlock.SetActive(true);
        yield return StartCoroutine(CoroutineUtil.WaitForRealSeconds(unlockRuleUIDelay));
        ruleDelayBlock.SetActive(false);
        rulePage.gameObject.SetActive(true);
        rulePage.SetOn(m);
        EscapeBehaviour escBeh = rulePage.GetComponent<EscapeBehaviour>();
        if (escBeh != null) {
            escBeh.Focus();
        }
        escMgr.AcceptEscape = true;
    }
    /*
     * Custom Method
     */
    void OnGameReady() {
        // UpdateBeh sees this on its next frame and calls OnGameStart.
        status = Status.Ready;
    }

    void OnGameStart() {
        status = Status.InGame;
        gameFieldBlock.SetActive(false);
        onGameStart.Invoke();
    }

    void OnGameEnd() {
        // The guard makes OnGameEnd run once, whether zero HP or SetWin triggers it first.
        if (status < Status.GameEnd) {
            status = Status.GameEnd;

            foreach (GameObject obj in hideInGameEnd) {
                obj.SetActive(false);
            }
            onGameEnd.Invoke();

            weaponMgr.CalcEquipWeaponTime(string.Empty);//最后一段装备武器使用的的时长统计

            // The comic plays only for a Normal-mode win on the story's end stage. StoryEndStage
            // is compared minus one against the zero-based index, so a value of 10 matches index
            // 9. Both paths wait gameEndDelayTime in scaled time.
            if (gdata.nowPlayMode == PlayMode.Normal && gdata.nowStageNumber == ScriptableSingleton<GlobalSetting>.Instance.StoryEndStage - 1 && gameWin) {
                Invoke("ComicStart", gameEndDelayTime);
            } else {
                Invoke("HandleGameResult", gameEndDelayTime);
            }
        }
    }

    /// <summary>
    /// Below ratio 1, only the basic part is scaled; from 1 upward, the extra part is added in
    /// proportion. With basic 1000 and extra 200, ratio 0.8 gives 800, and ratio 1.5 gives 1000 +
    /// floor(200 * 0.5) = 1100.
    /// </summary>
    int CalcStarScore(int basic, int extra, float starRatio) {
        int score = 0;
        if (starRatio < 1f) {
            score = Mathf.FloorToInt(basic * starRatio);
        } else {
            score = basic + Mathf.FloorToInt(extra * (starRatio - 1f));
        }
        return score;
    }

    [SerializeField]
    GameObject comicObj;
    [SerializeField]
    string comicLatchSound;

    void ComicStart() {
        comicObj.SetActive(true);
    }

    /// <summary>
    /// ComicAni Callback
    /// </summary>
    public void ComicEnd() {
        // The comic animation calls this at its end, so the result handling that OnGameEnd skipped
        // runs here.
        comicObj.SetActive(false);
        HandleGameResult();
    }

    /// <summary>
    /// ComicAni Callback
    /// </summary>
    /// <param name="key"></param>
    public void ComicMusicHandler(string key) {
        // fadeout fades the BGM over comicFadeoutSec, and latch plays the comic latch sound. Any
        // other key stops a running fade and is played on the BGM channel as a clip name.
        if (key == "fadeout") {
            audioMgr.FadeOut(AudioChannel.BGM, comicFadeoutSec);
        } else if (key == "latch") {
            audioMgr.Play(comicLatchSound);
        } else {
            audioMgr.StopFadeOut();
            audioMgr.Play(key, AudioChannel.BGM, true);
        }
    }

    void HandleGameResult() {
        // Status leaves GameEnd here. UpdateBeh has already stopped, so it does not react.
        status = gameWin ? Status.Win : Status.GameOver;
        StageHistory stageHistory = gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber);

        int stageStarScore = 0;
        int starUp = 0;

        //ChanllengeMode On
        if (gdata.nowPlayMode == PlayMode.Challenge 
            && gdata.GetHistoryRecord(HistoryRecordType.ChallengeWaveBest) < playerWaveClearNum) {
            // The best cleared-wave record only grows.
            gdata.SetHistoryRecord(HistoryRecordType.ChallengeWaveBest, playerWaveClearNum);
        }

        // Each star threshold is derived from what the stage offered, not from a fixed number; see
        // CalcStarScore.
        int star1score = CalcStarScore(stageScoreBasic, stageScoreStarExtra, gdata.stageCfg.ScoreStar1);
        int star2score = CalcStarScore(stageScoreBasic, stageScoreStarExtra, gdata.stageCfg.ScoreStar2);
        int star3score = CalcStarScore(stageScoreBasic, stageScoreStarExtra, gdata.stageCfg.ScoreStar3);

        //新纪录计算
        if (gameWin) {
            // Stars are only earned on a win. A loss keeps 0 stars, whatever the score.
            if (finalScore >= star3score) {
                stageStarScore = 3;
            } else if (finalScore >= star2score) {
                stageStarScore = 2;
            } else if (finalScore >= star1score) {
                stageStarScore = 1;
            } else {
                stageStarScore = 0;
            }

            //修正星星分数,疯狂模式不记录星星分数
            if (gdata.nowPlayMode == PlayMode.Normal) {
                // Only newly gained stars pay tokens: a stage previously at 1 star and now at 3
                // gives 2. Fewer stars than before clamp to 0.
                starUp = Mathf.Clamp(stageStarScore - stageHistory.star, 0, 3);
                gdata.GameToken += starUp;
                gdata.SetHistoryRecordAdd(HistoryRecordType.StarCount, starUp);
            }
            gdata.SetHistoryRecordAdd(HistoryRecordType.WinCount, 1);

        } else {
            gdata.SetHistoryRecordAdd(HistoryRecordType.GameOverCount, 1);
        }
        /***************History Update*****************/
        gdata.SetHistoryRecordAdd(HistoryRecordType.UseGrenadeCount, weaponMgr.useGrenadeCount);
        gdata.SetHistoryRecordAdd(HistoryRecordType.UseNukeCount, weaponMgr.useNukeCount);
        gdata.SetHistoryRecordAdd(HistoryRecordType.UseTacticalmineCount, weaponMgr.useTacticalmineCount);
        gdata.SetHistoryRecordAdd(HistoryRecordType.CriticalKillCount, criticalKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.MonsterKillCount, monsterKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigHorseKillCount, bigHorseKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigAlpacaKillCount, bigAlpacaKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigBearKillCount, bigBearKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigRabbitKillCount, bigRabbitKillNum);
        gdata.SetHistoryRecordAdd(HistoryRecordType.BigIronKillCount, bigIronKillNum);
        // The leaderboard receives the lifetime kill total after this game's kills are added.
        GameSocial.UpdateLeaderboard("KillingMachine", gdata.GetHistoryRecord(HistoryRecordType.MonsterKillCount));
        /****************Achieve Check and Update**********************/
        Queue<SummaryUICtrl.AchieveRankUpData> rankupdata = new Queue<SummaryUICtrl.AchieveRankUpData>();
        // Runs after all history records above are updated, so this game's counts already count
        // toward the achievement thresholds.
        UpdateAchieveHistory(ref rankupdata);

        // A percentage from 0 to 100, not a fraction; the analytics calls divide it by 100.
        float accuracyRates = CalcCriticalAccruacy();
        if (gdata.nowPlayMode == PlayMode.Normal) {
            bool allowRetry = false;
            // The next-stage logic is skipped on the last normal stage, where allowRetry stays
            // false.
            if (gdata.nowStageNumber + 1 < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount) {
                if (gameWin) {
                    StageHistory nextstagehistory = gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber + 1);
                    if (nextstagehistory.locked) {
                        newUnlockStage = true;
                    }
                    // On a win, the next stage's history is written with the same call that
                    // DebugKeyUnlockAll uses. newUnlockStage records whether that stage was locked
                    // just before.
                    gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber + 1, 0, 0, false);
                    allowRetry = true;
                } else {
                    allowRetry = !gdata.GetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber + 1).locked;
                }
            }

            float starCoinBonus = stageStarScore >= 3 ? gdata.stageCfg.Star3CoinBonus : stageStarScore >= 2 ? gdata.stageCfg.Star2CoinBonus : stageStarScore >= 1 ? gdata.stageCfg.Star1CoinBonus : 0f;
            // Raw coins times (base + star bonus + critical factor * accuracy / 100), rounded up
            // to ten. For example, 200 coins with base 1.0, star bonus 0.5, CriticalN 0.5 and 40%
            // accuracy give 200 * 1.7 = 340.
            int earncoinFinal = CeilToTen(earnGameCoin * (gdata.stageCfg.BaseCoinBonusN + starCoinBonus + gdata.stageCfg.CriticalN * accuracyRates / 100f));

            // The summary receives the unmodified finalScore, even on a loss. The new-record flag
            // requires a win that beats the saved score.
            summaryUICtrl.SetFinalNormalMode(
                star1score, star2score, star3score,
                status == Status.Win, finalScore, stageStarScore,
                criticalKillNum, criticalKillAllNum, accuracyRates,
                gameWin && finalScore > stageHistory.score,
                allowRetry, starUp, rankupdata,
                earncoinFinal, (gdata.stageCfg.BaseCoinBonusN + starCoinBonus) * 100f, gdata.stageCfg.CriticalN * accuracyRates);

            string gaStageLabel = "Stage" + (gdata.nowStageNumber + 1).ToString("d2");
            if (gameWin) {
                // In Normal mode the multiplied bonus is paid only on a win. The raw per-kill
                // coins were already paid during play.
                gdata.GameCoin += earncoinFinal;
                GameAnalytics.NewDesignEvent(gdata.nowPlayMode.ToString() + ":" + "StageWin" + ":" + gaStageLabel + "Star", stageStarScore);
                GameAnalytics.NewDesignEvent("NormalWinCriticalRate:" + gaStageLabel, accuracyRates / 100f);
                float resultCriticalKill = (criticalKillAllNum > 0 ? ((float)criticalKillNum / (float)criticalKillAllNum) : 0f);
                GameAnalytics.NewDesignEvent("NormalWinCriticalKill:" + gaStageLabel, resultCriticalKill);
                GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, gdata.nowPlayMode.ToString(), "Stage" + (gdata.nowStageNumber + 1).ToString("d2"), finalScore);
            } else {
                // Zeroed after the summary call, so only the fail event and the saved history
                // carry 0 for a lost stage.
                finalScore = 0;//lose rewarded 0
                GameAnalytics.NewDesignEvent(gdata.nowPlayMode.ToString() + ":" + "StageLose" + ":" + gaStageLabel + "Lose");
                GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusFail, gdata.nowPlayMode.ToString(), "Stage" + (gdata.nowStageNumber + 1).ToString("d2"), finalScore);
            }
            gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber, finalScore, stageStarScore, false);
        } else {
            GameAnalytics.NewDesignEvent(gdata.nowPlayMode.ToString() + ":" + "ClearWave" + playerWaveClearNum.ToString("d2"));
            GameAnalytics.NewProgressionEvent(gameWin ? GA_Progression.GAProgressionStatus.GAProgressionStatusComplete : GA_Progression.GAProgressionStatus.GAProgressionStatusFail, gdata.nowPlayMode.ToString(), finalScore);
            // The wave index is clamped into the bonus table: NowWave 12 with 10 entries uses
            // entry 9, and a table of 1 entry always uses entry 0.
            int bonusCoinCfgIndex = Mathf.Clamp(monsterMgr.NowWave, 0, gdata.stageCfg.BonusCoinCfg.Count - 1);
            float coinBonusRatio = gdata.stageCfg.BonusCoinCfg[bonusCoinCfgIndex];
            int earncoinFinal = CeilToTen(earnGameCoin * coinBonusRatio);
            summaryUICtrl.SetFinalChallengeMode(
                status == Status.Win, finalScore,
                criticalKillNum, criticalKillAllNum, CalcCriticalAccruacy(),
                finalScore > stageHistory.score, playerWaveClearNum, rankupdata,
                earncoinFinal, coinBonusRatio * 100f);

            // The Survival board is updated only when this run beats the saved score for the mode.
            if (finalScore > stageHistory.score) {
                GameSocial.UpdateLeaderboard("Survival", finalScore);
            }
            // In Challenge mode the bonus is paid on a win or a loss.
            gdata.GameCoin += earncoinFinal;

            gdata.SetStageHistory(gdata.nowPlayMode, gdata.nowStageNumber, finalScore, stageStarScore, false);
        }
        adMgr.ShowBanner();

        //****************GameAnalytics******************
        GAEquipTimeEvent("pistol");
        // Weapons with no equipped time, and throwables never used, send no event; see
        // GAEquipTimeEvent and GABulletEvent.
        GAEquipTimeEvent("shotgun");
        GAEquipTimeEvent("machinegun");
        GAEquipTimeEvent("minigun");
        GABulletEvent("grenade", weaponMgr.useGrenadeCount);
        GABulletEvent("nuke", weaponMgr.useNukeCount);
        GABulletEvent("tacticalmine", weaponMgr.useTacticalmineCount);

        GameAnalytics.NewDesignEvent("AllTimeCriticalRate", accuracyRates / 100f);
        //***********************************************
        gdata.SaveBullet(weaponMgr.allWeapons);
        // Everything above, including coins, tokens, records and stage history, is persisted in
        // one final save.
        gdata.Save();
    }

    int CeilToTen(float f) {
        // Rounds to the nearest integer first, then up to the next multiple of ten: 123.4 becomes
        // 123 and then 130, while 120.4 becomes 120 and stays there.
        int result = Mathf.RoundToInt(f);
        int remainder = result % 10;
        if (remainder > 0) {
            result += (10 - remainder);
        }
        return result;
    }

    void GAEquipTimeEvent(string weapon) {
        float time = weaponMgr.equipWeaponTime[weapon];
        if (time > 0f) {
            GameAnalytics.NewDesignEvent("WeaponEquip:" + weapon, time);
        }
    }

    void GABulletEvent(string weapon, int count) {
        if (count > 0) {
            GameAnalytics.NewDesignEvent("Bullet:" + weapon, count);
        }
    }

    /// <summary>
    /// Called While Collider Enter GameOver
    /// </summary>
    public void SetWin() {
        // Ignored once the game has ended, so a late collider cannot turn a loss into a win.
        if (status < Status.GameEnd) {
            gameWin = true;
            OnGameEnd();
        }
    }

    /// <summary>
    /// 战斗结束时调用，计算暴击的命中概率
    /// </summary>
    /// <returns></returns>
    float CalcCriticalAccruacy() {
        // Counts hits, not kills: 30 critical and 70 non-critical hits give 30. No hits gives 0
        // rather than dividing by zero.
        int total = weaponMgr.hitWithCritical + weaponMgr.hitWithNoCritical;
        if (total > 0) {
            return ((float)weaponMgr.hitWithCritical * 100f / (float)total);
        }
        return 0f;
    }

    /// <summary>
    /// Called by GateBehaviour when The Monster Level Up (每波完全消灭怪物后触发)
    /// </summary>
    public void PlayerWaveClear() {
        playerWaveClearNum++;
        // The label shows the wave being fought next: after 2 clears it reads 3.
        playerWaveUI.text = (playerWaveClearNum + 1).ToString();
    }

    void UpdateAchieveHistory(ref Queue<SummaryUICtrl.AchieveRankUpData> rankupdata) {
        // BigSpender alone passes a divisor of 1000, so its record is compared in thousands.
        CheckAchieve(AchievementType.BigSpender, ref rankupdata, 1000);
        CheckAchieve(AchievementType.Thankyou, ref rankupdata);
        CheckAchieve(AchievementType.StarsCollector, ref rankupdata);
        CheckAchieve(AchievementType.Veteran, ref rankupdata);
        CheckAchieve(AchievementType.Survivor, ref rankupdata);
        CheckAchieve(AchievementType.RiseUp, ref rankupdata);
        CheckAchieve(AchievementType.Shootthemup, ref rankupdata);
        CheckAchieve(AchievementType.FireInTheHole, ref rankupdata);
        CheckAchieve(AchievementType.NukeLaunchDetected, ref rankupdata);
        CheckAchieve(AchievementType.MineCrafter, ref rankupdata);
        CheckAchieve(AchievementType.PistolMaster, ref rankupdata);
        CheckAchieve(AchievementType.ShotgunMaster, ref rankupdata);
        CheckAchieve(AchievementType.MachinegunMaster, ref rankupdata);
        CheckAchieve(AchievementType.MinigunMaster, ref rankupdata);
        CheckAchieve(AchievementType.GrenadeMaster, ref rankupdata);
        CheckAchieve(AchievementType.NukeMaster, ref rankupdata);
        CheckAchieve(AchievementType.TacticalmineMaster, ref rankupdata);
        CheckAchieve(AchievementType.Unbreakable, ref rankupdata);
        CheckAchieve(AchievementType.Terminator, ref rankupdata);
        CheckAchieve(AchievementType.KillingMachine, ref rankupdata);
        CheckAchieve(AchievementType.HorseHunter, ref rankupdata);
        CheckAchieve(AchievementType.AlpacaHunter, ref rankupdata);
        CheckAchieve(AchievementType.BloodyBearHunter, ref rankupdata);
        CheckAchieve(AchievementType.PsychoRabbitHunter, ref rankupdata);
        CheckAchieve(AchievementType.IronBreaker, ref rankupdata);
    }

    void CheckAchieve(AchievementType atype, ref Queue<SummaryUICtrl.AchieveRankUpData> rankupdata, int divisor = 1) { 
        HistoryRecordType htype = GameSaveData.GetRelatedHistoryRecordType(atype);
        int achieveLv = gdata.GetAchieveLv(atype);
        AchievementConfig achieCfg = gcfg.GetAchieve(atype);
        // Raises at most one level per achievement per game. The record is divided with integer
        // division, so a record of 2500 with divisor 1000 compares as 2. A fully levelled
        // achievement (level equal to LevelCfg.Count) is skipped.
        if(achieveLv < achieCfg.LevelCfg.Count && gdata.GetHistoryRecord(htype)/divisor >= achieCfg.LevelCfg[achieveLv].ConditionVal) {
            gdata.SetAchieveLv(atype, achieveLv + 1);
            string achieveid = string.Empty;
            // A multi-level achievement gets a suffix from RomanNumber, indexed by the level just
            // reached minus one; a single-level one uses its lower-case type name alone.
            if(achieCfg.LevelCfg.Count > 1) {
                achieveid = atype.ToString().ToLower() + AchievementConfig.RomanNumber[achieveLv];
            } else {
                achieveid = atype.ToString().ToLower();
            }
            GameSocial.UpdateAchiev(achieveid, 100);
            AchievementLevelConfig lvcfg = achieCfg.LevelCfg[achieveLv];
            rankupdata.Enqueue(new SummaryUICtrl.AchieveRankUpData(achieveLv + 1, achieCfg.Title, lvcfg));
            // Coin and token rewards are paid at once. DropCoin raises the multiplier MonsterDead
            // applies to later kill coins, and AmmoDiscount adds to a stored bonus.
            switch (lvcfg.AchieveRewardType) {
                case RewardType.Normal:
                    gdata.GameCoin += lvcfg.Coin;
                    gdata.GameToken += lvcfg.Token;
                    break;
                case RewardType.DropCoin:
                    gdata.DropCoinBonus += lvcfg.SpVal;
                    break;
                case RewardType.AmmoDiscount:
                    gdata.AmmoDiscountBonus += lvcfg.SpVal;
                    break;
                default:
                    Log.W("miss Reward Type!");
                    break;
            }
        }
    }

    /// <summary>
    /// Called While All_Lane_AttackBehaviourCtrl Dead, Get Coin From Monster
    /// 收到怪物死亡Callback，奖励货币和分数
    /// </summary>
    /// <param name="monsterCfg"></param>
    /// <param name="selfdestruct"></param>
    /// <param name="criticalDead"></param>
    /// <param name="dropWorldPos"></param>
    public void MonsterDead(MonsterConfig monsterCfg, bool selfdestruct, bool criticalDead, Vector3 dropWorldPos) {
        // Self-destructs still feed the star thresholds and the critical-kill total, but they pay
        // no coins, add no score, and neither count as kills nor touch the slaughter chain.
        stageScoreBasic += monsterCfg.Score;
        if (monsterCfg.CriticalKillLimit > 0) {
            criticalKillAllNum++;
            stageScoreStarExtra += monsterCfg.ScoreCriticalExtra;
        }
        if (!selfdestruct) {
            // Kill coins are scaled by the DropCoin bonus and floored: Coin 10 with a bonus of
            // 0.25 pays 12.
            int earnCoin = Mathf.FloorToInt(monsterCfg.Coin * (1f + gdata.DropCoinBonus));
            gdata.GameCoin += earnCoin;
            earnGameCoin += earnCoin;
            finalScore += monsterCfg.Score;

            monsterKillNum++;
            // Names ending in big lose every big and e_ substring before matching. For example,
            // e_ironbearbig becomes ironbear, which counts as an iron kill, not a bear kill.
            // Unmatched kinds are not counted.
            if (monsterCfg.Name.EndsWith("big")) {
                string bigKind = monsterCfg.Name.Replace("big", string.Empty).Replace("e_", string.Empty).ToLower();
                switch (bigKind) {
                    case "horse":
                        bigHorseKillNum++;
                        break;
                    case "alpaca":
                        bigAlpacaKillNum++;
                        break;
                    case "bear":
                        bigBearKillNum++;
                        break;
                    case "rabbit":
                        bigRabbitKillNum++;
                        break;
                    case "ironbear":
                        bigIronKillNum++;
                        break;
                }
            }
            if (criticalDead) {
                finalScore += monsterCfg.ScoreCriticalExtra;
                criticalKillNum++;
            }

            // With a mass extra of 5 per kill: the first kill starts a chain with counter 1 and
            // extra 5. A second kill inside the window pays the stored 5 for the first kill plus
            // its own 5, so the extra becomes 10 and the counter 2. A third kill adds 5 more,
            // making 15 and 3.
            if (Time.time <= slaughterEndTime) {
                if (slaughterInTurnCounter == 1) {
                    finalScore += slaughterInTurnExtraScore;
                    slaughterNum++;
                }
                finalScore += monsterCfg.ScoreMassExtra;

                slaughterInTurnExtraScore += monsterCfg.ScoreMassExtra;
                slaughterNum++;
                slaughterInTurnCounter++;
                slaughterUI.SetSlaughter(slaughterInTurnCounter, slaughterInTurnExtraScore);
            } else {
                slaughterInTurnCounter = 1;
                slaughterInTurnExtraScore = monsterCfg.ScoreMassExtra;
            }
            // Every counted kill restarts the window, so a chain lasts as long as kills keep
            // coming within slaughterValidTime of each other.
            slaughterEndTime = Time.time + slaughterValidTime;

            UpdateScoreUI();

            // The drop waits 0.1 scaled seconds, so it is deferred further if the game pauses in
            // between.
            StartCoroutine (DelayDropItem(dropWorldPos, 0.1f));
        }

        // Fires for self-destructs too.
        onMonsterDead.Invoke();
    }
    IEnumerator DelayDropItem(Vector3 dropWorldPos, float t) {
        yield return new WaitForSeconds(t);
        dropMgr.Drop(dropWorldPos);
    }
    int FindGateRatio() {
        // The first band whose threshold is at or below the current ratio wins. With bands of 70,
        // 30 and 0 and HP of 20/50 = 0.4, index 1 is chosen. If no band matches, the last one is
        // used.
        float ratio = (float)gateNowHP / (float)gateHP;
        for (var i = 0; i < gateRatioValue.Count; i++) {
            if (ratio >= (gateRatioValue[i].ratio / 100f)) {
                return i;
            }
        }
        return gateRatioValue.Count - 1;
    }
    /// <summary>
    /// 打击城门
    /// </summary>
    /// <param name="attack">伤害值</param>
    public void HurtGate(int attack) {
        // Hitting zero does not end the game here; UpdateBeh notices on its next frame while
        // InGame.
        gateNowHP = gateNowHP - attack;
        if (gateNowHP <= 0) {
            gateNowHP = 0;
        }
        hurtEffect.gameObject.SetActive(true);
        hurtEffect.SetTrigger("gethurt");
        UpdateGateHPUI();

        gateShakeBeh.Shake();
    }

    /// <summary>
    /// 城门回血
    /// </summary>
    /// <param name="hp"></param>
    public void CureGate(int hp) {
        // Healing is capped at gateHP, so overhealing is discarded.
        gateNowHP += hp;
        if (gateNowHP > gateHP) {
            gateNowHP = gateHP;
        }
        UpdateGateHPUI();
    }

    public float CalcZByY(float y) {
        // Maps height above the target flag to a small z value. For example, 2.5 above the flag
        // gives 3.5 * 0.001 = 0.0035. The % 1000 wraps larger distances, and C# % keeps the sign,
        // so points below the flag give smaller values.
        return (1 + (y - TargetFlag.position.y) % 1000) * 0.001f;
    }

    void UpdateBGM(bool musicForceChange = false, int oldIndex = 0) {
        if (GamePrefs.MusicSwitch) {
            // Restarts the BGM only when forced or when the new band's music key differs from the
            // old band's. An old index of -1 compares against an empty key, so the first band
            // always starts its music. With music off, the BGM channel is stopped instead.
            if (musicForceChange || gateRatioValue[gateRatioIndex].music != (oldIndex >= 0 ? gateRatioValue[oldIndex].music : string.Empty)) {
                audioMgr.Play(gateRatioValue[gateRatioIndex].music, AudioChannel.BGM, false);
            }
        } else {
            audioMgr.Stop(AudioChannel.BGM);
        }
    }
    void UpdateGateHPUI() {
        // Warning animation state 2 is used when the ratio is at or below gateHPWarningRatio: with
        // a ratio of 0.3, 15/50 is exactly 0.3 and shows the warning.
        gateHPUI.value = (float)gateNowHP / (float)gateHP;
        gateHPAni.SetInteger("hpnormal", (gateHPUI.value > gateHPWarningRatio) ? 1 : 2);
        int lastRatioIndex = gateRatioIndex;
        gateRatioIndex = FindGateRatio();
        if (gateRatioIndex != lastRatioIndex) {
            gatePic.sprite = gateRatioValue[gateRatioIndex].pic;
            UpdateBGM(false, lastRatioIndex);
        }
    }

    void UpdateScoreUI() {
        scoreUI.SetNumber(finalScore, true);
    }

    void UpdateCoinUI() {
        coinUI.SetNumber(gdata.GameCoin, true);
    }

    public Spurting GetSpurtingFromPool() {
        // Each hand-out registers a listener that returns the instance when its end event fires.
        // DiscardSpurting removes every listener, so listeners do not pile up across reuses.
        Spurting s = spurtingPool.GetToUse<Spurting>(true);
        s.selfDestroy = false;
        s.onEndEvent.AddListener((int id) => {
            DiscardSpurting(id);
        });
        return s;
    }

    /// <summary>
    /// 回收爆炸气泡效果动画
    /// </summary>
    /// <param name="gameObjectId"></param>
    public void DiscardSpurting(int gameObjectId) {
        // Resets sort order and the animator's local transform, keeping its z, so the next user
        // starts from a neutral state.
        var s = spurtingPool.GetUsing<Spurting>(gameObjectId);
        s.sprite.sortingOrder = 0;
        s.ani.transform.localPosition = new Vector3(0f, 0f, s.ani.transform.localPosition.z);
        s.ani.transform.localRotation = Quaternion.identity;
        s.ani.transform.localScale = Vector3.one;
        s.onEndEvent.RemoveAllListeners();
        spurtingPool.DiscardByKey(gameObjectId);
    }

    public CriticalKillUICtrl GetCriticalKillFromPool() {
        CriticalKillUICtrl c = criticalkillPool.GetToUse<CriticalKillUICtrl>(true); ;
        c.onEndEvent.AddListener((int id) => {
            DiscardCriticalKill(id);
        });
        return c;
    }

    /// <summary>
    /// 回收kill动画特效。
    /// </summary>
    /// <param name="gameObjectId"></param>
    public void DiscardCriticalKill(int gameObjectId) {
        CriticalKillUICtrl c = criticalkillPool.GetUsing<CriticalKillUICtrl>(gameObjectId);
        c.onEndEvent.RemoveAllListeners();
        criticalkillPool.DiscardByKey(gameObjectId);
    }

    public AnimEvent GetCriticalFromPool() {
        AnimEvent c = criticalPool.GetToUse<AnimEvent>(true);
        // This pool returns instances by object rather than by key, and deactivates the object
        // itself before returning it.
        c.onAnimEnd.AddListener((string str) => {
            DiscardCritical(c);
        });
        return c;
    }
    /// <summary>
    /// 回收暴击动画特效。
    /// </summary>
    /// <param name="obj"></param>
    public void DiscardCritical(AnimEvent obj) {
        obj.onAnimEnd.RemoveAllListeners();
        obj.gameObject.SetActive(false);
        criticalPool.Discard(obj.gameObject);
    }

    public RemoteAttackBehaviour GetLaserFromPool() {
        // The end event carries the instance id that DiscardLaser uses to find the object in the
        // pool.
        RemoteAttackBehaviour l = laserPool.GetToUse<RemoteAttackBehaviour>(true);
        l.onBehEnd.AddListener((int id) => {
            DiscardLaser(id);
        });
        return l;
    }

    /// <summary>
    /// 回收激光束
    /// </summary>
    /// <param name="gameObjectId"></param>
    public void DiscardLaser(int gameObjectId) {
        RemoteAttackBehaviour l = laserPool.GetUsing<RemoteAttackBehaviour>(gameObjectId);
        l.onBehEnd.RemoveAllListeners();
        laserPool.DiscardByKey(gameObjectId);
    }

    public BulletFlyBeh GetBulletFlyFromPool() {
        // The returning listener is cleared in DiscardBulletFly, so each reuse registers exactly
        // one.
        BulletFlyBeh b = bulletflyPool.GetToUse<BulletFlyBeh>(true);
        b.onBehEnd.AddListener((int id) => {
            DiscardBulletFly(id);
        });
        return b;
    }
    /// <summary>
    /// 回收抛射物子弹
    /// </summary>
    /// <param name="gameObjectId"></param>
    public void DiscardBulletFly(int gameObjectId) {
        var b = bulletflyPool.GetUsing<BulletFlyBeh>(gameObjectId);
        b.onBehEnd.RemoveAllListeners();
        bulletflyPool.DiscardByKey(gameObjectId);
    }

    public MonsterCtrl GetMonsterFromPool() {
        // No end listener is attached here; whoever takes a monster must return it through
        // DiscardMonster.
        return monsterPool.GetToUse<MonsterCtrl>(true);
    }
    /// <summary>
    /// 回收怪物
    /// </summary>
    /// <param name="gameObjectId"></param>
    public void DiscardMonster(int gameObjectId) {
        monsterPool.DiscardByKey(gameObjectId);
    }

    Dictionary<string, RuntimeAnimatorController> monsterAniCtrl = new Dictionary<string, RuntimeAnimatorController>();
    public RuntimeAnimatorController GetMonsterAniCtrl(string monster) {
        // Returns null for a monster key that Start did not load.
        RuntimeAnimatorController r = null;
        monsterAniCtrl.TryGetValue(monster, out r);
        return r;
    }

    public void OnClickSwitchLang(ObjectSwitch objSwitch) {
        // Clicking the language already selected does nothing.
        if (objSwitch.IsOn) {
            return;
        }
        PlaySound("click");
        langMenu.SetOn(objSwitch);
        // The entry's GameObject name must parse as a SystemLanguage; Enum.Parse throws for any
        // other name.
        SystemLanguage lang = (SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), objSwitch.name);
        langMgr.LoadLangAssetAndUpdate(lang);
    }

    public void OnClickSwitchAutoBuyAmmo(ObjectSwitch objSwitch) {
        // Selecting the active entry does nothing; otherwise the choice is saved at once.
        if (objSwitch.IsOn) {
            return;
        }
        PlaySound("click");
        autoBuyAmmoMenu.SetOn(objSwitch);
        gdata.AutoBuyAmmo = (objSwitch.name.ToLower() == "on");
        gdata.Save();
    }

    public void OpenURL(string url) {
        Application.OpenURL(url);
    }

    public void DebugKeyAddCoin(int add) {
        gdata.GameCoin += add;
        // The counter jumps without animation, unlike the animated refresh in UpdateCoinUI.
        coinUI.SetNumber(gdata.GameCoin, false);
    }

    public void DebugKeyAddToken(int add) {
        gdata.GameToken += add;
    }

    public void DebugKeyUnlockAll() { 
        // Writes every normal stage's history, which resets each stage's saved score and stars to
        // 0.
        for (int i = 0; i < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount; i++) {
            gdata.SetStageHistory(PlayMode.Normal, i, 0, 0, false);
        }
    }

    public void DebugKeyCalcZombieBonus() {
        if (gdata.nowPlayMode == PlayMode.Challenge) {
            // Logs a CSV table for Challenge mode: per wave, the coin total, the bonus, their sum
            // and the monsters popped.
            StringBuilder fullSB = new StringBuilder("wave,earnMax,coinBonus,total,,this wave mobs");
            List<WaveConfig> waveconfigs = gdata.stageCfg.WaveCfgList;
            // earnCoin is never reset between waves, so each row's earnMax is a running total over
            // all waves so far.
            int earnCoin = 0;
            int wave = 0;
            Dictionary<string, int> mobs = new Dictionary<string, int>();
            foreach (WaveConfig cfg in waveconfigs) {
                wave++;
                mobs.Clear();
                foreach (string popCfgStr in cfg.PopGroups) {
                    PopGroupConfig popCfg = gcfg.GetPopGroup(popCfgStr);
                    foreach (var pop in popCfg.Sections) {
                        foreach (var mobStr in pop) {
                            if (!mobs.ContainsKey(mobStr)) {
                                mobs[mobStr] = 1;
                            } else {
                                mobs[mobStr]++;
                            }
                        }
                    }
                }
                StringBuilder sb = new StringBuilder();
                foreach(var mob in mobs) {
                    var monsterCfg = gcfg.GetMonster(mob.Key);
                    // Monsters unknown to GlobalConfig are skipped and add nothing to the total.
                    if(monsterCfg != null) {
                        earnCoin += monsterCfg.Coin * mob.Value;
                        sb.Append("," + monsterCfg.Name + ":" + mob.Value);
                    }
                }
                // Uses the bonus entry for this wave without clamping, so BonusCoinCfg needs at
                // least as many entries as there are waves.
                int coinBonus = CeilToTen(earnCoin * gdata.stageCfg.BonusCoinCfg[wave - 1]);
                fullSB.Append("\n" + wave + "," + earnCoin + "," + coinBonus + "," + (earnCoin + coinBonus) + "," + sb);
            }
            Log.L(fullSB.ToString());
        } else {
            Log.L("Not in Suvival Mode. ignore.");
        }
    }
}
