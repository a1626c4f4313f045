/*
 * Helpers for parsing config text and placing GameObjects. The parsers never throw: the number
 * parsers use the invariant culture and return the default on any failure, null included.
 * ContainsAll checks a CSV header, and GenFromPrefab and ChangGOParent instantiate or reparent
 * under a parent.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class Common
{
    public static int IntParse(string s, int def = 0)
    {
        int v;
        // Surrounding spaces and a sign are allowed, but "1,5" or "12x" fail and give def.
        return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
    }

    public static float FloatParse(string s, float def = 0f)
    {
        float v;
        // A decimal point and an exponent are allowed but not group separators, so "1,000" gives
        // def.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
    }

    public static string StringParse(string s, string def)
    {
        s = (s == null) ? string.Empty : s.Trim();
        // Null or whitespace-only input gives def; " a " gives "a".
        return s.Length > 0 ? s : def;
    }

    // true when header has every name; logMissing warns about each missing one
    public static bool ContainsAll(string[] header, bool logMissing, params string[] names)
    {
        bool all = true;
        foreach (var name in names)
        {
            // Every name is checked, not just up to the first miss, so each missing field gets its
            // own warning.
            if (Array.IndexOf(header, name) < 0)
            {
                all = false;
                if (logMissing)
                    Log.W("Missing field: " + name);
            }
        }
        return all;
    }

    public static T GenFromPrefab<T>(UnityEngine.Object prefab, bool worldPositionStays, GameObject parent) where T : Component
    {
        var obj = UnityEngine.Object.Instantiate(prefab);
        // Instantiate returns the same kind as the prefab, so for a component prefab its
        // GameObject is taken.
        var go = (obj is Component) ? ((Component)obj).gameObject : (GameObject)obj;
        go.transform.SetParent(parent.transform, worldPositionStays);
        // Null when the new instance has no T.
        return go.GetComponent<T>();
    }

    // resetLocal: zero the local position/rotation and unit scale; otherwise keep the world pose
    public static void ChangGOParent(GameObject go, GameObject parent, bool resetLocal = true)
    {
        // A null parent moves go to the scene root.
        go.transform.SetParent(parent == null ? null : parent.transform, true);
        if (resetLocal)
        {
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
        }
    }

    public static string StringJoin(string separator, params string[] values)
    {
        return string.Join(separator, values);
    }
}
