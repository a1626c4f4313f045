/*
 * Holds one upgrade row: the target and ability it changes, how its value is displayed, and a
 * per-level list of values with coin and token costs. Parse fills it from a header-to-cell
 * dictionary and returns false when the target cell is blank.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class UpgradeConfig
{
    public enum DisplayType
    {
        absolute,
        percent
    }

    [ReadOnly][SerializeField]
    string target;
    [ReadOnly][SerializeField]
    string ability;
    [ReadOnly][SerializeField]
    string abilityText;
    [ReadOnly][SerializeField]
    DisplayType display;
    [ReadOnly][SerializeField]
    List<AbilityWithCost> abilityWithCostList = new List<AbilityWithCost>();
    [ReadOnly][SerializeField]
    string description;

    public string Target
    {
        get
        {
            return target;
        }
    }

    public string Ability
    {
        get
        {
            return ability;
        }
    }

    public string AbilityText
    {
        get
        {
            return abilityText;
        }
    }

    public DisplayType Display
    {
        get
        {
            return display;
        }
    }

    public List<AbilityWithCost> AbilityWithCostList
    {
        get
        {
            return abilityWithCostList;
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
    }

    public bool Parse(Dictionary<string, string> d)
    {
        // The dictionary indexer throws when a key is absent, so target, ability, abilitytext,
        // displaytype and description must all be present.
        target = d["target"].Trim();
        if (target.Length == 0)
        {
            // On this path the other fields keep their previous values.
            return false;
        }

        ability = d["ability"].Trim();
        abilityText = d["abilitytext"];
        // The cell must name a DisplayType member exactly, absolute or percent, or Enum.Parse
        // throws.
        display = (DisplayType)System.Enum.Parse(typeof(DisplayType), d["displaytype"].Trim());
        description = d["description"].Trim();

        abilityWithCostList.Clear();
        // Levels are read from lv1 upward, capped at 99, and stop at the first missing or negative
        // one. For example, lv1 10 with lv1cost "100;2" plus lv2 15 with no cost gives (10,100,2)
        // and (15,0,0).
        for (int i = 1; i <= 99; i++)
        {
            string lvHdr = "lv" + i;

            if (d.ContainsKey(lvHdr))
            {
                string costHdr = lvHdr + "cost";
                float val = Common.FloatParse(d[lvHdr], -1);
                if (val >= 0)
                {
                    int coin = 0;
                    int token = 0;
                    if (d.ContainsKey(costHdr))
                    {
                        // Empty pieces are dropped, so ";5" yields only "5", which is read as a
                        // coin cost and not a token cost.
                        string[] costs = d[costHdr].Split(
                            new string[] { ";" },
                            StringSplitOptions.RemoveEmptyEntries);
                        if (costs.Length > 0)
                        {
                            coin = Common.IntParse(costs[0]);
                        }
                        if (costs.Length > 1)
                        {
                            token = Common.IntParse(costs[1]);
                        }
                    }

                    abilityWithCostList.Add(new AbilityWithCost(val, coin, token));
                }
                else
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }
        return true;
    }
}

[Serializable]
public struct AbilityWithCost
{
    public float val;
    public int coin;
    public int token;

    public AbilityWithCost(float _val, int _coin = 0, int _token = 0)
    {
        val = _val;
        coin = _coin;
        token = _token;
    }
}
