/*
 * Added to a monster, Initial starts a coroutine that waits firstLaunch seconds, spawns the
 * optional fx under the monster, calls HurtByDebuff tick times one second apart, then removes this
 * component; a disable also removes it, and OnDestroy destroys the fx.
 */
using System.Collections;
using UnityEngine;

// Damage over time on a monster: after firstLaunch seconds, attackPerSec damage once a second, tick times.
public class DebuffBehaviour : MonoBehaviour {
	GameObject fx;

	public void Initial(Object fxPrefab, float firstLaunch, int tick, int attackPerSec) {
		MonsterCtrl monster = GetComponent<MonsterCtrl>();
		// A missing MonsterCtrl or a tick or damage of 0 removes the component at once.
		if (monster == null || tick <= 0 || attackPerSec <= 0) {
			Destroy(this);
			return;
		}
		StartCoroutine(UpdateBeh(monster, fxPrefab, firstLaunch, tick, attackPerSec));
	}

	IEnumerator UpdateBeh(MonsterCtrl monster, Object fxPrefab, float firstLaunch, int tick, int attackPerSec) {
		yield return new WaitForSeconds(firstLaunch);
		if (fxPrefab != null) {
			fx = Instantiate(fxPrefab, transform) as GameObject;
		}
		// For example, firstLaunch 0.5 and tick 3 hurt at 0.5, 1.5 and 2.5 s, stopping early if
		// the monster is deactivated.
		for (int i = 0; i < tick && gameObject.activeInHierarchy; i++) {
			monster.HurtByDebuff(attackPerSec);
			yield return new WaitForSeconds(1f);
		}
		Destroy(this);
	}

	void OnDisable() {
		Destroy(this);
	}

	void OnDestroy() {
		if (fx != null) {
			Destroy(fx);
		}
	}
}
