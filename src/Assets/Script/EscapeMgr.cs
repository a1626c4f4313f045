using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The back key: closes the last focused page (EscapeBehaviour). StackCount 0 lets the page's owner handle the key.
public class EscapeMgr : MonoSingleton<EscapeMgr> {
	List<EscapeBehaviour> stack = new List<EscapeBehaviour>();
	bool acceptEscape = true;
	float ignoreUntil = -1f;

	public int StackCount {
		get {
			stack.RemoveAll(b => b == null);
			return stack.Count;
		}
	}

	// false while ignoring: also after a page was closed by the key in this frame, so that the key does nothing else.
	public bool AcceptEscape {
		get {
			return acceptEscape && Time.unscaledTime > ignoreUntil;
		}
		set {
			acceptEscape = value;
		}
	}

	// Not an iterator, so that the ignoring starts at the call, before the caller's StartCoroutine steps it.
	public IEnumerator IgnoreEscape(float sec = 0f) {
		ignoreUntil = Mathf.Max(ignoreUntil, Time.unscaledTime + sec);
		return Done();
	}

	IEnumerator Done() {
		yield break;
	}

	public void Push(EscapeBehaviour beh) {
		stack.Remove(beh);
		stack.Add(beh);
	}

	public void Pop(EscapeBehaviour beh) {
		stack.Remove(beh);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && AcceptEscape && StackCount > 0) {
			EscapeBehaviour top = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			ignoreUntil = Time.unscaledTime;
			top.OnEscape();
		}
	}
}
