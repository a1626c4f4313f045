/*
 * Loads the game's tables through CSVReader.LoadResource into lookup dictionaries and serves them
 * by key. Initial runs the loaders in a fixed order joined by &&, so the first one that returns
 * false stops the rest, and their tables stay empty or unset. The monster and weapon tables map a
 * header row onto IConfig objects, and the wave table is read column by column. Pop groups,
 * bonuses and achievements are read as repeated blocks, each made of a header section of label
 * rows followed by a body section that lasts until the block's start label appears again. Lookups
 * return null for unknown keys, and AudioMgr reads AudioBalance during its own Initial.
 */
using System;
using System.Collections.Generic;
using Brivavan;

public class GlobalConfig : MonoSingleton<GlobalConfig>
{
    /// <summary>
    /// Filled by InitialSoundBalance, which clears it and rebuilds it on each load.
    /// </summary>
    public List<AudioVolume> AudioBalance = new List<AudioVolume>();
    /// <summary>
    /// 怪物配置
    /// </summary>
    Dictionary<string, MonsterConfig> monsterCfg;
    /// <summary>
    /// 武器配置
    /// </summary>
    Dictionary<string, WeaponConfig> weaponCfg;
    /// <summary>
    /// 波次配置
    /// </summary>
    Dictionary<string, WaveConfig> waveCfg = new Dictionary<string, WaveConfig>();
    /// <summary>
    /// 怪物组合配置
    /// </summary>
    Dictionary<string, PopGroupConfig> popGroupCfg = new Dictionary<string, PopGroupConfig>();
    /// <summary>
    /// 掉落物配置
    /// </summary>
    Dictionary<string, BonusConfig> bonusCfg = new Dictionary<string, BonusConfig>();
    /// <summary>
    /// 升级配置
    /// </summary>
    Dictionary<string, UpgradeConfig> upgradeCfg = new Dictionary<string, UpgradeConfig>();
    /// <summary>
    /// 成就配置
    /// </summary>
    Dictionary<AchievementType, AchievementConfig> achieveCfg = new Dictionary<AchievementType, AchievementConfig>();


    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Sound balance loads first, so AudioBalance is filled even if a later table fails; a false
    /// result means some later tables were never read.
    /// </summary>
    public override bool Initial()
    {
        // 载入声音平衡
        return InitialSoundBalance()
        // 载入怪物配置
        && InitialConfigWithHeader<MonsterConfig>("Configs/monster", out monsterCfg)
        // 载入武器配置
        && InitialConfigWithHeader<WeaponConfig>("Configs/weapon", out weaponCfg)
        // 载入波次配置
        && InitialWave("Configs/wave")
        // 载入怪物组合配置
        && InitialPopGroup("Configs/popgroup")
        // 载入掉落物配置
        && InitialBonus("Configs/bonus")
        // 载入升级配置
        && InitialUpgrade("Configs/upgrade")
        // 载入成就
        && InitialAchieve("Configs/achievement");
    }

    /// <summary> 获取配置表中的所有怪物 </summary>
    public Dictionary<string, MonsterConfig> GetAllMonster()
    {
        // Returns the stored dictionary itself, so a caller that changes it changes later lookups;
        // it is null until Initial has loaded the monster table.
        return monsterCfg;
    }

    /// <summary> 使用Name获取一个怪物的配置 </summary>
    public MonsterConfig GetMonster(string name)
    {
        MonsterConfig mc = null;
        // An unknown name leaves mc null; this call requires monsterCfg to have been created by
        // Initial.
        monsterCfg.TryGetValue(name, out mc);
        return mc;
    }

    /// <summary> 获取配置表中所有的武器 </summary>
    public Dictionary<string, WeaponConfig> GetAllWeapon()
    {
        // Returns the stored weapon table itself, which is null before Initial loads it.
        return weaponCfg;
    }
    /// <summary> 使用Name获取一个武器的配置 </summary>
    public WeaponConfig GetWeapon(string name)
    {
        WeaponConfig wc = null;
        weaponCfg.TryGetValue(name, out wc);
        return wc;
    }

    /// <summary> 使用Name获取一个关卡的配置 </summary>
    public WaveConfig GetWave(string name)
    {
        WaveConfig wc = null;
        // Keys are the names in the wave row of the wave table.
        waveCfg.TryGetValue(name, out wc);
        return wc;
    }

    /// <summary> 使用Name获取一个怪物组合配置 </summary>
    public PopGroupConfig GetPopGroup(string name)
    {
        PopGroupConfig pgc = null;
        // Keys are the groupname values of the pop group blocks.
        popGroupCfg.TryGetValue(name, out pgc);
        return pgc;
    }

    /// <summary> 使用Name获取一个掉落物配置 </summary>
    public BonusConfig GetBonus(string name)
    {
        BonusConfig bc = null;
        // Keys are the bonusname values of the bonus blocks.
        bonusCfg.TryGetValue(name, out bc);
        return bc;
    }

    /// <summary> 使用Name获取升级配置 </summary>
    public UpgradeConfig GetUpgrade(string name)
    {
        UpgradeConfig uc = null;
        // The key is Target followed by Ability, joined the same way InitialUpgrade stores it.
        upgradeCfg.TryGetValue(name, out uc);
        return uc;
    }

    /// <summary> 使用Name获取成就配置 </summary>
    public AchievementConfig GetAchieve(AchievementType atype)
    {
        AchievementConfig ac = null;
        // Keyed by the type parsed from each achievement title row.
        achieveCfg.TryGetValue(atype, out ac);
        return ac;
    }

    bool InitialSoundBalance()
    {
        // Cleared first so that a repeated load does not duplicate entries.
        AudioBalance.Clear();
        List<string[]> lines;
        if (CSVReader.LoadResource("Configs/sound", out lines) && lines.Count > 0)
        {
            foreach (var l in lines)
            {
                // Rows with fewer than two cells are skipped. The first cell is the clip name and
                // the second its volume, parsed with the invariant culture so that a value such as
                // 0.5 reads the same under any locale.
                if (l.Length >= 2)
                {
                    AudioBalance.Add(new AudioVolume(l[0], float.Parse(l[1], System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
            // Returns true even if no row qualified; it returns false only when the file fails to
            // load or has no rows.
            return true;
        }
        return false;
    }

    bool InitialConfigWithHeader<T>(string cfgFile, out Dictionary<string, T> res)
        where T : IConfig, new()
    {
        // A fresh dictionary is assigned to the out parameter, so the caller's table is replaced
        // even when loading fails.
        res = new Dictionary<string, T>();
        res.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // A throwaway instance checks that the header row has the fields T expects; a rejected
            // header fails the whole table.
            T tmp = new T();
            var header = lines[0];
            if (tmp.CheckField(header))
            {
                // The header is removed before the remaining rows are passed, together with it, to
                // CSVReader.TableToDict.
                lines.RemoveAt(0);
                var dicts = CSVReader.TableToDict(header, lines);
                foreach (var dic in dicts)
                {
                    T config = new T();
                    // Rows that SetConfig rejects are logged and skipped; a later row with the
                    // same Name replaces an earlier one.
                    if (config.SetConfig(dic))
                    {
                        res[config.Name] = config;
                    }
                    else
                    {
                        Log.L("Ignore this one. Type: " + typeof(T) + ". cfgFile:" + cfgFile + ". " + config.Name);
                    }
                }
                // Succeeds once the header passes, even if every row was skipped.
                return true;
            }
        }
        Log.W("Initial " + cfgFile + " Fail!");
        return false;
    }

    bool InitialWave(string cfgFile)
    {
        waveCfg.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // The wave table is read sideways: column 0 holds row labels and each later column is
            // one wave. This first pass maps each non-empty label to its row index and stops at
            // the popgroup row, so pop group names below it are not taken as labels; a repeated
            // label keeps its last row.
            var rowIndexMapping = new Dictionary<string, int>();
            var firstColIndex = 0;
            for (int r = 0; r < lines.Count; r++)
            {
                var key = lines[r][firstColIndex];
                if (key.Length == 0)
                    continue;
                rowIndexMapping[key] = r;
                if (key == "popgroup")
                    break;
            }

            firstColIndex++;
            // Each column with a name in the wave row becomes one WaveConfig; columns with an
            // empty wave cell are skipped.
            for (var waveIndex = firstColIndex; waveIndex < lines[rowIndexMapping["wave"]].Length; waveIndex++)
            {
                var name = lines[rowIndexMapping["wave"]][waveIndex];
                if (name.Length == 0)
                {
                    continue;
                }

                List<string> popGroupList = new List<string>();
                // Every non-empty cell in this column below the popgroup row is a pop group name
                // for this wave, kept in row order; rows too short to reach the column are
                // skipped.
                for (var r = rowIndexMapping["popgroup"] + 1; r < lines.Count; r++)
                {
                    if (lines[r].Length > waveIndex)
                    {
                        var pgname = lines[r][waveIndex];
                        if (pgname.Length > 0)
                            popGroupList.Add(pgname);
                    }
                }

                // Each label read here must have appeared above popgroup, or the dictionary
                // indexer throws KeyNotFoundException; a repeated wave name makes Add throw. A
                // wavewarning cell of 1 gives true and 0 gives false.
                waveCfg.Add(name, new WaveConfig(
                    Common.FloatParse(lines[rowIndexMapping["frequencymin"]][waveIndex]),
                    Common.FloatParse(lines[rowIndexMapping["frequencymax"]][waveIndex]),
                    Common.FloatParse(lines[rowIndexMapping["accelerateval"]][waveIndex]),
                    Common.FloatParse(lines[rowIndexMapping["popmin"]][waveIndex]),
                    Common.FloatParse(lines[rowIndexMapping["wavedelay"]][waveIndex]),
                    Common.FloatParse(lines[rowIndexMapping["waveenddelay"]][waveIndex]),
                    Common.IntParse(lines[rowIndexMapping["wavewarning"]][waveIndex]) > 0,
                    popGroupList
                ));
            }

            return true;
        }
        return false;
    }

    bool InitialPopGroup(string cfgFile)
    {
        popGroupCfg.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // The file is a series of blocks. Each block starts with label rows (groupname,
            // frequencymin, frequencymax, accelerateval, popmin) read until a tick row, followed
            // by body rows that run until the next groupname row or the end of the file.
            int i = 0;
            while (i < lines.Count)
            {
                // Per-block values start at these defaults and are overwritten by any matching
                // label row; unknown labels are ignored.
                bool headSearch = true;
                string groupname = string.Empty;
                float frequencymin = 1;
                float frequencymax = 1;
                float accelerateval = 0;
                float popmin = 1;
                int mainLineCount = 0;
                int subLineCount = 0;
                var result = new List<List<string>>();
                // The index i is shared with the outer loop, so the next block resumes at the
                // groupname row where this one stopped.
                for (; i < lines.Count; i++)
                {
                    var line = lines[i];
                    if (line.Length == 0)
                        continue;
                    if (headSearch)
                    {
                        if (line[0].Length == 0)
                            continue;

                        switch (line[0])
                        {
                            case "groupname":
                                // A second groupname in the same header logs a warning, and the
                                // later name wins.
                                if (groupname.Length == 0)
                                    groupname = line[1];
                                else
                                {
                                    Log.W(cfgFile + " config warning. " + groupname + ", " + line[1]);
                                    groupname = line[1];
                                }
                                break;
                            case "frequencymin":
                                frequencymin = Common.FloatParse(line[1], 1);
                                break;
                            case "frequencymax":
                                frequencymax = Common.FloatParse(line[1], 1);
                                break;
                            case "accelerateval":
                                accelerateval = Common.FloatParse(line[1], 1);
                                break;
                            case "popmin":
                                popmin = Common.FloatParse(line[1], 1);
                                break;
                            case "tick":
                                headSearch = false;
                                break;
                        }
                    }
                    else
                    {
                        // A groupname row ends the body without advancing i, leaving that row for
                        // the next block's header.
                        if (line[0] == "groupname")
                            break;
                        // A first cell without a semicolon marks a main line: an integer count N
                        // followed by monster names, which adds N identical rows to result.
                        var isMainLineLevel = !line[0].Contains(";");
                        if (isMainLineLevel)
                        {
                            // mainLineCount moves past the previous main line's rows, so it always
                            // holds the result index of this main line's first row. For example,
                            // after a main line of 2, a main line of 3 sets mainLineCount to 2 and
                            // fills result rows 2 to 4.
                            mainLineCount += subLineCount;
                            subLineCount = Common.IntParse(line[0]);
                            List<string> monsters = new List<string>();
                            for (int indexMonster = 1; indexMonster < line.Length; indexMonster++)
                            {
                                var monsterName = line[indexMonster].Trim();
                                if (monsterName.Length > 0)
                                    monsters.Add(monsterName);
                            }

                            var monsterNames = monsters.ToArray();
                            for (int j = 0; j < subLineCount; j++)
                            {
                                result.Add(new List<string>(monsterNames));
                            }
                        }
                        else
                        {
                            // A first cell such as 2;5 marks a sub line: its names are appended to
                            // the current main line's rows starting at the second one, for up to
                            // five rows, but never past that main line's last row.
                            var subLineInfo = line[0].Trim().Split(new char[] { ';' }, 2);
                            if (subLineInfo.Length >= 2)
                            {
                                int subLineWith = Common.IntParse(subLineInfo[0]);
                                // The start must lie between 1 and subLineCount; before any main
                                // line subLineCount is 0, so a sub line there is rejected with a
                                // warning.
                                if (subLineWith <= subLineCount && subLineWith > 0)
                                {
                                    int withMultiply = Common.IntParse(subLineInfo[1]);
                                    List<string> monsters = new List<string>();
                                    for (int indexMonster = 1; indexMonster < line.Length; indexMonster++)
                                    {
                                        var monsterName = line[indexMonster].Trim();
                                        if (monsterName.Length > 0)
                                            monsters.Add(monsterName);
                                    }

                                    if (monsters.Count > 0)
                                    {
                                        // For example, with subLineCount 3, a sub line of 2;5 has
                                        // a limit of 3 - 2 + 1 = 2 rows, so result[mainLineCount +
                                        // 1] and result[mainLineCount + 2] receive the names.
                                        for (int j = 0; j < withMultiply && j < subLineCount - subLineWith + 1; j++)
                                        {
                                            result[mainLineCount + subLineWith - 1 + j].AddRange(monsters);
                                        }
                                    }
                                }
                                else
                                {
                                    Log.W("PopGroup Config Error: subLineIndex >= mainLineCount. rowIndex: " + i);
                                }
                            }
                        }
                    }
                }
                // A block without a groupname is dropped with a warning; a groupname that is
                // already used makes Add throw.
                if (groupname.Length > 0)
                    popGroupCfg.Add(groupname, new PopGroupConfig(frequencymin, frequencymax, accelerateval, popmin, result));
                else
                {
                    Log.W(cfgFile + " config warning. no groupname. ignore this group.");
                }
            }
            return true;
        }
        return false;
    }

    bool InitialBonus(string cfgFile)
    {
        bonusCfg.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // Blocks are read like pop groups, with the label rows bonusname, prob, showUpT1,
            // showUpT2, stayTime and speed coming before a drop row.
            int i = 0;
            while (i < lines.Count)
            {
                bool headSearch = true;
                string groupname = string.Empty;
                float prob = 1;
                float t1 = 0;
                float t2 = 0;
                float stayTime = 10;
                float speed = 1;
                var result = new List<DropItemConfig>();
                for (; i < lines.Count; i++)
                {
                    var line = lines[i];
                    if (line.Length == 0 || line[0].Length == 0)
                        continue;

                    // Unlike pop groups, every header row goes through this switch, and unknown
                    // labels are ignored.
                    switch (line[0])
                    {
                        case "bonusname":
                            if (groupname.Length == 0)
                                groupname = line[1];
                            else
                            {
                                Log.W(cfgFile + " config warning. " + groupname + ", " + line[1]);
                                groupname = line[1];
                            }
                            break;
                        case "prob":
                            prob = Common.FloatParse(line[1], 1);
                            break;
                        case "showUpT1":
                            t1 = Common.FloatParse(line[1], 1);
                            break;
                        case "showUpT2":
                            t2 = Common.FloatParse(line[1], 1);
                            break;
                        case "stayTime":
                            stayTime = Common.FloatParse(line[1], 1);
                            break;
                        case "speed":
                            speed = Common.FloatParse(line[1], 1);
                            break;
                        case "drop":
                            headSearch = false;
                            break;
                    }
                    // On a drop row, i is stepped past it before leaving, so the body loop starts
                    // on the first item line. If there is no drop row, the header loop runs to the
                    // end of the file and the block gets no items.
                    if (!headSearch)
                    {
                        i++;
                        break;
                    }
                }

                for (; i < lines.Count; i++)
                {
                    var line = lines[i];
                    if (line.Length == 0)
                        continue;
                    // The next bonusname row ends this block and begins the next one without being
                    // consumed.
                    if (line[0] == "bonusname")
                        break;
                    // Item rows need five cells and a type in column 1; column 0 is not read here.
                    // Columns 2, 3 and 4 follow the type into DropItemConfig.
                    if (line.Length < 5 || line[1].Length == 0)
                        continue;
                    // Enum.Parse ignores case here but throws on a name that DropItemType does not
                    // have.
                    DropItemType type = (DropItemType)Enum.Parse(typeof(DropItemType), line[1], true);
                    result.Add(new DropItemConfig(type, Common.FloatParse(line[2]), Common.IntParse(line[3], 1), line[4]));
                }

                // A block without a bonusname is logged and dropped; a repeated name makes Add
                // throw.
                if (groupname.Length > 0)
                    bonusCfg.Add(groupname, new BonusConfig(groupname, prob, t1, t2, stayTime, speed, result));
                else
                {
                    Log.W(cfgFile + " config warning. no bonusname. ignore this bonus.");
                }
            }
            return true;
        }
        return false;
    }

    bool InitialUpgrade(string cfgFile)
    {
        upgradeCfg.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // Unlike InitialConfigWithHeader, the header is not validated; it is removed and then
            // used to map the remaining rows.
            var header = lines[0];
            lines.RemoveAt(0);
            var res = CSVReader.TableToDict(header, lines);
            foreach (var dic in res)
            {
                UpgradeConfig config = new UpgradeConfig();
                if (config.Parse(dic))
                {
                    // Keys join Target and Ability, so GetUpgrade must be called with that joined
                    // value; a later row with the same pair replaces the earlier one.
                    upgradeCfg[config.Target + config.Ability] = config;
                }
                else
                {
                    Log.L("upgrade config parse fail. ignore this upgrade.");
                }
            }
            return true;
        }
        return false;
    }

    bool InitialAchieve(string cfgFile)
    {
        achieveCfg.Clear();
        List<string[]> lines;

        if (CSVReader.LoadResource(cfgFile, out lines) && lines.Count > 0)
        {
            // Blocks start with header rows and switch to level rows after a level row; a title
            // row in the level section ends the block without being consumed.
            int i = 0;
            while (i < lines.Count)
            {
                bool headSearch = true;
                string title = string.Empty;
                string desc = string.Empty;
                AchievementType type = AchievementType.None;
                var levelConfig = new List<AchievementLevelConfig>();
                for (; i < lines.Count; i++)
                {
                    var line = lines[i];
                    if (line.Length == 0)
                        continue;
                    if (headSearch)
                    {
                        if (line[0].Length == 0)
                            continue;

                        switch (line[0])
                        {
                            case "title":
                                title = line[1];
                                // The title row gives the display title in column 1 and the
                                // AchievementType name in column 2. Spaces are removed and case is
                                // ignored before parsing, and an unknown name throws.
                                type = (AchievementType)Enum.Parse(typeof(AchievementType), line[2].Replace(" ", String.Empty), true);
                                break;
                            case "description":
                                desc = line[1];
                                break;
                            case "level":
                                headSearch = false;
                                break;
                        }
                    }
                    else
                    {
                        if (line[0] == "title")
                            break;
                        // Level rows need six cells and a non-empty first cell. Column 4 is parsed
                        // to a RewardType when present, and Normal is used otherwise; the same
                        // cell is also passed on as text.
                        if (line.Length >= 6 && line[0].Length > 0)
                        {
                            RewardType rtype = RewardType.Normal;
                            if (line[4].Length > 0)
                                rtype = (RewardType)Enum.Parse(typeof(RewardType), line[4].Replace(" ", String.Empty), true);
                            levelConfig.Add(new AchievementLevelConfig(Common.IntParse(line[1]), rtype, Common.IntParse(line[2]), Common.IntParse(line[3]), line[4], Common.FloatParse(line[5])));
                        }
                    }
                }
                // A block without a title, or whose type is None, is dropped; a type already used
                // by an earlier block makes Add throw.
                if (title.Length > 0 && type != AchievementType.None)
                    achieveCfg.Add(type, new AchievementConfig(title, desc, type, levelConfig));
                else
                {
                    Log.W(cfgFile + " config warning. no title or error achieve type. ignore this achieve.");
                }
            }
            return true;
        }
        return false;
    }
}
