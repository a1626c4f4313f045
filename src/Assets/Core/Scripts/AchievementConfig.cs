/*
 * Describes one achievement: title, description, type and its level list, all set once by the
 * constructor; RomanNumber gives a level suffix, index 0 giving "I", for up to ten levels.
 */
using System.Collections.Generic;

public class AchievementConfig
{
    // level suffix of the social achievement id
    public static readonly string[] RomanNumber = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };

    public string Title { get; private set; }
    public string Description { get; private set; }
    public AchievementType AchieveType { get; private set; }
    public List<AchievementLevelConfig> LevelCfg { get; private set; }

    public AchievementConfig(string title, string desc, AchievementType type, List<AchievementLevelConfig> levels)
    {
        Title = title;
        Description = desc;
        AchieveType = type;
        // The caller's list is kept by reference, not copied, so later changes to it show here.
        LevelCfg = levels;
    }
}
