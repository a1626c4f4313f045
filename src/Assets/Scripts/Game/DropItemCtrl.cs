using UnityEngine;

// A dropped item on the field: thrown by its ParabolaBehaviour, caught by GrabBehaviour, gone after stayTime on the ground.
public class DropItemCtrl : MonoBehaviour {
	[ReadOnly]
	[SerializeField]
	DropItemConfig cfg;
	DropMgr dropMgr;
	float stayTime;
	float endTime = float.MaxValue;
	bool caught;

	public void Initial(DropMgr _dropMgr, DropItemConfig _cfg, float _stayTime) {
		dropMgr = _dropMgr;
		cfg = _cfg;
		stayTime = _stayTime;
		endTime = float.MaxValue;
		caught = false;
	}

	public void OnLanded() {
		endTime = Time.time + stayTime;
	}

	public void Catch() {
		if (caught) {
			return;
		}
		caught = true;
		dropMgr.GiveReward(cfg, transform.position);
		Destroy(gameObject);
	}

	void Update() {
		if (!caught && Time.time > endTime) {
			caught = true;
			Destroy(gameObject);
		}
	}
}
