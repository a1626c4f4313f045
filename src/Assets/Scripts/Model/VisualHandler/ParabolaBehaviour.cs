/*
 * Moves the object along a projectile arc from where Initial was called. Horizontal distance grows
 * by xSpeed per second, height follows the trajectory equation, and once the object drops below
 * groundy the move stops and onMoveEnd fires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ParabolaBehaviour : MonoBehaviour
{
    public float g = 9.81f;

    public UnityEvent onMoveEnd = new UnityEvent();

    public float xSpeed = 1f;

    [Header("Read Only")]
    [ReadOnly]
    [SerializeField]
    private float V0 = 1f;

    [ReadOnly]
    [SerializeField]
    private Vector3 dir = Vector3.right;

    [ReadOnly]
    [SerializeField]
    private float groundy;

    private float lastUpdateTs;
    private float deltaTime;
    private Coroutine moveCoroutine;

    private void OnDisable()
    {
        // Stopping the coroutine early means onMoveEnd is not invoked.
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }
    }

    private IEnumerator Move()
    {
        Vector3 startPos = transform.position;
        dir.z = 0;
        dir = dir.normalized;
        // A vertical direction or zero speed is nudged slightly, because the formula divides by
        // cos θ and by V0.
        if (dir.x == 0)
        {
            dir.x = 0.001f;
        }
        if (V0 == 0)
        {
            V0 = 0.001f;
        }
        float theta = Mathf.Atan2(dir.y, dir.x);
        while (true)
        {
            deltaTime = Time.time - lastUpdateTs;
            // Distance is measured from the current position, so it keeps growing even when the
            // object moves left; the sign is applied afterwards.
            float disX = Mathf.Abs(transform.position.x - startPos.x) + (xSpeed * deltaTime);
            // For example, with dir (1,1) θ is 45°, and V0 2 with g 9.81 at disX 0.1 gives 0.1 −
            // 0.0981/(2·2) ≈ 0.0755.
            float disY = (disX * Mathf.Tan(theta)) - ((g * Mathf.Pow(disX, 2)) / (2 * Mathf.Pow(V0 * Mathf.Cos(theta), 2)));
            if (dir.x < 0)
            {
                disX *= -1;
            }
            transform.position = new Vector3(startPos.x + disX, startPos.y + disY, transform.position.z);
            if (transform.position.y < groundy)
            {
                break;
            }
            lastUpdateTs = Time.time;
            yield return new WaitForSeconds(0.025f);
        }
        onMoveEnd.Invoke();
    }

    public void Initial(Vector3 _dir, float _v0, float _groundy)
    {
        dir = _dir;
        V0 = _v0;
        groundy = _groundy;
        lastUpdateTs = Time.time;
        moveCoroutine = StartCoroutine(Move());
    }
}
