/*
 * Runs one monster enemy. It walks down to the wall line, hits the gate once it arrives, takes
 * damage from presses, debuffs and self-destruct, and can be knocked back. Initial caches the
 * managers, resets state through LoadCfg, and starts two coroutines. UpdateBeh is a tick of about
 * 22 ms that drives timers, gate attacks and movement until the monster dies. UpdateWeakPoint
 * opens and closes weak point windows. The Status bit flags are the shared state: AddStatus and
 * DelStatus change them, UpdateAnim picks one clip from them, and after death Dead runs once
 * StayDeadTime has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(PressReceiver))]
public class MonsterCtrl : MonoBehaviour {
	#region define
	/// <summary>
	/// Distinct powers of two, so several states can hold at once and HasStatus can test any
	/// combination with one mask.
	/// </summary>
	[System.Flags]
	public enum Status{
		None = 0,
		Dead = 1,
		Arrive = 2,
		Hurt = 4,
		Impact = 8,
		RemoteAttack = 16,
	}

	enum AnimType{
		None,
		Walk,
		Attack,
		Hurt,
		Impact,
		Dead,
	}
	#endregion
	#region data
	public string monsterName = "horse";
	[SerializeField]
	MonsterConfig cfg;
	[SerializeField]
	Transform dropPos;
	[SerializeField]
	Spurting bloodSpurting;

	[SerializeField]
	Slider hpUI;
	[SerializeField][ReadOnly]
	int nowHP;
	public int NowHP{
		get {return nowHP;}
		private set {nowHP = value;}
	}
	[SerializeField]
	float hpUIPosFactor = 0.5f;
	[SerializeField]
	float dropPosFactor = 0.33f;
	Status status;
	/// <summary>
	/// Sentinel for "no pending Hurt expiry"; Time.time never exceeds it, so the Hurt check in
	/// UpdateBeh cannot fire while it is set.
	/// </summary>
	const float nonStatus = float.MaxValue;
	float statusEndTime = nonStatus;
	/// <summary>
	/// End of the current knockback; ImpactBack only ever extends it, while ImpackToTarget
	/// overwrites it.
	/// </summary>
	float impactEndTs = 0;
	Vector3 impactTargetPos = Vector3.zero;
	float impactSpeed = -1;
	/// <summary>
	/// Earliest time of the next gate hit while arrived; float.MaxValue turns gate hits off once
	/// self-destruct takes over.
	/// </summary>
	float nextCloseAttackTime = 0;
	/// <summary>
	/// False until the Animator has put a sprite on the renderer; until then UpdateBeh only waits
	/// for the sprite.
	/// </summary>
	bool bodySizeInitial = false;
	/// <summary>
	/// Half the collider height in world units, the distance from the pivot down to the sprite
	/// bottom.
	/// </summary>
	float bottomDiff = 0;
	float posMinY = 0;
	float lastUpdateTs = 0f;
	[SerializeField][ReadOnly]
	float deltaTime = 0;
	[SerializeField][ReadOnly]
	int criticalDamage = 0;
	[ReadOnly][SerializeField]
	int criticalDamageBaseExclude = 0;
	[SerializeField][ReadOnly]
	float weakPointPhaseTs = -1;
	[ReadOnly][SerializeField]
	int lastWeakPointIndex = -1;
	[ReadOnly][SerializeField]
	bool inWeakPointPhase = false;
	[SerializeField]
	WeakPointRange weakPointRange;
	#endregion
	#region component
	[SerializeField]
	SpriteRenderer spriteRenderer;
	[SerializeField]
	Animator bodyAnim;

	[SerializeField]
	BoxCollider2D bodyCol;

	[SerializeField]
	SpriteSketchFlash sketchFlash;

	[SerializeField]
	ShakeBehaviour shakeBeh;

	[SerializeField][ReadOnly]
	RemoteAttackBehaviour remoteAttackBeh;

	AudioMgr audioMgr;
	InGameMgr inGameMgr;
	WeaponMgr weaponMgr;
	#endregion
	#region Unity callback
	Transform myTrans;
	#endregion

	void OnEnable(){
		GetComponent<PressReceiver>().OnPress += OnPress;
	}

	/// <summary>
	/// Hides the HP bar and weak point and drops the laser reference; LoadCfg takes a new one from
	/// the pool.
	/// </summary>
	void OnDisable(){
		hpUI.transform.parent.gameObject.SetActive(false);
		weakPointRange.SetInactive();
		remoteAttackBeh = null;
		GetComponent<PressReceiver>().OnPress -= OnPress;
	}

	/// <summary>
	/// Starts coroutines, which Unity allows only on an active object; myTrans and inGameMgr must
	/// be set before LoadCfg uses them.
	/// </summary>
	public void Initial(){
		audioMgr = MonoSingleton<AudioMgr>.Instance;
		inGameMgr = MonoSingleton<InGameMgr>.Instance;
		weaponMgr = MonoSingleton<WeaponMgr>.Instance;
		myTrans = transform;
		LoadCfg(MonoSingleton<GlobalConfig>.Instance.GetMonster(monsterName));
		// deltaTime is zero after LoadCfg, so y does not change; this mainly sets z from y.
		myTrans.position = new Vector3(myTrans.position.x,myTrans.position.y - cfg.Speed * deltaTime,CalcZByPos());
		UpdateAnim();
		lastUpdateTs = Time.time;
		StartCoroutine(UpdateBeh());
		StartCoroutine(UpdateWeakPoint());
	}

	/// <summary>
	/// Resets every per-life field so a pooled monster starts fresh.
	/// </summary>
	public void LoadCfg(MonsterConfig _cfg){
		cfg = _cfg;
		myTrans.localScale = new Vector3(_cfg.Scale,_cfg.Scale,1);
		nowHP = _cfg.HP;
		status = Status.None;
		statusEndTime = nonStatus;
		impactTargetPos = Vector3.zero;
		impactSpeed = -1;
		nextCloseAttackTime = 0;
		bodySizeInitial = false;
		bottomDiff = 0;
		posMinY = 0;
		spriteRenderer.sprite = null;
		lastUpdateTs = Time.time;
		deltaTime = 0;
		criticalDamage = 0;
		criticalDamageBaseExclude = 0;
		inWeakPointPhase = false;
		lastWeakPointIndex = -1;

		// With weak points, the first window is due StartWeak seconds from now and an index is
		// picked ahead of time.
		if(cfg.WeakPoints.Count > 0){
			weakPointPhaseTs = Time.time + cfg.StartWeak;
			lastWeakPointIndex = GetNextWeakPoint(cfg.WeakPoints.Count,lastWeakPointIndex);
		}
		bodyAnim.runtimeAnimatorController = inGameMgr.GetMonsterAniCtrl(cfg.Name);
		// The pooled laser's active-state event toggles RemoteAttack, which stops walking.
		if(_cfg.RemoteAttackDamage > 0 && inGameMgr != null){
			remoteAttackBeh = inGameMgr.GetLaserFromPool();
			Common.ChangGOParent(remoteAttackBeh.gameObject,this.gameObject);
			remoteAttackBeh.Initial(this,inGameMgr.WallY,cfg.RemoteBulletHP,cfg.RemoteAttackDamage,cfg.RemoteAttackDMin,cfg.RemoteAttackDMax,
			                        cfg.RemoteAttackFMin,cfg.RemoteAttackFMax,cfg.RemoteAttackProb,cfg.RemoteAttackAnim,
			                        cfg.RemoteAttackStartSound,cfg.RemoteAttackFlyStartSound,cfg.RemoteAttackHitSound);
			remoteAttackBeh.onAttackActiveChanged.AddListener(OnAttackActiveChanged);
		}else{
			remoteAttackBeh = null;
		}
		statusEndTime = nonStatus;
	}

	IEnumerator UpdateBeh(){
		while(!HasStatus(Status.Dead)){
			deltaTime = Time.time - lastUpdateTs;
			// Sizing waits for a sprite. Example: a sprite 2 high at scale 1.5 gives bottomDiff
			// 2/2*1.5 = 1.5, so posMinY = WallY + 1.5.
			if(!bodySizeInitial){
				if(spriteRenderer.sprite != null){
					var size = spriteRenderer.sprite.bounds.size;
					bodyCol.size = size;
					// With height 2 and factors 0.5 and 0.33, the HP bar sits at local y 0.5 and
					// the drop point at 0.33.
					hpUI.transform.parent.localPosition = new Vector3(0,size.y * 0.5f * hpUIPosFactor);
					dropPos.transform.localPosition = new Vector3(0,size.y * 0.5f * dropPosFactor);
					bottomDiff = bodyCol.size.y / 2 * bodyCol.transform.lossyScale.y;
					if(remoteAttackBeh != null){
						remoteAttackBeh.SetBottomDiffY(bottomDiff);
					}
					posMinY = inGameMgr.WallY + bottomDiff;
					bodySizeInitial = true;
				}
			}
			else if(inGameMgr.InGame){
				if(HasStatus(Status.Hurt)){
					// Each hit refreshes statusEndTime, so steady hits keep Hurt on.
					if(Time.time > statusEndTime){
						statusEndTime = nonStatus;
						DelStatus(Status.Hurt);
					}
				}
				if(HasStatus(Status.Impact)){
					if(Time.time > impactEndTs){
						DelStatus(Status.Impact);
					}else{
						UpdateImpact();
					}
				}
				if(HasStatus(Status.Arrive)){
					// nextCloseAttackTime starts at 0, so the first gate hit comes at once on
					// arrival, then one every AttackPeriod.
					if(Time.time > nextCloseAttackTime){
						audioMgr.Play(cfg.AttackSound);
						shakeBeh.Shake();
						inGameMgr.HurtGate(cfg.Attack);
						nextCloseAttackTime = Time.time + cfg.AttackPeriod;
					}
				}
				// Walking pauses while arrived, knocked back or firing remotely.
				if(!HasStatus(Status.Arrive | Status.Impact | Status.RemoteAttack)){
					MoveOn();
				}
			}
			lastUpdateTs = Time.time;

			yield return new WaitForSeconds(0.022f);
		}
		// The death animation plays during StayDeadTime before Dead cleans up.
		Invoke("Dead",cfg.StayDeadTime);
	}

	/// <summary>
	/// Toggles a shown or hidden window whenever weakPointPhaseTs has passed, checking every 0.2 s,
	/// so a switch can lag by up to that much.
	/// </summary>
	IEnumerator UpdateWeakPoint(){
		yield return new WaitForSeconds(cfg.StartWeak);
		while(lastWeakPointIndex >= 0){
			if(Time.time >= weakPointPhaseTs){
				// Closing a shown window: it stays hidden for a random time between the interval
				// bounds.
				if(inWeakPointPhase){
					weakPointPhaseTs = Time.time + UnityEngine.Random.Range(cfg.WeakPointIntervalMin,cfg.WeakPointIntervalMax);
					weakPointRange.SetInactive();
					inWeakPointPhase = false;
				}else{
					lastWeakPointIndex = GetNextWeakPoint(cfg.WeakPoints.Count,lastWeakPointIndex);
					var wp = cfg.WeakPoints[lastWeakPointIndex];
					float livetime = float.MaxValue;
					bool forever = true;
					// One weak point with both interval bounds at zero is shown forever: livetime
					// stays MaxValue and the loop ends with it active.
					if(cfg.WeakPoints.Count > 1 || cfg.WeakPointIntervalMin > 0 || cfg.WeakPointIntervalMax > 0){
						livetime = UnityEngine.Random.Range(wp.minTime,wp.maxTime);
						forever = false;
					}
					weakPointPhaseTs = Time.time + livetime;
					weakPointRange.SetActive(wp.relatedPos,wp.radius,livetime,cfg.ShowWeakUI);
					inWeakPointPhase = true;
					if(forever){
						break;
					}
				}
			}
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Picks evenly among indexes other than nowindex, so with several points the same one never
	/// comes twice in a row. Example: count 3, nowindex 1 picks from {0, 2}. One point gives 0 and
	/// none gives -1.
	/// </summary>
	int GetNextWeakPoint(int count,int nowindex){
		if(count > 1){
			List<int> indexes = new List<int>();
			for(int i=0;i<count;i++){
				if(i != nowindex){
					indexes.Add(i);
				}
			}
			return indexes[UnityEngine.Random.Range(0,indexes.Count)];
		}else if(count == 1){
			return 0;
		}
		return -1;
	}

	/// <summary>
	/// Runs after the death delay. It ends the laser, detaches the critical effects from
	/// ShowCritical so they outlive this object, removes the added behaviours, and hands the
	/// monster back by instance id.
	/// </summary>
	public void Dead(){
		if(cfg.RemoteAttackDamage > 0){
			remoteAttackBeh.onAttackActiveChanged.RemoveListener(OnAttackActiveChanged);
			remoteAttackBeh.BehEnd();
		}
		// Collected first because reparenting while enumerating myTrans would change the children
		// being iterated.
		List<GameObject> removeGos = new List<GameObject>();
		foreach(Transform t in myTrans){
			if(t.name.StartsWith("critical")){
				removeGos.Add(t.gameObject);
			}
		}
		foreach(var t in removeGos){
			Common.ChangGOParent(t,null, false);
		}
		this.DestroyComponent<DebuffBehaviour>();
		this.DestroyComponent<SelfDestructBehaviour>();
		inGameMgr.DiscardMonster(this.gameObject.GetInstanceID());
	}

	void DestroyComponent<T>() where T:MonoBehaviour{
		var comp = this.gameObject.GetComponent<T>();
		if(comp != null){
			Destroy(comp);
		}
	}

	void OnPress(object sender, Vector2 screenPos){
		Vector3 targetPos = Camera.main.ScreenToWorldPoint(screenPos);
		bool hitWeakpoint = IsHitWeakPoint(targetPos);
		// Shot gives base damage, which is scaled by the weak or non-weak ratio and rounded.
		// Example: 10 * 1.5 = 15; a result of 0 counts as no hit.
		int damage = Mathf.RoundToInt(weaponMgr.Shot(targetPos) * GetHurtDamageRatio(hitWeakpoint));
		if(damage > 0){
			if(hitWeakpoint){
				++ weaponMgr.hitWithCritical;
				criticalDamage += damage;
				ShowCritical(targetPos);
			}else{
				++ weaponMgr.hitWithNoCritical;
			}
			Hurt(damage,weaponMgr.EquipWeapon);
		}
	}

	public bool IsHitWeakPoint(Vector3 hitpos,float additionalRange = 0){
		// Always false outside a shown window; additionalRange widens the check.
		return inWeakPointPhase && weakPointRange.CheckInRange(hitpos,additionalRange);
	}

	public Vector2 CalcRelatedBoundPos(Vector2 pos){
		return weakPointRange.CalcRelatedBoundPos(pos);
	}

	public float GetHurtDamageRatio(bool hitWeakpoint){
		return hitWeakpoint ? cfg.WeakPointDamageRatio : cfg.NonWeakPointDamageRatio;
	}

	public float GetPeltDamageRatio(){
		return cfg.PeltDamageRatio;
	}

	public void ShowCritical(Vector3 pos){
		audioMgr.Play("cri_punch-high1_cuthigh");
		var criticalEffect = inGameMgr.GetCriticalFromPool();
		criticalEffect.transform.position = pos;
		criticalEffect.GetComponent<Animator>().SetTrigger("critical");
		Common.ChangGOParent(criticalEffect.gameObject,this.gameObject,false);
	}

	public bool HasStatus(Status s){
		// True if any bit of s is set, so a combined mask means "any of".
		return (status & s) != 0;
	}

	void AddStatus(Status s,bool updateAnim = true){
		// Changing only on a real change keeps repeated adds from restarting the clip.
		if(!HasStatus(s)){
			status |= s;
			if(updateAnim){
				UpdateAnim();
			}
		}
	}

	/// <summary>
	/// updateAnim false lets a caller follow with AddStatus so the animation plays only once.
	/// </summary>
	void DelStatus(Status s,bool updateAnim = true){
		if(HasStatus(s)){
			status = status & ~s;
			if(updateAnim){
				UpdateAnim();
			}
		}
	}

	void MoveOn(){//向下动。
		Vector3 newPos = new Vector3(myTrans.position.x,myTrans.position.y - cfg.Speed * deltaTime,CalcZByPos());
		if(newPos.y <= posMinY){
			newPos.y = posMinY;
			if(!HasStatus(Status.Arrive)){
				AddStatus(Status.Arrive);
				// Self-destruct replaces gate hits: the gate timer is pushed to MaxValue and the
				// behaviour is added only once.
				if(cfg.SelfDestructDamage > 0 && GetComponent<SelfDestructBehaviour>() == null){
					nextCloseAttackTime = float.MaxValue;
					var behSD = this.gameObject.AddComponent<SelfDestructBehaviour>();
					behSD.Initial(cfg.SelfDestructFuse,cfg.SelfDestructFuseFlash,cfg.SelfDestructDamage,
					              cfg.SelfDestructRange,cfg.SelfDestructFuseSound,cfg.SelfDestructFuseSoundDelay,cfg.SelfDestructHitSound);
				}
			}
		}
		myTrans.position = newPos;
	}
	/// <summary>
	/// Priority is Dead &gt; Impact &gt; Hurt &gt; RemoteAttack &gt; Arrive &gt; Walk. Walk speed
	/// follows movement speed, and Impact plays the walk clip at double speed.
	/// </summary>
	void UpdateAnim(){
		AnimType type = AnimType.None;
		if(HasStatus(Status.Dead)){
			type = AnimType.Dead;
		}else if(HasStatus(Status.Impact)){
			type = AnimType.Impact;
		}else if(HasStatus(Status.Hurt)){
			type = AnimType.Hurt;
		}else if(HasStatus(Status.RemoteAttack)){
			type = AnimType.None;
		}else if(HasStatus(Status.Arrive)){
			type = AnimType.Attack;
		}else{
			type = AnimType.Walk;
		}
		switch(type){
		case AnimType.Walk:
			bodyAnim.Play(cfg.AnimWalk);
			bodyAnim.speed = cfg.Speed;
			break;
		case AnimType.Attack:
			bodyAnim.Play(cfg.AnimAttack);
			bodyAnim.speed = 1;
			break;
		case AnimType.Hurt:
			bodyAnim.Play(cfg.AnimHurt);
			bodyAnim.speed = 1;
			break;
		case AnimType.Dead:
			bodyAnim.Play(cfg.AnimDead);
			bodyAnim.speed = 1;
			break;
		case AnimType.Impact:
			bodyAnim.Play(cfg.AnimWalk);
			bodyAnim.speed = cfg.Speed * 2;
			break;
		case AnimType.None:
			bodyAnim.Play("none");
			bodyAnim.speed = 1;
			break;
		default:
			Log.W("UpdateAnim no implement: " + type.ToString());
			break;
		}
	}

	void OnAttackActiveChanged(){
		if(remoteAttackBeh.IsAttackActive()){
			AddStatus(Status.RemoteAttack);
		}else {
			DelStatus(Status.RemoteAttack);
		}
	}

	/// <summary>
	/// Pushes up by _impactVal and is ignored while dead or already knocked back. Duration is
	/// distance over speed: 2 at speed 4 gives 0.5 s. Clearing Arrive lets the monster walk again
	/// afterwards.
	/// </summary>
	void ImpactBack(float _impactVal,float _impactSpeed){
		if(!HasStatus(Status.Dead | Status.Impact)){
			DelStatus(Status.Arrive,false);
			AddStatus(Status.Impact);
			impactTargetPos = new Vector3(myTrans.position.x,myTrans.position.y + _impactVal);
			impactSpeed = _impactSpeed;
			var t = Time.time + _impactVal / impactSpeed;
			if(t > impactEndTs){
				impactEndTs = t;
			}
			shakeBeh.StopShake();
		}
	}

	/// <summary>
	/// Unlike ImpactBack, this overrides a knockback already under way and sets its end time
	/// directly.
	/// </summary>
	public void ImpackToTarget(Vector3 targetPos,float _impactSpeed,float endtime){
		if(!HasStatus(Status.Dead)){
			DelStatus(Status.Arrive,false);
			AddStatus(Status.Impact);
			impactTargetPos = targetPos;
			impactSpeed = _impactSpeed;
			impactEndTs = Time.time + endtime;
			shakeBeh.StopShake();
		}
	}

	float CalcZByPos(){
		// Depth comes from the y of the sprite bottom, not the pivot.
		return inGameMgr.CalcZByY(myTrans.position.y - bottomDiff);
	}

	void UpdateImpact(){
		// Each tick moves a fraction of the remaining distance, so the motion slows as it nears
		// the target.
		myTrans.Translate((impactTargetPos - new Vector3(myTrans.position.x,myTrans.position.y)) * deltaTime * impactSpeed);
		myTrans.position = new Vector3(myTrans.position.x,myTrans.position.y,CalcZByPos());
	}

	/// <summary>
	/// Debuff damage counts toward a critical kill.
	/// </summary>
	public void HurtByDebuff(int hurt){
		criticalDamage += hurt;
		Hurt(hurt,"debuff");
	}

	public void HurtBySelfDestruct(int hurt){
		Hurt(hurt,"selfdestruct");
	}

	/// <summary>
	/// On survival it refreshes Hurt and the HP bar, and shotgun hits knock back scaled by
	/// ImpactRatio. On death it sets Dead, which ends UpdateBeh, and zeroes the collider so later
	/// presses miss.
	/// </summary>
	public void Hurt(int hurt,string wt){
		if(HasStatus(Status.Dead) || hurt <= 0){
			return;
		}
		bloodSpurting.Spurt(bloodSpurting.transform.position,cfg.SpurtingAnim);
		sketchFlash.Flash(cfg.HurtFlashTime);
		nowHP -= hurt;
		if(nowHP > 0){
			audioMgr.Play(cfg.HurtSound);
			hpUI.transform.parent.gameObject.SetActive(true);
			hpUI.value = (float)nowHP / cfg.HP;

			AddStatus(Status.Hurt);
			statusEndTime = Time.time + cfg.StayHurtTime;
			if(wt == "shotgun"){
				var weapon = weaponMgr.allWeapons[wt];
				ImpactBack(weapon.cfg.ImpactValue * cfg.ImpactRatio,weapon.cfg.ImpactSpeed);
			}
		}else{
			audioMgr.Play(cfg.DeadSound);
			hpUI.transform.parent.gameObject.SetActive(false);
			nowHP = 0;
			AddStatus(Status.Dead);
			bodyCol.size = Vector3.zero;
			bool selfDestruct = wt == "selfdestruct";
			// Example: HP 100, 20 excluded, 60 critical gives 60/80 = 0.75, which meets a limit of
			// 0.7; self-destruct kills never count.
			bool criticalKill = !selfDestruct && cfg.CriticalKillLimit >= 0 && (cfg.HP > criticalDamageBaseExclude) && ((float)criticalDamage) / (cfg.HP - criticalDamageBaseExclude) >= cfg.CriticalKillLimit;
			inGameMgr.MonsterDead(cfg,selfDestruct,criticalKill,dropPos.transform.position);
			var sp = inGameMgr.GetSpurtingFromPool();
			sp.transform.localScale = bloodSpurting.transform.lossyScale;
			sp.Spurt(bloodSpurting.transform.position,cfg.SpurtingDeadAnim,-1,cfg.SpurtingDeadStay);
			if(criticalKill){
				var criticalUI = inGameMgr.GetCriticalKillFromPool();
				criticalUI.Show(bloodSpurting.transform.position,cfg.ScoreCriticalExtra,0.3f,inGameMgr.langMgr.GetText("notifyCriticalKill"));
			}
		}
	}

	public void AddCriticalDamage(int hurt){
		criticalDamage += hurt;
	}

	/// <summary>
	/// Removes this much HP from the denominator of the critical-kill ratio.
	/// </summary>
	public void AddCriticalDamageBaseExclude(int hurt){
		criticalDamageBaseExclude += hurt;
	}
}
