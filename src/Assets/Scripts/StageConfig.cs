/*
 * Builds one stage's settings from a CSV named under "Configs/". The one-argument constructor
 * reads zombie mode: each row with a non-empty "wave" column adds a wave, a bonus string and a
 * bonus coin value, kept in step by index. The two-argument constructor reads normal mode: the
 * first row whose "normal" column equals number + 1 gives a single wave plus the star thresholds
 * and coin bonuses. Waves are looked up in GlobalConfig by their "script" name. If the file does
 * not load or no row matches, the field defaults stay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivavan;

[Serializable]
public class StageConfig
{
    /// <summary>
    /// These defaults stay unless a normal-mode row matches; zombie mode never sets these eight
    /// values.
    /// </summary>
    [SerializeField, ReadOnly]
    private float scoreStar1 = 0;
    [SerializeField, ReadOnly]
    private float scoreStar2 = 0.6f;
    [SerializeField, ReadOnly]
    private float scoreStar3 = 0.7f;
    [SerializeField, ReadOnly]
    private float star1CoinBonus = 0;
    [SerializeField, ReadOnly]
    private float star2CoinBonus = 0;
    [SerializeField, ReadOnly]
    private float star3CoinBonus = 0;
    [SerializeField, ReadOnly]
    private float criticalN = 1f;
    [SerializeField, ReadOnly]
    private float baseCoinBonusN = 1f;

    
    [SerializeField]
    private List<WaveConfig> waveCfg = new List<WaveConfig>();
    [SerializeField]
    private List<string> bonusCfg = new List<string>();
    [SerializeField]
    private List<float> bonusCoinCfg = new List<float>();


    public StageConfig(string cfgfile)
    {
        List<string[]> cfglines;
        if (CSVReader.LoadResource("Configs/" + cfgfile, out cfglines) && cfglines.Count > 0)
        {
            SetupFromRawCsvZombie(cfglines);
        }
        Log.L("StageConfig csvlines: " + cfglines.Count);
    }

    /// <summary>
    /// number is zero-based; the match compares against number + 1, so 0 selects rows whose
    /// "normal" column is 1.
    /// </summary>
    public StageConfig(string cfgfile, int number)
    {
        List<string[]> cfglines;
        if (CSVReader.LoadResource("Configs/" + cfgfile, out cfglines) && cfglines.Count > 0)
        {

            SetupFromRawCsvNormal(cfglines, number);
        }
        Log.L("StageConfig " + cfgfile + ". csvlines: " + cfglines.Count);
    }

    public List<WaveConfig> WaveCfgList
    {
        get
        {
            return waveCfg;
        }
        private set
        {
            waveCfg = value;
        }
    }

    /// <summary>
    /// Indexes straight into the list, so an index outside it throws ArgumentOutOfRangeException.
    /// In normal mode, only index 0 can exist.
    /// </summary>
    public string GetBonusCfg(int index)
    {
        return bonusCfg[index];
    }

    public List<float> BonusCoinCfg
    {
        get
        {
            return bonusCoinCfg;
        }
        private set
        {
            bonusCoinCfg = value;
        }
    }

    public float ScoreStar1
    {
        get
        {
            return scoreStar1;
        }
        private set
        {
            scoreStar1 = value;
        }
    }

    public float ScoreStar2
    {
        get
        {
            return scoreStar2;
        }
        private set
        {
            scoreStar2 = value;
        }
    }

    public float ScoreStar3
    {
        get
        {
            return scoreStar3;
        }
        private set
        {
            scoreStar3 = value;
        }
    }

    public float CriticalN
    {
        get
        {
            return criticalN;
        }
        private set
        {
            criticalN = value;
        }
    }

    public float BaseCoinBonusN
    {
        get
        {
            return baseCoinBonusN;
        }
        private set
        {
            baseCoinBonusN = value;
        }
    }

    public float Star1CoinBonus
    {
        get
        {
            return star1CoinBonus;
        }
        private set
        {
            star1CoinBonus = value;
        }
    }

    public float Star2CoinBonus
    {
        get
        {
            return star2CoinBonus;
        }
        private set
        {
            star2CoinBonus = value;
        }
    }

    public float Star3CoinBonus
    {
        get
        {
            return star3CoinBonus;
        }
        private set
        {
            star3CoinBonus = value;
        }
    }

    //Stage cfg file for normal mode
    private bool SetupFromRawCsvNormal(List<string []> csvlines, int number)
    {
        waveCfg.Clear();
        bonusCfg.Clear();
        bonusCoinCfg.Clear();

        if (csvlines.Count > 0)
        {
            // The header row is removed from the caller's list itself, and its cells become the
            // keys of each row dictionary.
            string[] head = csvlines[0];
            csvlines.RemoveAt(0);
            List<Dictionary<string, string>> lines = CSVReader.TableToDict(head, csvlines, false);
            Log.L("SetupFromRawCsvNormal.  ds: " + lines.Count);
            ++number;
            foreach (Dictionary<string, string> line in lines)
            {
                Log.L("SetupFromRawCsvNormal. " + line["normal"]);
                // Blank "normal" cells are skipped, and a non-numeric one parses with the default
                // 0, so it matches no stage number 0 or above.
                if (line["normal"].Length == 0 || Common.IntParse(line["normal"],0) != number) //the number of the stage
                {
                    continue;
                }
                GlobalConfig globalCfg = MonoSingleton<GlobalConfig>.Instance;
                WaveConfig waveconfig = globalCfg.GetWave(line["script"]);
                waveCfg.Add(waveconfig);
                bonusCfg.Add(line["bonus"]);
                // The star thresholds, criticaln and basecoinbonus get 1 as the parse default, and
                // the star coin bonuses get 0.
                scoreStar1 = Common.FloatParse(line["scorestar1"], 1f);
                scoreStar2 = Common.FloatParse(line["scorestar2"], 1f);
                scoreStar3 = Common.FloatParse(line["scorestar3"], 1f);
                criticalN = Common.FloatParse(line["criticaln"], 1f);
                baseCoinBonusN = Common.FloatParse(line["basecoinbonus"], 1f);
                star1CoinBonus = Common.FloatParse(line["star1coinbonus"], 0);
                star2CoinBonus = Common.FloatParse(line["star2coinbonus"], 0);
                star3CoinBonus = Common.FloatParse(line["star3coinbonus"], 0);
                Log.L("SetupFromRawCsvNormal. PopGroups:" + waveconfig.PopGroups.Count);

                // Only the first matching row is used, so a second row for the same stage is
                // ignored; bonusCoinCfg stays empty in this mode.
                return true;
            }
        }
        return false;
    }

    //Stage cfg file for zombie mode
    private bool SetupFromRawCsvZombie(List<string[]> csvlines)
    {
        // Every row with a non-blank "wave" is appended in file order, so index i in WaveCfgList,
        // GetBonusCfg and BonusCoinCfg all refer to the same row. The method returns true even
        // when no row was added.
        waveCfg.Clear();
        bonusCfg.Clear();
        bonusCoinCfg.Clear();

        if (csvlines.Count > 0)
        {
            string[] head = csvlines[0];
            csvlines.RemoveAt(0);
            List<Dictionary<string, string>> lines = CSVReader.TableToDict(head, csvlines, false);
            GlobalConfig globalCfg = MonoSingleton<GlobalConfig>.Instance;
            
            foreach (Dictionary<string, string> line in lines)
            {
                if (line["wave"].Length == 0) 
                {
                    continue;
                }

                // Script and bonus names are trimmed here, and 0 is the parse default for
                // "bonuscoin".
                waveCfg.Add(globalCfg.GetWave(line["script"].Trim()));
                bonusCfg.Add(line["bonus"].Trim());
                bonusCoinCfg.Add(Common.FloatParse(line["bonuscoin"], 0f));
            }
        }
        Log.L("StageConfig: "+waveCfg.Count);

        return true;
    }
}
