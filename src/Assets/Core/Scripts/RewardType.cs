/// <summary>
/// Kinds of reward; Normal, value zero, is the default of an unset field.
/// </summary>
public enum RewardType
{
    Normal,
    DropCoin,
    AmmoDiscount
}
