/*
 * Pops up a "+value" label at a position and plays its rise animation; SignalEnd then destroys the
 * whole object.
 */
using UnityEngine;
using UnityEngine.UI;

public class GotSignalCtrl : MonoBehaviour
{
    public Text signalText;
    public Animator signalAnim;

    public void Init(Vector3 initPos, int val)
    {
        transform.position = initPos;
        signalText.text = "+" + val.ToString();
        signalAnim.SetTrigger("moveup");
    }

    public void SignalEnd()
    {
        Destroy(gameObject);
    }
}
