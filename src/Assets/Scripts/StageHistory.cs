/*
 * Saved result for one stage (score, star count and lock state) that round-trips through a BSON
 * object, with locked stored as 1 or 0.
 */
using System;
using UnityEngine;

[Serializable]
public class StageHistory : IBson
{
    public int score = 0;
    public int star = 0;
    public bool locked = true;

    public Kernys.Bson.BSONObject EncodeToBson()
    {
        Kernys.Bson.BSONObject bson = new Kernys.Bson.BSONObject();
        bson["score"] = score;
        bson["star"] = star;
        bson["locked"] = locked ? 1 : 0;
        return bson;
    }

    /// <summary>
    /// Score and star reset to 0 before reading, but locked keeps its current value when its key is
    /// absent; any nonzero stored value decodes as locked.
    /// </summary>
    public bool DecodeFromBson(Kernys.Bson.BSONObject bson)
    {
        score = star = 0;
        if (bson.ContainsKey("score"))
            score = Common.IntParse((string)bson["score"]);
        if (bson.ContainsKey("star"))
            star = Common.IntParse((string)bson["star"]);
        if(bson.ContainsKey("locked"))
            locked = Common.IntParse((string)bson["locked"]) == 0 ? false : true;
        return true;
    }
}
