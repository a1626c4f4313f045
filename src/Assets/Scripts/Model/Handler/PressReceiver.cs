/*
 * Exposes a press event that PressBehaviour raises through PressInvoke with the sender and the
 * touch's screen point.
 */
using UnityEngine;

public class PressReceiver : MonoBehaviour
{
    public delegate void PressEvent(object sender, Vector2 screenPoint);

    private PressEvent onPressEvent;

    public event PressEvent OnPress
    {
        add
        {
            onPressEvent += value;
        }
        remove
        {
            onPressEvent -= value;
        }
    }

    public void PressInvoke(object sender, Vector2 screenPoint)
    {
        // With no subscribers the press is silently ignored.
        if (onPressEvent != null)
        {
            onPressEvent(sender, screenPoint);
        }
    }
}
