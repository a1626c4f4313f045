// fixed channels of AudioMgr; Any must stay last (AudioMgr.Initial stops at it)
public enum AudioChannel
{
    BGM,
    BGM2,
    BarCounter,
    AchieveSound,
    /// <summary>
    /// HoldGunShot carries the looping sound of hold weapons, which WeaponMgr checks and stops.
    /// </summary>
    HoldGunShot,
    Any
}
