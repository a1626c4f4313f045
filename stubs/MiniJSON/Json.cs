// Stand-in for MiniJSON (Calvin Rien's Json.Deserialize), parsing with System.Text.Json into MiniJSON's shapes.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true };

		// Objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, others as double; null when not JSON.
		public static object Deserialize(string json) {
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json, options)) {
					return Convert(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					Dictionary<string, object> obj = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Convert(p.Value);
					return obj;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
