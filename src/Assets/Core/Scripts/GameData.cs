/*
 * Keeps the player's progress in a scene-persistent singleton whose properties and methods forward
 * to one GameSaveData instance. Each setter on that instance ORs a SaveFlag bit, so the object
 * knows which sections changed. Save writes only the flagged sections, one LZF-compressed BSON
 * file per section under Application.persistentDataPath, then clears the flags. Load reads
 * whichever section files exist, or seeds defaults when none do. Until Load runs, the data holds
 * only its field initializers. Coin and token changes also raise UnityEvents, and stage history
 * lists grow on demand when read.
 */
using SocialPlatforms;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Kernys.Bson;

public class GameData : MonoSingleton<GameData>
{
    /// <summary>
    /// Session state for the current run; unlike saveData these fields are not written by Save.
    /// </summary>
    [Header("Now Game Data"), ReadOnly]
    public PlayMode nowPlayMode;
    [ReadOnly]
    public int nowStageNumber;
    [ReadOnly]
    public StageConfig stageCfg;
    [ReadOnly]
    public int frontPageCount;
    [ReadOnly]
    public int interstitialCount;
    [SerializeField, ReadOnly]
    private GameSaveData saveData = new GameSaveData();
    [Header("Event")]
    public UnityEvent GameCoinChanged = new UnityEvent();
    public UnityEvent GameTokenChanged = new UnityEvent();


    #region [GET][SET]Simple

    public SystemLanguage Lang
    {
        // The save object's setter marks the Global section dirty, as do the other simple setters
        // here.
        get { return saveData.Lang; }
        set { saveData.Lang = value; }
    }

    public bool AutoBuyAmmo
    {
        get { return saveData.AutoBuyAmmo; }
        set { saveData.AutoBuyAmmo = value; }
    }
    public int InGameDirectionCount {
        get { return saveData.InGameDirectionCount; }
        set { saveData.InGameDirectionCount = value; }
    }
    public int GameCoin
    {
        get { return saveData.GameCoin; }
        // Assigning the same amount still marks Global dirty and fires GameCoinChanged.
        set
        {
            saveData.GameCoin = value;
            //Event
            GameCoinChanged.Invoke();
        }
    }

    public int GameToken
    {
        get { return saveData.GameToken; }
        set
        {
            saveData.GameToken = value;
            //Event
            GameTokenChanged.Invoke();
        }
    }

    public float DropCoinBonus
    {
        get { return saveData.DropCoinBonus; }
        set { saveData.DropCoinBonus = value; }
    }

    public float AmmoDiscountBonus
    {
        get { return saveData.AmmoDiscountBonus; }
        set { saveData.AmmoDiscountBonus = value; }
    }

    public bool SocialLogin
    {
        get { return saveData.SocialLogin; }
        set { saveData.SocialLogin = value; }
    }

    /// <summary>
    /// Returns the live dictionary, so edits made directly through it set no save flag and are
    /// written only once something else flags StageHistory.
    /// </summary>
    public Dictionary<string, List<StageHistory>> StageHistoryData
    {
        get { return saveData.StageHistoryData; }
    }

    public Dictionary<string, int> UpgradeLv
    {
        get { return saveData.UpgradeLv; }
    }
    #endregion

    private void Awake()
    {
        // Keeps this object alive across scene loads so the loaded save data is not lost on a
        // scene change.
        DontDestroyOnLoad(gameObject);
    }

    #region Stage History

    /// <summary>
    /// Returns the stored entry for a mode and stage, creating the mode's list and padding it with
    /// blank entries as needed. For example, with 2 entries and stagenumber 4, indices 2, 3 and 4
    /// are added and index 4 is returned. A negative stage gets a detached blank entry that is
    /// never stored.
    /// </summary>
    public StageHistory GetStageHistory(PlayMode playmode, int stagenumber)
    {
        if (stagenumber < 0)
        {
            Log.W("stage:" + stagenumber);
            return new StageHistory();
        }

        var key = playmode.ToString();
        if (!saveData.StageHistoryData.ContainsKey(key))
        {
            saveData.StageHistoryData[key] = new List<StageHistory>();
        }
        // Keys are the PlayMode names, matching how EncodeToBsonStageData writes them.
        var list = saveData.StageHistoryData[key];

        //add empty history if not exist
        for (int i = list.Count; i < stagenumber + 1; i++)
        {
            list.Add(new StageHistory());
            //初回は0面(初期ハンマー)は攻略済みにしておく.
            if (stagenumber == 0)
            {
                // For stage 0 the loop only runs when the list is empty, so list[0] is the entry
                // just added. Padding toward a higher stage leaves index 0 with StageHistory's
                // default locked value.
                list[0].locked = false;
            }
            // Set only when padding happened; reading an existing entry marks nothing dirty.
            saveData.UpdateSaveFlag(GameSaveData.SaveFlag.StageHistory);
        }

        // This is the stored instance, so changing its fields changes the saved data in memory.
        return list[stagenumber];
    }

    /// <summary>
    /// The lock state is always overwritten, and defaults to unlocking. Score and stars only ever
    /// rise: a stored score of 500 stays 500 when 300 is passed, and 2 stars become 3 when 3 is
    /// passed.
    /// </summary>
    public void SetStageHistory(PlayMode playmode, int stagenumber, int score, int star, bool locked = false)
    {
        if (stagenumber < 0) { return; }

        var history = GetStageHistory(playmode, stagenumber);
        history.locked = locked;
        if (score > history.score)
        {
            history.score = score;
        }
        if (star > history.star)
        {
            history.star = star;
        }
        saveData.UpdateSaveFlag(GameSaveData.SaveFlag.StageHistory);
    }

    #endregion

    #region Upgrade
    /// <summary>
    /// An upgrade with no stored level reads as level 1, the same fallback the upgrade decoder
    /// passes to IntParse.
    /// </summary>
    public int GetUpgradeLv(string key)
    {
        if (saveData.UpgradeLv.ContainsKey(key))
        {
            return saveData.UpgradeLv[key];
        }
        else
        {
            return 1;
        }
    }

    public void SetUpgradeLv(string key, int lv)
    {
        saveData.SetUpgradeLv(key, lv);
    }

    #endregion

    #region Achievement
    /// <summary>
    /// The save object returns 0 for an achievement that has no level yet.
    /// </summary>
    public int GetAchieveLv(AchievementType key)
    {
        return saveData.GetAchieveLv(key);
    }

    public void SetAchieveLv(AchievementType key, int lv)
    {
        saveData.SetAchieveLv(key, lv);
    }

    public int GetHistoryRecord(HistoryRecordType key)
    {
        return saveData.GetHistoryRecord(key);
    }

    /// <summary>
    /// Replaces the stored value; use SetHistoryRecordAdd to accumulate instead.
    /// </summary>
    public void SetHistoryRecord(HistoryRecordType key, int val)
    {
        saveData.SetHistoryRecord(key, val);
    }

    /// <summary>
    /// Adds to the running counter, starting from 0 when the key is absent.
    /// </summary>
    public void SetHistoryRecordAdd(HistoryRecordType key, int val)
    {
        saveData.SetHistoryRecordAdd(key, val);
    }
    #endregion

    #region Weapon bullet
    //--------------------
    //武器の残弾をゲームデータに保存する
    public void SaveBullet(Dictionary<string, WeaponData> weapons)
    {
        foreach (var pair in weapons)
        {
            var key = pair.Key;
            var weapon = pair.Value;
            if(weapon.cfg.CarryMax < 0){
                //pistol
                continue;
            }
            var bullet = weapon.remainBullet + weapon.loadedBullet;
            saveData.SetBullet(key, bullet);
        }
    }
    //ゲームデータから武器の残弾を読み込む
    public void LoadBullet(Dictionary<string, WeaponData> weapons)
    {
        // True while no bullet count has ever been stored, for example on a first run, so every
        // weapon starts from its configured InitBullet.
        if (saveData.IsBulletInit())
        {
            foreach (var pair in weapons)
            {
                var weapon = pair.Value;
                if(weapon.cfg.CarryMax < 0){
                    continue;
                }
                //INIT
                weapon.remainBullet = weapon.cfg.InitBullet;
                weapon.loadedBullet = 0;
            }
        }
        else
        {
            foreach (var pair in weapons)
            {
                var key = pair.Key;
                var weapon = pair.Value;
                if (weapon.cfg.CarryMax < 0)
                {
                    continue;
                }
                // A weapon with no saved entry gets 0 here, not InitBullet, once any other weapon
                // has been saved.
                weapon.remainBullet = saveData.GetBullet(key);
                weapon.loadedBullet = 0;
            }
        }
    }

    #endregion

    /// <summary>
    /// Challenge mode loads one config with no stage number, while every other mode loads a
    /// numbered one. This does not update nowPlayMode or nowStageNumber.
    /// </summary>
    public void LoadStage(PlayMode playMode, int stageNumber)
    {
        if (playMode == PlayMode.Challenge)
        {
            stageCfg = new StageConfig("stage_zombie");
        }
        else
        {
            stageCfg = new StageConfig("stage_normal", stageNumber);
        }
    }

    /// <summary>
    /// スキル使用権保存用
    /// </summary>
    public bool IsWeaponUnlock(string weapon)
    {
        // True only if the name is in the save data's unlocked set; matching is exact.
        return saveData.IsWeaponUnlock(weapon);
    }

    public void SetWeaponUnlock(string weapon)
    {
        saveData.SetWeaponUnlock(weapon);
    }

    /// <summary>
    /// Writes only the sections changed since the last Save or Load.
    /// </summary>
    public void Save()
    {
        saveData.Save();
    }

    /// <summary>
    /// Returns false only if a section file exists and its decoder reports failure.
    /// </summary>
    public bool Load()
    {
        return saveData.Load();
    }
}

/// <summary>
/// Plain data holder whose setters record dirty sections in saveFlag. Each section has its own
/// encode and decode pair, and Save and Load choose among them by flag.
/// </summary>
[System.Serializable]
public class GameSaveData
{
    public const string fileNamePrefix = "gamesave";
    /// <summary>
    /// Bitmask of sections changed since the last Save; Load clears the bits for the sections it
    /// reads.
    /// </summary>
    private SaveFlag saveFlag = SaveFlag.None;
    [SerializeField, ReadOnly]
    private bool autoBuyAmmo = false;
    [SerializeField, ReadOnly]
    private int gameCoin = 0;
    [SerializeField, ReadOnly]
    private int gameToken = 0;
    [SerializeField, ReadOnly]
    private float dropCoinBonus = 0;
    [SerializeField, ReadOnly]
    private float ammoDiscountBonus = 0;
    [SerializeField, ReadOnly]
    private bool socialLogin;
    [SerializeField, ReadOnly]
    private SystemLanguage lang = SystemLanguage.Unknown;
    [ReadOnly, SerializeField]
    private HashSet<string> unlockWeapon = new HashSet<string>();
    /// <summary>
    /// Starts at 1. A file that lacks the directCount key leaves this value as it is, while an
    /// unparsable value falls back to 3.
    /// </summary>
    [SerializeField, ReadOnly]
    private int inGameDirectionCount = 1;
    /// <summary>
    /// Each dictionary below maps to one SaveFlag section; stage lists are keyed by PlayMode name.
    /// </summary>
    private Dictionary<string, List<StageHistory>> stageHistoryData = new Dictionary<string, List<StageHistory>>();
    private Dictionary<string, int> upgradeLv = new Dictionary<string, int>();
    private Dictionary<AchievementType, int> achieveLv = new Dictionary<AchievementType, int>();
    private Dictionary<HistoryRecordType, int> historyRecord = new Dictionary<HistoryRecordType, int>();
    private Dictionary<string, int> bullets = new Dictionary<string, int>();

    #region [Get][Set]
    public SystemLanguage Lang
    {
        get
        {
            return lang;
        }
        set
        {
            lang = value;
            saveFlag |= SaveFlag.Global;
        }
    }

    public bool AutoBuyAmmo
    {
        get
        {
            return autoBuyAmmo;
        }
        set
        {
            autoBuyAmmo = value;
            saveFlag |= SaveFlag.Global;
        }
    }
    public int InGameDirectionCount {
        get { return inGameDirectionCount; }
        set { inGameDirectionCount = value; saveFlag |= SaveFlag.Global; }
    }
    public int GameCoin
    {
        get
        {
            return gameCoin;
        }
        set
        {
            gameCoin = value;
            saveFlag |= SaveFlag.Global;
        }
    }

    public int GameToken
    {
        get
        {
            return gameToken;
        }
        set
        {
            gameToken = value;
            saveFlag |= SaveFlag.Global;
        }

    }
    public float DropCoinBonus
    {
        get { return dropCoinBonus; }
        set
        {
            dropCoinBonus = value;
            saveFlag |= SaveFlag.Global;
        }
    }

    public float AmmoDiscountBonus
    {
        get { return ammoDiscountBonus; }
        set
        {
            ammoDiscountBonus = value;
            saveFlag |= SaveFlag.Global;
        }
    }

    public bool SocialLogin
    {
        get { return socialLogin; }
        set
        {
            socialLogin = value;
            saveFlag |= SaveFlag.Global;
        }
    }

    /// <summary>
    /// Returns the live set; adding through it sets no flag, unlike SetWeaponUnlock.
    /// </summary>
    public HashSet<string> UnlockWeapon
    {
        get
        {
            return unlockWeapon;
        }
    }

    public Dictionary<string, List<StageHistory>> StageHistoryData
    {
        get
        {
            return stageHistoryData;
        }
        set
        {
            stageHistoryData = value;
            saveFlag |= SaveFlag.StageHistory;
        }
    }

    public Dictionary<string, int> UpgradeLv
    {
        get
        {
            return upgradeLv;
        }
    }

    public Dictionary<AchievementType, int> AchieveLv
    {
        get { return achieveLv; }
    }

    public Dictionary<HistoryRecordType, int> HistoryRecord
    {
        get { return historyRecord; }
    }

    public Dictionary<string, int> Bullets
    {
        get { return bullets; }
    }
    #endregion

    /// <summary>
    /// ORs in the given bits, so a combined value such as Global | Upgrade marks several sections
    /// at once.
    /// </summary>
    public void UpdateSaveFlag(SaveFlag flag)
    {
        saveFlag |= flag;
    }

    public bool IsWeaponUnlock(string weapon)
    {
        return unlockWeapon.Contains(weapon);
    }

    public void SetWeaponUnlock(string weapon)
    {
        unlockWeapon.Add(weapon);
        saveFlag |= SaveFlag.Global;
    }

    public void SetUpgradeLv(string key, int lv)
    {
        upgradeLv[key] = lv;
        saveFlag |= SaveFlag.Upgrade;
    }

    public int GetAchieveLv(AchievementType key)
    {
        int record;
        if (achieveLv.TryGetValue(key, out record))
        {
            return record;
        }
        return 0;
    }

    public void SetAchieveLv(AchievementType key, int lv)
    {
        achieveLv[key] = lv;
        saveFlag |= SaveFlag.Achieve;
    }

    public int GetHistoryRecord(HistoryRecordType key)
    {
        int record;
        if (historyRecord.TryGetValue(key, out record))
        {
            return record;
        }
        return 0;
    }

    public void SetHistoryRecord(HistoryRecordType key, int val)
    {
        historyRecord[key] = val;
        saveFlag |= SaveFlag.Achieve;
    }

    /// <summary>
    /// Missing keys start at 0, so adding 5 and then 3 to an absent record gives 8. A negative val
    /// lowers the counter.
    /// </summary>
    public void SetHistoryRecordAdd(HistoryRecordType key, int val)
    {
        if (!historyRecord.ContainsKey(key))
        {
            historyRecord[key] = 0;
        }
        historyRecord[key] += val;
        saveFlag |= SaveFlag.Achieve;
    }

    public bool IsBulletInit()
    {
        // An empty dictionary is taken to mean ammo was never saved; LoadBullet then uses
        // configured initial amounts.
        return bullets.Count == 0;
    }
    public int GetBullet(string key)
    {
        int bullet;
        if (bullets.TryGetValue(key, out bullet))
        {
            return bullet;
        }
        else
        {
            return 0;
        }
    }

    public void SetBullet(string weapon, int bullet)
    {
        bullets[weapon] = bullet;
        saveFlag |= SaveFlag.Bullet;
    }

    #region Bson Encode Decode

    /// <summary>
    /// Booleans are stored as 1 or 0 and the language as its enum name. The decoder reads each
    /// value back as a string and parses it.
    /// </summary>
    public BSONObject EncodeToBsonGlobal()
    {
        var bson = new BSONObject();
        bson["lang"] = lang.ToString();
        bson["autoBuyAmmo"] = autoBuyAmmo ? 1 : 0;
        bson["directCount"] = inGameDirectionCount;
        bson["gameCoin"] = gameCoin;
        bson["gameToken"] = gameToken;
        bson["dropCoinBonus"] = dropCoinBonus;
        bson["ammoDiscountBonus"] = ammoDiscountBonus;
        bson["socialLogin"] = socialLogin ? 1 : 0;
        var array = new BSONArray();
        foreach (var weapon in unlockWeapon)
        {
            array.Add(weapon);
        }
        bson["unlockWeapon"] = array;
        return bson;
    }

    /// <summary>
    /// Missing keys are handled differently by field: lang, autoBuyAmmo and directCount keep their
    /// current values, while coin, token, bonuses and socialLogin are reset first. The unlock set
    /// is rebuilt from scratch. The method always returns true.
    /// </summary>
    public bool DecodeFromBsonGlobal(BSONObject bson)
    {
        if (bson.ContainsKey("lang"))
        {
            // Enum.Parse throws on a name that is not a SystemLanguage member, and the exception
            // propagates out of Load.
            lang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), (string)bson["lang"]);
        }
        if (bson.ContainsKey("autoBuyAmmo"))
        {
            autoBuyAmmo = Common.IntParse((string)bson["autoBuyAmmo"], 0) == 1;
        }
        if (bson.ContainsKey("directCount"))
        {
            // 3 is used only when the stored value fails to parse; an absent key is logged
            // instead.
            inGameDirectionCount = Common.IntParse((string)bson["directCount"], 3);
        }
        else
        {
            Log.L("directCount no load");
        }
        // Reset before reading, so a file without this key yields 0 rather than the previous
        // amount.
        gameCoin = 0;
        if (bson.ContainsKey("gameCoin"))
        {
            gameCoin = Common.IntParse((string)bson["gameCoin"], 0);
        }
        gameToken = 0;
        if (bson.ContainsKey("gameToken"))
        {
            gameToken = Common.IntParse((string)bson["gameToken"], 0);
        }
        dropCoinBonus = 0;
        if (bson.ContainsKey("dropCoinBonus"))
        {
            dropCoinBonus = Common.FloatParse((string)bson["dropCoinBonus"], 0);
        }
        ammoDiscountBonus = 0;
        if (bson.ContainsKey("ammoDiscountBonus"))
        {
            ammoDiscountBonus = Common.FloatParse((string)bson["ammoDiscountBonus"], 0);
        }
        socialLogin = false;
        if (bson.ContainsKey("socialLogin"))
        {
            socialLogin = Common.IntParse((string)bson["socialLogin"], 0) == 1;
        }
        // Cleared so weapons locked since the last load do not linger in the set.
        unlockWeapon.Clear();
        if (bson.ContainsKey("unlockWeapon"))
        {
            var array = bson["unlockWeapon"] as BSONArray;
            foreach (BSONValue item in array)
            {
                unlockWeapon.Add((string)item);
            }
        }
        else
        {
            //Default
            SetWeaponUnlock("pistol");
        }

        return true;
    }

    /// <summary>
    /// Every PlayMode gets an array, empty when the mode has no history. Keys in the dictionary
    /// that are not PlayMode names are not written.
    /// </summary>
    public BSONObject EncodeToBsonStageData()
    {
        var bson = new BSONObject();
        //----------------------------------
        var so = new BSONObject();
        foreach (PlayMode playmode in Enum.GetValues(typeof(PlayMode)))
        {
            var key = playmode.ToString();
            so[key] = new BSONArray();
            if (stageHistoryData.ContainsKey(key))
            {
                foreach (var sdata in stageHistoryData[key])
                {
                    so[key].Add(sdata.EncodeToBson());
                }
            }
        }
        bson["stageHistoryData"] = so;

        return bson;
    }

    /// <summary>
    /// Only modes present in the file get a list. Others stay absent until GetStageHistory
    /// recreates them. Always returns true.
    /// </summary>
    public bool DecodeFromBsonStageData(BSONObject bson)
    {
        stageHistoryData.Clear();
        if (bson.ContainsKey("stageHistoryData"))
        {
            var so = bson["stageHistoryData"] as BSONObject;
            foreach (PlayMode playmode in Enum.GetValues(typeof(PlayMode)))
            {
                var key = playmode.ToString();
                if (so.ContainsKey(key))
                {
                    stageHistoryData[key] = new List<StageHistory>();

                    var sa = so[key] as BSONArray;
                    foreach (BSONValue sdata in sa)
                    {
                        var sh = new StageHistory();
                        sh.DecodeFromBson(sdata as BSONObject);
                        stageHistoryData[key].Add(sh);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Each upgrade is flattened into a "key:level" string; for example key k at level 3 becomes
    /// "k:3".
    /// </summary>
    public BSONObject EncodeToBsonUpgrade()
    {
        var bson = new BSONObject();
        //----------------------------------
        var array = new BSONArray();
        foreach (var pair in upgradeLv)
        {
            array.Add(pair.Key + ":" + pair.Value.ToString());
        }
        bson["upgrade"] = array;

        return bson;
    }

    /// <summary>
    /// Splits each string on ":" and drops empty parts. The entry ":3" yields one part, so it is
    /// logged and skipped. In "a:b:3", only "a" and "b" are used, so the level "b" falls back to 1.
    /// </summary>
    public bool DecodeFromBsonUpgrade(BSONObject bson)
    {
        var array = bson["upgrade"] as BSONArray;
        upgradeLv.Clear();
        var digitSeparator = new string[] { ":" };
        foreach (BSONValue item in array)
        {
            var parts = item.stringValue.Split(digitSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                // Uses Add, so two strings yielding the same first part throw instead of
                // overwriting.
                upgradeLv.Add(parts[0], Common.IntParse(parts[1], 1));
            }
            else
            {
                Log.W("DecodeFromBsonUpgrade fail: " + item.stringValue);
            }
        }

        return true;
    }

    /// <summary>
    /// Writes the achievement levels and history counters as two sub-objects keyed by enum name.
    /// </summary>
    public BSONObject EncodeToBsonAchieve()
    {
        var bson = new BSONObject();
        //----------------------------------
        var so = new BSONObject();
        foreach (var pair in achieveLv)
        {
            so[pair.Key.ToString()] = pair.Value;
        }
        bson["achieve"] = so;
        //----------------------------------
        var hb = new BSONObject();
        foreach (var pair in historyRecord)
        {
            hb[pair.Key.ToString()] = pair.Value;
        }
        bson["history"] = hb;

        return bson;
    }

    /// <summary>
    /// Only names defined in the current enums are read; other keys in the file are ignored and
    /// missing ones get no entry. Values that fail to parse become 0.
    /// </summary>
    public bool DecodeFromBsonAchieve(BSONObject bson)
    {
        achieveLv.Clear();
        var sb = bson["achieve"];
        foreach (AchievementType atype in Enum.GetValues(typeof(AchievementType)))
        {
            var key = atype.ToString();
            if (sb.ContainsKey(key))
            {
                achieveLv[(AchievementType)Enum.Parse(typeof(AchievementType), key)] = Common.IntParse((string)sb[key], 0);
            }
        }
        historyRecord.Clear();
        var hb = bson["history"];
        foreach (HistoryRecordType htype in Enum.GetValues(typeof(HistoryRecordType)))
        {
            var key = htype.ToString();
            if (hb.ContainsKey(key))
            {
                historyRecord[(HistoryRecordType)Enum.Parse(typeof(HistoryRecordType), key)] = Common.IntParse((string)hb[key], 0);
            }
        }

        return true;
    }

    /// <summary>
    /// Bullet counts are keyed by weapon name.
    /// </summary>
    public BSONObject EncodeToBsonBullet()
    {
        var bson = new BSONObject();
        //----------------------------------
        var so = new BSONObject();
        foreach (var pair in bullets)
        {
            so[pair.Key.ToString()] = pair.Value;
        }
        bson["bullets"] = so;

        return bson;
    }

    /// <summary>
    /// Unlike the achievement decoder, this copies every key found in the file without checking it
    /// against any list.
    /// </summary>
    public bool DecodeFromBsonBullet(BSONObject bson)
    {
        bullets.Clear();
        var b = bson["bullets"] as BSONObject;
        foreach (string key in b.Keys)
        {
            bullets[key] = Common.IntParse((string)b[key], 0);
        }

        return true;
    }

    /// <summary>
    /// Expects exactly one section bit. None or a combined value reaches the default case and
    /// yields an empty object.
    /// </summary>
    private BSONObject EncodeToBson(SaveFlag flag)
    {
        switch (flag)
        {
            case SaveFlag.Global:
                return EncodeToBsonGlobal();
            case SaveFlag.StageHistory:
                return EncodeToBsonStageData();
            case SaveFlag.Upgrade:
                return EncodeToBsonUpgrade();
            case SaveFlag.Achieve:
                return EncodeToBsonAchieve();
            case SaveFlag.Bullet:
                return EncodeToBsonBullet();
            default:
                Log.W("EncodeToBson Error, flag: " + flag.ToString());
                return new BSONObject();
        }
    }

    /// <summary>
    /// A combined value or None reaches the default case and returns false, which makes Load report
    /// failure.
    /// </summary>
    private bool DecodeFromBson(SaveFlag flag, BSONObject bson)
    {
        switch (flag)
        {
            case SaveFlag.Global:
                return DecodeFromBsonGlobal(bson);
            case SaveFlag.StageHistory:
                return DecodeFromBsonStageData(bson);
            case SaveFlag.Upgrade:
                return DecodeFromBsonUpgrade(bson);
            case SaveFlag.Achieve:
                return DecodeFromBsonAchieve(bson);
            case SaveFlag.Bullet:
                return DecodeFromBsonBullet(bson);
            default:
                Log.W("DecodeFromBson Error, flag: " + flag.ToString());
                return false;
        }
    }
    #endregion

    /// <summary>
    /// For example, a tail of "_global" gives persistentDataPath/gamesave_global. All section files
    /// share the prefix that GameDataReset deletes by.
    /// </summary>
    private static string FullPath(string tail)
    {
        return Path.Combine(Application.persistentDataPath, fileNamePrefix + tail);
    }

    /// <summary>
    /// Iterates every SaveFlag value. None is skipped because ANDing with it is always None. Each
    /// flagged section is encoded, dumped to BSON bytes, compressed and written over its file.
    /// </summary>
    public void Save()
    {
        foreach (SaveFlag flag in System.Enum.GetValues(typeof(SaveFlag)))
        {
            if ((saveFlag & flag) == SaveFlag.None) continue;

            var data = SimpleBSON.Dump(EncodeToBson(flag));
            File.WriteAllBytes(FullPath("_" + flag.ToString().ToLower()), CLZF.Compress(data));
        }

        // Reached only if every write succeeded; a throwing write leaves all flags set for the
        // next attempt.
        saveFlag = SaveFlag.None;
    }

    /// <summary>
    /// Decodes each section whose file exists, then clears that section's dirty bit, including any
    /// bit the decoder set itself. Loaded data is therefore not rewritten unless changed
    /// afterwards. Sections without a file keep their in-memory values. Defaults are applied only
    /// when no section file exists at all.
    /// </summary>
    public bool Load()
    {
        bool isData = true, noSave = true;
        foreach (SaveFlag flag in System.Enum.GetValues(typeof(SaveFlag)))
        {
            var fullpath = FullPath("_" + flag.ToString().ToLower());
            if (File.Exists(fullpath))
            {
                // A file named after the None flag would also be checked, and decoding it returns
                // false and sets isData to false.
                isData &= DecodeFromBson(flag, SimpleBSON.Load(CLZF.Decompress(File.ReadAllBytes(fullpath))));
                saveFlag &= ~flag;
                noSave = false;
            }
        }
        if (noSave)
            DefaultSaveData();

        return isData;
    }

    /// <summary>
    /// First-run seeding: unlocks the pistol and every weapon listed in the DefaultGameSaveData
    /// asset, and copies its coin, token and upgrade levels through the flagging setters. The
    /// seeded values are logged.
    /// </summary>
    private void DefaultSaveData()
    {
        //default value
        SetWeaponUnlock("pistol");
        //log
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("[DefaultGameSaveData]");

        var dgs = ScriptableSingleton<DefaultGameSaveData>.Instance;
        GameCoin = dgs.GameCoin;
        GameToken = dgs.GameToken;
        sb.AppendLine("GameCoin: " + GameCoin);
        sb.AppendLine("GameToken: " + GameToken);

        sb.AppendLine("[SetStageHistory]");
        for (int i = 0; i < dgs.UnlockNormalStage && i < ScriptableSingleton<GlobalSetting>.Instance.NormalStageCount; i++)
        {
        }
        sb.AppendLine("[SetWeaponUnlock]");
        foreach (var weapon in dgs.UnlockWeapons)
        {
            sb.AppendLine(weapon);
            SetWeaponUnlock(weapon);
        }
        sb.AppendLine("[SetUpgradeLv]");
        foreach (var upgrade in dgs.UpgradeAbility)
        {
            sb.AppendLine(upgrade.key + " lv " + upgrade.value);
            SetUpgradeLv(upgrade.key, upgrade.value);
        }

        Log.L(sb.ToString());

        // Marks these three sections so the next Save creates their files; the stage file then
        // holds one empty array per mode. Achieve and Bullet are not flagged here.
        UpdateSaveFlag(SaveFlag.Global | SaveFlag.StageHistory | SaveFlag.Upgrade);
    }

    /// <summary>
    /// Maps each achievement to the history counter it is measured by. Unmapped values are logged
    /// and fall back to StarCount.
    /// </summary>
    public static HistoryRecordType GetRelatedHistoryRecordType(AchievementType atype)
    {
        switch (atype)
        {
            case AchievementType.BigSpender:
                return HistoryRecordType.CoinSpend;
            case AchievementType.Thankyou:
                return HistoryRecordType.IAPCount;
            case AchievementType.StarsCollector:
                return HistoryRecordType.StarCount;
            case AchievementType.Veteran:
                return HistoryRecordType.WinCount;
            case AchievementType.Survivor:
                return HistoryRecordType.ChallengeWaveBest;
            case AchievementType.RiseUp:
                return HistoryRecordType.GameOverCount;
            case AchievementType.Shootthemup:
                return HistoryRecordType.WeaponUnlockCount;
            case AchievementType.FireInTheHole:
                return HistoryRecordType.UseGrenadeCount;
            case AchievementType.NukeLaunchDetected:
                return HistoryRecordType.UseNukeCount;
            case AchievementType.MineCrafter:
                return HistoryRecordType.UseTacticalmineCount;
            case AchievementType.PistolMaster:
                return HistoryRecordType.UpgradePistolCount;
            case AchievementType.ShotgunMaster:
                return HistoryRecordType.UpgradeShotgunCount;
            case AchievementType.MachinegunMaster:
                return HistoryRecordType.UpgradeMachinegunCount;
            case AchievementType.MinigunMaster:
                return HistoryRecordType.UpgradeMinigunCount;
            case AchievementType.GrenadeMaster:
                return HistoryRecordType.UpgradeGrenadeCount;
            case AchievementType.NukeMaster:
                return HistoryRecordType.UpgradeNukeCount;
            case AchievementType.TacticalmineMaster:
                return HistoryRecordType.UpgradeTacticalmineCount;
            case AchievementType.Unbreakable:
                return HistoryRecordType.UpgradeGateHPCount;
            case AchievementType.Terminator:
                return HistoryRecordType.CriticalKillCount;
            case AchievementType.KillingMachine:
                return HistoryRecordType.MonsterKillCount;
            case AchievementType.HorseHunter:
                return HistoryRecordType.BigHorseKillCount;
            case AchievementType.AlpacaHunter:
                return HistoryRecordType.BigAlpacaKillCount;
            case AchievementType.BloodyBearHunter:
                return HistoryRecordType.BigBearKillCount;
            case AchievementType.PsychoRabbitHunter:
                return HistoryRecordType.BigRabbitKillCount;
            case AchievementType.IronBreaker:
                return HistoryRecordType.BigIronKillCount;
            default:
                Log.W("No HistoryRecordType. AchievementType: " + atype );
                return HistoryRecordType.StarCount;
        }
    }

    /// <summary>
    /// Each bit names one section and one file, from the lower-cased flag name. The values are
    /// distinct powers of two so they can be combined in saveFlag.
    /// </summary>
    [Flags]
    public enum SaveFlag
    {
        None = 0,
        Global = 1 << 0,
        StageHistory = 1 << 1,
        Upgrade = 1 << 2,
        Achieve = 1 << 3,
        Bullet = 1 << 4,
    }

    /// <summary>
    /// Deletes every file in persistentDataPath whose name starts with "gamesave", not only the
    /// five section files. In-memory data and flags are untouched, so a later Save can recreate
    /// files. Only a missing directory is caught; other IO errors propagate.
    /// </summary>
    public static void GameDataReset()
    {
        try
        {
            Log.L("target dir: " + Application.persistentDataPath);
            var files = Directory.GetFiles(Application.persistentDataPath, "gamesave*");
            foreach (var file in files)
            {
                Log.L("Delete " + file);
                File.Delete(file);
            }
        }
        catch (DirectoryNotFoundException e)
        {
            Log.L(e.Message);
        }
    }
}
