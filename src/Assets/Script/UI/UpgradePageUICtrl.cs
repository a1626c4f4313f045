/*
 * Runs an upgrade screen where the chosen target (a weapon or the gate) decides which ability
 * slots appear. The chosen ability decides the current and next value, the cost shown and whether
 * the buy button is enabled. OnEnable refreshes lock icons and rebuilds target info, which then
 * calls UpdateUpgradeOperation, so selectedTarget and selectedAbility must already be set. Levels
 * are 1-based indexes into AbilityWithCostList, and a level equal to the list count is the
 * maximum. Buying deducts coin and token, stores the new level and refreshes either in-game or
 * front-page state depending on the active scene.
 */
using UnityEngine;
using UnityEngine.UI;
using ScoreSpace;
using DramaSpace;
using InGameUISpace;
using System.Collections.Generic;
using System.Text;
using System;
using GameAnalyticsSDK;

public class UpgradePageUICtrl : MonoBehaviour {
	[SerializeField]
	ShopCtrl shopCtrl;
	[SerializeField]
	Image weaponIcon;
	[SerializeField]
	NameSpriteData sprites = new NameSpriteData();
	[SerializeField]
	List<GameObject> summaryArrow = new List<GameObject>();
	[SerializeField]
	List<LangTextCtrl> weaponSummaryText;
	[SerializeField]
	Text nowValue;
	[SerializeField]
	Text afterValue;
	[SerializeField]
	List<UpgradeAbilityUICtrl> abilityUIList = new List<UpgradeAbilityUICtrl>();
	[SerializeField]
	ToggleGroup abilityGroup;
	[SerializeField]
	List<UpgradeTargetUICtrl> targetList = new List<UpgradeTargetUICtrl>();
	[SerializeField]
	GameObject upgradeable;
	[SerializeField]
	LangTextCtrl upgradeDes;
	[SerializeField]
	Text requireCoin;
	[SerializeField]
	Text requireToken;
	[SerializeField]
	Button upgradeBtn;
	[SerializeField]
	GameObject levelMax;
	/// <summary>
	/// Read on every refresh, including OnEnable, without a null check.
	/// </summary>
	[SerializeField]
	[Header("Read Only Values")]
	[ReadOnly]
	UpgradeTargetUICtrl selectedTarget;
	/// <summary>
	/// One of abilityUIList; its ability string is appended to the target name to form the upgrade
	/// key, and its abilityNumber picks the summary row.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	UpgradeAbilityUICtrl selectedAbility;
	#region function
	void OnEnable() {
		sprites.Initial();
		UpdateUnlockStatus();
		UpdateTargetInfo();
	}

	void UpdateUnlockStatus() {
		foreach (var p in targetList) {
			p.UpdateUnlockStatus();
		}
	}

	void UpdateTargetInfo() {
		//show weapon icon
		var gCfg = MonoSingleton<GlobalConfig>.Instance;
		var gData = MonoSingleton<GameData>.Instance;
		var lg = MonoSingleton<LangMgr>.Instance;
		weaponIcon.sprite = selectedTarget.icon.sprite;
		//show weapon ability description and set empty ability
		StringBuilder sb = new StringBuilder();
		Dictionary<string, WeaponConfig> dict = gCfg.GetAllWeapon();
		WeaponConfig targetWeapon;
		string[] abilityAry;
		// Targets missing from the weapon config fall back to a single "gatehp" ability; an
		// ability string "a;b;" splits into two entries because empty entries are dropped.
		if (dict.TryGetValue(selectedTarget.target, out targetWeapon))
			abilityAry = targetWeapon.Ability.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
		else
			abilityAry = new string[] { "gatehp" };
		foreach (var p in weaponSummaryText) {
			p.SetLangKey(string.Empty);
			p.SetText(string.Empty);
		}
		int i = 0;
		// Fills slots while both abilities and UI slots remain; i carries over so the next loop
		// blanks the rest. With 2 abilities and 4 slots, slots 0-1 are filled and 2-3 are hidden
		// but still add empty lines, keeping nowValue at one line per slot.
		for (; i < abilityAry.Length && i < abilityUIList.Count; i++) {
			var data = gCfg.GetUpgrade(selectedTarget.target + abilityAry[i]);
			int nowlv = gData.GetUpgradeLv(data.Target + abilityAry[i]);
			// Clamps at the top level: with 5 entries and level 5, nextlv stays 5, which
			// UpdateAbilitySelection treats as max level.
			int nextlv = (nowlv < data.AbilityWithCostList.Count) ? (nowlv + 1) : nowlv;
			UpdateAbilitySelection(abilityUIList[i], true, abilityAry[i],
				sprites.GetSprite(abilityAry[i]), nowlv, nextlv);
			weaponSummaryText[i].SetLangKey(data.AbilityText);
			weaponSummaryText[i].SetText(lg.GetText(data.AbilityText));
			// Level 1 reads index 0, so a stored level of 0 would be out of range.
			sb.AppendLine(data.AbilityWithCostList[nowlv - 1].val.ToString());
		}
		for (; i < abilityUIList.Count; i++) {
			sb.AppendLine();
			UpdateAbilitySelection(abilityUIList[i], false);
		}
		nowValue.text = sb.ToString();
		UpdateUpgradeOperation();
	}

	/// <summary>
	/// The defaults lv=1 and nextlv=1 make a hidden slot count as max level with an empty ability.
	/// </summary>
	void UpdateAbilitySelection(UpgradeAbilityUICtrl abilityUI, bool active, string ability = "",
		Sprite sr = null, int lv = 1, int nextlv = 1) {
		abilityUI.toggle.gameObject.SetActive(active);
		abilityUI.icon.sprite = sr;
		StringBuilder sb = new StringBuilder("LV");
		sb.Append(lv.ToString());
		abilityUI.lvText.text = sb.ToString();
		if (lv == nextlv) {
			abilityUI.maxlevel = true;
		}
		else {
			abilityUI.toLvText.text = nextlv.ToString();
			abilityUI.maxlevel = false;
		}
		// Always hidden here; UpdateUpgradeOperation shows it only for the selected ability when
		// it is not at max level.
		abilityUI.toLvText.gameObject.SetActive(false);
		abilityUI.ability = ability;
	}
	
	void UpdateUpgradeOperation() {
		var gCfg = MonoSingleton<GlobalConfig>.Instance;
		var gData = MonoSingleton<GameData>.Instance;
		var data = gCfg.GetUpgrade(selectedTarget.target + selectedAbility.ability);
		int nowlv = gData.GetUpgradeLv(data.Target + selectedAbility.ability);
		int nextlv = (nowlv < data.AbilityWithCostList.Count) ? (nowlv + 1) : nowlv;
		//reset arrow
		foreach (var p in summaryArrow)
			p.SetActive(false);
		StringBuilder sb = new StringBuilder();
		if (nowlv != nextlv) {
			//show data
			int i = 0;
			// Pads blank lines so the next value lands on the selected ability's row. With
			// abilityNumber 2 there are two blank lines, then the value, then blank lines from i=3
			// up to abilityUIList.Count.
			for (int j = 0; j < selectedAbility.abilityNumber; j++) {
				i++;
				sb.AppendLine();
			}
			AbilityWithCost nowkv = data.AbilityWithCostList[nowlv - 1];
			AbilityWithCost nextkv = data.AbilityWithCostList[nextlv - 1];
			i++;
			sb.AppendLine(nextkv.val.ToString());
			//show arrow
			summaryArrow[selectedAbility.abilityNumber].SetActive(true);
			for (int j = i; j < abilityUIList.Count; j++) {
				sb.AppendLine();
			}
			levelMax.gameObject.SetActive(false);
			upgradeable.SetActive(true);
			//show description
			float displayNum = 0;
			// Absolute shows the raw difference; percent shows the reduction relative to the
			// current value, e.g. now 2.0 and next 1.5 gives (1 - 0.75) * 100 = 25.
			switch (data.Display) {
			case UpgradeConfig.DisplayType.absolute:
				displayNum = Mathf.Abs(nextkv.val - nowkv.val);
				break;
			case UpgradeConfig.DisplayType.percent:
				displayNum = (1.0f - nextkv.val/nowkv.val) * 100;
				break;
			}
			upgradeDes.SetLangKey(data.Description,
				nextlv.ToString(), displayNum.ToString());
			// The description text is a format string taking the next level as {0} and displayNum
			// as {1}.
			upgradeDes.SetText(string.Format(MonoSingleton<LangMgr>.Instance.GetText(data.Description),
				nextlv, displayNum));
			//show require
			requireCoin.text = nextkv.coin.ToString();
			requireToken.text = nextkv.token.ToString();
			// Enabled only when both balances cover the next level's cost.
			upgradeBtn.interactable = (gData.GameCoin >= nextkv.coin) &&
						(gData.GameToken >= nextkv.token);
		}
		else {
			levelMax.gameObject.SetActive(true);
			upgradeable.SetActive(false);
		}
		// At max level sb is empty, so the after column is cleared.
		afterValue.text = sb.ToString();
		selectedAbility.toLvText.gameObject.SetActive(!selectedAbility.maxlevel);
	}

	/// <summary>
	/// Switching target resets the selection to the first ability slot and turns its toggle on
	/// before rebuilding.
	/// </summary>
	public void OnTargetSelectionChanged(UpgradeTargetUICtrl target) {
		selectedTarget = target;
		selectedAbility = abilityUIList[0];
		selectedAbility.toggle.isOn = true;
		UpdateTargetInfo();
	}

	public void OnAbilitySelectionChanged(UpgradeAbilityUICtrl abilityUI) {
		// Re-selecting the same slot does nothing; otherwise the previous slot's next-level text
		// is hidden first.
		if (selectedAbility != abilityUI) {
			selectedAbility.toLvText.gameObject.SetActive(false);
			selectedAbility = abilityUI;
			UpdateUpgradeOperation();
		}
	}

	/// <summary>
	/// Recomputes the level from saved data, then deducts the next level's cost, records the coin
	/// spend, stores the new level and redraws the page.
	/// </summary>
	public void OnUpgradeClick() {
		var gCfg = MonoSingleton<GlobalConfig>.Instance;
		var gData = MonoSingleton<GameData>.Instance;
		var data = gCfg.GetUpgrade(selectedTarget.target + selectedAbility.ability);
		int nowlv = gData.GetUpgradeLv(data.Target + selectedAbility.ability);
		int nextlv = (nowlv < data.AbilityWithCostList.Count) ? (nowlv + 1) : nowlv;
		AbilityWithCost nextkv = data.AbilityWithCostList[nextlv - 1];
		gData.GameCoin -= nextkv.coin;
		gData.GameToken -= nextkv.token;
		gData.SetHistoryRecordAdd(HistoryRecordType.CoinSpend, nextkv.coin);
		gData.SetUpgradeLv(selectedTarget.target + selectedAbility.ability, nextlv);
		UpdateTargetInfo();
		shopCtrl.UpdateMessage("msg_upgrade", true);
		GameAnalytics.NewDesignEvent(
			Common.StringJoin(":", "Upgrade", selectedTarget.target, selectedAbility.ability,
			"UpgradeToLV" + nextlv.ToString("d2")));

		//check the working scene and update what it need to
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "game") {
			// The gate upgrade raises the HP cap, then heals by the gap between the new and old
			// values so current health rises with it; 100 to 120 cures 20.
			if (selectedTarget.target == "gatehp") {
				var ingameMgr = MonoSingleton<InGameMgr>.Instance;
					ingameMgr.UpdateGateHPLimit(false);
				float nowHealth = data.AbilityWithCostList[nowlv - 1].val;
				ingameMgr.CureGate(Mathf.RoundToInt(nextkv.val - nowHealth));//fix rounding error
			}
			else{
				MonoSingleton<WeaponMgr>.Instance.UpdateWeaponCfg(false);
			}
			UpdateHistoryRecord();
		}
		else {
			// Outside the game scene the front page weapons are rebuilt and data is saved here;
			// the in-game branch does not call Save.
			MonoSingleton<FrontPage>.Instance.InitialWeapon(false);
			UpdateHistoryRecord();
			gData.Save();
		}
	}

	/// <summary>
	/// Increments the per-target upgrade counter; an unknown target is only logged.
	/// </summary>
	void UpdateHistoryRecord() {
		GameData gData = MonoSingleton<GameData>.Instance;
		switch (selectedTarget.target) {
		case "pistol":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradePistolCount, 1);
			break;
		case "shotgun":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeShotgunCount, 1);
			break;
		case "machinegun":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeMachinegunCount, 1);
			break;
		case "minigun":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeMinigunCount, 1);
			break;
		case "grenade":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeGrenadeCount, 1);
			break;
		case "nuke":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeNukeCount, 1);
			break;
		case "tacticalmine":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeTacticalmineCount, 1);
			break;
		case "gatehp":
			gData.SetHistoryRecordAdd(HistoryRecordType.UpgradeGateHPCount, 1);
			break;
		default:
			Log.L("no selectedTarget.target: " + selectedTarget.target);
			break;
		}
	}

	#endregion function
}
