/*
 * Shows a magazine as a vertical strip of one bullet texture repeated once per visual bullet,
 * where each visual bullet stands for visualBulletMapping real ones. Initial sizes the strip.
 * ConsumeBullet counts down and, whenever the visual count drops, lowers the target by one texture
 * height and starts a coroutine that slides the strip there. Initial must run first, because it
 * caches the components.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MarchingBytes;

[RequireComponent(typeof(RawImage))]
public class BulletUICtrl : MonoBehaviour
{
    [SerializeField]
    private float consumeOneBulletTime = 0.5f;
    [SerializeField]
    [ReadOnly]
    private int visualBulletMapping = 1;

    private const float deltaTime = 0.025f;

    private RectTransform rectTransform;
    private RawImage rimg;
    [ReadOnly]
    [SerializeField]
    private int bulletCount;
    
    private float speed;
    private float targetY;
    private Coroutine bulletUpdateCoroutine;
    public void Initial(Texture tex, int _bulletCount, int _visualBulletMapping)
    {
        bulletCount = _bulletCount;
        visualBulletMapping = _visualBulletMapping;
        targetY = 0;
        rimg = GetComponent<RawImage>();
        rimg.texture = tex;
        var vbc = VisualBulletCount(bulletCount);
        rimg.uvRect = new Rect(0, 0, 1, vbc);
        // Pixels per second needed to cover one texture height in consumeOneBulletTime; a 64 px
        // texture and 0.5 s give 128.
        speed = rimg.texture.height / consumeOneBulletTime;
        rectTransform = GetComponent<RectTransform>();
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.sizeDelta = new Vector2(rimg.texture.width, rimg.texture.height * vbc);
    }
   
    IEnumerator BulletUpdate()
    {
        while (true)
        {
            Vector2 pos = rectTransform.anchoredPosition;
            if (Mathf.Abs(pos.y - targetY) >= 0.01f)
            {
                // Clamping to targetY keeps the step from going past the target; the step size
                // assumes each wait lasts deltaTime.
                pos.y = Mathf.Clamp(pos.y - speed * deltaTime, targetY, pos.y);
                rectTransform.anchoredPosition = pos;
                yield return new WaitForSeconds(deltaTime);
            }
            else
            {
                pos.y = targetY;
                rectTransform.anchoredPosition = pos;
                break;
            }
        }
    }
    public void ConsumeBullet()
    {
        // Jumps to the current target first, so a slide still in progress finishes at once before
        // the next one starts.
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, targetY);
        int vb = VisualBulletCount(bulletCount);
        bulletCount--;
        int next_vb = VisualBulletCount(bulletCount);
        // With mapping 3, going from 7 to 6 bullets drops the visual count from 3 to 2 and slides;
        // going from 6 to 5 stays at 2 and does nothing.
        if (next_vb != vb)
        {
            targetY -= rimg.texture.height;
            if (bulletUpdateCoroutine != null)
            {
                StopCoroutine(bulletUpdateCoroutine);
            }
            bulletUpdateCoroutine = StartCoroutine(BulletUpdate());
        }
    }
    int VisualBulletCount(int realBullet)
    {
        // Ceiling division: 7 bullets with mapping 3 give 2 + 1 = 3. The mapping must be positive.
        return realBullet / visualBulletMapping + (realBullet % visualBulletMapping > 0 ? 1 : 0);
    }
}
