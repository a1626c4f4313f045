/*
 * Jitters the transform around a saved origin. Each 0.022-second tick offsets it by a random point
 * in the unit sphere, scaled by the current intensity and by shakeDirect per axis, then lowers the
 * intensity by shakeDecay. When the intensity reaches zero, the transform snaps back to the
 * origin.
 */
using System.Collections;
using UnityEngine;

public class ShakeBehaviour : MonoBehaviour
{
    /// <summary>
    /// Vector2.one converts to (1,1,0), so by default there is no depth shake.
    /// </summary>
    public Vector3 shakeDirect = Vector2.one;

    public float shakeDecay = 0.02f;

    public float shakeIntensity;

    private Vector3 originPosition;

    private float nowShakeIntensity;

    private void OnEnable()
    {
        StartCoroutine(UpdateBeh());
    }

    private void OnDisable()
    {
        StopShake();
    }

    private IEnumerator UpdateBeh()
    {
        while (true)
        {
            if (nowShakeIntensity > 0)
            {
                transform.position = originPosition + (Vector3.Scale(shakeDirect, Random.insideUnitSphere * nowShakeIntensity));
                nowShakeIntensity -= shakeDecay;

                // For example, intensity 0.1 with decay 0.02 lasts five ticks, about 0.11 seconds.
                if (nowShakeIntensity <= 0)
                {
                    transform.position = originPosition;
                }
            }
            yield return new WaitForSeconds(0.022f);
        }
    }

    public void Shake(float intensity = 0, float decay = 0)
    {
        // The origin is captured only when no shake is running, so restarting a shake doesn't
        // shift its rest position.
        if (nowShakeIntensity <= 0)
        {
            originPosition = transform.position;
        }

        // Zero or negative arguments keep the previous intensity and decay.
        if (intensity > 0)
        {
            shakeIntensity = intensity;
        }

        if (decay > 0)
        {
            shakeDecay = decay;
        }
        nowShakeIntensity = shakeIntensity;
    }

    public void StopShake()
    {
        if (nowShakeIntensity > 0)
        {
            transform.position = originPosition;
        }
        nowShakeIntensity = 0;
    }
}
