/*
 * Moves a grab point to a world position on the z = 0 plane and calls Catch on each DropItemCtrl
 * whose collider on targetLayer overlaps a circle of the current radius there. The range visual is
 * scaled to match the radius at Start and then hidden.
 */
using UnityEngine;

public class GrabBehaviour : MonoBehaviour {

    [SerializeField]
    LayerMask targetLayer;
    [SerializeField]
    Transform rangeObj;
    [SerializeField]
    float radius = 1;
    void Start () {
        SetRadius(radius);
        rangeObj.gameObject.SetActive(false);
	}

    public void SetRadius(float _radius)
    {
        radius = _radius;
        // Only x and y follow the radius, so the circle visual grows in the 2D plane while z scale
        // stays 1.
        rangeObj.localScale = new Vector3(radius, radius, 1);
    }

    public void SetGrab(bool on)
    {
        gameObject.SetActive(on);
    }

    public void MoveTo(Vector3 worldPos)
    {
        // z is zeroed so the object stays on the 2D plane before the overlap test.
        worldPos.z = 0;
        transform.position = worldPos;

        DetectRange(worldPos);
    }

    void DetectRange(Vector3 worldPos)
    {
        Collider2D[] colliders = Physics2D.OverlapCircleAll(new Vector2(worldPos.x, worldPos.y), radius, targetLayer.value);
        if(colliders.Length > 0)
        {
            foreach(var col in colliders)
            {
                
                DropItemCtrl tar = col.gameObject.GetComponent<DropItemCtrl>();
                if(tar != null)
                {
                    tar.Catch();
                }
            }
        }


    }
}
