/*
 * Drop rolls each config against its prob and spawns an item under this object. The item's stay
 * timer starts when its ParabolaBehaviour raises onMoveEnd, or at once if it has none. A
 * TouchScript touch that begins on an item's collider during play becomes grabTouch, and Update
 * moves grabBeh to it each frame until that touch ends or is cancelled. Only one touch grabs at a
 * time. GiveReward runs when an item's Catch is called: it adds coins or tokens to GameData or
 * bullets to WeaponMgr, then plays the sound and spawns a "+N" signal.
 */
using System.Collections.Generic;
using TouchScript;
using UnityEngine;

// Throws dropped items on the field and lets the player pick them up by touching one (GrabBehaviour catches them).
public class DropMgr : MonoBehaviour {
	[SerializeField]
	GameObject itemPrefab;		// DropItemCtrl + ParabolaBehaviour + Collider2D on the grab's target layer
	[SerializeField]
	GameObject signalPrefab;	// GotSignalCtrl showing "+N"
	[SerializeField]
	GrabBehaviour grabBeh;
	[SerializeField]
	float grabRadius = 1f;
	[SerializeField]
	string catchSound;

	public List<DropItemConfig> dropItems = new List<DropItemConfig>();	// what a kill can drop
	public float dropV0 = 2f;
	public float dropFall = 0.5f;
	public float itemStayTime = 5f;

	public bool IsGrabItem { get; private set; }

	List<DropItemCtrl> items = new List<DropItemCtrl>();
	ITouchManager touchMgr;
	ITouch grabTouch;

	void Start() {
		// grabBeh is left not grabbing until OnTouchBegan turns it on.
		grabBeh.SetRadius(grabRadius);
		grabBeh.SetGrab(false);
	}

	void OnEnable() {
		touchMgr = TouchManager.Instance;
		// These handlers are added here and removed in OnDisable, so a disabled manager gets no
		// touches; a cancelled touch is treated like an ended one.
		touchMgr.TouchesBegan += OnTouchBegan;
		touchMgr.TouchesEnded += OnTouchEnded;
		touchMgr.TouchesCancelled += OnTouchEnded;
	}

	void OnDisable() {
		if (touchMgr != null) {
			touchMgr.TouchesBegan -= OnTouchBegan;
			touchMgr.TouchesEnded -= OnTouchEnded;
			touchMgr.TouchesCancelled -= OnTouchEnded;
		}
		// Releasing here keeps a grab from outliving a disable, since the end event of its touch
		// would no longer arrive.
		Release();
	}

	void Update() {
		if (grabTouch != null) {
			// TouchScript touch positions are in screen pixels, so they are turned into world
			// space each frame.
			grabBeh.MoveTo(Camera.main.ScreenToWorldPoint(grabTouch.Position));
		}
	}

	public void Drop(Vector3 pos) {
		// Uses the inspector list and lands items dropFall below the kill point; for example,
		// pos.y 3 with dropFall 0.5 gives groundY 2.5, and a null dir lets Drop pick a random
		// side.
		Drop(ref dropItems, pos, null, dropV0, pos.y - dropFall);
	}

	public void Drop(ref List<DropItemConfig> drops, Vector3 pos, Vector3? dir, float v0, float groundY) {
		foreach (DropItemConfig cfg in drops) {
			// The float Random.Range includes both ends, so prob 1 always drops and prob 0 drops
			// only on an exact 0 roll.
			if (Random.Range(0f, 1f) > cfg.prob) {
				continue;
			}
			GameObject go = Instantiate(itemPrefab, transform) as GameObject;
			// For example, "drop_coin" for a Coin config.
			go.name = "drop_" + cfg.type.ToString().ToLower();
			go.transform.position = pos;
			DropItemCtrl item = go.GetComponent<DropItemCtrl>();
			item.Initial(this, cfg, itemStayTime);
			// Destroyed items stay in this list until OnTouchBegan removes the nulls.
			items.Add(item);
			ParabolaBehaviour parabola = go.GetComponent<ParabolaBehaviour>();
			if (parabola != null) {
				float xd = Random.Range(0f, 1f) < 0.5f ? -1f : 1f;
				parabola.onMoveEnd.AddListener(item.OnLanded);
				// The speed varies by ±20%; a v0 of 2 gives 1.6 to 2.4.
				parabola.Initial(dir ?? new Vector3(xd * Random.Range(0.2f, 1f), xd), v0 * Random.Range(0.8f, 1.2f), groundY);
			} else {
				// With no parabola, the item counts as landed at once and disappears after
				// itemStayTime.
				item.OnLanded();
			}
		}
	}

	public void GiveReward(DropItemConfig cfg, Vector3 pos) {
		switch (cfg.type) {
			case DropItemType.Coin:
				MonoSingleton<GameData>.Instance.GameCoin += cfg.count;
				break;
			case DropItemType.Token:
				MonoSingleton<GameData>.Instance.GameToken += cfg.count;
				break;
			case DropItemType.Bullet:
				WeaponMgr weaponMgr = MonoSingleton<WeaponMgr>.Instance;
				// cfg.name must be a key of allWeapons; any other name only logs a warning, yet
				// the log, sound and signal below still run.
				if (weaponMgr.allWeapons.ContainsKey(cfg.name)) {
					weaponMgr.AddBullet(cfg.name, cfg.count);
				} else {
					Log.W("Drop bullet of no weapon: " + cfg.name);
				}
				break;
		}
		Log.L("Got " + cfg.type + " " + cfg.name + " +" + cfg.count);
		if (!string.IsNullOrEmpty(catchSound)) {
			MonoSingleton<InGameMgr>.Instance.PlaySound(catchSound);
		}
		if (signalPrefab != null) {
			GameObject go = Instantiate(signalPrefab, transform) as GameObject;
			go.GetComponent<GotSignalCtrl>().Init(pos, cfg.count);
		}
	}

	void OnTouchBegan(object sender, TouchEventArgs e) {
		InGameMgr inGameMgr = MonoSingleton<InGameMgr>.Instance;
		// Only one grab at a time, and only while in game and playing.
		if (grabTouch != null || !inGameMgr.InGame || !inGameMgr.IsPlay) {
			return;
		}
		// Removes items already destroyed by being caught or timing out before their colliders are
		// tested.
		items.RemoveAll(i => i == null);
		foreach (ITouch t in e.Touches) {
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(t.Position);
			foreach (DropItemCtrl item in items) {
				Collider2D col = item.GetComponent<Collider2D>();
				// The first touch and item that overlap win; the rest of this event's touches are
				// ignored.
				if (col != null && col.OverlapPoint(worldPos)) {
					grabTouch = t;
					IsGrabItem = true;
					grabBeh.SetGrab(true);
					grabBeh.MoveTo(worldPos);
					return;
				}
			}
		}
	}

	void OnTouchEnded(object sender, TouchEventArgs e) {
		// Only the touch that started the grab ends it; other touches ending leave it in place.
		if (grabTouch != null && e.Touches.Contains(grabTouch)) {
			Release();
		}
	}

	void Release() {
		grabTouch = null;
		IsGrabItem = false;
		// grabBeh can already be gone when OnDisable runs during teardown.
		if (grabBeh != null) {
			grabBeh.SetGrab(false);
		}
	}
}
