// Stand-in for Unity's UnityEngine.Screen: a portrait phone screen of 720x1280 pixels.
namespace UnityEngine {
	public static class Screen {
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}
}
