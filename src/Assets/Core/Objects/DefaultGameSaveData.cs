/*
 * Holds the starting values for a new save in one shared instance: zero coins and tokens, normal
 * stage 1 unlocked, only the pistol weapon, and no upgrade levels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// the values of a new save
public class DefaultGameSaveData : ScriptableSingleton<DefaultGameSaveData>
{
    [Serializable]
    public class UpgradeLv
    {
        public string key;
        public int value;
    }

    [SerializeField] public int GameCoin = 0;

    [SerializeField] public int GameToken = 0;

    [SerializeField] public int UnlockNormalStage = 1;

    [SerializeField] public List<string> UnlockWeapons = new List<string>() { "pistol" };

    [SerializeField] public List<UpgradeLv> UpgradeAbility = new List<UpgradeLv>();
}
