/*
 * Plays a one-shot effect. Spurt moves it, sets the sort order on the animator's SpriteRenderer,
 * fires the trigger and, if destroyTime is positive, schedules Disapear. Interrupt cancels that
 * schedule and ends the effect at once; Disapear reports the instance ID, then destroys or
 * deactivates the object.
 */
using UnityEngine;
using UnityEngine.Events;

public class Spurting : MonoBehaviour
{
    public Animator ani;
    public SpriteRenderer sprite;
    public bool selfDestroy = true;
    public IntUnityEvent onEndEvent = new IntUnityEvent();

    void OnDisable()
    {
        sprite.sprite = null;
    }

    public void Spurt(Vector3 worldpos, string trigger, int order = 0, float destroyTime = -1f)
    { 
        transform.position = worldpos;
        ani.GetComponent<SpriteRenderer>().sortingOrder = order;
        ani.SetTrigger(trigger);
        if (destroyTime > 0) 
        {
            // With destroyTime at 0 or below, only Interrupt ends the effect.
            Invoke("Disapear",destroyTime);
        }
    }

    public void Interrupt()
    {
        CancelInvoke("Disapear");
        Disapear();
    }

    private void Disapear()
    {
        onEndEvent.Invoke(gameObject.GetInstanceID());
        if (selfDestroy)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
