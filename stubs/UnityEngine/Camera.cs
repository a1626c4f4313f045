// Stand-in for Unity's UnityEngine.Camera: an unrotated orthographic camera over Screen (100 pixels a unit at size 6.4 on 1280 pixels).
namespace UnityEngine {
	public class Camera : Behaviour {
		public float orthographicSize = 6.4f;
		public bool orthographic = true;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		// The first active camera tagged "MainCamera", else the first active camera.
		public static Camera main {
			get {
				Camera first = null;
				foreach (Camera c in EngineLoop.Find(typeof(Camera), false)) {
					if (!c.enabled)
						continue;
					if (c.gameObject.tag == "MainCamera")
						return c;
					first = first ?? c;
				}
				return first;
			}
		}

		float UnitsPerPixel => orthographicSize * 2f / Screen.height;

		// Screen (0,0) is bottom-left; z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * u, c.y + (position.y - Screen.height / 2f) * u, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3((position.x - c.x) / u + Screen.width / 2f, (position.y - c.y) / u + Screen.height / 2f, position.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
			return new Ray(p, new Vector3(0f, 0f, 1f));
		}
	}
}
