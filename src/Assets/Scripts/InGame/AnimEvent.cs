using System;
using UnityEngine;
using UnityEngine.Events;

// Raises onAnimEnd when an animation event at the end of a clip calls OnAnimEnd.
public class AnimEvent : MonoBehaviour {
	[Serializable]
	public class StringUnityEvent : UnityEvent<string> { }

	public StringUnityEvent onAnimEnd = new StringUnityEvent();

	public void OnAnimEnd(string anim) {
		onAnimEnd.Invoke(anim);
	}
}
