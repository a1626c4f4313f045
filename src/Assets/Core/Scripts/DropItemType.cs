// the drop types of Configs/bonus
public enum DropItemType
{
    Coin,
    Token,
    Bullet
}
