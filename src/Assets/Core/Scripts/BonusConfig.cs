/*
 * A serializable record of one bonus setup, filled by the constructor: its name, probability, two
 * showUp times, stay time, speed and the list of items it can drop.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BonusConfig
{
    public string cfgName;
    public float prob;
    public float showUpT1;
    public float showUpT2;
    public float stayTime;
    public float speed;
    public List<DropItemConfig> dropItems;

    public BonusConfig(string name, float prob, float showUpT1, float showUpT2, float stayTime, float speed, List<DropItemConfig> dropItems)
    {
        cfgName = name;
        this.prob = prob;
        this.showUpT1 = showUpT1;
        this.showUpT2 = showUpT2;
        this.stayTime = stayTime;
        this.speed = speed;
        // The drop list is stored by reference, so the caller and this config share it.
        this.dropItems = dropItems;
    }
}
