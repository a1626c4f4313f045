/*
 * Drives the end-of-round summary screen. A caller fills it through SetFinalNormalMode or
 * SetFinalChallengeMode, which store the score, star thresholds, token count and achievement
 * queue, lay out the panels and play the win or lose sound. SummaryEnd then runs the score
 * counter, or jumps it to the final value, and after a delay shows the token dialog or the queued
 * achievement dialogs, keeping the retry, title and next buttons disabled until nothing is left to
 * show. Both setup methods also draw video-reward candidates from weighted lists when an ad video
 * is available, and the AdMgr open and close events pause audio and grant the selected weapon's
 * bullets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class SummaryUICtrl : MonoBehaviour
{
    [SerializeField]
    private string winSound;
    [SerializeField]
    private string loseSound;
    [SerializeField]
    private string starSound;
    [SerializeField]
    private string barSound;
    [SerializeField]
    private string newRecordSound;
    [SerializeField]
    private string achieveSound;
    [SerializeField]
    private GameObject endPage;
    [SerializeField]
    private ObjectSwitch title;
    [SerializeField]
    private LangTextCtrl waveClearMsg;
    [SerializeField]
    private StarProgressBarCtrl starBarCtrl;
    [SerializeField]
    private IntegerRunner finalScore;
    [SerializeField]
    private Text finalCriticalKill;
    [SerializeField]
    private Text finalCritialRate;
    [SerializeField]
    private Text finalCoinBonus;
    [SerializeField]
    private Text coinBonusRateByWave;
    [SerializeField]
    private Text coinBonusRateByStar;
    [SerializeField]
    private Text coinBonusRateByCriRate;
    [SerializeField]
    private GameObject coinConusTitle;
    [SerializeField]
    private GameObject coinConusIcon;
    [SerializeField]
    private GameObject newRecordMark;
    #region Button
    [SerializeField]
    private Button retryBtn;
    [SerializeField]
    private Button titleBtn;
    [SerializeField]
    private Button nextBtn;
    #endregion
    #region Video reward
    [Header("Video Reward")]
    [SerializeField]
    private GameObject videoRewardWindow;
    [SerializeField]
    private EscapeBehaviour chooseVideoRewardWindow;
    [SerializeField]
    private DialogUICtrl dialogUI;
    [SerializeField]
    private GameObject videoRewardDialogArea;
    #endregion

    #region Reward dialog
    [Header("Reward Dialog")]
    [SerializeField]
    private GameObject rewardTokenDialog;
    [SerializeField]
    private Text rewardTokenText;
    [Header("Achieve Reward Dialog")]
    [SerializeField]
    private GameObject rewardAchieveDialog;
    [SerializeField]
    private Text rankText;
    [SerializeField]
    private LangTextCtrl achieveTitleText;
    [SerializeField]
    private GameObject normalRewardObj;
    [SerializeField]
    private GameObject specialRewardObj;
    [SerializeField]
    private Text coinText;
    [SerializeField]
    private GameObject tokenObj;
    [SerializeField]
    private Text tokenText;
    [SerializeField]
    private LangTextCtrl specialRewardText;
    #endregion

    #region Readonly Values
    /// <summary>
    /// Runtime state kept visible in the inspector; the SetFinal methods, SkipSummaryAnim and the
    /// video reward selection write these.
    /// </summary>
    [Header("Read Only Values")]
    [SerializeField]
    [ReadOnly]
    private PlayMode playMode;
    [SerializeField]
    [ReadOnly]
    private int score;
    [SerializeField]
    [ReadOnly]
    private int scoreStar1;
    [SerializeField]
    [ReadOnly]
    private int scoreStar2;
    [SerializeField]
    [ReadOnly]
    private int scoreStar3;
    [SerializeField]
    [ReadOnly]
    private bool newRecord;
    [SerializeField]
    [ReadOnly]
    private int token;
    /// <summary>
    /// Set by SkipSummaryAnim and never cleared here, so after a skip any later SummaryEnd on this
    /// instance sets the final score without animating.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private bool skipSummaryAnim;
    [SerializeField]
    [ReadOnly]
    private VideoRewardItemCtrl selectedVideoRewardCtrl;
    [SerializeField]
    [ReadOnly]
    private int videoRewardNumber;
    #endregion

    #region Achieve Progress
    /// <summary>
    /// One queued achievement rank-up: title is used as a language key in CheckAchieveRewardDialog,
    /// and lvcfg's reward type picks which reward panel is shown.
    /// </summary>
    [System.Serializable]
    public class AchieveRankUpData
    {
        public string title;
        public AchievementLevelConfig lvcfg;
        public int rank = 1;
        public AchieveRankUpData(int _rank, string _title, AchievementLevelConfig _lvcfg)
        {
            this.rank = _rank;
            this.title = _title;
            this.lvcfg = _lvcfg;
        }
    }
    #endregion
    #region Backend Data
    /// <summary>
    /// item must match both a weapon id checked by IsWeaponUnlock and the GameObject name of a
    /// candidate control in SetCandidateUI; prob is a relative weight, and choose marks an entry
    /// already taken by PickVideoRewardItem.
    /// </summary>
    [System.Serializable]
    public class VideoRewardItem {
        public string item = string.Empty;
        public int number = 1;
        public float prob = 1;
        [ReadOnly]
        public bool choose;
    }
    /// <summary>
    /// Cached in OnEnable so OnDisable removes the listeners from the same instance they were added
    /// to.
    /// </summary>
    private AdMgr adMgr; 
    //---------Summary
    [Header("Summary UI")]
    [SerializeField]
    private float delayShowRewardAfterBar = 2.5f;
    [SerializeField]
    private float delayShowRewardNoBar = 1.5f;
    [SerializeField]
    private float delayShowNewReward = 0.3f;
    /// <summary>
    /// Matched to VideoRewardItem entries by GameObject name.
    /// </summary>
    [SerializeField]
    private List<VideoRewardItemCtrl> videoRewardCandidates = new List<VideoRewardItemCtrl>();
    /// <summary>
    /// Up to two entries are drawn from this list and up to one from dragVideoReward; locked
    /// weapons are removed from both lists in place when drawing.
    /// </summary>
    [SerializeField]
    private List<VideoRewardItem> equipVideoReward = new List<VideoRewardItem>();
    [SerializeField]
    private List<VideoRewardItem> dragVideoReward = new List<VideoRewardItem>();
    [SerializeField]
    [ReadOnly]
    private string videoRewardWeapon = string.Empty;
    /// <summary>
    /// Holds the queue object the caller passed in, so each Dequeue also empties the caller's
    /// queue.
    /// </summary>
    private Queue<AchieveRankUpData> achieveRewards = new Queue<AchieveRankUpData>();
    #endregion

    #region Behaviour
    /// <summary>
    /// Listeners are added on every enable and removed on every disable, so they are never
    /// registered twice.
    /// </summary>
    private void OnEnable() {
        this.adMgr = MonoSingleton<AdMgr>.Instance;
        this.adMgr.onVideoAdOpened.AddListener(OnVideoOpened);
        this.adMgr.onVideoAdClosed.AddListener(OnVideoClosed);
    }
    private void OnDisable() {
        if (this.adMgr != null) {
            this.adMgr.onVideoAdOpened.RemoveListener(OnVideoOpened);
            this.adMgr.onVideoAdClosed.RemoveListener(OnVideoClosed);
        }
    }
    #endregion
    #region External Call
    //----------External Call
    public void SetFinalNormalMode(int _scoreStar1, int _scoreStar2, int _scoreStar3, bool win, int _score, int star, int criticalKillNum, int criticalKillAllNum, float accrurcy, bool _newRecord, bool nextBtnEnable, int rewardToken, Queue<AchieveRankUpData> achieves, int coinBonus, float _coinBonusRateByStar, float _coinBonusRateByCriRate) {
        // Normal-mode setup; the video reward candidates are drawn before the result page is
        // shown.
        this.CheckVideoWindow();
        this.playMode = PlayMode.Normal;
        AudioMgr audioMgr = MonoSingleton<AudioMgr>.Instance;
        this.scoreStar1 = _scoreStar1;
        this.scoreStar2 = _scoreStar2;
        this.scoreStar3 = _scoreStar3;
        // scoreStar3 is the score for a full star bar; clamping it to 1 keeps the ratio divisions
        // here and in UpdateEffect and UpdateEnd finite.
        if (this.scoreStar3 <= 0) {
            this.scoreStar3 = 1; //Avoid divide 0
        }
        this.score = _score;
        this.newRecord = _newRecord;
        this.token = rewardToken;
        this.achieveRewards = achieves;
        // SummaryEnd reads this back as the win flag when choosing the reward delay.
        this.title.IsOn = win;
        this.finalCriticalKill.text = criticalKillNum.ToString() + "/" + criticalKillAllNum.ToString();
        // One decimal place, e.g. an accuracy of 87.26 is shown as "87.3%".
        this.finalCritialRate.text = accrurcy.ToString("F1") + "%";
        this.finalCoinBonus.text = coinBonus.ToString() + "!";
        this.newRecordMark.SetActive(false);
        this.nextBtn.gameObject.SetActive(nextBtnEnable);
        //UI Arrange
        this.coinBonusRateByStar.text = "+" + _coinBonusRateByStar.ToString("F0") + "%";
        this.coinBonusRateByCriRate.text = "+" + _coinBonusRateByCriRate.ToString("F0") + "%";
        this.waveClearMsg.gameObject.SetActive(false);
        this.starBarCtrl.gameObject.SetActive(win);
        this.coinConusTitle.SetActive(win);
        this.coinConusIcon.SetActive(win);
        this.finalCoinBonus.gameObject.SetActive(win);
        this.coinBonusRateByWave.gameObject.SetActive(false);
        this.coinBonusRateByStar.gameObject.SetActive(win);
        this.coinBonusRateByCriRate.gameObject.SetActive(win);
        // Star bar and star or critical-rate bonus rows are shown only on a win.
        if (win) {
            // Plays the star sound each time the bar reports a star turning on.
            this.starBarCtrl.onStarOnEvent.AddListener((s) => { audioMgr.Play(this.starSound); });
            // Star marks are placed as fractions of the full-bar score, e.g. thresholds 1000, 2000
            // and 4000 give 0.25, 0.5 and 1.
            this.starBarCtrl.Initial((float)this.scoreStar1 / (float)this.scoreStar3, (float)this.scoreStar2 / (float)this.scoreStar3, 1f);
        }
        this.endPage.SetActive(true);
        // Background music is stopped so the result sound plays alone.
        audioMgr.Stop(AudioChannel.BGM);
        audioMgr.Play(win ? this.winSound : this.loseSound);
    }

    public void SetFinalChallengeMode(bool win, int _score, int criticalKillNum,
        int criticalKillAllNum, float accrurcy, bool _newRecord, int playerWaveClear, 
        Queue<AchieveRankUpData> achieves, int coinBonus, float _coinBonusRateByWave) {
        // Challenge-mode setup: no stars, no next button, and the coin bonus is tied to waves
        // instead of stars.
        this.CheckVideoWindow();
        this.playMode = PlayMode.Challenge;
        AudioMgr audioMgr = MonoSingleton<AudioMgr>.Instance;
        this.score = _score;
        this.newRecord = _newRecord;
        this.achieveRewards = achieves;
        this.title.IsOn = win;
        this.finalCriticalKill.text = criticalKillNum.ToString() + "/" + criticalKillAllNum.ToString();
        this.finalCritialRate.text = accrurcy.ToString("F1") + "%";
        this.finalCoinBonus.text = coinBonus.ToString() + "!";
        this.newRecordMark.SetActive(false);
        this.nextBtn.gameObject.SetActive(false);
        //UI Arrange
        this.coinBonusRateByWave.text = "+" + _coinBonusRateByWave.ToString("F0") + "%";
        this.waveClearMsg.gameObject.SetActive(true);
        this.starBarCtrl.gameObject.SetActive(false);
        this.coinBonusRateByStar.gameObject.SetActive(false);
        this.coinBonusRateByCriRate.gameObject.SetActive(false);
        // With no bonus the coin rows are hidden; with a bonus they are not touched here and keep
        // their current active state.
        if (coinBonus <= 0)
        {
            this.coinConusTitle.SetActive(false);
            this.coinConusIcon.SetActive(false);
            this.finalCoinBonus.gameObject.SetActive(false);
        }

        // The cleared-wave count is passed as the argument of the "wavesCleared" text, which is
        // looked up from LangMgr.
        this.waveClearMsg.SetLangKey("wavesCleared", new string[1] { playerWaveClear.ToString() });
        this.waveClearMsg.SetText(MonoSingleton<LangMgr>.Instance.GetText("wavesCleared"));
        this.starBarCtrl.gameObject.SetActive(false);
        this.endPage.SetActive(true);
        audioMgr.Stop(AudioChannel.BGM);
        audioMgr.Play(win ? this.winSound : this.loseSound);
    }
    /// <summary>
    /// Starts the score count-up and schedules the follow-up dialogs; the buttons stay disabled
    /// while any are pending.
    /// </summary>
    public void SummaryEnd() {
        AudioMgr audioMgr = MonoSingleton<AudioMgr>.Instance;
        if (this.playMode == PlayMode.Normal) {
            if (!this.skipSummaryAnim) {
                // The counting sound runs on its own channel and is stopped when the counter
                // reports it has reached its value.
                audioMgr.Play(this.barSound, AudioChannel.BarCounter, false);
                this.finalScore.onValueEnd.AddListener((n) => { audioMgr.Stop(AudioChannel.BarCounter); });
                this.finalScore.SetNumber(this.score, true); //Start Summary Animation
            } else {
                this.finalScore.SetNumber(this.score, false);
            }
            bool isWin = this.title.IsOn;
            // The token dialog takes priority; achievement dialogs are scheduled here only when no
            // tokens were earned.
            if (token > 0) {
                this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = false;
                // Invoke calls by method name, so renaming StartShowReward or
                // CheckAchieveRewardDialog breaks these calls without a compile error.
                Invoke("StartShowReward", isWin ? this.delayShowRewardAfterBar : this.delayShowRewardNoBar);
            } else if (this.achieveRewards.Count > 0) {
                this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = false;
                Invoke("CheckAchieveRewardDialog", isWin ? this.delayShowRewardAfterBar : this.delayShowRewardNoBar);
            } else {
                // Nothing to show, so the buttons are enabled at once.
                this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = true;
            }
        } else { //Challenge mode
            if (!this.skipSummaryAnim) {
                audioMgr.Play(this.barSound, AudioChannel.BarCounter, false);
                this.finalScore.onValueEnd.AddListener((n) => { audioMgr.Stop(AudioChannel.BarCounter); });
                this.finalScore.SetNumber(this.score, true); //Start Summary Animation
            } else {
                this.finalScore.SetNumber(this.score, false);
            }
            if (this.achieveRewards.Count > 0) {
                this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = false;
                // Challenge mode has no star bar, so it always uses the shorter delay.
                Invoke("CheckAchieveRewardDialog", this.delayShowRewardNoBar);
            } else {
                this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = true;
            }
        }
        
    }
    /// <summary>
    /// Stops the counting sound and snaps the counter to the final score; the flag also makes later
    /// SummaryEnd calls skip the animation.
    /// </summary>
    public void SkipSummaryAnim() {
        this.skipSummaryAnim = true;
        MonoSingleton<AudioMgr>.Instance.Stop(AudioChannel.BarCounter);
        if (this.finalScore.NowNumber != this.score) {
            this.finalScore.SetNumber(this.score, false);
        }
    }
    /// <summary>
    /// Runs after the delay; tokens are checked again and, if none, it falls through to the
    /// achievement queue.
    /// </summary>
    private void StartShowReward() {
        if(this.token > 0) {
            // The dialog's EscapeBehaviour, when it has one, is focused before the dialog is
            // shown.
            EscapeBehaviour escapeBehaviour = this.rewardTokenDialog.GetComponent<EscapeBehaviour>();
            if (escapeBehaviour != null) {
                escapeBehaviour.Focus();
            }
            this.rewardTokenText.text = string.Format("x {0}", this.token);
            this.rewardTokenDialog.SetActive(true);
        } else {
            this.CheckAchieveRewardDialog();
        }
    }
    /// <summary>
    /// Maps a counter value onto the bar, e.g. 3000 with a full-bar score of 4000 gives 0.75.
    /// </summary>
    public void UpdateEffect(int nowNumber) {
        this.starBarCtrl.UpdateRatio((float)nowNumber / (float)this.scoreStar3);
    }
    public void UpdateEnd(int nowNumber) {
        this.starBarCtrl.UpdateRatio((float)nowNumber / (float)this.scoreStar3);
        if (this.newRecord) {
            // Stopping before starting means repeated calls restart the delay instead of running
            // two coroutines; the string form of StartCoroutine is what lets StopCoroutine stop it
            // by name.
            this.StopCoroutine("ShowNewRecord");
            this.StartCoroutine("ShowNewRecord");
        }
    }
    IEnumerator ShowNewRecord() {
        yield return new WaitForSeconds(this.delayShowNewReward);
        this.newRecordMark.SetActive(true);
        MonoSingleton<AudioMgr>.Instance.Play(this.newRecordSound);
    }
    /// <summary>
    /// Each call shows one dequeued rank-up; calling again moves to the next, and the call that
    /// finds the queue empty re-enables the buttons.
    /// </summary>
    public void CheckAchieveRewardDialog() {
        if(this.achieveRewards.Count > 0) {
            AchieveRankUpData currentReward = this.achieveRewards.Dequeue();
            AudioMgr audioMgr = MonoSingleton<AudioMgr>.Instance;
            //Only Play on first
            if (!audioMgr.IsPlaying(AudioChannel.AchieveSound)) {
                audioMgr.Play(this.achieveSound, AudioChannel.AchieveSound, true);
            }
            EscapeBehaviour escapeBehaviour = this.rewardAchieveDialog.GetComponent<EscapeBehaviour>();
            if (escapeBehaviour != null) {
                escapeBehaviour.Focus();
            }
            this.rewardAchieveDialog.SetActive(true);
            this.rankText.text = currentReward.rank.ToString();
            this.achieveTitleText.SetLangKey(currentReward.title, new string[0]);
            this.achieveTitleText.SetText(MonoSingleton<LangMgr>.Instance.GetText(currentReward.title));
            // Reward types not listed here leave both reward panels in their previous state.
            switch (currentReward.lvcfg.AchieveRewardType) {
                case RewardType.Normal:
                    this.normalRewardObj.SetActive(true);
                    this.specialRewardObj.SetActive(false);
                    this.coinText.text = currentReward.lvcfg.Coin.ToString();
                    //Check Token
                    if(currentReward.lvcfg.Token <= 0) {
                        this.tokenObj.SetActive(false);
                    } else {
                        this.tokenObj.SetActive(true);
                        this.tokenText.text = currentReward.lvcfg.Token.ToString();
                    }
                    break;
                case RewardType.DropCoin:
                    this.normalRewardObj.SetActive(false);
                    this.specialRewardObj.SetActive(true);
                    // SpVal is a fraction shown as a whole percent, e.g. 0.15 becomes "15".
                    this.specialRewardText.UpdateSingle(currentReward.lvcfg.SpText, MonoSingleton<LangMgr>.Instance.GetText(currentReward.lvcfg.SpText), new string[1] {
                        Mathf.RoundToInt(currentReward.lvcfg.SpVal *100f).ToString()
                    });
                    break;
                case RewardType.AmmoDiscount:
                    this.normalRewardObj.SetActive(false);
                    this.specialRewardObj.SetActive(true);
                    this.specialRewardText.UpdateSingle(currentReward.lvcfg.SpText, MonoSingleton<LangMgr>.Instance.GetText(currentReward.lvcfg.SpText), new string[1] {
                        Mathf.RoundToInt(currentReward.lvcfg.SpVal *100f).ToString()
                    });
                    break;
            }
        } else {
            this.retryBtn.interactable = this.nextBtn.interactable = this.titleBtn.interactable = true;
        }
    }
    /// <summary>
    /// Turns every candidate off, then enables those whose GameObject name matches an enabled item,
    /// in list order; the first match becomes the default selection. Items with no matching control
    /// are skipped, and candidates sharing a name keep only the last in the lookup.
    /// </summary>
    private void SetCandidateUI(List<VideoRewardItemCtrl> candidates, List<VideoRewardItem> enableItem) {
        Dictionary<string, VideoRewardItemCtrl> dict = new Dictionary<string, VideoRewardItemCtrl>();
        foreach (var ctrl in candidates) {
            dict[ctrl.name] = ctrl;
            ctrl.Off();
        }
        bool first = true;
        foreach (var item in enableItem) {
            VideoRewardItemCtrl ctrl = null;
            if (dict.TryGetValue(item.item, out ctrl)) {
                ctrl.Initial(first, item.number);
                if (first) {
                    this.SetVideoRewardItem(ctrl);
                    first = false;
                }
            }
        }
    }
    /// <summary>
    /// The reward window is shown only when an ad video is available and at least one item was
    /// drawn.
    /// </summary>
    private void CheckVideoWindow() {
        if (MonoSingleton<AdMgr>.Instance.IsVideoAvailable()) {
            List<VideoRewardItem> itemList = new List<VideoRewardItem>();
            this.PickVideoRewardItem(this.equipVideoReward, 2, itemList);
            this.PickVideoRewardItem(this.dragVideoReward, 1, itemList);
            //Show
            if (itemList.Count > 0) {
                this.videoRewardWindow.SetActive(true);
                SetCandidateUI(this.videoRewardCandidates, itemList);
            }
        }
    }
    //Pick item by percent and append to item list
    private void PickVideoRewardItem(List<VideoRewardItem> source, int maxn, List<VideoRewardItem> res) {
        // prob becomes the total weight of the unlocked entries and is then reduced as entries are
        // picked.
        float prob = 0f;
        GameData gameData = MonoSingleton<GameData>.Instance;
        //Filter
        int idx = 0;
        // Locked entries are removed from the source list itself, so they also disappear from the
        // serialized list for later calls.
        while (idx < source.Count) {
            if (gameData.IsWeaponUnlock(source[idx].item)) {
                prob += source[idx].prob;
                idx++;
            } else {
                source.RemoveAt(idx);
            }
        }
        //Pick
        int size = 0;
        List<int> idxs = new List<int>();
        // Draws up to maxn distinct entries, never more than the list holds.
        while (size < maxn && size < source.Count) {
            // Weighted pick: roll within the remaining weight and walk the unchosen entries adding
            // up weights until the total reaches the roll. E.g. weights 1, 2, 1 and a roll of 2.5
            // give running totals 1 and 3, so the second entry is taken and 2 weight remains. A
            // roll that matches nothing just leads to another roll.
            float nprob = UnityEngine.Random.Range(0, prob);
            float intervalPos = 0;
            for (int i = 0; i < source.Count; ++i) {
                VideoRewardItem item = source[i];
                if (item.choose) { continue; }
                intervalPos += item.prob;
                if (nprob <= intervalPos) {
                    item.choose = true;
                    idxs.Add(i);
                    prob -= item.prob;
                    size++;
                    break;
                }
            }
        }
        // Sorting the indices returns picks in source-list order rather than draw order.
        idxs.Sort();
        foreach (int pickedIdx in idxs) {
            res.Add(source[pickedIdx]);
        }
    }

    /// <summary>
    /// The control's GameObject name is used as the weapon id and its number as the bullet count
    /// when the video reward is granted.
    /// </summary>
    public void SetVideoRewardItem(VideoRewardItemCtrl ctrl) {
        this.selectedVideoRewardCtrl = ctrl;
        this.videoRewardWeapon = ctrl.name;
        this.videoRewardNumber = ctrl.number;
    }

    /// <summary>
    /// The click sound plays only when an option turns on, so a toggle turning off does not play
    /// it.
    /// </summary>
    public void OnRewardChooseChanged(bool on) {
        if (on) {
            MonoSingleton<AudioMgr>.Instance.Play("click");
        }
    }

    /// <summary>
    /// All audio is paused while the ad plays and resumed in OnVideoClosed.
    /// </summary>
    private void OnVideoOpened() {
        MonoSingleton<AudioMgr>.Instance.Pause(AudioChannel.Any);
    }
    /// <summary>
    /// Logs the watch event, closes the chooser and resumes audio; bullets are granted only when
    /// the ad reports a reward, the weapon id is known and the count is positive. Otherwise an
    /// error dialog is shown.
    /// </summary>
    private void OnVideoClosed(bool reward) {
        this.GARewardVideoPopClickToWatch(this.videoRewardWeapon);
        this.chooseVideoRewardWindow.gameObject.SetActive(false);
        this.chooseVideoRewardWindow.Leave();
        MonoSingleton<AudioMgr>.Instance.Resume(AudioChannel.Any);
        if (reward) {
            WeaponMgr weaponMgr = MonoSingleton<WeaponMgr>.Instance;
            if (weaponMgr.allWeapons.ContainsKey(this.videoRewardWeapon) && this.videoRewardNumber > 0) {
                GameData gameData = MonoSingleton<GameData>.Instance;
                // Bullets are added, then all weapons' bullets are written to GameData and saved.
                weaponMgr.AddBullet(this.videoRewardWeapon, this.videoRewardNumber, true);
                gameData.SaveBullet(weaponMgr.allWeapons);
                gameData.Save();
                // The chosen item's GameObject is moved into the success dialog area.
                Common.ChangGOParent(this.selectedVideoRewardCtrl.gameObject, this.videoRewardDialogArea, true);
                this.dialogUI.ShowDialog(MonoSingleton<LangMgr>.Instance.GetText("videoRewardSuccessMsg"));
            } else {
                this.dialogUI.ShowDialog(MonoSingleton<LangMgr>.Instance.GetText("videoRewardErrorMsg"));
            }
        } else {
            this.dialogUI.ShowDialog(MonoSingleton<LangMgr>.Instance.GetText("videoRewardErrorMsg"));
        }
    }

    public void PlayVideo() {
        // Interstitial ads are turned off in InGameMgr before the rewarded video starts; the
        // outcome arrives through OnVideoClosed.
        MonoSingleton<InGameMgr>.Instance.AllowInterstitialAd = false;
        MonoSingleton<AdMgr>.Instance.PlayVideo();
    }
    public void GACheckRewardVideoClick() {
        // The no-click event is logged only while the reward window is still open.
        if (this.videoRewardWindow.activeSelf) {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RewardVideoPop:NoClick");
        }
    }
    public void GARewardVideoPopClickNoWatch() {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RewardVideoPop:Click:NoWatch");
    }
    private void GARewardVideoPopClickToWatch(string product) {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("RewardVideoPop:Click:Watch:"+product);
    }

    #endregion
}
