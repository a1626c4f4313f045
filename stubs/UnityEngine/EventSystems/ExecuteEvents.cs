// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents (sends an event to the handlers on an object).
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>
		/// In this stub an event data that is not a PointerEventData reaches the handler as null,
		/// while Unity checks the type and throws an ArgumentException.
		/// </summary>
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(d as PointerEventData);
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(d as PointerEventData);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);
		public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(d as PointerEventData);
		public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(d as PointerEventData);
		public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(d as PointerEventData);
		public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

		static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler {
			var list = new List<T>();
			if (go == null)
				return list;
			foreach (var c in go.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || (b.enabled && b.gameObject.activeInHierarchy)))
					list.Add(h);
			return list;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			var handlers = Handlers<T>(target);
			foreach (var h in handlers) {
				try {
					functor(h, eventData);
				} catch (System.Exception e) {
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler {
			return Handlers<T>(go).Count > 0;
		}

		// The object itself or its nearest parent that handles T.
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
			for (var t = root == null ? null : root.transform; t != null; t = t.parent)
				if (CanHandleEvent<T>(t.gameObject))
					return t.gameObject;
			return null;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
			var go = GetEventHandler<T>(root);
			if (go != null)
				Execute(go, eventData, callbackFunction);
			return go;
		}
	}
}
