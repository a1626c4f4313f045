/*
 * Holds one monster type's settings loaded from a table row. CheckField tests whether a header
 * carries the needed columns, and SetConfig parses a dictionary of column name to cell text into
 * the serialized fields that the public properties expose. Each value goes through a Common parse
 * helper with its own fallback. The remote-attack and self-destruct groups are read only when
 * their damage column is positive. The weakPoints column is unpacked into WeakPointConfig entries.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MonsterConfig : IConfig
{
    /// <summary>
    /// Core stats. SetConfig reads name first and loads nothing else when it is empty, so a row
    /// without a name leaves these fields as they were.
    /// </summary>
    [SerializeField, ReadOnly] string name;
    [SerializeField, ReadOnly] int hp;
    [SerializeField, ReadOnly] float speed;
    [SerializeField, ReadOnly] int attack;
    [SerializeField, ReadOnly] float attackPeriod;
    [SerializeField, ReadOnly] int score;
    [SerializeField, ReadOnly] int scoreCriticalExtra;
    [SerializeField, ReadOnly] int scoreMassExtra;
    [SerializeField, ReadOnly] float criticalKillLimit;
    [SerializeField, ReadOnly] int coin;

    /// <summary>
    /// SetConfig fills remoteBulletHP through remoteAttackAnim, plus the three remote sounds, only
    /// when remoteAttackDamage parses above zero; otherwise they keep their earlier values.
    /// </summary>
    [SerializeField, ReadOnly] int remoteBulletHP;
    [SerializeField, ReadOnly] int remoteAttackDamage;
    [SerializeField, ReadOnly] float remoteAttackDMin;
    [SerializeField, ReadOnly] float remoteAttackDMax;
    [SerializeField, ReadOnly] float remoteAttackFMin;
    [SerializeField, ReadOnly] float remoteAttackFMax;
    [SerializeField, ReadOnly] float remoteAttackProb;
    [SerializeField, ReadOnly] string remoteAttackAnim;

    /// <summary>
    /// selfDestructDamage gates the fuse, flash and range fields the same way, so their
    /// initializers (1.0, 0.1, 1.0) survive when the damage is not positive; scale and impactRatio
    /// are always overwritten.
    /// </summary>
    [SerializeField, ReadOnly] int selfDestructDamage;
    [SerializeField, ReadOnly] float scale = 1.0f;
    [SerializeField, ReadOnly] float impactRatio = 1.0f;
    [SerializeField, ReadOnly] float selfDestructFuse = 1.0f;
    [SerializeField, ReadOnly] float selfDestructFuseFlash = 0.1f;
    [SerializeField, ReadOnly] float selfDestructRange = 1.0f;

    /// <summary>
    /// These initializers hold only until a successful SetConfig, which always overwrites them and
    /// uses a fallback of 0 instead of 0.1, 0.1 and 0.07.
    /// </summary>
    [SerializeField, ReadOnly] float stayHurtTime = 0.1f;
    [SerializeField, ReadOnly] float stayDeadTime = 0.1f;
    [SerializeField, ReadOnly] float hurtFlashTime = 0.07f;

    /// <summary>
    /// SetConfig always overwrites these too; its fallbacks match the two string initializers, but
    /// spurtingDeadStay falls back to 0 instead of 3.
    /// </summary>
    [SerializeField, ReadOnly] float spurtingDeadStay = 3.0f;
    [SerializeField, ReadOnly] string spurtingAnim = "blood";
    [SerializeField, ReadOnly] string spurtingDeadAnim = "dead";

    /// <summary>
    /// Animation names; SetConfig always writes them, with an empty-string fallback.
    /// </summary>
    [SerializeField, ReadOnly] string animCtrl;
    [SerializeField, ReadOnly] string animWalk;
    [SerializeField, ReadOnly] string animAttack;
    [SerializeField, ReadOnly] string animHurt;
    [SerializeField, ReadOnly] string animDead;

    /// <summary>
    /// hurtSound, deadSound and attackSound are always overwritten with an empty fallback, so these
    /// initial names last only until a successful SetConfig; the remote and self-destruct sounds
    /// follow their groups' damage gates.
    /// </summary>
    [SerializeField, ReadOnly] string hurtSound = "hittedhigh";
    [SerializeField, ReadOnly] string deadSound = "dead04";
    [SerializeField, ReadOnly] string attackSound = "gatedmg01";
    [SerializeField, ReadOnly] string remoteAttackStartSound = string.Empty;
    [SerializeField, ReadOnly] string remoteAttackFlyStartSound = string.Empty;
    [SerializeField, ReadOnly] string remoteAttackHitSound = string.Empty;
    [SerializeField, ReadOnly] string selfDestructFuseSound = string.Empty;
    [SerializeField, ReadOnly] float selfDestructFuseSoundDelay = 0;
    [SerializeField, ReadOnly] string selfDestructHitSound = string.Empty;

    /// <summary>
    /// weakPoints gets a new list on each successful SetConfig, and the three ratio fields fall
    /// back to 0 there, not to their initializers of 1.5, 1.0 and 1.0.
    /// </summary>
    [SerializeField, ReadOnly] bool showWeakUI = true;
    [SerializeField, ReadOnly] List<WeakPointConfig> weakPoints = new List<WeakPointConfig>();
    [SerializeField, ReadOnly] float startWeak = 2.0f;
    [SerializeField, ReadOnly] float weakPointIntervalMin = 1.0f;
    [SerializeField, ReadOnly] float weakPointIntervalMax = 2.0f;
    [SerializeField, ReadOnly] float weakPointDamageRatio = 1.5f;
    [SerializeField, ReadOnly] float nonWeakPointDamageRatio = 1.0f;
    [SerializeField, ReadOnly] float peltDamageRatio = 1.0f;

    [SerializeField, ReadOnly] bool specialSpawnPoint = false;

    /// <summary>
    /// Each property reads its backing field directly; WeakPoints hands out the stored list object
    /// itself, so changes made through it alter this configuration.
    /// </summary>
    public int ScoreCriticalExtra { get { return scoreCriticalExtra; } private set { scoreCriticalExtra = value; } }
    public int ScoreMassExtra { get { return scoreMassExtra; } private set { scoreMassExtra = value; } }
    public float CriticalKillLimit { get { return criticalKillLimit; } private set { criticalKillLimit = value; } }

    public string Name { get { return name; } private set { name = value; } }
    public int HP { get { return hp; } private set { hp = value; } }
    public float Speed { get { return speed; } private set { speed = value; } }
    public int Attack { get { return attack; } private set { attack = value; } }
    public float AttackPeriod { get { return attackPeriod; } private set { attackPeriod = value; } }
    public int Score { get { return score; } private set { score = value; } }
    public int Coin { get { return coin; } private set { coin = value; } }

    public float Scale { get { return scale; } private set { scale = value; } }
    public float ImpactRatio { get { return impactRatio; } private set { impactRatio = value; } }

    public int RemoteBulletHP { get { return remoteBulletHP; } private set { remoteBulletHP = value; } }
    public int RemoteAttackDamage { get { return remoteAttackDamage; } private set { remoteAttackDamage = value; } }
    public float RemoteAttackDMin { get { return remoteAttackDMin; } private set { remoteAttackDMin = value; } }
    public float RemoteAttackDMax { get { return remoteAttackDMax; } private set { remoteAttackDMax = value; } }
    public float RemoteAttackFMin { get { return remoteAttackFMin; } private set { remoteAttackFMin = value; } }
    public float RemoteAttackFMax { get { return remoteAttackFMax; } private set { remoteAttackFMax = value; } }
    public float RemoteAttackProb { get { return remoteAttackProb; } private set { remoteAttackProb = value; } }
    public string RemoteAttackAnim { get { return remoteAttackAnim; } private set { remoteAttackAnim = value; } }

    public int SelfDestructDamage { get { return selfDestructDamage; } private set { selfDestructDamage = value; } }
    public float SelfDestructFuse { get { return selfDestructFuse; } private set { selfDestructFuse = value; } }
    public float SelfDestructFuseFlash { get { return selfDestructFuseFlash; } private set { selfDestructFuseFlash = value; } }
    public float SelfDestructRange { get { return selfDestructRange; } private set { selfDestructRange = value; } }

    public float StayHurtTime { get { return stayHurtTime; } private set { stayHurtTime = value; } }
    public float StayDeadTime { get { return stayDeadTime; } private set { stayDeadTime = value; } }
    public float HurtFlashTime { get { return hurtFlashTime; } private set { hurtFlashTime = value; } }

    public float SpurtingDeadStay { get { return spurtingDeadStay; } private set { spurtingDeadStay = value; } }
    public string SpurtingAnim { get { return spurtingAnim; } private set { spurtingAnim = value; } }
    public string SpurtingDeadAnim { get { return spurtingDeadAnim; } private set { spurtingDeadAnim = value; } }

    public string AnimCtrl { get { return animCtrl; } private set { animCtrl = value; } }
    public string AnimWalk { get { return animWalk; } private set { animWalk = value; } }
    public string AnimAttack { get { return animAttack; } private set { animAttack = value; } }
    public string AnimHurt { get { return animHurt; } private set { animHurt = value; } }
    public string AnimDead { get { return animDead; } private set { animDead = value; } }

    public string HurtSound { get { return hurtSound; } private set { hurtSound = value; } }
    public string DeadSound { get { return deadSound; } private set { deadSound = value; } }
    public string AttackSound { get { return attackSound; } private set { attackSound = value; } }
    public string RemoteAttackStartSound { get { return remoteAttackStartSound; } private set { remoteAttackStartSound = value; } }
    public string RemoteAttackFlyStartSound { get { return remoteAttackFlyStartSound; } private set { remoteAttackFlyStartSound = value; } }
    public string RemoteAttackHitSound { get { return remoteAttackHitSound; } private set { remoteAttackHitSound = value; } }
    public string SelfDestructFuseSound { get { return selfDestructFuseSound; } private set { selfDestructFuseSound = value; } }
    public float SelfDestructFuseSoundDelay { get { return selfDestructFuseSoundDelay; } private set { selfDestructFuseSoundDelay = value; } }
    public string SelfDestructHitSound { get { return selfDestructHitSound; } private set { selfDestructHitSound = value; } }

    public bool ShowWeakUI { get { return showWeakUI; } private set { showWeakUI = value; } }
    public List<WeakPointConfig> WeakPoints { get { return weakPoints; } private set { weakPoints = value; } }
    public float StartWeak { get { return startWeak; } private set { startWeak = value; } }
    public float WeakPointIntervalMin { get { return weakPointIntervalMin; } private set { weakPointIntervalMin = value; } }
    public float WeakPointIntervalMax { get { return weakPointIntervalMax; } private set { weakPointIntervalMax = value; } }
    public float WeakPointDamageRatio { get { return weakPointDamageRatio; } private set { weakPointDamageRatio = value; } }
    public float NonWeakPointDamageRatio { get { return nonWeakPointDamageRatio; } private set { nonWeakPointDamageRatio = value; } }
    public float PeltDamageRatio { get { return peltDamageRatio; } private set { peltDamageRatio = value; } }

    public bool SpecialSpawnPoint { get { return specialSpawnPoint; } private set { specialSpawnPoint = value; } }

    public bool CheckField(string[] header)
    {
        // The name list matches every key SetConfig indexes, spelled the same way (note the
        // capitalised "HP"); a key added to SetConfig must be added here as well.
        return Common.ContainsAll(header, true,
                                  new string[] {"name", "HP", "speed", "attack", "attackPeriod", "score", "scoreCriticalExtra", "scoreMassExtra", "criticalKillLimit", "coin", 
                                                "scale", "impactRatio", 
                                                "remoteBulletHP", "remoteAttackDamage", "remoteAttackDMin", "remoteAttackDMax", "remoteAttackFMin", "remoteAttackFMax", "remoteAttackProb", "remoteAttackAnim", 
                                                "selfDestructDamage", "selfDestructFuse", "selfDestructFuseFlash", "selfDestructRange", 
                                                "stayHurtTime", "stayDeadTime", "hurtFlashTime",
                                                "spurtingDeadStay", "spurtingAnim", "spurtingDeadAnim",
                                                "animCtrl", "animWalk", "animAttack", "animHurt", "animDead",
                                                "hurtSound", "deadSound", "attackSound", "remoteAttackStartSound", "remoteAttackFlyStartSound", "remoteAttackHitSound", "selfDestructFuseSound", "selfDestructFuseSoundDelay", "selfDestructHitSound",
                                                "showWeakUI", "weakPoints", "startWeak", "weakPointIntervalMin", "weakPointIntervalMax", "weakPointDamageRatio", "nonWeakPointDamageRatio", "peltDamageRatio", "specialSpawnPoint" });
    }

    /// <summary>
    /// Fills the fields from one row keyed by column name and returns false only when name is
    /// empty. Every key is read with the dictionary indexer, so a row missing any column that the
    /// taken branches read throws KeyNotFoundException instead of falling back.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d)
    {
        name = Common.StringParse(d["name"], string.Empty);
        // An empty name means the row is not loaded: only name changes, and every other field
        // keeps its previous value.
        if (name.Length > 0)
        {
            // The fallbacks here are 1 for HP, speed, attack and attackPeriod, 10 for the three
            // score fields and 100 for coin, while the fields themselves start at 0.
            hp = Common.IntParse(d["HP"], 1);
            speed = Common.FloatParse(d["speed"], 1.0f);
            attack = Common.IntParse(d["attack"], 1);
            attackPeriod = Common.FloatParse(d["attackPeriod"], 1.0f);
            score = Common.IntParse(d["score"], 10);
            scoreCriticalExtra = Common.IntParse(d["scoreCriticalExtra"], 10);
            scoreMassExtra = Common.IntParse(d["scoreMassExtra"], 10);
            criticalKillLimit = Common.FloatParse(d["criticalKillLimit"], 1.0f);
            coin = Common.IntParse(d["coin"], 100);

            scale = Common.FloatParse(d["scale"], 1.0f);
            // impactRatio falls back to 0 here, not to its initializer of 1.
            impactRatio = Common.FloatParse(d["impactRatio"], 0.0f);

            // remoteAttackDamage is read first because it decides whether the rest of the remote
            // group is read; with 0, the others keep whatever an earlier load or the initializers
            // left.
            remoteAttackDamage = Common.IntParse(d["remoteAttackDamage"], 0);
            if (remoteAttackDamage > 0)
            {
                remoteBulletHP = Common.IntParse(d["remoteBulletHP"], 0);
                remoteAttackDMin = Common.FloatParse(d["remoteAttackDMin"], 0.0f);
                remoteAttackDMax = Common.FloatParse(d["remoteAttackDMax"], 0.0f);
                remoteAttackFMin = Common.FloatParse(d["remoteAttackFMin"], 0.0f);
                remoteAttackFMax = Common.FloatParse(d["remoteAttackFMax"], 0.0f);
                remoteAttackProb = Common.FloatParse(d["remoteAttackProb"], 0.0f);
                remoteAttackAnim = Common.StringParse(d["remoteAttackAnim"], string.Empty);

                remoteAttackStartSound = Common.StringParse(d["remoteAttackStartSound"], string.Empty);
                remoteAttackFlyStartSound = Common.StringParse(d["remoteAttackFlyStartSound"], string.Empty);               
                remoteAttackHitSound = Common.StringParse(d["remoteAttackHitSound"], string.Empty);
            }

            selfDestructDamage = Common.IntParse(d["selfDestructDamage"], 0);
            // Same gate for self-destruct: a damage of 0 or less skips the fuse, range and sound
            // fields.
            if (selfDestructDamage > 0)
            {
                selfDestructFuse = Common.FloatParse(d["selfDestructFuse"], 0.0f);
                selfDestructFuseFlash = Common.FloatParse(d["selfDestructFuseFlash"], 0.0f);
                selfDestructRange = Common.FloatParse(d["selfDestructRange"], 0.0f);

                selfDestructFuseSound = Common.StringParse(d["selfDestructFuseSound"], string.Empty);
                selfDestructFuseSoundDelay = Common.FloatParse(d["selfDestructFuseSoundDelay"], 0);
                selfDestructHitSound = Common.StringParse(d["selfDestructHitSound"], string.Empty);
            }            

            stayHurtTime = Common.FloatParse(d["stayHurtTime"], 0.0f);
            stayDeadTime = Common.FloatParse(d["stayDeadTime"], 0.0f);
            hurtFlashTime = Common.FloatParse(d["hurtFlashTime"], 0.0f);
            
            spurtingDeadStay = Common.FloatParse(d["spurtingDeadStay"], 0.0f);
            // These fall back to "blood" and "dead", the same as their initializers.
            spurtingAnim = Common.StringParse(d["spurtingAnim"], "blood");
            spurtingDeadAnim = Common.StringParse(d["spurtingDeadAnim"], "dead");

            animCtrl = Common.StringParse(d["animCtrl"], string.Empty);
            animWalk = Common.StringParse(d["animWalk"], string.Empty);
            animAttack = Common.StringParse(d["animAttack"], string.Empty);
            animHurt = Common.StringParse(d["animHurt"], string.Empty);
            animDead = Common.StringParse(d["animDead"], string.Empty);

            hurtSound = Common.StringParse(d["hurtSound"], string.Empty);
            deadSound = Common.StringParse(d["deadSound"], string.Empty);
            attackSound = Common.StringParse(d["attackSound"], string.Empty);

            // Only a parsed value of exactly 1 turns the flag on; 0, 2 or any other number gives
            // false.
            showWeakUI = Common.IntParse(d["showWeakUI"], 0) == 1;
            // A fresh list on each load, so points from an earlier row never carry over.
            weakPoints = new List<WeakPointConfig>();
            string strWeakPoints = Common.StringParse(d["weakPoints"], string.Empty);
            if (strWeakPoints.Length > 0)
            {
                // Entries are separated by ';' and their values by '_', as
                // x_y_radius_minTime_maxTime: "0.5_1_0.3_2_4;-1_0_0.2_1_3" gives two points, the
                // first at (0.5, 1) with radius 0.3 and times 2 to 4. Empty pieces are dropped, so
                // "0.5__1" counts as two parts.
                string[] strWeaks = strWeakPoints.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string strWeak in strWeaks)
                {
                    string[] paras = strWeak.Split(new char[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // At least five parts are needed; any beyond the fifth are ignored.
                    if (paras.Length >= 5)
                    {
                        WeakPointConfig wpc = new WeakPointConfig();
                        wpc.relatedPos.x = Common.FloatParse(paras[0], 0.0f);
                        wpc.relatedPos.y = Common.FloatParse(paras[1], 0.0f);
                        wpc.radius = Common.FloatParse(paras[2], 0.0f);
                        wpc.minTime = Common.FloatParse(paras[3], 0.0f);
                        wpc.maxTime = Common.FloatParse(paras[4], 0.0f);
                        weakPoints.Add(wpc);
                    }
                    else
                    {
                        // The warning logs the whole column text, not just the faulty entry, and
                        // loading continues with the next entry.
                        Log.W("weak point load error, ignore this one. " + strWeakPoints);
                    }
                }
            }
            // startWeak and the interval bounds fall back to 0, unlike their initializers of 2, 1
            // and 2.
            startWeak = Common.FloatParse(d["startWeak"], 0.0f);
            weakPointIntervalMin = Common.FloatParse(d["weakPointIntervalMin"], 0.0f);
            weakPointIntervalMax = Common.FloatParse(d["weakPointIntervalMax"], 0.0f);
            weakPointDamageRatio = Common.FloatParse(d["weakPointDamageRatio"], 0.0f);
            nonWeakPointDamageRatio = Common.FloatParse(d["nonWeakPointDamageRatio"], 0.0f);
            peltDamageRatio = Common.FloatParse(d["peltDamageRatio"], 0.0f);

            // Same rule as showWeakUI: only 1 enables it.
            specialSpawnPoint = Common.IntParse(d["specialSpawnPoint"], 0) == 1 ? true : false;

            return true;
        }
        else
        {
            return false;
        }
    }
}

/// <summary>
/// One weak point parsed from a weakPoints entry; the values fill relatedPos.x, relatedPos.y,
/// radius, minTime and maxTime in that order.
/// </summary>
[System.Serializable]
public class WeakPointConfig
{
    public Vector2 relatedPos;
    public float radius;
    public float minTime;
    public float maxTime;
}
