/*
 * Draws one stage button in a stage list. Initial sets the label, the lock state and the
 * three-star rating, and SetSelected toggles the expanded selected look and the play button.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageSelectUICtrl : MonoBehaviour
{
    public Button stageButton;
    public Button playButton;
    public Text text;
    public Image bg;
    public Sprite unlockBg;
    public Sprite lockBg;
    public Sprite selectedBg;
    public Color unlockBgColor;
    public Color selectedBgColor;
    public Color unlockNumColor;
    public Color lockNumColor;
    public Color selectedNumColor;
    public Animator bgAni;
    public GameObject unselectedObj;
    public GameObject lockObj;

    public ObjectSwitch star1;
    public ObjectSwitch star2;
    public ObjectSwitch star3;

    /// <summary>
    /// Always starts unselected with the play button hidden. A locked stage gets a non-interactable
    /// button, the lock overlay, and hidden stars.
    /// </summary>
    public void Initial(string textstr, int star, bool locked)
    {
        text.text = textstr;
        playButton.gameObject.SetActive(false);
        unselectedObj.SetActive(true);
        stageButton.interactable = !locked;
        lockObj.SetActive(locked);

        star1.gameObject.SetActive(!locked);
        star2.gameObject.SetActive(!locked);
        star3.gameObject.SetActive(!locked);

        // The locked branch sets no bg.color, so the image keeps whatever color it already had.
        if (locked)
        {
            bg.sprite = lockBg;
            bg.SetNativeSize();
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            text.color = lockNumColor;
        }
        else
        {
            bg.sprite = unlockBg;
            bg.SetNativeSize();
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            bg.color = unlockBgColor;
            text.color = unlockNumColor;

            // Lights the first `star` switches in order, capped at three. For example, 2 lights
            // star1 and star2. Zero or a negative value lights none.
            if(star >= 3)
            {
                star1.IsOn = true;
                star2.IsOn = true;
                star3.IsOn = true;
            }
            else if(star >= 2)
            {
                star1.IsOn = true;
                star2.IsOn = true;
                star3.IsOn = false;
            }
            else if(star >= 1)
            {
                star1.IsOn = true;
                star2.IsOn = false;
                star3.IsOn = false;
            }
            else
            {
                star1.IsOn = false;
                star2.IsOn = false;
                star3.IsOn = false;
            }
        }
    }


    /// <summary>
    /// Selecting switches to the selected sprite and colors and sets the animator's
    /// "expansion_light" flag. Deselecting clears the flag, restores the unlocked sprite and
    /// colors, and resets the scale to one.
    /// </summary>
    public void SetSelected(bool selected)
    {
        unselectedObj.SetActive(!selected);
        playButton.gameObject.SetActive(selected);
        if (selected)
        {
            bg.sprite = selectedBg;
            bgAni.SetBool("expansion_light", true);
            bg.SetNativeSize();
            bg.color = selectedBgColor;
            text.color = selectedNumColor;
        }
        else
        {
            bg.sprite = unlockBg;
            bgAni.SetBool("expansion_light", false);
            bg.SetNativeSize();
            bg.GetComponent<RectTransform>().localScale = Vector3.one;
            bg.color = unlockBgColor;
            text.color = unlockNumColor;
        }
    }

}
