// Stand-in for Unity's UnityEngine.Renderer and SpriteRenderer: they keep their values, nothing is drawn.
namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled = true;
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}
}
