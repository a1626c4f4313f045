/*
 * A named config that checks header fields and sets itself from string pairs, each step reporting
 * success.
 */
using System.Collections.Generic;

public interface IConfig
{
    string Name { get; }

    bool CheckField(string[] header);

    bool SetConfig(Dictionary<string, string> d);
}
