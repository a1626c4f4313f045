/*
 * Static wrapper over PlayerPrefs for the saved sound and music switches, both of which read as on
 * when unset. ResetPrefs clears only those two keys, while ResetAll wipes every PlayerPrefs entry.
 */
using UnityEngine;

public class GamePrefs
{
    public static void ResetAll()
    {
        PlayerPrefs.DeleteAll();
    }
    public static void ResetPrefs()
    {
        PlayerPrefs.DeleteKey("SoundSwitch");
        PlayerPrefs.DeleteKey("MusicSwitch");
    }
    public static bool SoundSwitch
    {
        get
        {
            return PlayerPrefsX.GetBool("SoundSwitch", true);
        }
        set
        {
            PlayerPrefsX.SetBool("SoundSwitch", value);
        }
    }
    public static bool MusicSwitch
    {
        get
        {
            return PlayerPrefsX.GetBool("MusicSwitch", true);
        }
        set
        {
            PlayerPrefsX.SetBool("MusicSwitch", value);
        }
    }
}
