/*
 * Drives the game from text commands. Boot resets the engine loop, applies the test-build flag,
 * registers an AdMgr prefab and the two scene builders, then loads the front page. Command splits
 * a line into words and hands them to Run, which checks them against the Usage table before
 * simulating clicks, touches, holds, drags, keys, waits and pause events, or printing the visible
 * UI. Both Boot and Command go through Capture, so everything printed during the call comes back
 * as one string. Quit is the flag the caller polls to stop reading input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TouchScript;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host {
	public static bool Quit;
	/// <summary>
	/// Run checks arguments by position against these patterns: "NAME" accepts any word, "Escape"
	/// must be a KeyCode name (any case), and every other placeholder must parse as an
	/// invariant-culture float. Extra trailing words are accepted. The values also serve as the
	/// command list shown for an unknown command.
	/// </summary>
	static readonly Dictionary<string, string> Usage = new Dictionary<string, string> {
		{ "click", "click NAME" }, { "tap", "tap X Y" }, { "hold", "hold X Y SECONDS" }, { "drag", "drag NAME X Y" },
		{ "key", "key Escape" }, { "wait", "wait SECONDS" }, { "pause", "pause" }, { "resume", "resume" }, { "screen", "screen" }, { "quit", "quit" }
	};

	public static string Boot(bool testBuild) {
		EngineLoop.Reset();
		Quit = false;
		ScriptableSingleton<IdentificationSetting>.Instance.IsTest = testBuild;
		ScriptableSingleton<GlobalSetting>.Instance.FrontPageBGM = "bgm_front";
		var ad = EngineLoop.MakePrefab(new GameObject("AdMgr"));
		ad.AddComponent<AdMgr>();
		Resources.RegisterPrefab("Prefabs/AdMgr", ad);
		SceneManager.RegisterScene("frontpage", FrontPageScene.Build);
		SceneManager.RegisterScene("game", GameScene.Build);
		// The scene load and the first run happen inside Capture, so their output becomes Boot's
		// return value.
		return Capture(() => {
			SceneManager.LoadScene("frontpage");
			EngineLoop.Run(0.5f);
		});
	}

	public static string Command(string line) {
		// A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs of
		// spaces. A blank line therefore returns "" without running anything.
		var a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		return a.Length == 0 ? "" : Capture(() => Run(a));
	}

	static string Capture(Action act) {
		var sb = new StringBuilder();
		var old = EngineLoop.Output;
		// The wrapper still forwards to the previous delegate, so output reaches its old target
		// while also being recorded. The finally block restores that delegate even after an
		// exception, so the buffer does not keep growing afterwards.
		EngineLoop.Output = s => { sb.AppendLine(s); old(s); };
		try {
			act();
		} catch (Exception e) {
			// An exception is printed instead of rethrown, so it ends up in the returned text.
			Print("E: " + e);
		} finally {
			EngineLoop.Output = old;
		}
		return sb.ToString();
	}

	static void Print(string s) {
		EngineLoop.Output(s);
	}

	static float F(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void Run(string[] a) {
		string usage;
		if (!Usage.TryGetValue(a[0], out usage)) {
			Print("unknown command: " + a[0] + " (commands: " + string.Join(", ", Usage.Values) + ")");
			return;
		}
		var words = usage.Split(' ');
		// Example: "hold 100 200" gives 3 words against the 4 in "hold X Y SECONDS", so ok is
		// false and the usage line is printed.
		bool ok = a.Length >= words.Length;
		// Index 0 is the command word itself, so the check starts at 1 and stops at the first bad
		// word.
		for (int i = 1; ok && i < words.Length; i++)
			ok = words[i] == "NAME" || (words[i] == "Escape" ? Enum.TryParse(a[i], true, out KeyCode _) : float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out _));
		if (!ok) {
			Print("usage: " + usage);
			return;
		}
		switch (a[0]) {
		case "click":
			var go = Find(a[1]);
			if (go != null) {
				EventSystem.Click(go);
				EngineLoop.Run(0.1f);
			}
			break;
		case "tap":
			// Zero seconds makes Touch run a single frame while the touch is down.
			Touch(new Vector2(F(a[1]), F(a[2])), 0f);
			break;
		case "hold":
			Hold(new Vector2(F(a[1]), F(a[2])), F(a[3]));
			break;
		case "drag":
			Drag(a[1], new Vector2(F(a[2]), F(a[3])));
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
			EngineLoop.Frame();
			break;
		case "wait":
			EngineLoop.Run(F(a[1]));
			break;
		case "pause":
		case "resume":
			EngineLoop.SendApplicationPause(a[0] == "pause");
			EngineLoop.Frame();
			break;
		case "screen":
			Print("[" + SceneManager.GetActiveScene().name + "]");
			// Only parentless objects that are active in the hierarchy are kept, so each visible
			// tree is printed once, starting from its root.
			foreach (GameObject root in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
				if (root.transform.parent == null && root.activeInHierarchy)
					Show(root.transform);
			break;
		case "quit":
			Quit = true;
			break;
		}
	}

	static GameObject Find(string name) {
		var go = GameObject.Find(name);
		if (go == null)
			Print("no active object " + name);
		return go;
	}

	/// <summary>
	/// The touch is ended in finally so it is released even if the loop throws. The extra frame
	/// afterwards lets the release be processed.
	/// </summary>
	static void Touch(Vector2 p, float seconds) {
		var t = TouchManager.BeginTouch(p);
		try {
			if (seconds > 0)
				EngineLoop.Run(seconds);
			else
				EngineLoop.Frame();
		} finally {
			TouchManager.EndTouch(t);
		}
		EngineLoop.Frame();
	}

	static void Hold(Vector2 p, float seconds) {
		var corners = new Vector3[4];
		// Uses the first active EventTrigger whose world rectangle (corner 0 bottom-left, corner 2
		// top-right, edges included) contains p. If none matches, a plain touch is held for the
		// same time.
		foreach (EventTrigger e in Resources.FindObjectsOfTypeAll(typeof(EventTrigger))) {
			var rt = e.transform as RectTransform;
			if (rt == null || !e.gameObject.activeInHierarchy)
				continue;
			rt.GetWorldCorners(corners);
			if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y) {
				EventSystem.PointerDown(e.gameObject);
				EngineLoop.Run(seconds);
				EventSystem.PointerUp(e.gameObject);
				EngineLoop.Frame();
				return;
			}
		}
		Touch(p, seconds);
	}

	static void Drag(string name, Vector2 to) {
		var go = Find(name);
		if (go == null)
			return;
		Vector3 s = Camera.main.WorldToScreenPoint(go.transform.position);
		var from = new Vector2(s.x, s.y);
		var t = TouchManager.BeginTouch(from);
		try {
			EngineLoop.Frame();
			// Five moves, each i/5 of the way. From (0,0) to (100,50) the touch passes (20,10),
			// (40,20), and so on, and ends exactly on the target.
			for (int i = 1; i <= 5; i++) {
				TouchManager.MoveTouch(t, Vector2.Lerp(from, to, i / 5f));
				EngineLoop.Frame();
			}
		} finally {
			TouchManager.EndTouch(t);
		}
		EngineLoop.Frame();
	}

	/// <summary>
	/// Skips inactive objects together with their whole subtree. Each object prints at most one
	/// line, in this priority: toggle state, slider value, trimmed text (line breaks shown as " /
	/// "), then the screen position of a non-UI sprite with a 2D collider, which can be fed back to
	/// tap or hold.
	/// </summary>
	static void Show(Transform t) {
		if (!t.gameObject.activeSelf)
			return;
		var toggle = t.GetComponent<Toggle>();
		var slider = t.GetComponent<Slider>();
		var text = t.GetComponent<Text>();
		if (toggle != null)
			Print(t.name + ": " + (toggle.isOn ? "on" : "off"));
		else if (slider != null)
			Print(t.name + ": " + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
		else if (text != null && text.text.Trim().Length > 0)
			Print(t.name + ": " + text.text.Trim().Replace("\r", "").Replace("\n", " / "));
		else if (t.GetComponent<Collider2D>() != null && t.GetComponent<SpriteRenderer>() != null && !(t is RectTransform)) {
			Vector3 p = Camera.main.WorldToScreenPoint(t.position);
			Print(t.name + " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y));
		}
		for (int i = 0; i < t.childCount; i++)
			Show(t.GetChild(i));
	}
}
