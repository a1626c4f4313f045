/*
 * Turns a monster into a timed bomb. Initial starts a flash that re-triggers itself at every flash
 * end and schedules the fuse sound. It also starts a coroutine ticking every 0.1 seconds. At the
 * fuse end the coroutine kills the monster with damage equal to its current HP and plays the hit
 * sound. It hurts the gate if the monster is close enough above the target flag, then removes this
 * component.
 */
using Brivavan;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MonsterCtrl))]
[RequireComponent(typeof(SpriteSketchFlash))]
public class SelfDestructBehaviour : MonoBehaviour
{
    private string selfDestructFuseSound;

    private float selfDestructFuseSoundDelay;

    private string selfDestructHitSound;

    private SpriteSketchFlash sketchFlash;

    private InGameMgr inGameMgr;

    [ReadOnly]
    [SerializeField]
    private float flashTime = 0.1f;

    private void OnDisable()
    {
        // Destroying this component disables it, which breaks the self-repeating flash chain here.
        sketchFlash.onFlashEnd.RemoveListener(CallFlash);
    }

    private IEnumerator Step(float range, int damage, float endTs)
    {
        while (true)
        {
            if (Time.time >= endTs)
            {
                var monster = GetComponent<MonsterCtrl>();
                // Damage equal to the current HP kills the monster through the self-destruct path.
                monster.HurtBySelfDestruct(monster.NowHP);
                inGameMgr.PlaySound(selfDestructHitSound);
                // For example, a monster at y 3 with the flag at y 1 and range 2.5 has a gap of 2
                // ≤ 2.5, so the gate is hit; a negative gap always qualifies.
                if (transform.position.y - inGameMgr.TargetFlag.position.y <= range)
                {
                    inGameMgr.HurtGate(damage);
                }
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        // Only this component is destroyed, not the monster's GameObject.
        Destroy(this);
    }

    private void CallFlash()
    {
        sketchFlash.Flash(flashTime);
    }

    public void Initial(float _fuseTime, float _flashTime, int _damage, float range,
        string _selfDestructFuseSound, float _selfDestructFuseSoundDelay, string _selfDestructHitSound)
    {
        sketchFlash = GetComponent<SpriteSketchFlash>();
        inGameMgr = MonoSingleton<InGameMgr>.Instance;

        flashTime = _flashTime;
        selfDestructFuseSound = _selfDestructFuseSound;
        selfDestructFuseSoundDelay = _selfDestructFuseSoundDelay;
        selfDestructHitSound = _selfDestructHitSound;

        sketchFlash.Flash(flashTime);
        // Each flash end calls CallFlash, which flashes again, so the flashing repeats until the
        // listener is removed.
        sketchFlash.onFlashEnd.AddListener(CallFlash);
        Invoke("PlayFuseSound", selfDestructFuseSoundDelay);
        StartCoroutine(Step(range, _damage, Time.time + _fuseTime));
    }

    private void PlayFuseSound()
    {
        inGameMgr.PlaySound(selfDestructFuseSound);
    }
}
