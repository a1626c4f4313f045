using System;

[Serializable]
public class DropItemConfig
{
    public DropItemType type;
    // chance of dropping
    public float prob;
    // how much it gives
    public int count;
    // weapon name of a Bullet drop, else empty
    public string name;

    /// <summary>
    /// Fields stay public so Unity can serialize and edit them in the inspector.
    /// </summary>
    public DropItemConfig(DropItemType type, float prob, int count, string name)
    {
        this.type = type;
        this.prob = prob;
        this.count = count;
        this.name = name;
    }
}
