/*
 * Holds build identification values in a ScriptableSingleton asset, and provides a formatted
 * version string and a numeric comparison of version strings.
 */
using UnityEngine;

public class IdentificationSetting : ScriptableSingleton<IdentificationSetting>
{
    [Tooltip("Android: PackageInfo.versionCode"), SerializeField] public int BundleVersionCode = 0;

    [Tooltip("IOS: CFBundleVersion\nAndroid: PackageInfo.versionName"), SerializeField] public string MainVerison = "0.0.0";

    [Tooltip("IOS: CFBundleShortVersionString"), SerializeField] public string MainVersionBuild = string.Empty;

    [SerializeField] public string VersionSuffix = string.Empty;

    [SerializeField] public string IOSBundleIdentifier;

    [SerializeField] public string AndroidBundleIdentifier;

    [SerializeField] public bool IsTest = false;

    [SerializeField] public bool ChineseOnly = false;

    public string GetVersion()
    {
        // With MainVerison 1.2.3, MainVersionBuild 45 and an empty suffix, this returns 1.2.3(45).
        return MainVerison + "(" + MainVersionBuild + ")" + VersionSuffix;
    }

    public static int VersionCompareTo(string version1, string version2)
    {
        int[] lhs = VersionParser(version1);
        int[] rhs = VersionParser(version2);
        // Compares up to four numeric parts from left to right, so comparing 1.2.10 with 1.2.9
        // returns 1; if every part is equal, the result is 0.
        for (int i = 0; i < lhs.Length && i < rhs.Length; i++)
        {
            if (lhs[i] > rhs[i])
                return 1;
            if (lhs[i] < rhs[i])
                return -1;
        }
        return 0;
    }

    static int[] VersionParser(string input)
    {
        // Splitting on dots and parentheses turns 1.2.3(45) into 1, 2, 3 and 45; parts past the
        // fourth are ignored, and missing parts stay 0.
        var strParts = input.Split(new char[] { '.', '(', ')' }, System.StringSplitOptions.RemoveEmptyEntries);
        int[] version = new int[4];
        for (int i = 0; i < strParts.Length && i < 4; i++)
        {
            version[i] = Common.IntParse(strParts[i]);
        }
        return version;
    }
}
