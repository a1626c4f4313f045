using UnityEngine;
using UnityEngine.Events;

// A page that the back key closes once it is focused: onEscape runs, then the page is hidden if closeOnEscape.
public class EscapeBehaviour : MonoBehaviour {
	public UnityEvent onEscape = new UnityEvent();
	public bool closeOnEscape = true;

	EscapeMgr escMgr;

	public void Focus() {
		escMgr = MonoSingleton<EscapeMgr>.Instance;
		escMgr.Push(this);
	}

	public void Leave() {
		if (escMgr != null) {
			escMgr.Pop(this);
		}
	}

	public void OnEscape() {
		Leave();
		onEscape.Invoke();
		if (closeOnEscape) {
			gameObject.SetActive(false);
		}
	}

	void OnDisable() {
		Leave();
	}
}
