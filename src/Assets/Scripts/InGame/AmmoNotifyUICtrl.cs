/*
 * Drives the no-ammo and reload notification animators through triggers and clears the no-ammo
 * notice after a fixed time.
 */
using UnityEngine;
using MarchingBytes;
using UnityEngine.UI;
public class AmmoNotifyUICtrl : MonoBehaviour
{
    [SerializeField] Animator noAmmoAni;
    [SerializeField] float noAmmoShowTime = 2;
    [SerializeField] string noAmmoSound = string.Empty;
    float noAmmoNoSoundTs;
    [SerializeField] Animator reloadAni;

    InGameMgr inGameMgr;
    private void Start()
    {
        inGameMgr = InGameMgr.Instance;
    }
    public void ShowNoAmmoNotify()
    {
        // Each call restarts the clear timer, so repeated calls keep the notice up until
        // noAmmoShowTime after the last one.
        CancelInvoke("CleanNofityNoAmmo");
        // Throttles the sound: with a 2 s show time, calls at 0 s and 1 s play it once, and a call
        // at 2.5 s plays it again.
        if(Time.time > noAmmoNoSoundTs)
        {
            inGameMgr.PlaySound(noAmmoSound);
            noAmmoNoSoundTs = Time.time + noAmmoShowTime;
        }
        noAmmoAni.SetTrigger("noammo");
        // The clear method is found by its string name, so renaming it breaks the timer.
        Invoke("CleanNofityNoAmmo", noAmmoShowTime);
    }
    void CleanNofityNoAmmo()
    {
        CleanNotify(noAmmoAni);
    }
    public void ShowReloadNotify()
    {
        reloadAni.SetTrigger("ammoreload");
    }

    public void CleanNofityReload()
    {
        CleanNotify(reloadAni);
    }
    void CleanNotify(Animator ani)
    {
        ani.SetTrigger("cleannotify");

    }
}
