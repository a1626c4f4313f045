/*
 * Gives a monster a ranged attack. After Initial, a coroutine ticking every 0.1 seconds measures
 * the monster's height above targetY. While that height stays within the D range, it schedules
 * attempts at random intervals in the F range. An attempt that passes the probability roll, while
 * the monster has neither the Dead nor the Impact status, starts the prepare animation. When that
 * animation ends, OnAnimEnd launches a pooled bullet. The bullet's fly end damages the gate and
 * resets the attack, and its hit end plays the destroy animation and sound. Dead or Impact during
 * an attack interrupts it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class RemoteAttackBehaviour : MonoBehaviour
{
    public UnityEvent onAttackActiveChanged = new UnityEvent();

    public IntUnityEvent onBehEnd = new IntUnityEvent();

    [SerializeField]
    [ReadOnly]
    private int remoteAttackDamage;

    [ReadOnly]
    [SerializeField]
    private float remoteAttackDMin;

    [ReadOnly]
    [SerializeField]
    private float remoteAttackDMax;

    [SerializeField]
    [ReadOnly]
    private float remoteAttackFMin;

    [ReadOnly]
    [SerializeField]
    private float remoteAttackFMax;

    [ReadOnly]
    [SerializeField]
    private float remoteAttackProb;

    [ReadOnly]
    [SerializeField]
    private string remoteAttackAnim;

    [ReadOnly]
    [SerializeField]
    private string remoteAttackStartSound;

    [ReadOnly]
    [SerializeField]
    private string remoteAttackFlyStartSound;

    [ReadOnly]
    [SerializeField]
    private string remoteAttackHitSound;

    [SerializeField]
    [ReadOnly]
    private float targetY;

    [ReadOnly]
    [SerializeField]
    private bool attackActive;

    /// <summary>
    /// float.MaxValue means no attempt is scheduled yet.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float nextTs = float.MaxValue;

    /// <summary>
    /// Offset subtracted from the y position so that the distance is measured from the monster's
    /// bottom.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private float bottomDiffY;

    [ReadOnly]
    [SerializeField]
    private int remoteBulletHP;

    private MonsterCtrl monster;
    private InGameMgr inGameMgr;

    [SerializeField]
    public Animator animator;

    [SerializeField]
    public SpriteRenderer sprite;

    private IEnumerator UpdateBeh()
    {
        // The loop ends as soon as the game is no longer in progress.
        while (inGameMgr.InGame)
        {
            if (!attackActive)
            {
                // For example, y 5, bottomDiffY 0.5 and targetY 1 give d = 3.5, which lies inside
                // a 2–4 D range.
                float d = (transform.position.y - bottomDiffY) - targetY;

                if (d >= remoteAttackDMin && d <= remoteAttackDMax)
                {
                    // The first tick inside the range only schedules an attempt; firing waits for
                    // a later tick.
                    if (nextTs >= float.MaxValue)
                    {
                        nextTs = Time.time + Random.Range(remoteAttackFMin, remoteAttackFMax);
                    }
                    else if (Time.time >= nextTs)
                    {
                        if (!monster.HasStatus(MonsterCtrl.Status.Dead | MonsterCtrl.Status.Impact) &&
                            Random.Range(0f, 1f) <= remoteAttackProb
                            )
                        {
                            attackActive = true;
                            onAttackActiveChanged.Invoke();
                            animator.SetTrigger(remoteAttackAnim + "_prepare");
                            inGameMgr.PlaySound(remoteAttackStartSound);
                        }
                        else
                        {
                            // A blocked or failed roll waits another full random interval instead
                            // of retrying on the next tick.
                            nextTs = Time.time + Random.Range(remoteAttackFMin, remoteAttackFMax);
                        }
                    }
                }
                else
                {
                    // Leaving the range clears the schedule, so coming back in starts a fresh
                    // wait.
                    nextTs = float.MaxValue;
                }
            }
            else
            {
                if (monster.HasStatus(MonsterCtrl.Status.Dead | MonsterCtrl.Status.Impact))
                {
                    StopAttack();
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void StopAttack()
    {
        if (attackActive)
        {
            // Cancels any delayed HurtGate call before the animator is interrupted and the state
            // is reset.
            CancelInvoke("HurtGate");
            animator.SetTrigger("interrupt");
            ResetAttack();
        }
    }

    private void ResetAttack()
    {
        // The guard makes onAttackActiveChanged fire only on a real change; this method also runs
        // as a bullet fly-end listener.
        if (attackActive)
        {
            attackActive = false;
            nextTs = float.MaxValue;
            onAttackActiveChanged.Invoke();
        }
    }

    public bool IsAttackActive()
    {
        return attackActive;
    }

    public void Initial(MonsterCtrl _monster, float _targetY,
        int _remoteBulletHP,int _remoteAttackDamage,
        float _remoteAttackDMin, float _remoteAttackDMax,
        float _remoteAttackFMin, float _remoteAttackFMax,
        float _remoteAttackProb, string _remoteAttackAnim,
        string _remoteAttackStartSound,
        string _remoteAttackFlyStartSound,
        string _remoteAttackHitSound)
    {
        inGameMgr = MonoSingleton<InGameMgr>.Instance;

        monster = _monster;
        targetY = _targetY;
        remoteBulletHP = _remoteBulletHP;
        remoteAttackDamage = _remoteAttackDamage;
        remoteAttackDMin = _remoteAttackDMin;
        remoteAttackDMax = _remoteAttackDMax;
        remoteAttackFMin = _remoteAttackFMin;
        remoteAttackFMax = _remoteAttackFMax;
        remoteAttackProb = _remoteAttackProb;
        remoteAttackAnim = _remoteAttackAnim;
        remoteAttackStartSound = _remoteAttackStartSound;
        remoteAttackFlyStartSound = _remoteAttackFlyStartSound;
        remoteAttackHitSound = _remoteAttackHitSound;

        // Each call starts idle with nothing scheduled.
        attackActive = false;
        nextTs = float.MaxValue;
        StartCoroutine(UpdateBeh());
    }

    public void SetBottomDiffY(float diffy)
    {
        bottomDiffY = diffy;
    }

    public void OnAnimEnd(string anim)
    {
        if (anim == remoteAttackAnim + "_prepare")
        {
            var flyBeh = inGameMgr.GetBulletFlyFromPool();
            // The fly-end listeners run in order: the hit animation, the gate damage, then the
            // attack reset, which frees the monster for its next attempt.
            flyBeh.onFlyEnd.AddListener(
                () =>
                {
                    flyBeh.AnimPlay(remoteAttackAnim + "_hit");
                }
                );
            flyBeh.onFlyEnd.AddListener(HurtGate);
            flyBeh.onFlyEnd.AddListener(ResetAttack);
            flyBeh.onHitEnd.AddListener(
                () =>
                {
                    flyBeh.AnimPlay(remoteAttackAnim + "_destroy");
                }
                );
            flyBeh.onHitEnd.AddListener(
                () =>
                {
                    inGameMgr.PlaySound(remoteAttackHitSound);
                }
                );
            
            flyBeh.Initial(
                this, this.transform.lossyScale, 
                remoteBulletHP, animator.transform.position, 
                remoteAttackAnim + "_bullet"
                );

            // Interrupting the animator after launch ends the prepare pose once the bullet is out.
            animator.SetTrigger("interrupt");
            inGameMgr.PlaySound(remoteAttackFlyStartSound);
        }
    }

    /// <summary>
    /// Plays the hit sound and deals remoteAttackDamage to the gate.
    /// </summary>
    public void HurtGate()
    {
        inGameMgr.PlaySound(remoteAttackHitSound);
        inGameMgr.HurtGate(remoteAttackDamage);
    }

    public void BehEnd()
    {
        // Clears the sprite and stops the update loop, then reports this object's instance ID to
        // onBehEnd listeners.
        sprite.sprite = null;
        StopAllCoroutines();
        onBehEnd.Invoke(this.gameObject.GetInstanceID());
    }
}
