/*
 * Initial sets the owner, hit points, scale and start point, then plays the flying clip. Update
 * moves the shot straight down at speed until WallY, sets z from y, and raises onFlyEnd once. Hit
 * counts hp down while the shot flies; at zero it stops the owner's attack and plays the destroy
 * clip. The animation events call HitEnd and BehEnd. BehEnd clears the listeners and raises
 * onBehEnd once per Initial with the GameObject's instance id.
 */
using UnityEngine;
using UnityEngine.Events;

// A ranged monster's projectile: flies down to the wall, hits the gate, can be shot down.
public class BulletFlyBeh : MonoBehaviour {
	public UnityEvent onFlyEnd = new UnityEvent();
	public UnityEvent onHitEnd = new UnityEvent();
	public IntUnityEvent onBehEnd = new IntUnityEvent();

	public float speed = 3f;

	[SerializeField]
	Animator animator;

	[ReadOnly]
	[SerializeField]
	int hp;
	[ReadOnly]
	[SerializeField]
	bool flying;

	RemoteAttackBehaviour owner;
	InGameMgr inGameMgr;
	string anim;
	/// <summary>
	/// True until Initial, so a BehEnd before any Initial, or a second BehEnd, does nothing.
	/// </summary>
	bool ended = true;

	public void Initial(RemoteAttackBehaviour _owner, Vector3 scale, int _hp, Vector3 startWorldPos, string bulletAnim) {
		inGameMgr = MonoSingleton<InGameMgr>.Instance;
		if (animator == null) {
			animator = GetComponentInChildren<Animator>();
		}
		owner = _owner;
		hp = _hp;
		// Strips a trailing "_bullet" to get the base name for the destroy clip; "x_bullet" gives
		// "x" and later "x_destroy".
		anim = bulletAnim.EndsWith("_bullet") ? bulletAnim.Substring(0, bulletAnim.Length - "_bullet".Length) : bulletAnim;
		transform.localScale = scale;
		transform.position = startWorldPos;
		flying = true;
		ended = false;
		AnimPlay(bulletAnim);
	}

	public void AnimPlay(string name) {
		if (animator != null) {
			animator.Play(name);
		}
	}

	void Update() {
		if (!flying) {
			return;
		}
		Vector3 p = transform.position;
		p.y -= speed * Time.deltaTime;
		// Clamped so the shot never passes the wall; at 0.1 above WallY, speed 3 and a 0.05 s
		// frame would move 0.15, so it stops at WallY.
		if (p.y <= inGameMgr.WallY) {
			p.y = inGameMgr.WallY;
			flying = false;
		}
		p.z = inGameMgr.CalcZByY(p.y);
		transform.position = p;
		// Raised after the position is written, so listeners see the shot at the wall.
		if (!flying) {
			onFlyEnd.Invoke();
		}
	}

	// Shot by the player.
	public void Hit() {
		// A shot that has reached the wall or is already destroyed takes no more hits.
		if (!flying) {
			return;
		}
		hp--;
		if (hp <= 0) {
			flying = false;
			// The listeners are removed so a shot that has been shot down no longer calls the
			// wall-arrival or hit handlers.
			onFlyEnd.RemoveAllListeners();
			onHitEnd.RemoveAllListeners();
			if (owner != null) {
				owner.StopAttack();
			}
			AnimPlay(anim + "_destroy");
		}
	}

	// Animation event at the end of the "_hit" clip.
	public void HitEnd() {
		onHitEnd.Invoke();
	}

	// Animation event at the end of the "_destroy" clip.
	public void BehEnd() {
		if (ended) {
			return;
		}
		ended = true;
		flying = false;
		owner = null;
		// Clearing these lets a reused instance start clean at its next Initial; onBehEnd keeps
		// its listeners.
		onFlyEnd.RemoveAllListeners();
		onHitEnd.RemoveAllListeners();
		onBehEnd.Invoke(gameObject.GetInstanceID());
	}
}
