// Stand-in for Unity's UnityEngine.EventSystems.EventSystem; Click/PointerDown/PointerUp are the host's pointer.
namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		public static EventSystem current { get; set; }

		void OnEnable() {
			if (current == null)
				current = this;
		}

		void OnDisable() {
			if (current == this)
				current = null;
		}

		// A pointer press and release on go, as the input module sends them: down and up to the object (or nearest parent)
		// that handles the press, then click if that same object handles clicks. New objects get their Start first, as in Unity.
		public static void Click(GameObject go) {
			EngineLoop.StartPending();
			var data = new PointerEventData(current);
			var press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			if (press == null)
				press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			if (press == null)
				return;
			ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
			if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == press)
				ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
		}

		public static void PointerDown(GameObject go) {
			EngineLoop.StartPending();
			ExecuteEvents.ExecuteHierarchy(go, new PointerEventData(current), ExecuteEvents.pointerDownHandler);
		}

		public static void PointerUp(GameObject go) {
			EngineLoop.StartPending();
			ExecuteEvents.ExecuteHierarchy(go, new PointerEventData(current), ExecuteEvents.pointerUpHandler);
		}
	}
}
