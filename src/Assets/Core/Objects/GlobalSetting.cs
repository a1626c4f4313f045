/*
 * Holds game-wide tunable values in a ScriptableSingleton asset; AudioMgr reads DynAudioSourceSize
 * to decide how many dynamic audio sources it creates.
 */
using UnityEngine;

public class GlobalSetting : ScriptableSingleton<GlobalSetting>
{
    [SerializeField] public string FrontPageBGM;

    [SerializeField] public int DynAudioSourceSize = 10;

    [SerializeField] public int NormalStageCount = 60;

    [SerializeField] public int StoryEndStage = 30;

    // 展示广告需要关卡间隔数
    [SerializeField] public int InterstitialCount = 3;

    [Tooltip("For Android"), SerializeField] public float RewardVideoIntervalMinAndroid = 45f;

    [Tooltip("For iOS"), SerializeField] public float RewardVideoIntervalMinIOS = 90f;
}
