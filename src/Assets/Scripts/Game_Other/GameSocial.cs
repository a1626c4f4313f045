/*
 * Static-facing wrapper around Google Play Games. Awake initializes the platform with a default
 * configuration. SetupPlayGameServices must load the JSON table first, since leaderboard and
 * achievement calls look up platform IDs by name in its "leaderboard" and "achievement" sections.
 * The result of login is kept in static isLogin, which gates the UI calls. On the first logged-in
 * check, stored scores and achievement levels are pushed once and GameData records that this
 * happened.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using MiniJSON;

public class GameSocial : MonoSingleton<GameSocial>
{
	public static bool isLogin = false;
	static Dictionary<string, object> socialData;

	void Awake()
	{
		InitialPlayGameServices();
		DontDestroyOnLoad(gameObject);
	}
	void InitialPlayGameServices()
	{
		// Activate the Google Play Games platform
		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = 
			new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
			.Build();
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
	}
	static string getLeaderboardKey(string name)
	{
		Dictionary<string, object> data = socialData["leaderboard"] as Dictionary<string, object>;
		// The dictionary indexer throws for a board name missing from the table.
		return data[name].ToString();
	}
	static string getAchievKey(string name)
	{
		Dictionary<string, object> data = socialData["achievement"] as Dictionary<string, object>;
		// An unknown achievement name yields an empty string, which callers treat as "skip".
		return data.ContainsKey(name)? data[name].ToString():string.Empty;
	}
	public static void SetupPlayGameServices(TextAsset textAsset)
	{
		socialData = Json.Deserialize(textAsset.ToString()) as Dictionary<string, object>;
	}
	public static void LoginGooglePlay(Action callback)
	{
		GooglePlayGames.PlayGamesPlatform.Instance.localUser.Authenticate((bool success) => 
		{
			// isLogin is set before the callback, so the callback sees the new state whether login
			// succeeded or failed.
			isLogin = success;
			callback();
		});
	}
	/// <summary>
	/// 回報記分板
	/// </summary>
	/// <param name="board">名稱</param>
	/// <param name="score">分數</param>
	public static void UpdateLeaderboard(string board, int score)
	{
		string key = getLeaderboardKey(board);
		// Scores are reported without checking isLogin, and the result is ignored.
		GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(score, key, (bool success) => 
		{
		});
	}
	public void ShowAllLeaderboard()
	{
		if (!isLogin) return;
		GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
	}
	public void ShowLeaderboard(string board)
	{
		if (!isLogin) return;
		string key = getLeaderboardKey(board);
		GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(key);
	}
	/// <summary>
	/// 解鎖成就
	/// </summary>
	/// <param name="achiev">成就</param>
	public static void UnlockAchiev(string achiev)
	{
		string key = getAchievKey(achiev);
		if(key != string.Empty)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(key, 0, (bool success) => 
			{
			});
		}
	}
	/// <summary>
	/// 更新成就
	/// </summary>
	/// <param name="achiev">成就</param>
	/// <param name="val">進度值</param>
	public static void UpdateAchiev(string achiev, float val)
	{
		string key = getAchievKey(achiev);
		if(key != string.Empty)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(key, val, (bool success) => 
			{
			});
		}
	}
	public void ShowAchievement()
	{
		if (!isLogin) return;
		GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
	}
	public void TrySocialLogin(Action callback)
	{
		// When not logged in, a login is attempted first. The first-time check then runs in its
		// callback whether or not the login succeeded.
		if (!isLogin)
		{
			LoginGooglePlay(()=> {
				CheckFirstTimeSocialLogin();
				callback();
			});
		}
		else
		{
			CheckFirstTimeSocialLogin();
			callback();
		}
	}
	public void CheckFirstTimeSocialLogin()
	{
		var gameData = MonoSingleton<GameData>.Instance;
		// If not logged in, nothing happens and the sync is tried again on a later call. Once
		// SocialLogin is saved, it never runs again for that data.
		if (isLogin && !gameData.SocialLogin)
		{
			//更新排行榜
			UpdateLeaderboard("Survival",gameData.GetStageHistory(PlayMode.Challenge,0).score);
			UpdateLeaderboard("KillingMachine",gameData.GetHistoryRecord(HistoryRecordType.MonsterKillCount));
			//更新成就
			var config = MonoSingleton<GlobalConfig>.Instance;
			AchievementType[] types = Enum.GetValues(typeof(AchievementType)) as AchievementType[];
			foreach(var t in types)
			{
				var cfg = config.GetAchieve(t);
				var level = gameData.GetAchieveLv(t);
				for(int i = 1; i <= level; i ++)
				{
					string key = string.Empty;
					// A multi-level type reports one name per reached level: the lower-case enum
					// name plus RomanNumber[i - 1]. For example, level 2 uses suffixes
					// RomanNumber[0] and RomanNumber[1]. A single-level type reports its bare name
					// once per level.
					if (cfg.LevelCfg.Count > 1)
						key = t.ToString().ToLower() + AchievementConfig.RomanNumber[i - 1];
					else
						key = t.ToString().ToLower();
					
					// Each reached level is reported with progress 100.
					UpdateAchiev(key, 100);
				}
			}

			gameData.SocialLogin = true;
			gameData.Save();
		}
	}
}
