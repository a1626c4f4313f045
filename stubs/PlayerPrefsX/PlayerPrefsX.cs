// Stand-in for PlayerPrefsX (ArrayPrefs2 from the Unify wiki): a bool kept as the int 1 or 0 under the same PlayerPrefs key.
using UnityEngine;

public static class PlayerPrefsX {
	public static bool GetBool(string name, bool defaultValue) {
		return PlayerPrefs.HasKey(name) ? PlayerPrefs.GetInt(name) == 1 : defaultValue;
	}

	public static void SetBool(string name, bool value) {
		PlayerPrefs.SetInt(name, value ? 1 : 0);
	}
}
