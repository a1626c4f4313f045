/*
 * Shows a kill-streak popup. SetSlaughter reveals and animates the title and count and stores the
 * bonus score. ShowPlusScore later swaps them for a rising "+N" label, and HidePlusScore removes
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlaughterUICtrl : MonoBehaviour
{
    [SerializeField]
    Animator titleAnim;
    [SerializeField]
    Animator numberAnim;
    [SerializeField]
    IntegerRunner numberUI;
    [SerializeField]
    Animator plusScoreAnim;
    [SerializeField]
    Text plusScoreUI;

    int plusScore = 0;

    public void SetSlaughter(int number, int _plusScore)
    {
        // The counter effect is enabled only for counts above 2. For example, 3 animates and 2
        // does not.
        numberUI.SetNumber(number, number > 2);
        titleAnim.gameObject.SetActive(true);
        numberAnim.gameObject.SetActive(true);
        titleAnim.SetTrigger("slaughtertitle");
        numberAnim.SetTrigger("slaughternumber");
        // Kept until ShowPlusScore, which is what displays it.
        plusScore = _plusScore;
    }

    public void ShowPlusScore()
    {
        titleAnim.gameObject.SetActive(false);
        numberAnim.gameObject.SetActive(false);
        plusScoreUI.text = "+" + plusScore.ToString();
        plusScoreUI.gameObject.SetActive(true);
        plusScoreAnim.SetTrigger("moveup");
    }

    public void HidePlusScore()
    {
        plusScoreUI.gameObject.SetActive(false);
    }
}
