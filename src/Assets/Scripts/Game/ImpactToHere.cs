/*
 * After Initial, polls every 0.1 s for colliders on targetLayer within radius of this object. Each
 * MonsterCtrl found is sent toward a point near here at impactSpeed for the hold time still left.
 * Each collider is handled at most once per Initial, tracked by instance ID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class ImpactToHere : MonoBehaviour {

    [ReadOnly]
    [SerializeField]
    float radius;
    [ReadOnly]
    [SerializeField]
    float impactSpeed;
    [SerializeField]
    [ReadOnly]
    LayerMask targetLayer;

    [ReadOnly]
    [SerializeField]
    float heldEndTime;

    HashSet<int> overlapColId = new HashSet<int>();

    public void Initial(LayerMask _targetLayer,float _heldTime,float _radius,float _impactSpeed)
    {
        targetLayer = _targetLayer;
        radius = _radius;
        impactSpeed = _impactSpeed;
        // The end time is absolute so each later catch gets only the remaining time. For example,
        // with a 2 s hold, a monster caught 0.5 s in receives 1.5 s.
        heldEndTime = Time.time + _heldTime;

        overlapColId.Clear();
        // The loop has no exit condition. It runs until the coroutine is stopped or the GameObject
        // is deactivated or destroyed.
        StartCoroutine(UpdateBeh());
    }

    IEnumerator UpdateBeh()
    {
        while (true)
        {
            Collider2D[] tars = Physics2D.OverlapCircleAll(new Vector2(transform.position.x, transform.position.y), radius, targetLayer.value);
            if (tars.Length > 0)
            {
                foreach (var t in tars)
                {
                    //same object
                    if (overlapColId.Contains(t.GetInstanceID())) continue;
                    //reset target
                    MonsterCtrl monster = t.GetComponent<MonsterCtrl>();
                    if(monster != null)
                    {
                        // The target is offset 0 to 1 unit in x and y, with z 0.
                        Vector3 targetPos = new Vector3(
                            transform.position.x + Random.Range(0f, 1f),
                            transform.position.y + Random.Range(0f, 1f));
                        monster.ImpackToTarget(targetPos, impactSpeed, heldEndTime - Time.time);
                        // Colliders without a MonsterCtrl are not recorded, so they are checked
                        // again on every poll.
                        overlapColId.Add(t.GetInstanceID());
                    }
                }
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
