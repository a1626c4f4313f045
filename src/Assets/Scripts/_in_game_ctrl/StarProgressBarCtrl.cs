/*
 * Fills a progress slider and lights three star markers as thresholds are reached. Initial places
 * each marker at its ratio times the bar's width and caches their switches, and onStarOnEvent
 * reports each star's number when it first lights.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarProgressBarCtrl : MonoBehaviour
{
    [SerializeField]
    [Header("UI")]
    Slider progressbar;
    [SerializeField]
    RectTransform star1;
    /// <summary>
    /// Fetched in Initial. Until then these are null, which UpdateRatio uses as its "not
    /// initialised" test.
    /// </summary>
    ObjectSwitch star1switch;
    [SerializeField]
    Animator star1Ani;
    [SerializeField]
    RectTransform star2;
    ObjectSwitch star2switch;
    [SerializeField]
    Animator star2Ani;
    [SerializeField]
    RectTransform star3;
    ObjectSwitch star3switch;
    [SerializeField]
    Animator star3Ani;

    [SerializeField]
    [Header("Read Only Values")]
    [ReadOnly]
    float star1ratio;
    [SerializeField]
    [ReadOnly]
    float star2ratio;
    [SerializeField]
    [ReadOnly]
    float star3ratio;

    public IntUnityEvent onStarOnEvent = new IntUnityEvent();

    /// <summary>
    /// Ratios are fractions of this object's width. Width 400 and ratio 0.5 put a marker at x 200.
    /// The default of 1 puts star 3 at the right end.
    /// </summary>
    public void Initial(float _star1ratio, float _star2ratio, float _star3ratio = 1)
    {
        star1ratio = _star1ratio;
        star2ratio = _star2ratio;
        star3ratio = _star3ratio;
        var barwidth = GetComponent<RectTransform>().sizeDelta.x;
        star1.anchoredPosition = new Vector2(star1ratio * barwidth, star1.anchoredPosition.y);
        star2.anchoredPosition = new Vector2(star2ratio * barwidth, star2.anchoredPosition.y);
        star3.anchoredPosition = new Vector2(star3ratio * barwidth, star3.anchoredPosition.y);
        star1switch = star1.GetComponent<ObjectSwitch>();
        star2switch = star2.GetComponent<ObjectSwitch>();
        star3switch = star3.GetComponent<ObjectSwitch>();
    }

    public void UpdateRatio(float ratio)
    {
        // Calls before Initial are ignored entirely, including the slider update.
        if (star1switch == null)
            return;
        progressbar.value = ratio;
        // Star 3 is checked first, so a jump past several thresholds in one call fires the events
        // highest first. For example, with ratios 0.3, 0.6 and 1, a ratio of 0.8 fires 2, then 1.
        // A star already on is not triggered again.
        if (ratio >= star3ratio)
        {
            if (!star3switch.IsOn)
            {
                star3switch.IsOn = true;
                star3Ani.SetTrigger("expansion");
                onStarOnEvent.Invoke(3);
            }
        }
        if (ratio >= star2ratio)
        {
            if (!star2switch.IsOn)
            {
                star2switch.IsOn = true;
                star2Ani.SetTrigger("expansion");
                onStarOnEvent.Invoke(2);
            }
        }
        if (ratio >= star1ratio)
        {
            if (!star1switch.IsOn)
            {
                star1switch.IsOn = true;
                star1Ani.SetTrigger("expansion");
                onStarOnEvent.Invoke(1);
            }
        }
    }
}
