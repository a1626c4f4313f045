/*
 * Runs the player's weapons during gameplay. It builds a WeaponData for each configured weapon,
 * applying upgrade levels to the configs, and tracks which weapon is equipped. It switches touch
 * input between tap firing (PressBehaviour) and held automatic fire (HoldBehaviour), spends and
 * reloads bullets behind a cooldown lock, and can auto-buy ammo with game coins. The grenade, nuke
 * and tactical mine are thrown by dragging a mark out of their buttons. Their fuse, optional
 * constraint and blowout phases then run on pooled timer objects before the area damage lands.
 * InitialWeapon must run before other calls, because it sets gdata, which most methods read.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;
using TouchScript;
using GameAnalyticsSDK;
using Brivavan;

/// <summary>
/// Both input behaviours are fetched in OnEnable. SwitchEquipWeapon turns on only the one that
/// matches a hold or shot weapon.
/// </summary>
[RequireComponent(typeof(PressBehaviour))]
[RequireComponent(typeof(HoldBehaviour))]
public class WeaponMgr : MonoSingleton<WeaponMgr> {
	/// <summary>
	/// Filled by UpdateWeaponCfg(true). Later code indexes it directly, so an unknown weapon name
	/// throws KeyNotFoundException.
	/// </summary>
	public Dictionary<string, WeaponData> allWeapons = new Dictionary<string, WeaponData>();

	[SerializeField]
	[ReadOnly]
	private string equipWeapon;
	public string EquipWeapon {
		get {
			return equipWeapon;
		}
	}

	public LayerMask targetLayer;

	[SerializeField]
	[ReadOnly]
	private string nowDragWeapon = string.Empty;
	/// <summary>
	/// Passed as timeToHold whenever a hold-type weapon is equipped.
	/// </summary>
	public float holdTimeMin = 0.12f;
	/// <summary>
	/// Seconds each non-pelt weapon has spent equipped. InitialWeapon seeds every non-pelt key with
	/// 0, so the += in CalcEquipWeaponTime always finds its key.
	/// </summary>
	public Dictionary<string, float> equipWeaponTime = new Dictionary<string, float>();
	/// <summary>
	/// Shot statistics. A shotgun shot counts once, as critical if any target's weak point was hit.
	/// A hold shot counts its first monster hit. missBullet counts area checks that found no
	/// collider and hold shots that hit nothing.
	/// </summary>
	public int hitWithCritical = 0;
	public int hitWithNoCritical = 0;
	public int missBullet = 0;
	public int totalConsumeBullet = 0;
	/// <summary>
	/// Start of the current equip period, read and reset by CalcEquipWeaponTime.
	/// </summary>
	private float lastSwitchWeaponTs = 0f;

	[SerializeField]
	private BoxCollider2D validField;
	[SerializeField]
	private Object fuseSignalPrefab;
	/// <summary>
	/// Pool of TimerBehaviour objects, created in Start. It is reused for fuse, constraint and
	/// blowout effects and returned through DiscardFuseSignal.
	/// </summary>
	private AutoMonoPool fuseSignalList;
	[SerializeField]
	private DropMgr dropMgr;
	[SerializeField]
	private Object debuffPrefab;
	[SerializeField]
	private ShopCtrl shopCtrl;

	[SerializeField]
	private string buyAmmoSound;

	[SerializeField]
	private float nukeConstraintDelay = 0.2f;


	#region UI
	[SerializeField]
	private WeaponUIData weaponUIData = new WeaponUIData();
	public WeaponUIData WeaponUIData {
		get {
			return weaponUIData;
		}
	}

	[Header("UI")]
	[SerializeField]
	private Image equipWeaponIconUI;
	[SerializeField]
	private BulletUICtrl equipWeaponBulletUI;
	[SerializeField]
	private AmmoNotifyUICtrl ammoNotifyUICtrl;
	[SerializeField]
	private Animator showPointAni;
	[SerializeField]
	[ReadOnly]
	private float criticalUINextTs;
	[SerializeField]
	public float criticalUIIdleTime = 0.2f;

	[SerializeField]
	private PanGesture grenadeDrag;
	[SerializeField]
	private PanGesture nukeDrag;
	[SerializeField]
	private PanGesture mineDrag;
	[SerializeField]
	private Transform grenadePeltMark;
	[SerializeField]
	private Transform nukePeltMark;
	[SerializeField]
	private Transform minePeltMark;
	/// <summary>
	/// A thrown nuke always lands here, whatever point it was dragged to.
	/// </summary>
	[SerializeField]
	private Transform nukePosition;

	[SerializeField]
	private ObjectSwitchGroup weaponObjGroup;
	#endregion


	#region Read Only Value
	[Header("Read Only Value")]
	[ReadOnly]
	public int useGrenadeCount;
	[ReadOnly]
	public int useNukeCount;
	[ReadOnly]
	public int useTacticalmineCount;
	#endregion


	private InGameMgr inGameMgr;
	private GameData gdata;
	private AudioMgr audioMgr;
	private HoldBehaviour holdBeh;
	private PressBehaviour pressBeh;


	/// <summary>
	/// Subscribes each time the component is enabled; OnDisable removes the same handlers, so they
	/// never stack.
	/// </summary>
	private void OnEnable() {
		holdBeh = GetComponent<HoldBehaviour>();
		holdBeh.OnHoldGesture += OnHold;
		holdBeh.OnHoldGestureEnd += OnHoldEnd;

		pressBeh = GetComponent<PressBehaviour>();
	}

	private void OnDisable() {
		holdBeh.OnHoldGesture -= OnHold;
		holdBeh.OnHoldGestureEnd -= OnHoldEnd;
	}

	/// <summary>
	/// For each weapon config, the Ability string is split on ';' and each ability is looked up as
	/// weapon name plus ability. Upgrade level n uses AbilityWithCostList[n-1]; for example, level
	/// 2 applies entry 1. A level of 0, or one past the end of the list, leaves the value
	/// unchanged. With init the WeaponData is created anew; otherwise only its cfg is replaced,
	/// keeping bullet counts, and the key must already exist.
	/// </summary>
	public void UpdateWeaponCfg(bool init) {
		GlobalConfig gcfg = GlobalConfig.Instance;
		Dictionary<string, WeaponConfig> cfgs = gcfg.GetAllWeapon();

		char[] split = new char[] { ';' };

		foreach(KeyValuePair<string, WeaponConfig> e in cfgs) {
			WeaponConfig cfg = e.Value;
			string[] abilitys = cfg.Ability.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(string ability in abilitys) {
				int lv = gdata.GetUpgradeLv(cfg.Name + ability);

				if(lv > 0) {
					UpgradeConfig up = gcfg.GetUpgrade(cfg.Name + ability);

					if(lv-1 < up.AbilityWithCostList.Count) {
						cfg.SetLvValue(ability, up.AbilityWithCostList[lv-1].val);
					}
				}
			}

			if(init) {
				allWeapons[e.Key] = new WeaponData(cfg);
			}
			else {
				allWeapons[e.Key].cfg = cfg;
			}
		}
	}

	/// <summary>
	/// gdata is set first because UpdateWeaponCfg reads it. LoadBullet needs the WeaponData objects
	/// just built. The silent reload fills magazines with no cooldown, sound or auto-buy. The
	/// pistol is then equipped without charging equip time or playing the change sound.
	/// </summary>
	public void InitialWeapon() {
		gdata = GameData.Instance;

		UpdateWeaponCfg(true);

		gdata.LoadBullet(allWeapons);

		foreach(KeyValuePair<string, WeaponData> e in allWeapons) {
			ReloadEquipWeapon(e.Key, false);
			UpdateRemainBulletRatio(allWeapons[e.Key]);

			if(e.Value.cfg.Type != "pelt") {
				equipWeaponTime[e.Key] = 0f;
			}
		}

		lastSwitchWeaponTs = Time.time;

		UpdatePeltBulletUI();
		UpdateUnlockStatus();
		SwitchEquipWeapon("pistol", false);
	}

	/// <summary>
	/// Runs before Start and InitialWeapon, so UI lookups are ready for them.
	/// </summary>
	private void Awake() {
		weaponUIData.Initial();
	}


	/// <summary>
	/// Press begins a drag at the pressed point, pan updates move the mark, and release cancels.
	/// DragWeapon treats a position with NaN coordinates as dropping the mark, so a pan state
	/// change can also finish a throw.
	/// </summary>
	private void Start() {
		inGameMgr = InGameMgr.Instance;
		audioMgr = AudioMgr.Instance;


		shopCtrl.LoadAmmoSource();


		grenadeDrag.StateChanged += (sender, e) => {
			DragWeapon((sender as PanGesture).ScreenPosition, "grenade");
		};
		nukeDrag.StateChanged += (sender, e) => {
			DragWeapon((sender as PanGesture).ScreenPosition, "nuke");
		};
		mineDrag.StateChanged += (sender, e) => {
			DragWeapon((sender as PanGesture).ScreenPosition, "tacticalmine");
		};

		grenadeDrag.GetComponent<PressReceiver>().OnPress += delegate(object sender, Vector2 pos) {
			DragWeapon(pos, "grenade");
		};
		grenadeDrag.GetComponent<ReleaseGesture>().Released += delegate(object sender, System.EventArgs e) {
			DragWeapon(Vector2.zero, "grenade", true);
		};
		nukeDrag.GetComponent<PressReceiver>().OnPress += delegate(object sender, Vector2 pos) {
			DragWeapon(pos, "nuke");
		};
		nukeDrag.GetComponent<ReleaseGesture>().Released += delegate(object sender, System.EventArgs e) {
			DragWeapon(Vector2.zero, "nuke", true);
		};
		mineDrag.GetComponent<PressReceiver>().OnPress += delegate(object sender, Vector2 pos) {
			DragWeapon(pos, "tacticalmine");
		};
		mineDrag.GetComponent<ReleaseGesture>().Released += delegate(object sender, System.EventArgs e) {
			DragWeapon(Vector2.zero, "tacticalmine", true);
		};

		grenadePeltMark.gameObject.SetActive(false);
		nukePeltMark.gameObject.SetActive(false);
		minePeltMark.gameObject.SetActive(false);

		fuseSignalList = new AutoMonoPool(fuseSignalPrefab, gameObject, -1);
	}

	/// <summary>
	/// Shows a weapon's UI root only if GameData reports it as unlocked.
	/// </summary>
	public void UpdateUnlockStatus() {
		foreach(WeaponUI ui in weaponUIData.WeaponUIList) {
			ui.weaponUIRoot.SetActive(gdata.IsWeaponUnlock(ui.name));
		}
	}


	#region EquipWeapon UI
	/// <summary>
	/// Rebuilds the equipped weapon's bullet row from loadedBullet, swaps its icon and in-scene
	/// object, and shows the reload notice while the weapon is locked by a reload cooldown.
	/// </summary>
	private void UpdateEquipUIStatus() {
		if(equipWeapon.Length == 0) {
			return;
		}

		WeaponUI ui = weaponUIData.GetWeaponUI(equipWeapon);
		equipWeaponBulletUI.Initial(ui.bulletTexture, allWeapons[equipWeapon].loadedBullet, ui.visualBulletMapping);
		equipWeaponIconUI.sprite = ui.weaponIcon;
		weaponObjGroup.SetOn(ui.weaponObj);

		if(allWeapons[equipWeapon].Lock) {
			ammoNotifyUICtrl.ShowReloadNotify();
		}
		else {
			ammoNotifyUICtrl.CleanNofityReload();
		}
	}

	/// <summary>
	/// Refreshes the loaded counts shown on the three pelt buttons; all three keys must exist in
	/// allWeapons.
	/// </summary>
	private void UpdatePeltBulletUI() {
		weaponUIData.GetWeaponUI("grenade").loadedBullet.text = allWeapons["grenade"].loadedBullet.ToString();
		weaponUIData.GetWeaponUI("nuke").loadedBullet.text = allWeapons["nuke"].loadedBullet.ToString();
		weaponUIData.GetWeaponUI("tacticalmine").loadedBullet.text = allWeapons["tacticalmine"].loadedBullet.ToString();
	}
	#endregion


	#region Event
	/// <summary>
	/// Does nothing for the weapon already equipped or a locked one. The previous name is kept so
	/// its equip time is charged before the clock restarts. Hold weapons fire through HoldBehaviour
	/// every PeriodTime; shot weapons fire on press. Other types leave both behaviours as they
	/// were.
	/// </summary>
	private void SwitchEquipWeapon(string newweapon, bool normal) {
		string oriWeapon = equipWeapon;
		if(newweapon == equipWeapon || !gdata.IsWeaponUnlock(newweapon)) {
			return;
		}

		equipWeapon = newweapon;

		UpdateEquipUIStatus();

		string type = allWeapons[equipWeapon].cfg.Type;
		if(type == "hold") {
			holdBeh.enabled = true;
			holdBeh.timeToHold = holdTimeMin;
			holdBeh.periodTime = allWeapons[equipWeapon].cfg.PeriodTime;
			pressBeh.enabled = false;
		}
		else if(type == "shot") {
			holdBeh.enabled = false;
			pressBeh.enabled = true;
		}

		if(normal) {
			CalcEquipWeaponTime(oriWeapon);

			audioMgr.Play(allWeapons[equipWeapon].cfg.ChangeSound);
		}
	}

	/// <summary>
	/// Adds the time since the last switch to the weapon's total and restarts the clock. An empty
	/// name means the equipped weapon. For example, a switch at 10 s and a call at 25 s adds 15 s.
	/// </summary>
	public void CalcEquipWeaponTime(string weapon = "") {
		if(weapon.Length == 0) {
			weapon = equipWeapon;
		}

		equipWeaponTime[weapon] += (Time.time - lastSwitchWeaponTs);		
		lastSwitchWeaponTs = Time.time;
	}

	public void SwitchEquipWeapon(string newweapon) {
		SwitchEquipWeapon(newweapon, true);
	}

	/// <summary>
	/// An empty name means the equipped weapon. A locked weapon (already reloading) or a full
	/// magazine returns at once. With CarryMax of 0 or more, an empty reserve stops the reload,
	/// while a negative CarryMax skips that check. A normal reload only starts the cooldown and
	/// locks the weapon, and the bullets move when ReloadWeaponEnd runs. The silent path reloads
	/// immediately.
	/// </summary>
	private void ReloadEquipWeapon(string weapon, bool normal) {
		if(weapon.Length == 0) {
			weapon = equipWeapon;
		}

		WeaponData wd = allWeapons[weapon];

		if(wd.Lock || wd.loadedBullet == wd.cfg.LoadedMax) {
			return;
		}

		if(normal && wd.cfg.Type != "pelt") {
           //autobuy
            AutoBuyBullet(wd);
		}

		if(wd.remainBullet <= 0 && wd.cfg.CarryMax >= 0) {
			if(normal && wd.cfg.Type != "pelt") {
				ammoNotifyUICtrl.ShowNoAmmoNotify();
			}
			return;
		}

		if(normal) {
			ammoNotifyUICtrl.ShowReloadNotify();

			CoolDownEffect cool = weaponUIData.GetWeaponUI(weapon).coolDown;
			if(cool != null) {
				cool.StartEffect(wd.cfg.Stiff);
				wd.Lock = true;
			}
			else {
				// Without a cooldown effect the weapon is neither locked nor reloaded.
				Log.W("Reload Error!");
			}
		}
		else {
			wd.Reload();
		}

		UpdateEquipUIStatus();
	}

	public void ReloadEquipWeapon(string weapon) {
		ReloadEquipWeapon(weapon, true);
	}

	/// <summary>
	/// The reload sound plays only when the weapon was locked, that is, when the reload came
	/// through the cooldown path.
	/// </summary>
	public void ReloadWeaponEnd(string weapon) {
		WeaponData wd = allWeapons[weapon];

		if(wd.Lock && wd.cfg.ReloadSound.Length > 0) {
			audioMgr.Play(wd.cfg.ReloadSound);
		}

		wd.Reload();

		UpdateEquipUIStatus();

		UpdateRemainBulletRatio(wd);
	}

	/// <summary>
	/// Runs only with auto-buy enabled and a CarryMax of 0 or more, and returns true only when
	/// coins were spent. A pelt weapon buys one pack once its loaded count is 0. Other weapons buy
	/// only if the reserve cannot fill the magazine, adding packs until they cover the whole need
	/// or coins run out. Example: LoadedMax 12, loaded 2, reserve 4, so the need is 10; packs of 6
	/// for 50 coins with 120 coins give times 1, then 2 (12 ≥ 10): 12 bullets for 100 coins.
	/// </summary>
	private bool AutoBuyBullet(WeaponData wd) {
		if(gdata.AutoBuyAmmo && wd.cfg.CarryMax >= 0) {
			if(wd.cfg.Type == "pelt") {
				if(wd.loadedBullet == 0) {
					int bullet = 0;
					int coin = 0;
					if(shopCtrl.GetAmmoPrice(wd.cfg.Name, out bullet, out coin)) {
						if(bullet > 0 && coin <= gdata.GameCoin) {
                            GameAnalytics.NewDesignEvent("BuyAmmo:"+wd.cfg.Name);
							AddBullet(wd.cfg.Name, bullet, true);

							gdata.GameCoin -= coin;
							gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, coin);

							inGameMgr.PlaySound(buyAmmoSound);

							Text effectText = weaponUIData.GetWeaponUI(wd.cfg.Name).autoBuyEffectText;
							if(effectText != null) {
								effectText.text = ("-" + coin);
								effectText.transform.parent.gameObject.SetActive(true);
							}

							return true;
						}
					}
				}
			}
			else {
				int needcount = wd.cfg.LoadedMax - wd.loadedBullet;
				if(needcount > wd.remainBullet) {
					int bullet = 0;
					int coin = 0;
					if(shopCtrl.GetAmmoPrice(wd.cfg.Name, out bullet, out coin)) {
						if(bullet > 0) {		//防止configdata配出问题
							int times = 0;
							// One analytics event is sent per pack bought.
							while(bullet * times < needcount && coin * (times+1) <= gdata.GameCoin) {
								times++;
								GameAnalytics.NewDesignEvent("BuyAmmo:"+wd.cfg.Name);
							}

							if(times > 0) {
								AddBullet(wd.cfg.Name, (times * bullet), true);

								gdata.GameCoin -= (times * coin);
								gdata.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, (times * coin));

								inGameMgr.PlaySound(buyAmmoSound);

								Text effectText = weaponUIData.GetWeaponUI(wd.cfg.Name).autoBuyEffectText;
								if(effectText != null) {
									effectText.text = ("-" + (times * coin));
									effectText.transform.parent.gameObject.SetActive(true);
								}

								return true;
							}
						}	
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Refreshes whichever display shows this weapon: the bullet row if it is equipped, the pelt
	/// button counts if it is a pelt weapon, and the reserve fill in every case.
	/// </summary>
	public void AddBullet(string weaponname, int bullet, bool ignoreCarryMax = false) {
		WeaponData wd = allWeapons[weaponname];
		wd.AddBullet(bullet, ignoreCarryMax);

		if(weaponname == equipWeapon) {
			UpdateEquipUIStatus();
		}
		else {
			if(wd.cfg.Type == "pelt") {
				UpdatePeltBulletUI();
			}
		}

		UpdateRemainBulletRatio(wd);
	}

	/// <summary>
	/// weaponAttack is set only when WeaponData spent a bullet. Whenever the loaded count is 0
	/// afterward, even if no bullet was spent, a normal reload starts, which may auto-buy and lock
	/// the weapon.
	/// </summary>
	private bool ConsumeBullet(string nowWeapon, string backupWeapon, out int weaponAttack) {
		weaponAttack = 0;

		WeaponData wd = allWeapons[nowWeapon];
		bool ret = false;

		if(wd.ConsumeBullet()) {
			if(wd.cfg.Type != "pelt") {
				equipWeaponBulletUI.ConsumeBullet();
			}

			UpdateRemainBulletRatio(wd);
            totalConsumeBullet ++;


			weaponAttack = (int)wd.cfg.Attack;
			ret = true;
		}

		if(wd.loadedBullet == 0) {
			ReloadEquipWeapon(nowWeapon, true);
		}

		return ret;
	}

	/// <summary>
	/// Only weapons with CarryMax &gt; 0 show a fill. Weapons with a magazine show the reserve
	/// share, for example 30/120 = 0.25; weapons with LoadedMax ≤ 0 show the loaded share instead.
	/// </summary>
	private void UpdateRemainBulletRatio(WeaponData wd) {
		if(wd.cfg.CarryMax > 0) {
			if(wd.cfg.LoadedMax > 0) {
				List<Image> imgs = weaponUIData.GetWeaponUI(wd.cfg.Name).remainBulletRatio;
				foreach(Image img in imgs) {
					img.fillAmount = (wd.remainBullet / (float)wd.cfg.CarryMax);
				}
			}
			else {
				List<Image> imgs = weaponUIData.GetWeaponUI(wd.cfg.Name).remainBulletRatio;
				foreach(Image img in imgs) {
					img.fillAmount = (wd.loadedBullet / (float)wd.cfg.CarryMax);
				}
			}
		}
	}

	/// <summary>
	/// Handles tap fire. The pistol returns its attack for the caller to use. The shotgun deals its
	/// area damage here through DetectRange and returns 0. Hold and pelt weapons also return 0.
	/// </summary>
	public int Shot(Vector3 worldPos) {
		int weaponAttack = 0;

		if(!inGameMgr.InGame || !inGameMgr.IsPlay || dropMgr.IsGrabItem) {	//game未start或是被grab起來
			return weaponAttack;
		}

		WeaponConfig cfg = allWeapons[equipWeapon].cfg;

		if(!(cfg.Type == "shot")) {
			return weaponAttack;
		}

		if(equipWeapon == "pistol") {
			if(ConsumeBullet(equipWeapon, "shotgun", out weaponAttack)) {
				audioMgr.Play(cfg.LaunchSound);
				ShowShotPoint(new Vector3(worldPos.x, worldPos.y, showPointAni.transform.position.z), equipWeapon);
			}
		}
		else if(equipWeapon == "shotgun") {
			int shotgunAttack = 0;

			if(ConsumeBullet(equipWeapon, "pistol", out shotgunAttack)) {
				Vector3 nowPoint = new Vector3(worldPos.x, worldPos.y, showPointAni.transform.position.z);

				audioMgr.Play(cfg.LaunchSound);

				ShowShotPoint(nowPoint, equipWeapon);
				DetectRange(nowPoint, cfg.Radius, shotgunAttack, equipWeapon);
			}
		}

		return weaponAttack;
	}

	/// <summary>
	/// Hits every collider on targetLayer within the radius. Shotgun damage on monsters is scaled
	/// by the hurt ratio for a weak point or a normal hit; pelt damage uses the pelt ratio. Both
	/// are rounded, so attack 10 at ratio 1.5 gives 15. Supporters and flying bullets only receive
	/// Hit. An empty overlap counts as a miss for any weapon.
	/// </summary>
	private void DetectRange(Vector3 worldPos, float radius, int attack, string weapon) {
		Collider2D[] targets = Physics2D.OverlapCircleAll(new Vector2(worldPos.x, worldPos.y), radius, targetLayer.value);
		if(targets.Length > 0) {
			bool useCritical = false;

			foreach(Collider2D t in targets) {
				MonsterCtrl monster = t.GetComponent<MonsterCtrl>();
				if(monster != null) {	//敵人
					int attackDamage = attack;

					if(weapon == "shotgun") {
						if(monster.IsHitWeakPoint(worldPos, radius)) {	//重擊
							attackDamage = Mathf.RoundToInt(attackDamage * monster.GetHurtDamageRatio(true));
							useCritical = true;
							monster.AddCriticalDamage(attackDamage);

							monster.ShowCritical(monster.CalcRelatedBoundPos(worldPos));			
						}
						else {	//一般傷害
							attackDamage = Mathf.RoundToInt(attackDamage * monster.GetHurtDamageRatio(false));
							monster.AddCriticalDamageBaseExclude(attackDamage);
						}
					}
					else {	//離手榴 導彈
						attackDamage = Mathf.RoundToInt(attackDamage * monster.GetPeltDamageRatio());
						monster.AddCriticalDamage(attackDamage);
					}

					monster.Hurt(attackDamage, weapon);
				}
				else {
					SupporterCtrl supporter = t.GetComponent<SupporterCtrl>();
					if(supporter != null) {	//supporter only get damage
						supporter.Hit();
					}
					else {
						BulletFlyBeh bullet = t.transform.GetComponent<BulletFlyBeh>();
						if(bullet != null) {
							bullet.Hit();
						}
					}
				}
			}

			if(weapon == "shotgun") {
				if(useCritical) {
					hitWithCritical++;
				}
				else {
					hitWithNoCritical++;
				}
			}
		}
		else {
			missBullet++;
		}
	}

	/// <summary>
	/// Adds a new DebuffBehaviour to each collider in range on every call. The blowout hurt and end
	/// times are passed as its first-launch value.
	/// </summary>
	private void DetectDebuff(Vector3 worldPos, float debuffRadius, float firstlaunch, int debuffAttackTick, int debuffAttackPerSec) {
		Collider2D[] targets = Physics2D.OverlapCircleAll(new Vector2(worldPos.x, worldPos.y), debuffRadius, targetLayer.value);
		if(targets.Length > 0) {
			foreach(Collider2D t in targets) {
				DebuffBehaviour debuff = t.gameObject.AddComponent<DebuffBehaviour>();
				debuff.Initial(debuffPrefab, firstlaunch, debuffAttackTick, debuffAttackPerSec);
			}
		}
	}

	/// <summary>
	/// Moves the hit marker. Hold weapons set loop and a weapon float of 2 for machinegun or 3
	/// otherwise. Other weapons fire a trigger named after the weapon and set the float to 0;
	/// StopHoldGunShot sets it to -1.
	/// </summary>
	private void ShowShotPoint(Vector3 worldpoint, string weapon) {
		showPointAni.transform.position = worldpoint;

		WeaponConfig cfg = allWeapons[weapon].cfg;

		if(cfg.Type == "hold") {
			showPointAni.SetBool("loop", true);
			
			if(weapon == "machinegun") {
				showPointAni.SetFloat("weapon", 2);
			}
			else {
				showPointAni.SetFloat("weapon", 3);
			}
		}
		else {
			showPointAni.SetBool("loop", false);
			showPointAni.SetTrigger(weapon);
			showPointAni.SetFloat("weapon", 0);
		}
	}

	/// <summary>
	/// Called on each hold period; fires from the first touch unless an item is being grabbed.
	/// </summary>
	private void OnHold(object sender, TouchEventArgs e) {
		if(!dropMgr.IsGrabItem) {	//被grab起來
			WeaponConfig cfg = allWeapons[equipWeapon].cfg;
			if(cfg.Type == "hold") {
				ShotByHold(e.Touches[0]);
			}
		}
	}

	private void OnHoldEnd(object sender, TouchEventArgs e) {
		WeaponConfig cfg = allWeapons[equipWeapon].cfg;
		if(cfg.Type == "hold") {
			StopHoldGunShot();
		}
	}

	/// <summary>
	/// Casts a 2D ray through the touch point and handles the hits in returned order. It stops at
	/// the first monster, supporter or flying bullet, so one shot hurts one target. The launch
	/// sound starts only if the hold channel is idle and keeps playing until StopHoldGunShot. A
	/// failed bullet spend stops the fire effects.
	/// </summary>
	private void ShotByHold(ITouch tp) {
		if(inGameMgr.InGame && inGameMgr.IsPlay) {
			string oldWeapon = equipWeapon;
			int weaponAttack = 0;

			if(ConsumeBullet(equipWeapon, equipWeapon == "minigun" ? "machinegun" : "minigun", out weaponAttack)) {
				if(!audioMgr.IsPlaying(AudioChannel.HoldGunShot)) {
					audioMgr.Play(allWeapons[equipWeapon].cfg.LaunchSound, AudioChannel.HoldGunShot, false);
				}

				Vector3 m = Camera.main.ScreenToWorldPoint(new Vector3(tp.Position.x, tp.Position.y));
				ShowShotPoint(new Vector3(m.x, m.y, showPointAni.transform.position.z), equipWeapon);

				Ray ra = Camera.main.ScreenPointToRay(new Vector3(tp.Position.x, tp.Position.y, Camera.main.nearClipPlane));
				RaycastHit2D[] hits = Physics2D.GetRayIntersectionAll(ra, Mathf.Infinity, (int)targetLayer);
				bool isHit = false;

				foreach(RaycastHit2D hit in hits) {
					MonsterCtrl monster = hit.transform.GetComponent<MonsterCtrl>();
					if(monster != null) {	//monster
						isHit = true;

						// A radius of 0 makes the weak-point test a single-point check at the
						// touch position.
						bool isCritical = monster.IsHitWeakPoint(m, 0);
						int attackDamage = Mathf.RoundToInt(weaponAttack * monster.GetHurtDamageRatio(isCritical));
						monster.Hurt(attackDamage, equipWeapon);
						
						if(isCritical) {
							hitWithCritical++;
							monster.AddCriticalDamage(attackDamage);

							if(Time.time >= criticalUINextTs) {
								monster.ShowCritical(m);
								criticalUINextTs = Time.time + criticalUIIdleTime;
							}
						}
						else {
							hitWithNoCritical++;
						}

						break;
					}

					SupporterCtrl supporter = hit.transform.GetComponent<SupporterCtrl>();
					if(supporter != null) {	//supporter only get damage
						isHit = true;
						supporter.Hit();

						break;
					}

					BulletFlyBeh bullet = hit.transform.GetComponent<BulletFlyBeh>();
					if(bullet != null) {	//bullet only get damage
						isHit = true;
						bullet.Hit();

						break;
					}
				}

				if(!isHit) {
					missBullet++;
				}

				// If the equipped weapon is no longer the one this shot began with, the hold
				// behaviour is re-invoked.
				if(oldWeapon != equipWeapon) {
					holdBeh.ReInvoke();
				}
			}
			else {
				StopHoldGunShot();
			}
		}
	}

	public void StopHoldGunShot() {
		showPointAni.SetBool("loop", false);
		showPointAni.SetFloat("weapon", -1);

		audioMgr.Stop(AudioChannel.HoldGunShot);
	}

	/// <summary>
	/// Has three branches. First, the drag resets when play stops, the weapon is locked or not
	/// unlocked, or on cancel. Cancel and lock count only while no drag is active or this weapon is
	/// the one dragged, so releasing another button leaves the current throw alone. Second, a NaN
	/// position drops the mark of the dragged weapon. Third, any other position starts or moves a
	/// drag, but only with bullets loaded or after a successful auto-buy.
	/// </summary>
	private void DragWeapon(Vector2 screenPos, string weapon, bool cancel = false) {
		WeaponData wd = allWeapons[weapon];

		if(!inGameMgr.IsPlay || !gdata.IsWeaponUnlock(weapon) || ((cancel || wd.Lock) && (nowDragWeapon.Length == 0 || nowDragWeapon == weapon))) {
			GetPeltMark(weapon).gameObject.SetActive(false);

			nowDragWeapon = string.Empty;
		}
		else if(float.IsNaN(screenPos.x) || float.IsNaN(screenPos.y)) {
			if(nowDragWeapon == weapon) {
				Transform mark = GetPeltMark(weapon);
				
				// A drop outside the valid field, or back on its own button, hides the mark
				// without spending a bullet.
				if(CheckDragVaildField(mark, weapon)) {
					int weaponAttack = 0;
				
					if(ConsumeBullet(nowDragWeapon, weapon, out weaponAttack)) {
						switch(nowDragWeapon) {
							case "grenade":
								useGrenadeCount++;
								break;
							case "nuke":
								useNukeCount++;
								break;
							case "tacticalmine":
								useTacticalmineCount++;
								break;
							default:
								Log.W("DragWeapon type error: " + nowDragWeapon);
								break;
						}

						UpdatePeltBulletUI();

						mark.gameObject.SetActive(false);
						if(nowDragWeapon == "nuke") {
							mark.position = nukePosition.position;
						}

						PeltHandler(wd, weaponAttack, mark.position);
					}
					else {
						mark.gameObject.SetActive(false);
					}
				}
				else {
					mark.gameObject.SetActive(false);
				}

				nowDragWeapon = string.Empty;
			}
		}
		else {
			if(nowDragWeapon.Length == 0 || nowDragWeapon == weapon) {
				if(!wd.IsEmptyBullet() || AutoBuyBullet(wd)) {
					Transform mark = GetPeltMark(weapon);
					nowDragWeapon = weapon;

					mark.position = Camera.main.ScreenToWorldPoint(screenPos);
					mark.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Any name other than grenade or nuke uses the mine button's collider.
	/// </summary>
	private bool CheckDragVaildField(Transform peltMark, string weapon) {
		Collider2D dragfield;
		switch(weapon) {
			case "grenade":
				dragfield = grenadeDrag.GetComponent<BoxCollider2D>();
				break;
			case "nuke":
				dragfield = nukeDrag.GetComponent<BoxCollider2D>();
				break;
			case "tacticalmine":
			default:
				dragfield = mineDrag.GetComponent<BoxCollider2D>();
				break;
		}

		return validField.OverlapPoint(peltMark.position) && !dragfield.OverlapPoint(peltMark.position);
	}

	/// <summary>
	/// A positive Stiff locks the weapon behind its cooldown. The fuse timer runs FuseTime at the
	/// drop point. When it ends while the game is still on, an optional constraint phase runs for
	/// ConstraintTime, adding ImpactToHere for the mine and removing it afterward. Then the debuff
	/// and blowout follow; without a constraint the blowout starts at once. Once the game has ended
	/// no blowout happens, but the fuse object is still returned to the pool.
	/// </summary>
	private void PeltHandler(WeaponData wd, int attack, Vector3 peltPostion) {
		if(wd.cfg.Stiff > 0) {
			CoolDownEffect cool = weaponUIData.GetWeaponUI(wd.cfg.Name).coolDown;
			if(cool != null) {
				cool.StartEffect(wd.cfg.Stiff);
				wd.Lock = true;
			}
		}

		audioMgr.Play(wd.cfg.FuseSound);
		TimerBehaviour fuseSignal = fuseSignalList.GetToUse<TimerBehaviour>(true);
		fuseSignal.transform.position = peltPostion;
		fuseSignal.onceEvent = true;
		fuseSignal.definiteTime = wd.cfg.FuseTime;
		fuseSignal.ResetTimer();
		fuseSignal.GetComponentInChildren<Animator>().SetTrigger(wd.cfg.Name + "_fuse");
		fuseSignal.OnTimeUp += delegate(TimerBehaviour sender) {
			if(inGameMgr.InGame) {
				if(wd.cfg.ConstraintTime > 0) {
					inGameMgr.PlaySound(wd.cfg.ConstraintSound);
					TimerBehaviour constraintSignal = fuseSignalList.GetToUse<TimerBehaviour>(true);
					constraintSignal.transform.position = sender.transform.position;
					constraintSignal.onceEvent = true;
					constraintSignal.definiteTime = wd.cfg.ConstraintTime;
					constraintSignal.ResetTimer();
					constraintSignal.GetComponentInChildren<Animator>().SetTrigger(wd.cfg.Name + "_constraint");

					if(wd.cfg.Name == "tacticalmine") {
						ImpactToHere ith = constraintSignal.gameObject.AddComponent<ImpactToHere>();
						ith.Initial(targetLayer, wd.cfg.ConstraintTime, wd.cfg.Radius, wd.cfg.ImpactSpeed);
					}

					constraintSignal.OnTimeUp += delegate(TimerBehaviour consender) {
						ImpactToHere ith = consender.GetComponent<ImpactToHere>();
						if(ith != null) {
							Destroy(ith);
						}

						if(wd.cfg.DebuffRadius > 0) {
							DetectDebuff(peltPostion, wd.cfg.DebuffRadius, wd.cfg.BlowoutHurtTime + wd.cfg.BlowoutEndTime, wd.cfg.DebuffAttackTick, wd.cfg.DebuffAttackPerSec);
						}

						PeltBlowoutPhase(wd, attack, peltPostion);
						float delay = wd.cfg.Name == "nuke" ? nukeConstraintDelay : 0f;
						StartCoroutine(DiscardFuseSignal(consender, delay));
					};
				}
				else {
					PeltBlowoutPhase(wd, attack, peltPostion);
				}
			}
			StartCoroutine(DiscardFuseSignal(sender));
		};
	}

	/// <summary>
	/// Uses one pooled object for two stages. After BlowoutHurtTime the area damage lands, only if
	/// attack is positive; the same timer is then restarted for BlowoutEndTime before the object is
	/// discarded.
	/// </summary>
	private void PeltBlowoutPhase(WeaponData wd, int attack, Vector3 peltPostion) {
		audioMgr.Play(wd.cfg.LaunchSound);
		TimerBehaviour blowobj = fuseSignalList.GetToUse<TimerBehaviour>(true);
		blowobj.transform.position = peltPostion;
		blowobj.definiteTime = wd.cfg.BlowoutHurtTime;
		blowobj.onceEvent = true;
		blowobj.ResetTimer();
		blowobj.GetComponentInChildren<Animator>().SetTrigger(wd.cfg.Name + "_blowout");
		blowobj.onTimeUpEvent.AddListener(delegate() {
			if(attack > 0) {
				DetectRange(peltPostion, wd.cfg.Radius, attack, wd.cfg.Name);
			}

			blowobj.definiteTime = wd.cfg.BlowoutEndTime;
			blowobj.ResetTimer();
			blowobj.OnTimeUp += delegate(TimerBehaviour blowsender) {
				StartCoroutine(DiscardFuseSignal(blowsender));
			};
		});
	}

	/// <summary>
	/// Waits the optional delay, triggers reset on the child ani animator, waits 0.2 s, then
	/// returns the object to the pool.
	/// </summary>
	private IEnumerator DiscardFuseSignal(TimerBehaviour fuseSignal, float additionalDelay = 0f) {
		yield return new WaitForSeconds(additionalDelay);

		fuseSignal.transform.FindChild("ani").GetComponent<Animator>().SetTrigger("reset");

		yield return new WaitForSeconds(0.2f);

		fuseSignalList.Discard(fuseSignal.gameObject);
	}

	/// <summary>
	/// Returns null for any name but the three pelt weapons; DragWeapon passes only those.
	/// </summary>
	private Transform GetPeltMark(string weapon) {
		switch(weapon) {
			case "grenade":
				return grenadePeltMark;
			case "nuke":
				return nukePeltMark;
			case "tacticalmine":
				return minePeltMark;
		}

		return null;
	}
	#endregion


	/// <summary>
	/// Hides the three drag buttons so no new throw can start. Timers already running still check
	/// InGame before a blowout.
	/// </summary>
	public void OnGameEnd() {
		grenadeDrag.gameObject.SetActive(false);
		nukeDrag.gameObject.SetActive(false);
		mineDrag.gameObject.SetActive(false);		
	}
}
