/*
 * Holds one weapon's stats, ammunition limits and sound names, loaded from a table row. CheckField
 * confirms that a header has every column, SetConfig copies a row dictionary into the fields, and
 * SetLvValue overwrites single stats by ability name. WeaponData keeps a reference to this object,
 * so a later SetLvValue changes the values that its bullet and shot-timing logic reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeaponConfig : IConfig
{
    /// <summary>
    /// Serialized so that loaded values show in the Inspector; other classes read them only through
    /// the properties below.
    /// </summary>
    [ReadOnly][SerializeField]
    string name;
    /// <summary>
    /// WeaponData compares this with "shot" to decide whether periodTime limits firing.
    /// </summary>
    [ReadOnly][SerializeField]
    string type;
    [ReadOnly][SerializeField]
    string ability;
    [ReadOnly][SerializeField]
    float attack;
    /// <summary>
    /// For "shot" weapons, the minimum number of seconds between consumed bullets in
    /// WeaponData.ConsumeBullet.
    /// </summary>
    [ReadOnly][SerializeField]
    float periodTime;
    [ReadOnly][SerializeField]
    float radius;
    /// <summary>
    /// Also written by the "cd" alias in SetLvValue.
    /// </summary>
    [ReadOnly][SerializeField]
    float stiff;
    [ReadOnly][SerializeField]
    float fuseTime;
    [ReadOnly][SerializeField]
    float constraintTime;
    [ReadOnly][SerializeField]
    float blowoutHurtTime;
    [ReadOnly][SerializeField]
    float blowoutEndTime;
    [ReadOnly][SerializeField]
    float impactValue;
    [ReadOnly][SerializeField]
    float impactSpeed;
    [ReadOnly][SerializeField]
    float debuffRadius;
    [ReadOnly][SerializeField]
    int debuffAttackTick;
    [ReadOnly][SerializeField]
    int debuffAttackPerSec;
    /// <summary>
    /// WeaponData treats zero or below as having no magazine, so added bullets go straight into the
    /// loaded count.
    /// </summary>
    [ReadOnly][SerializeField]
    int loadedMax;
    /// <summary>
    /// WeaponData treats a negative value as unlimited ammunition: reloading refills loadedMax and
    /// added bullets are ignored.
    /// </summary>
    [ReadOnly][SerializeField]
    int carryMax;
    [ReadOnly][SerializeField]
    int initBullet;
    [ReadOnly][SerializeField]
    string launchSound;
    [ReadOnly][SerializeField]
    string changeSound;
    [ReadOnly][SerializeField]
    string reloadSound;
    [ReadOnly][SerializeField]
    string fuseSound;
    [ReadOnly][SerializeField]
    string constraintSound;

    /// <summary>
    /// Each property exposes one field. The private setters are used only by SetConfig, while
    /// SetLvValue writes the fields directly.
    /// </summary>
    public string Name
    {
        get
        {
            return name;
        }
        private set
        {
            name = value;
        }
    }
    public string Type
    {
        get
        {
            return type;
        }
        private set
        {
            type = value;
        }
    }
    public string Ability
    {
        get
        {
            return ability;
        }
        private set
        {
            ability = value;
        }
    }
    public float Attack
    {
        get
        {
            return attack;
        }
        private set
        {
            attack = value;
        }
    }
    public float PeriodTime
    {
        get
        {
            return periodTime;
        }
        private set
        {
            periodTime = value;
        }
    }
    public float Radius
    {
        get
        {
            return radius;
        }
        private set
        {
            radius = value;
        }
    }
    public float Stiff
    {
        get
        {
            return stiff;
        }
        private set
        {
            stiff = value;
        }
    }
    public float FuseTime
    {
        get
        {
            return fuseTime;
        }
        private set
        {
            fuseTime = value;
        }
    }
    public float ConstraintTime
    {
        get
        {
            return constraintTime;
        }
        private set
        {
            constraintTime = value;
        }
    }
    public float BlowoutHurtTime
    {
        get
        {
            return blowoutHurtTime;
        }
        private set
        {
            blowoutHurtTime = value;
        }
    }
    public float BlowoutEndTime
    {
        get
        {
            return blowoutEndTime;
        }
        private set
        {
            blowoutEndTime = value;
        }
    }
    public float ImpactValue
    {
        get
        {
            return impactValue;
        }
        private set
        {
            impactValue = value;
        }
    }
    public float ImpactSpeed
    {
        get
        {
            return impactSpeed;
        }
        private set
        {
            impactSpeed = value;
        }
    }
    public float DebuffRadius
    {
        get
        {
            return debuffRadius;
        }
        private set
        {
            debuffRadius = value;
        }
    }
    public int DebuffAttackTick
    {
        get
        {
            return debuffAttackTick;
        }
        private set
        {
            debuffAttackTick = value;
        }
    }
    public int DebuffAttackPerSec
    {
        get
        {
            return debuffAttackPerSec;
        }
        private set
        {
            debuffAttackPerSec = value;
        }
    }
    public int LoadedMax
    {
        get
        {
            return loadedMax;
        }
        private set
        {
            loadedMax = value;
        }
    }
    public int CarryMax
    {
        get
        {
            return carryMax;
        }
        private set
        {
            carryMax = value;
        }
    }
    public int InitBullet
    {
        get
        {
            return initBullet;
        }
        private set
        {
            initBullet = value;
        }
    }
    public string LaunchSound
    {
        get
        {
            return launchSound;
        }
        private set
        {
            launchSound = value;
        }
    }
    public string ChangeSound
    {
        get
        {
            return changeSound;
        }
        private set
        {
            changeSound = value;
        }
    }
    public string ReloadSound
    {
        get
        {
            return reloadSound;
        }
        private set
        {
            reloadSound = value;
        }
    }
    public string FuseSound
    {
        get
        {
            return fuseSound;
        }
        private set
        {
            fuseSound = value;
        }
    }
    public string ConstraintSound
    {
        get
        {
            return constraintSound;
        }
        private set
        {
            constraintSound = value;
        }
    }

    public bool CheckField(string[] header)
    {
        // Lists the same 24 keys that SetConfig reads, with the same mixed spellings such as
        // periodtime beside fuseTime, so the two lists must be changed together.
        return Common.ContainsAll(header, true,
            "name",
            "type",
            "ability",
            "attack",
            "periodtime",
            "radius",
            "stiff",
            "fuseTime",
            "constraintTime",
            "blowoutHurtTime",
            "blowoutEndTime",
            "debuffRadius",
            "debuffAttackTick",
            "debuffAttackPerSec",
            "impactvalue",
            "impactspeed",
            "loadedmax",
            "carrymax",
            "initbullet",
            "launchsound",
            "changesound",
            "reloadsound",
            "fusesound",
            "constraintsound"
        );
    }

    public bool SetConfig(Dictionary<string, string> d)
    {
        // A blank name rejects the row and leaves every other field as it was.
        Name = Common.StringParse(d["name"], string.Empty);
        if (Name.Length > 0)
        {
            Type = Common.StringParse(d["type"], string.Empty);
            // Most numeric columns pass 1 as the parser's second argument, while periodtime,
            // debuffRadius, debuffAttackPerSec and the three bullet counts pass none.
            Attack = Common.FloatParse(d["attack"], 1f);
            Ability = Common.StringParse(d["ability"], string.Empty);
            PeriodTime = Common.FloatParse(d["periodtime"]);
            Radius = Common.FloatParse(d["radius"], 1f);
            Stiff = Common.FloatParse(d["stiff"], 1f);
            FuseTime = Common.FloatParse(d["fuseTime"], 1f);
            ConstraintTime = Common.FloatParse(d["constraintTime"], 1f);
            BlowoutHurtTime = Common.FloatParse(d["blowoutHurtTime"], 1f);
            BlowoutEndTime = Common.FloatParse(d["blowoutEndTime"], 1f);
            ImpactValue = Common.FloatParse(d["impactvalue"], 1f);
            ImpactSpeed = Common.FloatParse(d["impactspeed"], 1f);
            DebuffRadius = Common.FloatParse(d["debuffRadius"]);
            DebuffAttackTick = Common.IntParse(d["debuffAttackTick"],1);
            DebuffAttackPerSec = Common.IntParse(d["debuffAttackPerSec"]);
            LoadedMax = Common.IntParse(d["loadedmax"]);
            CarryMax = Common.IntParse(d["carrymax"]);
            InitBullet = Common.IntParse(d["initbullet"]);
            // Sound names are stored as given, without going through Common.StringParse like the
            // other text columns.
            LaunchSound = d["launchsound"];
            ChangeSound = d["changesound"];
            ReloadSound = d["reloadsound"];
            FuseSound = d["fusesound"];
            ConstraintSound = d["constraintsound"];
            return true;
        }
        return false;
    }
    /// <summary>
    /// Replaces one loaded value, and the new value lasts as long as this object does.
    /// </summary>
    public void SetLvValue(string ab, float val)
    {
        // An empty ability name is ignored without a warning, unlike an unknown name.
        if (ab.Length == 0)
        {
            return;
        }
        // Matching is exact and case-sensitive, so "debuffattackpersec" here differs from the
        // "debuffAttackPerSec" column key. Each pair of cases writes the same field.
        switch (ab)
        {
            case "attack":
            case "peltattack":
                attack = val;
                break;
            case "loadedmax": 
                // Integer stats are rounded to the nearest whole number, e.g. 7.4 becomes 7.
                loadedMax = Mathf.RoundToInt(val); 
                break;
            case "stiff":
            case "cd":
                stiff = val; 
                break;
            case "debuffattackpersec":
                debuffAttackPerSec = Mathf.RoundToInt(val);
                break;
            default:
                Log.W("miss ability type: " + ab);
                break;
        }
    }
}
