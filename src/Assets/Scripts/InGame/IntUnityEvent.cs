/*
 * A concrete serializable UnityEvent carrying one int to each listener.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class IntUnityEvent : UnityEvent<int>
{
}
