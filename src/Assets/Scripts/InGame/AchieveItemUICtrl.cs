/*
 * Fills one achievement row in a scrolling list in one of two states: a maxed-out row that shows
 * only rank and title, optionally with a record line, or an in-progress row with a progress bar
 * and either a coin-and-token reward or a localized special reward. Every initializer points the
 * row's ActiveByRect at the list's ScrollRect and subscribes it to scroll changes, so the row's
 * effect object is re-shown or hidden as the row moves in or out of view. SetLangKey only stores
 * keys and parameters; visible text changes when LangTextCtrl.SetText or UpdateSingle is called.
 */
using UnityEngine;
using UnityEngine.UI;
using MarchingBytes;

public class AchieveItemUICtrl : MonoBehaviour
{
    [SerializeField] Image rankIcon;
    [SerializeField] Image rankIconLv0;

    [SerializeField] Text rankText;
    [SerializeField] LangTextCtrl achieveTitle;
    [SerializeField] LangTextCtrl achieveDes;

    [SerializeField] GameObject detailObj;
    [SerializeField] GameObject maxRankText;

    [SerializeField] GameObject maxRankRecordObj;
    [SerializeField] LangTextCtrl maxRankRecordText;

    [SerializeField] Slider progressBar;
    [SerializeField] Text progressText;

    [SerializeField] GameObject normalRewardObj;
    [SerializeField] GameObject specialRewardObj;

    [SerializeField] Text coinText;
    [SerializeField] GameObject tokenObj;
    [SerializeField] Text tokenText;
    [SerializeField] LangTextCtrl specialRewardText;

    [SerializeField] ActiveByRect activeByRect;

    /// <summary>
    /// Maxed-out state without a record line: hides the progress and reward block and shows the
    /// max-rank label.
    /// </summary>
    public void InitialMaxRank(ScrollRect scrollRect, int rank, string title)
    {
        activeByRect.maskRect = scrollRect.transform as RectTransform;
        scrollRect.onValueChanged.AddListener((Vector2 v) => activeByRect.ActiveObjectByInRect());

        rankText.text = rank.ToString();
        achieveTitle.SetLangKey(title);

        detailObj.SetActive(false);
        maxRankText.SetActive(true);
        maxRankRecordObj.SetActive(false);
    }


    /// <summary>
    /// Maxed-out state that also shows a record line, built from the des key and its format
    /// parameters.
    /// </summary>
    public void InitialMaxRank(ScrollRect scrollRect, int rank, string title, string des, params string[] desParams)
    {
        activeByRect.maskRect = scrollRect.transform as RectTransform;
        scrollRect.onValueChanged.AddListener((Vector2 v) => activeByRect.ActiveObjectByInRect());
        rankText.text = rank.ToString();
        achieveTitle.SetLangKey(title);

        detailObj.SetActive(false);
        maxRankText.SetActive(true);
        maxRankRecordObj.SetActive(true);
        maxRankRecordText.SetLangKey(des, desParams);
    }


    /// <summary>
    /// Touches only the description, and no Initial variant touches it, so it can be called before
    /// or after them.
    /// </summary>
    public void SetDes(string des, params string[] desParams)
    {
        achieveDes.SetLangKey(des, desParams);
    }

    public void Initial(ScrollRect scrollRect, int rank, string title, int nowProgress, int targetProgress, int rewardCoin, int rewardToken)
    {
        activeByRect.maskRect = scrollRect.transform as RectTransform;
        scrollRect.onValueChanged.AddListener((Vector2 v) => activeByRect.ActiveObjectByInRect());
        rankText.text = rank.ToString();
        achieveTitle.SetLangKey(title);
        // Rank 0 swaps in the level-0 icon; other ranks leave both icons as they are.
        if (rank == 0)
        {
            rankIcon.gameObject.SetActive(false);
            rankIconLv0.gameObject.SetActive(true);
        }

        detailObj.SetActive(true);
        maxRankText.SetActive(false);
        maxRankRecordObj.SetActive(false);

        // A target of 0 leaves the slider untouched, so there is no division by zero; 3 and 10 set
        // 0.3. The label always shows the raw counts, such as "3/10".
        if (targetProgress > 0)
        {
            progressBar.value = (float)nowProgress / targetProgress;
        }
        progressText.text = string.Format("{0:D}/{1:D}", nowProgress, targetProgress);
        normalRewardObj.SetActive(true);
        specialRewardObj.SetActive(false);


        coinText.text = rewardCoin.ToString();

        // A token reward of 0 or less hides the token display; a positive one only sets its text
        // and leaves the object's active state as it is.
        if (rewardToken <= 0)
        {
            tokenObj.SetActive(false);
        }
        else
        {
            tokenText.text = rewardToken.ToString();
        }
    }

    /// <summary>
    /// Same as the numeric-reward Initial, but it shows the special reward panel, whose text is a
    /// language key plus format parameters instead of coin and token counts.
    /// </summary>
    public void Initial(ScrollRect scrollRect, int rank, string title, int nowProgress, int maxProgress, string specialReward, params string[] spParams)
    {
        activeByRect.maskRect = scrollRect.transform as RectTransform;
        scrollRect.onValueChanged.AddListener((Vector2 v) => activeByRect.ActiveObjectByInRect());
        rankText.text = rank.ToString();
        achieveTitle.SetLangKey(title);
        if (rank == 0)
        {
            rankIcon.gameObject.SetActive(false);
            rankIconLv0.gameObject.SetActive(true);
        }

        detailObj.SetActive(true);
        maxRankText.SetActive(false);
        maxRankRecordObj.SetActive(false);

        if (maxProgress > 0)
        {
            progressBar.value = (float)nowProgress / maxProgress;
        }
        progressText.text = string.Format("{0:D}/{1:D}", nowProgress, maxProgress);
        normalRewardObj.SetActive(false);
        specialRewardObj.SetActive(true);
        specialRewardText.SetLangKey(specialReward, spParams);
    }



}
