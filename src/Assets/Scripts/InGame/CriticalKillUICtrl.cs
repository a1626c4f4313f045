/*
 * Plays a critical-kill popup at a world position. After the delay the message appears; after
 * showMsgTime it is swapped for the rising score animation; ShowPlusScoreEnd then reports
 * completion.
 */
using UnityEngine;
using UnityEngine.UI;
public class CriticalKillUICtrl : MonoBehaviour
{
    [SerializeField] Text msgText; //暴击内容
    [SerializeField] Text plusScoreText; //加分数字
    [SerializeField] Animator plusScoreAnim;
    [SerializeField] float showMsgTime = 1f; //显示内容时间
    public IntUnityEvent onEndEvent = new IntUnityEvent();

    public void Show(Vector3 pos, int plusScore,float delay, string msg)
    {
        pos.z = 0;
        transform.position = pos;
        plusScoreText.text = "+" + plusScore;
        msgText.text = msg;
        // Each step of this chain is invoked by string name, so renaming those methods breaks the
        // sequence.
        Invoke("Show", delay);
    }

    void Show()
    {
        msgText.gameObject.SetActive(true); //显示 暴击提示信息
        Invoke("ShowPlusScore", showMsgTime);
    }

    void ShowPlusScore()
    {
        msgText.gameObject.SetActive(false); //这里将 msgText 隐藏
        plusScoreAnim.gameObject.SetActive(true);
        plusScoreAnim.SetTrigger("moveup");
    }

    public void ShowPlusScoreEnd()
    {
        plusScoreAnim.gameObject.SetActive(false);
        // Sends this object's instance ID so a listener can tell which popup finished.
        onEndEvent.Invoke(gameObject.GetInstanceID());
    }

}
