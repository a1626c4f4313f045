/*
 * A serializable UnityEvent that passes one MonoBehaviour to its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class MonoUnityEvent : UnityEvent<MonoBehaviour> {
}
