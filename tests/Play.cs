using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static: tests run one at a time, each in a fresh data folder.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable {
	/// <summary>
	/// Each test object gets its own data folder, so no save carries over from one test to the
	/// next.
	/// </summary>
	protected readonly string dir = Path.Combine(Path.GetTempPath(), "gatetest-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Taken once, before any test points Resources elsewhere, so every test can return to the
	/// shipped files.
	/// </summary>
	static readonly string shipped = Resources.RootPath;

	protected Play() {
		EngineLoop.Reset();
		Resources.RootPath = shipped;
		Application.SetDataPath(dir);
		// Restart leaves PlayerPrefs alone, so settings written here survive a restart within the
		// same test.
		PlayerPrefs.DeleteAll();
	}

	public void Dispose() {
		EngineLoop.Reset();
		Resources.RootPath = shipped;
		// A folder that is still held open is left behind rather than failing the test.
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}

	protected static string Boot(bool testBuild = false) {
		return Host.Boot(testBuild);
	}

	protected static string Do(params string[] lines) {
		return string.Concat(lines.Select(Host.Command));
	}

	// Ends the program and starts it again on the same data folder, as a player would.
	protected string Restart(bool testBuild = false) {
		EngineLoop.Reset();
		Application.SetDataPath(dir);
		return Boot(testBuild);
	}

	// A copy of the shipped Resources with some files replaced.
	protected void WithResource(string file, string text) {
		var root = Path.Combine(dir, "res");
		if (Resources.RootPath != root) {
			foreach (var f in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories)) {
				var to = Path.Combine(root, Path.GetRelativePath(shipped, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			Resources.RootPath = root;
		}
		// Files of that name with any extension are removed, so the new .csv is the only one
		// found.
		foreach (var old in Directory.GetFiles(Path.Combine(root, Path.GetDirectoryName(file)), Path.GetFileName(file) + ".*"))
			File.Delete(old);
		File.WriteAllText(Path.Combine(root, file + ".csv"), text);
	}

	protected static GameData Data { get { return GameData.Instance; } }

	protected static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

	// Front page to the game scene with stage 1 (its story first), then past the rule pages.
	protected static void PlayStage(string stage = "stage01") {
		// The 12-second wait lets the story pages before stage 1 run out before the rule pages are
		// closed.
		Do("click " + stage, "click playButton", "wait 12", "click ruleNext", "click ruleClose", "wait 1");
		Assert.Equal("game", Scene);
	}

	protected static MonsterCtrl[] Monsters() {
		return UnityEngine.Object.FindObjectsOfType<MonsterCtrl>().Where(m => m.NowHP > 0).ToArray();
	}

	protected static string Screen(Vector3 world) {
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
	}

	protected static string At(Component c, float dy = 0) {
		return Screen(c.transform.position + new Vector3(0, dy, 0));
	}

	// The value that `screen` prints for an object ("name: value"), or null if it is not on the screen.
	protected static string Val(string screen, string name) {
		// Matching on "name: " keeps "coins" from also matching lines such as "coins_1: 500".
		var line = screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + ": "));
		return line == null ? null : line.Substring(name.Length + 2).Trim();
	}

	// Taps whatever monster is lowest, as fast as the pistol fires, until the condition holds.
	protected static bool ShootUntil(Func<bool> done, float seconds) {
		for (float t = 0; t < seconds && !done(); t += 0.2f) {
			var m = Monsters().OrderBy(x => x.transform.position.y).FirstOrDefault();
			Do(m != null ? "tap " + At(m) : "wait 0.05", "wait 0.15");
		}
		return done();
	}
}
