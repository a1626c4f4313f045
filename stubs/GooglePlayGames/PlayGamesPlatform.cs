// Stand-in for Google Play Games for Unity (GooglePlayGames): a sign-in that answers not signed in; reports answer false.
using System;
using UnityEngine;

namespace GooglePlayGames.BasicApi {
	public struct PlayGamesClientConfiguration {
		public class Builder {
			public PlayGamesClientConfiguration Build() {
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames {
	public class PlayGamesLocalUser {
		public void Authenticate(Action<bool> callback) {
			Debug.Log("[PlayGames] sign-in: not signed in");
			callback(false);
		}
	}

	public class PlayGamesPlatform {
		static readonly PlayGamesPlatform instance = new PlayGamesPlatform();
		public static PlayGamesPlatform Instance { get { return instance; } }

		public static bool DebugLogEnabled { get; set; }

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		public PlayGamesLocalUser localUser { get { return user; } }

		/// <summary>
		/// Ignores the configuration here, while the real call sets up the platform with it.
		/// </summary>
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) {
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			Debug.Log("[PlayGames] report score " + board + " " + score + ": not signed in");
			callback(false);
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback) {
			Debug.Log("[PlayGames] report progress " + achievementId + " " + progress.ToString(System.Globalization.CultureInfo.InvariantCulture) + ": not signed in");
			callback(false);
		}

		/// <summary>
		/// Only logs; no leaderboard screen opens as it does in Play Games.
		/// </summary>
		public void ShowLeaderboardUI() {
			Debug.Log("[PlayGames] show leaderboards");
		}

		public void ShowLeaderboardUI(string leaderboardId) {
			Debug.Log("[PlayGames] show leaderboard " + leaderboardId);
		}

		public void ShowAchievementsUI() {
			Debug.Log("[PlayGames] show achievements");
		}
	}
}
