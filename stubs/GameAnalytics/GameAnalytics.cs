// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): each event is written to the log instead of being sent.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK {
	public static class GA_Progression {
		public enum GAProgressionStatus { GAProgressionStatusStart, GAProgressionStatusComplete, GAProgressionStatusFail }
	}

	public static class GameAnalytics {
		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01) {
			Send("progression", status + ":" + progression01);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02) {
			Send("progression", status + ":" + progression01 + ":" + progression02);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, int score) {
			Send("progression", status + ":" + progression01 + " score " + score);
		}

		public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, int score) {
			Send("progression", status + ":" + progression01 + ":" + progression02 + " score " + score);
		}

		public static void NewDesignEvent(string eventName) {
			Send("design", eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue) {
			Send("design", eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
		}

		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) {
			Send("business", currency + " " + amount + " " + itemType + ":" + itemId + " " + cartType);
		}

		/// <summary>
		/// Each event goes straight to the Unity log in the calling frame, while the real SDK
		/// queues events and sends them to its servers.
		/// </summary>
		static void Send(string kind, string text) {
			Debug.Log("[GameAnalytics] " + kind + " " + text);
		}
	}
}
