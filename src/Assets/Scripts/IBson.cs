/// <summary>
/// Types that write themselves to a Kernys BSONObject and read one back, the read reporting
/// success.
/// </summary>
public interface IBson
{
    Kernys.Bson.BSONObject EncodeToBson();

    bool DecodeFromBson(Kernys.Bson.BSONObject bson);
}
