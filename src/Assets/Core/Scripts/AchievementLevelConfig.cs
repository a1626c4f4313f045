/// <summary>
/// Holds one achievement level's settings, set once by the constructor: the condition value to
/// reach, the reward type, coin and token amounts, and an SpText/SpVal pair.
/// </summary>
public class AchievementLevelConfig
{
    public int ConditionVal { get; private set; }
    public RewardType AchieveRewardType { get; private set; }
    public int Coin { get; private set; }
    public int Token { get; private set; }
    public string SpText { get; private set; }
    public float SpVal { get; private set; }

    public AchievementLevelConfig(int conditionVal, RewardType type, int coin, int token, string spText, float spVal)
    {
        ConditionVal = conditionVal;
        AchieveRewardType = type;
        Coin = coin;
        Token = token;
        SpText = spText;
        SpVal = spVal;
    }
}
