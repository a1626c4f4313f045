/*
 * Runs a summoned helper that slides down to the wall line, turns screen presses into weapon
 * shots, drops items when a shot lands, and then fades out and destroys itself. Start loads the
 * BonusConfig named by bonusName and sets when fading begins. UpdateBeh then ticks every 0.022
 * seconds and runs only the first matching step of: finish, start the fade, size the collider,
 * move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SupporterCtrl : MonoBehaviour {
    [ReadOnly][SerializeField]
    BonusConfig cfg;
    public string bonusName = "bonus1";
    public float flashTime = 0.1f;
    public float fadeoutTime = 2f;
    public float dropV0Min = 1f;
    public float dropV0Max = 1f;
    [ReadOnly][SerializeField]
    bool arrive = false;

    [SerializeField]
    SpriteRenderer spriteRenderer;
    [SerializeField]
    Animator bodyAnim;
    [SerializeField]
    SpriteSketchFlash sketchFlash;
    [SerializeField]
    BoxCollider2D bodyCol;
    [SerializeField]
    PressReceiver pressReceiver;
    InGameMgr inGameMgr;
    WeaponMgr weaponMgr;
    bool bodySizeInitial;
    float bottomDiff;
    float posMinY;
    float fadeoutStartTs = float.MaxValue;
    float lastUpdateTs;
    [ReadOnly][SerializeField]
    float deltaTime;

    public List<SpawnPoint> dropSpawnPoint = new List<SpawnPoint>();
    public UnityEvent onSupporterOver = new UnityEvent();

    private void OnEnable()
    {
        pressReceiver.OnPress += OnPress;
    }

    private void OnDisable()
    {
        pressReceiver.OnPress -= OnPress;
    }

    // Use this for initialization
    void Start () {
        inGameMgr = MonoSingleton<InGameMgr>.Instance;
        weaponMgr = MonoSingleton<WeaponMgr>.Instance;

        cfg = MonoSingleton<GlobalConfig>.Instance.GetBonus(bonusName);
        // The helper stays cfg.stayTime seconds and then fades for fadeoutTime; with stayTime 5
        // and fadeoutTime 2 it is destroyed about 7 seconds after Start.
        fadeoutStartTs = Time.time + cfg.stayTime;
        bodyAnim.speed = cfg.speed;
        lastUpdateTs = Time.time;
        StartCoroutine(UpdateBeh());
    }

    IEnumerator UpdateBeh()
    {
        while (true)
        {
            deltaTime = Time.time - lastUpdateTs;
            if (Time.time > fadeoutStartTs + fadeoutTime)
            {
                SupportOver();
                break;
            }
            else if (Time.time > fadeoutStartTs)
            {
                // bodyAnim.enabled serves as a once-only flag, so the fade coroutine is started a
                // single time.
                if (bodyAnim.enabled)
                {
                    bodyAnim.enabled = false;
                    sketchFlash.enabled = false;
                    StartCoroutine(UpdateFadeout());
                }
            }
            else if (!bodySizeInitial)
            {
                Sprite sprite = spriteRenderer.sprite;
                if (sprite != null)
                {
                    bodyCol.size = sprite.bounds.size;
                    // Half the collider height in world units, e.g. size.y 2 at lossyScale.y 1.5
                    // gives 1.5, so posMinY puts the bottom edge on WallY.
                    bottomDiff = (bodyCol.size.y / 2) * bodyCol.transform.lossyScale.y;
                    posMinY = inGameMgr.WallY + bottomDiff;
                    bodySizeInitial = true;
                }
            }
            else if (!arrive)
            {
                MoveOn();
            }
            lastUpdateTs = Time.time;
            yield return new WaitForSeconds(0.022f);
        }
    }

    IEnumerator UpdateFadeout()
    {
        while (true)
        {
            // t runs from 0 to 1 across fadeoutTime and Lerp clamps it, so at t 0.5 the sprite is
            // tinted 0.25 grey at half alpha.
            float t = (Time.time - fadeoutStartTs) / fadeoutTime;
            float rgb = Mathf.Lerp(0f, 0.5f, t);
            float a = Mathf.Lerp(1f, 0f, t);
            spriteRenderer.color = new Color(rgb, rgb, rgb, a);
            yield return new WaitForSeconds(0.022f);
        }
    }

    void MoveOn()
    {
        // Descends cfg.speed units per measured second, and z comes from CalcZByPos at the
        // position before this step.
        Vector3 p = new Vector3(transform.position.x, transform.position.y - cfg.speed * deltaTime, CalcZByPos());
        if (p.y <= posMinY)
        {
            p.y = posMinY;
            arrive = true;
        }
        transform.position = p;
    }

    void OnPress(object sender, Vector2 screenPos)
    {
        int n = weaponMgr.Shot(Camera.main.ScreenToWorldPoint(screenPos));
        if (n > 0)
        {
            Hit();
        }
    }

    public void SupportOver()
    {
        StopCoroutine(UpdateFadeout());
        onSupporterOver.Invoke();
        Destroy(gameObject);
    }

    public void Hit()
    {
        if (sketchFlash.enabled)
        {
            sketchFlash.Flash(flashTime);
        }
        Vector3 dropPos = GenSpawnPos();
        // Drops are thrown toward the side of the chosen point: +1 when it lies right of the
        // helper and otherwise -1, and the vertical velocity takes the same sign.
        float xd = (dropPos.x - transform.position.x) > 0 ? 1f : -1f;
        Vector3? v0 = new Vector3(xd * Random.Range(0.2f, 2f), xd * 1f);
        dropPos.z = transform.position.z - 0.01f;
        inGameMgr.dropMgr.Drop(ref cfg.dropItems, dropPos, v0, Random.Range(dropV0Min, dropV0Max), dropPos.y - 0.5f);
    }

    float CalcZByPos()
    {
        return inGameMgr.CalcZByY(transform.position.y - bottomDiff);
    }

    Vector3 GenSpawnPos()
    {
        // Picks a point by running sum: with probs 0.3 and 0.5, rand 0.6 passes 0.3 and stops at
        // 0.8, choosing index 1.
        float rand = Random.Range(0f, 1f);
        float cumProb = 0;
        int sel = -1;
        for (int i = 0; i < dropSpawnPoint.Count; i++)
        {
            cumProb += dropSpawnPoint[i].prob;
            if (rand <= cumProb)
            {
                sel = i;
                break;
            }
        }
        if (sel >= 0)
        {
            return dropSpawnPoint[sel].GetPosition();
        }
        else
        {
            // Reached when the list is empty or rand exceeds the total of all probs, and the
            // helper's own position is used instead.
            Log.W("no match spawn point");
            return transform.position;
        }
    }
}
