/*
 * Drives one on-screen mission card: it picks or restores a goal for one mission type, counts
 * progress from the matching static game event, and turns the card into a claimable reward once
 * the goal is reached. Init must run first to cache the card's child widgets and the static type
 * count. CreateRandomMission or LoadMission then sets missionType and calls
 * SubscribeToMissionType, which fills in the goal, reward type and UI and attaches one handler.
 * Each handler raises completionValue and the slider, then CheckMissionCompleted clamps the value
 * and, on an exact match, unsubscribes and calls MissionCompleted. Clicking the reward button
 * grants the reward, FadeOutMission hides the card, and DeleteButton resets it and raises
 * OnMissionCompleted so the card can be reused.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using GameAnalyticsSDK;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One instance per mission card; all progress state lives in the public double fields, so a caller
/// that saves missions reads them and restores them through LoadMission.
/// </summary>
public class Mission : MonoBehaviour {
	#region DELEGATES
	/// <summary>
	/// Receives the card itself after DeleteButton has reset its goal and value, so listeners see
	/// an emptied card ready for reuse.
	/// </summary>
	public delegate void OnMissionComplete(Mission mission);
	#endregion

	#region ENUMS
	public enum REWARD_TYPE
	{
		MONEY,
		GEMS,
		BOXES
	}
	#endregion

	#region EVENTS
	public delegate void TutorialMission1(TutorialManager.TUTORIAL_TYPES index);

	/// <summary>
	/// Raised only from DeleteButton, at the end of the fade-out, never at the moment the goal is
	/// reached.
	/// </summary>
	public static event OnMissionComplete OnMissionCompleted;
	/// <summary>
	/// Raised through SendTutorialEvent with TUT_MISSIONS1 the first time a mission completes while
	/// tutorial step 4 is unfinished.
	/// </summary>
	public static event TutorialMission1 tutorialMission1;
	#endregion

	#region PUBLIC_METHODS
	/// <summary>
	/// The child indices form a fixed contract with the card prefab: 0 shine, 1 background, 2
	/// description, 3 reward info, 4 slider, 5 complete badge, 6 reward button. Reordering the
	/// prefab breaks these lookups.
	/// </summary>
	public void Init(Transform missionCanvas, GameObject missionButton, Sprite gold, Sprite gem, Sprite box)
	{
		numMissionTypes = 0;
		this.missionCanvas = missionCanvas;

		//Obtain references
		backgroundImage = transform.GetChild(1).GetComponent<Image>();
		shineImage = transform.GetChild(0).gameObject;
		missionDescriptionText = transform.GetChild(2).GetComponent<Text>();

		completionSlider = transform.GetChild(4).GetComponent<Slider>();
		sliderFill = completionSlider.transform.GetChild(1).GetChild(0).GetComponent<Image>();
		completionText = completionSlider.transform.GetChild(3).GetComponent<Text>();
		rewardButton = transform.GetChild(6).GetComponent<Button>();
		rewardInfo = transform.GetChild(3).gameObject;
		prizeImage = rewardInfo.transform.GetChild(0).GetComponent<Image>();
		prizeText = rewardInfo.transform.GetChild(1).GetComponent<Text>();
		completeMissionImage = transform.GetChild(5).gameObject;
		missionManager = GameObject.Find("MissionsManager").GetComponent<MissionManager>();

		goldImage = gold;
		gemImage = gem;
		boxImage = box;
		prizeImage.sprite = gemImage;

		rewardInfo.SetActive(false);
		// The listener is added once here; calling Init twice on the same card would make one
		// click grant the reward twice.
		rewardButton.onClick.AddListener(delegate { GiveReward(); });
		rewardButton.interactable = false;

		completionSlider.value = 0;
		// Starts the card half transparent, ignoring time scale; MissionCompleted later raises it
		// to full alpha.
		backgroundImage.CrossFadeAlpha(0.5f, 0.1f, true);

		ColorUtility.TryParseHtmlString("#3982C4FF", out normalColor);
		ColorUtility.TryParseHtmlString("#36CFFFFF", out completeMissionColor);

		// Static and shared by every card; CreateRandomMission draws from this count, so at least
		// one Init must run before any random mission is created.
		numMissionTypes = Enum.GetNames(typeof(MissionManager.MISSION_TYPE)).Length;
	}

	/// <summary>
	/// With null, four types are excluded by default; a caller-supplied list replaces that default
	/// entirely and is kept by reference, not copied.
	/// </summary>
	public void CreateRandomMission(List<MissionManager.MISSION_TYPE> avoidMissions = null)
	{
		int rdm = 0;
		bool isAMissionToAvoid = false;

		rewardInfo.SetActive(false);
		backgroundImage.transform.DOScale(1, 0);

		if (avoidMissions == null)
		{
			missionsToAvoid = new List<MissionManager.MISSION_TYPE>();
			missionsToAvoid.Add(MissionManager.MISSION_TYPE.ACCUMULATE_MONEY);
			missionsToAvoid.Add(MissionManager.MISSION_TYPE.OPEN_CHESTS);
			missionsToAvoid.Add(MissionManager.MISSION_TYPE.ROLL_ROULETTE);
			missionsToAvoid.Add(MissionManager.MISSION_TYPE.GET_BOXES);
		}
		else
		{
			missionsToAvoid = avoidMissions;
		}

		// At least one value in 1..numMissionTypes-1 must be missing from the avoid list, or this
		// loop keeps drawing.
		do
		{
			isAMissionToAvoid = false;
			// The int overload excludes its upper bound, so with 11 enum names the draw gives
			// 1..10 and enum value 0 is never picked.
			rdm = UnityEngine.Random.Range(1, numMissionTypes);

			for (int i = 0; i < missionsToAvoid.Count; ++i)
			{
				if (rdm == (int)missionsToAvoid[i])
				{
					isAMissionToAvoid = true;
				}
			}
		} while (isAMissionToAvoid);

		// The random draw still runs when forcing; only its result is discarded in favour of
		// MissionManager.sMissionType.
		if (!forceMissionType)
		{
			missionType = (MissionManager.MISSION_TYPE)rdm;
		}
		else
		{
			missionType = MissionManager.sMissionType;
		}

		SubscribeToMissionType();
		gameObject.SetActive(true);
		ShowButton();
	}

	/// <summary>
	/// Flags are set before SubscribeToMissionType so the saved goal and value survive;
	/// isMissionLoaded is true only for the duration of this call.
	/// </summary>
	public void LoadMission(MissionManager.MISSION_TYPE type, REWARD_TYPE rewardT, double rewardQ, double completionValue, double completionGoal, bool isCompleted)
	{
		isMissionLoaded = true;
		isMissionCompletedFromLoad = isCompleted;
		this.completionGoal = completionGoal;
		this.completionValue = completionValue;

		rewardInfo.SetActive(false);
		missionType = type;
		gameObject.SetActive(true);
		ShowButton();

		// Stored after ShowButton but before subscribing; SubscribeToMissionType keeps this saved
		// type only when isCompleted is true, otherwise it rolls a new one.
		rewardType = rewardT;
		rewardQuantity = rewardQ;

		SubscribeToMissionType();
		isMissionLoaded = false;
	}
	#endregion

	#region PRIVATE_METHODS
	/// <summary>
	/// Draws 0..99; values 0 through 10 give BOXES (11 in 100), every other value gives MONEY.
	/// </summary>
	private REWARD_TYPE GetRandomRewardType()
	{
		int rn = UnityEngine.Random.Range(0, 100);
		REWARD_TYPE rt = REWARD_TYPE.MONEY;

		if (rn >= 0 && rn <= 10)
		{
			rt = REWARD_TYPE.BOXES;
		}
		else if (rn > 10 && rn <= 100)
		{
			rt = REWARD_TYPE.MONEY;
		}

		return rt;
	}

	/// <summary>
	/// Reads the rewardType field, so rewardType must be set before this is called; GEMS gives 2 or
	/// 3 because the int upper bound is exclusive.
	/// </summary>
	private double GetRandomRewardQuantity(double completionGoal)
	{
		double quantity = 0;

		//Prize for money
		switch (rewardType)
		{
			case REWARD_TYPE.MONEY:
				quantity = GetMoneyRandomQuantity(completionGoal);
				break;
			case REWARD_TYPE.GEMS:
				quantity = UnityEngine.Random.Range(2, 4);
				break;
			case REWARD_TYPE.BOXES:
				quantity = 1;
				break;
		}

		return quantity;
	}

	/// <summary>
	/// Example: a highest enemy coin value of 10 gives a draw between 30 and 60, say 41.2, rounded
	/// up to 42; any draw of 1 or less becomes 2.
	/// </summary>
	private double GetMoneyRandomQuantity(double completionGoal)
	{
		double quantity = Global.GlobalMethods.GetRandomDouble(Global.GlobalMethods.GetHighestEnemyCoinValue() * 3, Global.GlobalMethods.GetHighestEnemyCoinValue() * 6);

		if (quantity <= 1)
		{
			quantity = 2;
		}

		return Math.Ceiling(quantity);
	}

	private void SetRewardInfo()
	{
		// Text entry 16 of the missions table followed by the formatted quantity.
		prizeText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 16) + ": " + Utils.ParseNumber(rewardQuantity);

		//Prize for money
		switch (rewardType)
		{
			case REWARD_TYPE.MONEY:
				prizeImage.sprite = goldImage;
				break;
			case REWARD_TYPE.GEMS:
				prizeImage.sprite = gemImage;
				break;
			case REWARD_TYPE.BOXES:
				prizeImage.sprite = boxImage;
				break;
		}
	}

	/// <summary>
	/// Re-rolls the quantity for every mission except one loaded as already completed, which keeps
	/// its saved amount so reloading cannot change a pending reward.
	/// </summary>
	private void SetReward()
	{
		if ((!isMissionLoaded) || (isMissionLoaded && !isMissionCompletedFromLoad))
		{
			rewardQuantity = GetRandomRewardQuantity(completionGoal);
		}
		SetRewardInfo();

		rewardInfo.SetActive(true);
	}

	/// <summary>
	/// Each case follows one pattern: keep a loaded positive goal or roll a new one, roll a reward
	/// type unless the mission was restored as completed, size the slider, write texts, then detach
	/// and reattach the handler so it is never registered twice.
	/// </summary>
	private void SubscribeToMissionType()
	{
		switch (missionType)
		{
			case MissionManager.MISSION_TYPE.DAMAGE:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = Global.GlobalMethods.GetRandomDouble(GameController.dpt * 300, GameController.dpt * 1000);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 0) + " <color=yellow><b>" + Utils.ParseNumber(completionGoal) + "</b></color>  " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 1);

				DamageSystem.OnTapDamageDealt -= DamageDealt;
				DamageSystem.OnTapDamageDealt += DamageDealt;
				break;
			case MissionManager.MISSION_TYPE.MAKE_MONEY:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = Global.GlobalMethods.GetRandomDouble(Global.GlobalMethods.GetHighestEnemyCoinValue() * 30, Global.GlobalMethods.GetHighestEnemyCoinValue() * 100);

				if (!isMissionCompletedFromLoad)
					rewardType = REWARD_TYPE.MONEY;

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 2) + " <color=yellow><b>" + Utils.ParseNumber(completionGoal) + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 3);

				GameController.OnMoneyAdded -= MoneyMade;
				GameController.OnMoneyAdded += MoneyMade;
				break;
			case MissionManager.MISSION_TYPE.ACCUMULATE_MONEY:
				// Progress here is the player's total money, so the starting point is the current
				// balance rather than zero.
				double initialMoney = GameController.money;
				double realMoney = GameController.money;

				// A zero or negative balance is treated as 2, so the goal still lands between 4.5
				// and 6 instead of collapsing to zero.
				if (initialMoney <= 0)
					initialMoney = 2;

				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = Global.GlobalMethods.GetRandomDouble(initialMoney + initialMoney * 1.25, initialMoney + initialMoney * 2);

				if (!isMissionCompletedFromLoad)
					rewardType = REWARD_TYPE.MONEY;

				completionSlider.minValue = Mathf.Floor((float)realMoney);
				completionSlider.maxValue = Mathf.Ceil((float)completionGoal);
				completionSlider.value = completionSlider.minValue;

				// Overwrites any saved value, even on load, because the current balance is the
				// true progress.
				completionValue = realMoney;

				completionText.text = realMoney + " / " + Utils.ParseNumber(completionGoal);
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 4) + " <color=yellow><b>" + Utils.ParseNumber(completionGoal) + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 3);

				GameController.OnMoneyAdded -= MoneyAccumulated;
				GameController.OnMoneyAdded += MoneyAccumulated;
				break;
			case MissionManager.MISSION_TYPE.REACH_LEVEL:
				// World level 0 is counted as level 1. Example: level 7 gives a goal of 12 to 17,
				// since the int upper bound is exclusive.
				int currentLevel = LevelController.worldLevel == 0 ? 1 : LevelController.worldLevel;

				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(currentLevel + 5, currentLevel + 11);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.minValue = currentLevel;
				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = currentLevel;
				// Progress is reset to the current level on every subscribe, loaded or not.
				completionValue = currentLevel;
				completionText.text = currentLevel + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 5) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color>";

				LevelController.OnLevelAdded -= LevelReached;
				LevelController.OnLevelAdded += LevelReached;
				break;
			case MissionManager.MISSION_TYPE.KILL_BOSS:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(1, 3);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 6) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 7); ;

				DamageSystem.OnBossKilled -= BossKilled;
				DamageSystem.OnBossKilled += BossKilled;
				break;
			case MissionManager.MISSION_TYPE.KILL_ENEMIES:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(20, 81);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 6) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 8); ;

				DamageSystem.OnEnemyKilled -= EnemyKilled;
				DamageSystem.OnEnemyKilled += EnemyKilled;
				break;
			case MissionManager.MISSION_TYPE.OPEN_CHESTS:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(1, 3);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 9) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 10); ;

				ChestEvent.OnChestPickedUp -= ChestPickedUp;
				ChestEvent.OnChestPickedUp += ChestPickedUp;
				break;
			case MissionManager.MISSION_TYPE.LEVEL_UP:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(10, 41);

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 11) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 12); ;

				Tripulation.OnLevelUpgraded -= CrewMemberLeveledUp;
				Tripulation.OnLevelUpgraded += CrewMemberLeveledUp;
				break;
			case MissionManager.MISSION_TYPE.GET_BOXES:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = UnityEngine.Random.Range(2, 4);

				if (!isMissionCompletedFromLoad)
					rewardType = REWARD_TYPE.MONEY;

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 9) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 13); ;

				CargoBox.OnCargoBoxPickedUp -= BoxPickedUp;
				CargoBox.OnCargoBoxPickedUp += BoxPickedUp;
				break;
			case MissionManager.MISSION_TYPE.ROLL_ROULETTE:
				if (!isMissionLoaded || completionGoal <= 0)
					completionGoal = 1;

				if (!isMissionCompletedFromLoad)
					rewardType = GetRandomRewardType();

				completionSlider.maxValue = (float)completionGoal;
				completionSlider.value = (float)completionValue;
				completionText.text = completionValue.ToString() + " / " + completionGoal.ToString();
				missionDescriptionText.text = LM.GetText(Global.GlobalConstants.T_MISSIONS, 14) + " <color=yellow><b>" + completionGoal.ToString() + "</b></color> " + LM.GetText(Global.GlobalConstants.T_MISSIONS, 15); ;

				Wheel.OnWheelSpinned -= WheelSpinned;
				Wheel.OnWheelSpinned += WheelSpinned;
				break;
		}

		// Only reports a non-positive goal to analytics; the mission still proceeds with that
		// goal.
		if (completionGoal <= 0)
		{
			GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Mission] A mission was generated with a completionGoal of 0 or less");
		}

		// A loaded mission whose saved value already equals its goal completes at once here.
		CheckMissionCompleted();
	}

	/// <summary>
	/// Detaches only the handler for the current missionType, so missionType must not change
	/// between subscribe and unsubscribe.
	/// </summary>
	private void UnSubscribeToMissionType()
	{
		switch (missionType)
		{
			case MissionManager.MISSION_TYPE.DAMAGE:
				DamageSystem.OnTapDamageDealt -= DamageDealt;
				break;
			case MissionManager.MISSION_TYPE.MAKE_MONEY:
				GameController.OnMoneyAdded -= MoneyMade;
				break;
			case MissionManager.MISSION_TYPE.ACCUMULATE_MONEY:
				GameController.OnMoneyAdded -= MoneyAccumulated;
				break;
			case MissionManager.MISSION_TYPE.REACH_LEVEL:
				LevelController.OnLevelAdded -= LevelReached;
				break;
			case MissionManager.MISSION_TYPE.KILL_BOSS:
				DamageSystem.OnBossKilled -= BossKilled;
				break;
			case MissionManager.MISSION_TYPE.KILL_ENEMIES:
				DamageSystem.OnEnemyKilled -= EnemyKilled;
				break;
			case MissionManager.MISSION_TYPE.OPEN_CHESTS:
				ChestEvent.OnChestPickedUp -= ChestPickedUp;
				break;
			case MissionManager.MISSION_TYPE.LEVEL_UP:
				Tripulation.OnLevelUpgraded -= CrewMemberLeveledUp;
				break;
			case MissionManager.MISSION_TYPE.GET_BOXES:
				CargoBox.OnCargoBoxPickedUp -= BoxPickedUp;
				break;
			case MissionManager.MISSION_TYPE.ROLL_ROULETTE:
				Wheel.OnWheelSpinned -= WheelSpinned;
				break;
		}
	}

	private void DamageDealt(double damageDealt)
	{
		completionValue += damageDealt;
		// The slider and completionValue advance separately; they match only because both start
		// from the same value in SubscribeToMissionType.
		completionSlider.value += (float)damageDealt;
		CheckMissionCompleted();
	}

	private void MoneyMade(double money)
	{
		completionValue += money;
		completionSlider.value += (float)money;

		CheckMissionCompleted();
	}

	/// <summary>
	/// Counts only money added after subscribing, added on top of the starting balance; spending is
	/// not subtracted.
	/// </summary>
	private void MoneyAccumulated(double money)
	{
		completionValue += money;
		completionSlider.value += (float)money;

		CheckMissionCompleted();
	}

	private void LevelReached()
	{
		// The value takes the absolute world level while the slider moves one step per event,
		// which keeps them in step when levels come one at a time.
		completionValue = LevelController.worldLevel;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void EnemyKilled()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void BossKilled()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void BoxPickedUp()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void ChestPickedUp()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void CrewMemberLeveledUp()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	private void WheelSpinned()
	{
		completionValue++;
		completionSlider.value++;
		CheckMissionCompleted();
	}

	/// <summary>
	/// Overshoot is clamped so exact equality can fire. Example: goal 50, value 48, damage 5 gives
	/// 53, clamped to 50, and the mission completes.
	/// </summary>
	private void CheckMissionCompleted()
	{
		if (completionValue > completionGoal)
		{
			completionValue = completionGoal;
		}

		completionText.text = Utils.ParseNumber(completionValue) + " / " + Utils.ParseNumber(completionGoal);

		if (completionValue == completionGoal)
		{
			// Detaching first stops later events from re-entering completion for the same mission.
			UnSubscribeToMissionType();
			MissionCompleted();
		}
	}

	/// <summary>
	/// Leaves the card claimable: the reward is set, the button is enabled, and the card starts
	/// pulsing until the player clicks it.
	/// </summary>
	private void MissionCompleted()
	{
		SetReward();
		isMissionCompleted = true;

		sliderFill.color = completeMissionColor;
		rewardButton.interactable = true;
		completeMissionImage.SetActive(true);

		backgroundImage.CrossFadeAlpha(1, 0.5f, false);

		completeMissionImage.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);
		completeMissionImage.transform.GetChild(0).GetComponent<Text>().CrossFadeAlpha(1, 0.5f, false);

		//Shines
		shineImage.SetActive(true);

		//Animation
		tweenName = "mission" + UnityEngine.Random.Range(0, 1000);
		// Loops forever between scale 1 and 0.95; only the DOKill in FadeOutMission or
		// CompleteWithoutReward stops it.
		backgroundImage.transform.parent.transform.DOScale(0.95f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

		// Paired with RemoveMissionToCounter in FadeOutMission, so every completed card adds
		// exactly one until it is cleared.
		missionManager.AddMissionToCounter();

		if (!Global.GlobalVariables.GetTutorialCompleted(4))
		{
			// If the tutorial object is missing it is created first, and the event is sent once
			// its init finishes; otherwise it is sent at once.
			TutorialManager.OnFinishedInit += SendTutorialEvent;
			if (Global.GlobalVariables.tutorialGO == null)
				Global.GlobalVariables.InstantiateTutorial();
			else
				SendTutorialEvent();
		}
	}

	private void SendTutorialEvent()
	{
		// Removing itself first makes this one-shot, whichever path invoked it.
		TutorialManager.OnFinishedInit -= SendTutorialEvent;

		if (tutorialMission1 != null)
			tutorialMission1(TutorialManager.TUTORIAL_TYPES.TUT_MISSIONS1);
	}

	/// <summary>
	/// Bound to the reward button in Init and reachable only once rewardButton.interactable is
	/// true, which happens only after completion.
	/// </summary>
	private void GiveReward()
	{
		bool fadeOut = true;

		switch (rewardType)
		{
			case REWARD_TYPE.MONEY:
				GameController.AddMoney(rewardQuantity, true, false);
				RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, (int)(double)rewardQuantity);
				break;
			case REWARD_TYPE.GEMS:
				TryGiveGems();

				// TryGiveGems fades the card itself only when the grant is sent, so when offline
				// or logged out the card stays and the player can click again.
				fadeOut = false;
				break;
			case REWARD_TYPE.BOXES:
				// Adds one box per unit of quantity; the quantity is 1 whenever the BOXES reward
				// was rolled.
				for (int i = 0; i < (double)rewardQuantity; ++i)
				{
					Warehouse.AddBox();
				}
				RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.BOXES, (int)(double)rewardQuantity);
				break;
		}

		GameAnalytics.NewDesignEvent("Statistics:Missions:Rewarded");

		if (fadeOut)
			FadeOutMission();
	}

	/// <summary>
	/// The loading indicator shown here is hidden by whichever PlayFab callback runs, success or
	/// failure.
	/// </summary>
	private void TryGiveGems()
	{
		if (InternetChecker.IsConnected(true) && rewardType == REWARD_TYPE.GEMS && PlayFabClientAPI.IsClientLoggedIn())
		{
			BuyConfirmation.ShowLoading(true);

			RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, (int)(double)rewardQuantity);

			//GEMAS
			if ((double)rewardQuantity > 6)
			{
				GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Info, "[GEMAS][Mission] Se entregan " + (int)(double)rewardQuantity);
				// Any quantity above 6 is logged as an info event and capped at 6 before the
				// request is built.
				rewardQuantity = 6;
			}

			PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest()
			{
				VirtualCurrency = StoreController.VC,
				Amount = (int)(double)rewardQuantity
			}, OnVirtualCurrencyAdded, OnVirtualCurrencyAddFailed);

			// Runs right after sending the request, without waiting for the server to answer.
			FadeOutMission();
		}
	}

	/// <summary>
	/// Clears the completed flags, stops the pulse, fades every element over one second and hands
	/// the rest of the reset to DeleteButton.
	/// </summary>
	private void FadeOutMission()
	{
		missionManager.RemoveMissionToCounter();

		isMissionCompleted = false;
		isMissionCompletedFromLoad = false;

		// Passing true completes the looping tween before killing it, and the scale tween then
		// returns the card to full size.
		backgroundImage.transform.parent.transform.DOKill(true);
		backgroundImage.transform.parent.transform.DOScale(1, 0.05f);

		rewardButton.interactable = false;

		backgroundImage.CrossFadeAlpha(0, 1, false);

		completeMissionImage.GetComponent<Image>().CrossFadeAlpha(0, 1, false);
		completeMissionImage.transform.GetChild(0).GetComponent<Text>().CrossFadeAlpha(0, 1, false);

		prizeImage.CrossFadeAlpha(0, 1, false);
		prizeText.CrossFadeAlpha(0, 1, false);
		missionDescriptionText.CrossFadeAlpha(0, 1, false);
		completionText.CrossFadeAlpha(0, 1, false);

		completionSlider.gameObject.SetActive(false);
		shineImage.SetActive(false);

		StartCoroutine(DeleteButton());
	}

	private void OnVirtualCurrencyAddFailed(PlayFabError error)
	{
		BuyConfirmation.ShowLoading(false);
	}

	private void OnVirtualCurrencyAdded(ModifyUserVirtualCurrencyResult result)
	{
		GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, StoreController.VC, result.BalanceChange, "mission", "missioncompleted");
		BackEndManager.SendEventVirtualCurrencyModified();
		BuyConfirmation.ShowLoading(false);
	}

	private IEnumerator DeleteButton()
	{
		// The cached half-second wait lets part of the one-second fades play before the card is
		// hidden.
		yield return shortWait;

		rewardButton.gameObject.SetActive(false);
		gameObject.SetActive(false);
		// Detaching and reattaching places the card last among the canvas children, so reused
		// cards move to the end of the list.
		transform.SetParent(null);
		transform.SetParent(missionCanvas);
		completionGoal = 0;

		completionSlider.minValue = 0;
		completionSlider.value = 0;
		sliderFill.color = normalColor;

		completionValue = 0;

		// Raised after the reset, so a listener that reuses this card immediately starts from a
		// zero goal and value.
		if (OnMissionCompleted != null)
			OnMissionCompleted(this);
	}

	/// <summary>
	/// Undoes FadeOutMission's hiding: the background snaps to half alpha and the texts fade back
	/// in over three seconds.
	/// </summary>
	private void ShowButton()
	{
		backgroundImage.CrossFadeAlpha(0.5f, 0, true);

		prizeImage.CrossFadeAlpha(1, 3, false);
		prizeText.CrossFadeAlpha(1, 3, false);
		completeMissionImage.SetActive(false);

		rewardButton.gameObject.SetActive(true);

		missionDescriptionText.CrossFadeAlpha(1, 3, false);
		completionText.CrossFadeAlpha(1, 3, false);

		completionSlider.gameObject.SetActive(true);
	}

	/// <summary>
	/// Removes a mission without granting anything: an already completed card fades out directly,
	/// and an unfinished one runs the completion visuals and the fade-out in a single frame.
	/// </summary>
	public void CompleteWithoutReward()
	{
		UnSubscribeToMissionType();

		if (isMissionCompleted)
		{
			FadeOutMission();
		}
		else
		{
			sliderFill.color = completeMissionColor;
			rewardButton.interactable = true;
			completeMissionImage.SetActive(true);

			backgroundImage.CrossFadeAlpha(1, 0.5f, false);

			completeMissionImage.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);
			completeMissionImage.transform.GetChild(0).GetComponent<Text>().CrossFadeAlpha(1, 0.5f, false);

			//Shines
			shineImage.SetActive(true);

			//Animation
			tweenName = "mission" + UnityEngine.Random.Range(0, 1000);
			backgroundImage.transform.parent.transform.DOScale(0.95f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);

			// Adding and then removing leaves the manager's counter unchanged for a mission that
			// never reached its goal.
			missionManager.AddMissionToCounter();

			missionManager.RemoveMissionToCounter();

			isMissionCompleted = false;

			backgroundImage.transform.parent.transform.DOKill(true);
			backgroundImage.transform.parent.transform.DOScale(1, 0.05f);

			rewardButton.interactable = false;

			backgroundImage.CrossFadeAlpha(0, 1, false);

			completeMissionImage.GetComponent<Image>().CrossFadeAlpha(0, 1, false);
			completeMissionImage.transform.GetChild(0).GetComponent<Text>().CrossFadeAlpha(0, 1, false);

			prizeImage.CrossFadeAlpha(0, 1, false);
			prizeText.CrossFadeAlpha(0, 1, false);
			missionDescriptionText.CrossFadeAlpha(0, 1, false);
			completionText.CrossFadeAlpha(0, 1, false);

			completionSlider.gameObject.SetActive(false);
			shineImage.SetActive(false);

			StartCoroutine(DeleteButton());
		}
	}

	/// <summary>
	/// Static events hold references to this instance, so every handler is removed whatever the
	/// current mission type, to stop events reaching a destroyed card.
	/// </summary>
	private void OnDestroy()
	{
		TutorialManager.OnFinishedInit -= SendTutorialEvent;
		Wheel.OnWheelSpinned -= WheelSpinned;
		CargoBox.OnCargoBoxPickedUp -= BoxPickedUp;
		Tripulation.OnLevelUpgraded -= CrewMemberLeveledUp;
		ChestEvent.OnChestPickedUp -= ChestPickedUp;
		DamageSystem.OnEnemyKilled -= EnemyKilled;
		DamageSystem.OnBossKilled -= BossKilled;
		LevelController.OnLevelAdded -= LevelReached;
		GameController.OnMoneyAdded -= MoneyAccumulated;
		GameController.OnMoneyAdded -= MoneyMade;
		DamageSystem.OnTapDamageDealt -= DamageDealt;
	}
	#endregion

	#region VARIABLES
	private string tweenName = string.Empty;
	/// <summary>
	/// When true, CreateRandomMission uses MissionManager.sMissionType instead of the random draw.
	/// </summary>
	public bool forceMissionType = false;
	private bool isMissionLoaded = false;
	public bool isMissionCompleted = false;
	/// <summary>
	/// True when a mission was restored as already completed; it keeps the saved reward type and
	/// quantity, and FadeOutMission clears it.
	/// </summary>
	public bool isMissionCompletedFromLoad = false;
	private GameObject missionButtonPrefab;
	private Transform missionCanvas;
	private Text completionText;
	private Text missionDescriptionText;
	private Button rewardButton;
	private Text getRewardText;
	private Text prizeText;
	private Slider completionSlider;
	private Image sliderFill;
	private Image backgroundImage;
	private Image prizeImage;
	private GameObject completeMissionImage;
	private GameObject shineImage;
	private GameObject rewardInfo;
	private Sprite goldImage, gemImage, boxImage;
	private Color normalColor;
	private Color completeMissionColor;
	/// <summary>
	/// Cached once so DeleteButton does not allocate a new wait on every fade-out.
	/// </summary>
	private WaitForSeconds shortWait = new WaitForSeconds(0.5f);

	private List<MissionManager.MISSION_TYPE> missionsToAvoid = new List<MissionManager.MISSION_TYPE>();
	public MissionManager.MISSION_TYPE missionType;
	public static int numMissionTypes = 0;

	/// <summary>
	/// Both values are reset to 0 in DeleteButton; SubscribeToMissionType treats a goal of 0 or
	/// less as missing and rolls a new one.
	/// </summary>
	public double completionGoal;
	public double completionValue;
	private MissionManager missionManager;

	public REWARD_TYPE rewardType;
	/// <summary>
	/// Held in the anti-cheat obscured type and cast through double to int wherever a whole count
	/// is needed, which truncates any fraction.
	/// </summary>
	public ObscuredDouble rewardQuantity;
	#endregion
}
