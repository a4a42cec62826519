/*
 * Runs a three-round timed boss event scene. Start reads the stored boss id, level and tap damage
 * from ObscuredPrefs, builds a poster sprite lookup and asks PlayFab for the current event-point
 * balance; Init then wires the UI and opens the first pause screen. Each press of continue calls
 * NextRound, which hides the pause screen and spawns three minions, then two, then the boss; a
 * fourth press ends the event and returns to scene 0. ShowPauseScreen and SetPauseScreenTexts pick
 * the layout and texts from round and BossDefeated. On a win, UpdateDataTexts counts up the
 * results and AddEventPoints credits them, with SetBossStatus recording the outcome; the replay
 * button spends gems through a PlayFab balance check and subtract chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using PlayFab.ClientModels;
using PlayFab;
using GameAnalyticsSDK;
using Spine.Unity;

public class S_Controller : MonoBehaviour
{
	/// <summary>
	/// Chooses the prefab folder, background, name text and status slot for this event.
	/// </summary>
	private int bossID;
	private int baseLevel;
	private double tapDamage;
	/// <summary>
	/// Zero before the first continue press; NextRound raises it, so 1 to 3 spawn waves and 4 ends
	/// the event.
	/// </summary>
	private int round;
	/// <summary>
	/// Holds spawned minions; ClearMinionList empties it without destroying the objects.
	/// </summary>
	private List<GameObject> minionList;
	/// <summary>
	/// Only ever incremented here, once per spawned minion.
	/// </summary>
	private int minionCount;
	private S_CaptainAnimation s_CaptainAnimation;
	/// <summary>
	/// False while a pause screen is shown, true again once it is hidden.
	/// </summary>
	private bool playerCanAttack;
	private bool bossDefeated;
	private TimerController tc;
	private S_FinalWantedPoster poster;
	private SpriteRenderer backgroundSR;
	public Sprite[] backgroundSprites;

	[HideInInspector]
	public Dictionary<string,Sprite> posterDictionary;
	private Sprite[] posterSprites;

	/// <summary>
	/// The event-point balance reported by PlayFab; it stays at its default if the client is not
	/// logged in, the request fails, or the reply has not yet arrived.
	/// </summary>
	private ObscuredFloat basePoints;
	private ObscuredFloat eventPoints;
	private ObscuredFloat totalPoints;

	public Text pauseScreenTextImage1;
	public Text pauseScreenTextImage2;
	public Text dataText1;
	public Text dataText2;
	public Text dataText3;
	public Text dataText4;
	public Text dataText5;

	public Text dataText1_0;
	public Text dataText2_0;
	public Text dataText3_0;
	public Text dataText4_0;
	public Text dataText5_0;

	public Image dataText1_Image;
	public Image dataText2_Image;
	public Image dataText3_Image;
	public Image dataText4_Image;
	public Image dataText5_Image;

	public Image bg1;
	public Image bg2;
	/// <summary>
	/// Layout positions captured in Init, used to put the text images back before each fly-in.
	/// </summary>
	private Vector3 T_pauseScreenTextImage1;
	private Vector3 T_pauseScreenTextImage2;
	private Vector3 T_bg1;
	private Vector3 T_bg2;
		 
	public Button continueButton;
	public Button twitterButton;
	public Button facebookButton;
	public Button replayButton;
	public Button videoButton;
	private Vector3 T_continueButton;
	public SkeletonAnimation bossLogo;
	public Image pauseBackground;

	private int maxRounds = 3;

	/// <summary>
	/// Cached so the count-up loops do not allocate a new wait object every step.
	/// </summary>
	private WaitForSeconds smallWait = new WaitForSeconds(0.01f);
	private WaitForSeconds mediumWait = new WaitForSeconds(0.1f);


	/// <summary>
	/// Read once when the component is created.
	/// </summary>
	private int gemsCost = Global.GlobalVariables.replayCost;
	/// <summary>
	/// Set only by a recorded win, so the PlayFab callbacks write a win at most once; the loss path
	/// can run again.
	/// </summary>
	private bool hasSetBossStatus = false;

	public int Round {
		get {
			return round;
		}
		set {
			round = value;
		}
	}
	public int BossID {
		get {
			return bossID;
		}
		set {
			bossID = value;
		}
	}
	public int BaseLevel {
		get {
			return baseLevel;
		}
		set {
			baseLevel = value;
		}
	}
	public int MinionCount {
		get {
			return minionCount;
		}
		set {
			minionCount = value;
		}
	}
	public double TapDamage {
		get {
			return tapDamage;
		}
		set {
			tapDamage = value;
		}
	}
	public bool PlayerCanAttack {
		get {
			return playerCanAttack;
		}
		set {
			playerCanAttack = value;
		}
	}
	public bool BossDefeated {
		get {
			return bossDefeated;
		}
		set {
			bossDefeated = value;
		}
	}

	void Start ()
	{
		// Hides any loading overlay left by the scene that loaded this one.
		BuyConfirmation.ShowLoading (false);
		int _bossID = ObscuredPrefs.GetInt (Global.GlobalConstants.S_BOSS_ID);
		int _baseLevel = ObscuredPrefs.GetInt (Global.GlobalConstants.S_LEVEL);
		double _dpt = ObscuredPrefs.GetDouble (Global.GlobalConstants.S_DPT);

		posterSprites = Resources.LoadAll<Sprite> ("Atlas/Shichibukai/Tavern/Wanted/tavern");
		posterDictionary = new Dictionary<string, Sprite> ();

		for (int i = 0; i < posterSprites.Length; i++) {
			posterDictionary.Add (posterSprites [i].name, posterSprites [i]);
		}

		// The inventory request is asynchronous, so basePoints may be filled after Init has
		// already run.
		if (PlayFabClientAPI.IsClientLoggedIn ()) {
			GetUserInventoryRequest request = new GetUserInventoryRequest ();
			PlayFabClientAPI.GetUserInventory (request, OnGetUserInventoryResult, OnGetUserInventoryError);
		}

		Init (_bossID, _baseLevel, _dpt);
	}

	private void OnGetUserInventoryResult (GetUserInventoryResult result)
	{
		// Dictionary indexing throws if the EP currency key is absent from the result.
		basePoints = (float)result.VirtualCurrency [StoreController.EP];
	}

	private void OnGetUserInventoryError (PlayFabError error)
	{
		
	}

	/// <summary>
	/// Start always passes all three values, so the defaults apply only to other callers.
	/// </summary>
	private void Init (int _bossID = 0, int _baseLevel = 1, double _dpt = 1f)
	{
		if (minionList == null) {
			minionList = new List<GameObject> ();
		}

		s_CaptainAnimation = GameObject.Find ("Game/CaptainSetup/Captain").GetComponent<S_CaptainAnimation> ();
		poster = gameObject.transform.Find ("UICanvas/WantedPoster_Final").GetComponent<S_FinalWantedPoster> ();
		tc = GameObject.Find ("Game").GetComponent<TimerController> ();
		round = 0;
		maxRounds = 3;
		bossID = _bossID;
		baseLevel = _baseLevel;
		tapDamage = _dpt;
		PlayerCanAttack = true;
		poster.SetupPoster ();
		SetupMap ();

		// Captured before any tween moves these objects, so they hold the layout's resting
		// positions.
		T_pauseScreenTextImage1 = pauseScreenTextImage1.transform.localPosition;
		T_pauseScreenTextImage2 = pauseScreenTextImage2.transform.localPosition;
		T_bg1 = bg1.transform.localPosition;
		T_bg2 = bg2.transform.localPosition;
		T_continueButton = continueButton.transform.localPosition;

		// Each Init call adds another listener to these buttons.
		continueButton.onClick.AddListener (() => {
			StartCoroutine (NextRound ());
		});

		replayButton.onClick.AddListener (() => {
			OnClickFightWithGems ();
		});

		// With round still 0 this shows the intro for round 1.
		StartCoroutine (ShowPauseScreen (true));
	}

	IEnumerator NextRound ()
	{
		round += 1;

		// Round 4 skips hiding and goes straight to EndEvent below.
		if (round <= maxRounds) {
			StartCoroutine (ShowPauseScreen (false));
		}

		if (round == 1) {
			// For BossID 2 in round 1 this loads "Prefabs/Shichibukai/Boss 2/s_2_1".
			GameObject goLoad = Resources.Load ("Prefabs/Shichibukai/Boss " + BossID + "/s_" + BossID + "_" + Round) as GameObject;
			// The one-second wait lets the pause screen fly out before enemies appear.
			yield return new WaitForSeconds (1f);
			for (int i = 0; i < 3; i++) {
				GameObject goInstantiate = Instantiate (goLoad);
				minionList.Add (goInstantiate);
				if (i == 0) {
					goInstantiate.transform.position = new Vector3 (0, -212f, 175f);
				} else if (i == 1) {
					goInstantiate.transform.position = new Vector3 (-220f, 0, 275f);
				} else {
					goInstantiate.transform.position = new Vector3 (220f, 0, 275f);
				}

				minionCount += 1;
			}	
		} else if (round == 2) {
			GameObject goLoad = Resources.Load ("Prefabs/Shichibukai/Boss " + BossID + "/s_" + BossID + "_" + Round) as GameObject;
			yield return new WaitForSeconds (1f);
			for (int j = 0; j < 2; j++) {
				GameObject goInstantiate = Instantiate (goLoad);
				minionList.Add (goInstantiate);
				if (j == 0) {
					goInstantiate.transform.position = new Vector3 (170f, -212f, 175f);
				} else if (j == 1) {
					goInstantiate.transform.position = new Vector3 (-200f, -87f, 125f);
				}
				minionCount += 1;
			}
		} else if (round == 3) {
			// The boss prefab has no round suffix, for example "s_2", and is neither added to
			// minionList nor counted.
			GameObject goLoad = Resources.Load ("Prefabs/Shichibukai/Boss " + BossID + "/s_" + BossID) as GameObject;
			yield return new WaitForSeconds (1f);
			GameObject goInstantiate = Instantiate (goLoad);
		} else {
			EndEvent ();
		}
	}

	/// <summary>
	/// Clears the stored event values so Start reads a boss id of -1 next time, then returns to
	/// scene 0 with the flag set before loading.
	/// </summary>
	private void EndEvent ()
	{
		BuyConfirmation.ShowLoading (true);
		ObscuredPrefs.SetDouble (Global.GlobalConstants.S_DPT, 0d);
		ObscuredPrefs.SetInt (Global.GlobalConstants.S_LEVEL, 0);
		ObscuredPrefs.SetInt (Global.GlobalConstants.S_BOSS_ID, -1);

		BackEndManager.comingFromDifferentScene = true;
		Application.LoadLevel (0);
	}

	/// <summary>
	/// Stores 2 for a win or 1 for a loss under S_BOSS plus the id, and mirrors it into
	/// S_TavernController.BossesStatus.
	/// </summary>
	private void SetBossStatus ()
	{
		if (BossDefeated) {

			GameAnalytics.NewDesignEvent ("Events:Shichibukai:BossDefeated");
			GameAnalytics.NewDesignEvent ("Events:Shichibukai:TimeLeft", tc.Time);

			PlayerPrefs.SetInt (Global.GlobalConstants.S_BOSS + BossID.ToString (), 2);
			S_TavernController.BossesStatus [BossID] = 2;

			hasSetBossStatus = true;
		} else {
			GameAnalytics.NewDesignEvent ("Events:Shichibukai:BossNotDefeated");

			PlayerPrefs.SetInt (Global.GlobalConstants.S_BOSS + BossID.ToString (), 1);
			S_TavernController.BossesStatus [BossID] = 1;
		}
	}

	/// <summary>
	/// True shows the screen for the current round and sets PlayerCanAttack false; false hides it
	/// and restores attacking.
	/// </summary>
	public IEnumerator ShowPauseScreen (bool flag)
	{
		float flyTime = 1f;
		if (flag) {
			pauseBackground.transform.localPosition = new Vector3 (0, 0, 0);
			pauseBackground.DOFade (0.55f, 0.5f);
			PlayerCanAttack = false;
			// Texts are filled before the one-second wait, so they are correct when the panels fly
			// in.
			SetPauseScreenTexts ();
			yield return new WaitForSeconds (1f);
			pauseScreenTextImage1.transform.localPosition = T_pauseScreenTextImage1;
			pauseScreenTextImage2.transform.localPosition = T_pauseScreenTextImage2;
			// Zeroing Y scale first makes the DOScaleY tweens below grow the banners open.
			bg1.transform.localScale = new Vector3 (bg1.transform.localScale.x, 0, bg1.transform.localScale.z);
			bg2.transform.localScale = new Vector3 (bg2.transform.localScale.x, 0, bg2.transform.localScale.z);

			// Round 0 or 1: intro for the next minion wave.
			if (round == 0 || round == 1) {
				bg1.transform.DOScaleY (1f, flyTime).SetEase (Ease.OutQuint);
				bg2.transform.DOScaleY (1f, flyTime).SetEase (Ease.OutQuint);
				continueButton.transform.DOLocalMoveY (-85f, flyTime).SetEase (Ease.OutQuint);
				pauseScreenTextImage1.transform.DOLocalMoveX (0f, flyTime).SetEase (Ease.OutQuint);
				pauseScreenTextImage2.transform.DOLocalMoveX (0f, flyTime).SetEase (Ease.OutQuint);
				continueButton.interactable = true;
			} else if ((round == 2) || (round == 3 && !BossDefeated)) {
				bg1.transform.DOScaleY (1f, flyTime).SetEase (Ease.OutQuint);
				bg2.transform.DOScaleY (1f, flyTime).SetEase (Ease.OutQuint);
				continueButton.transform.DOLocalMoveY (-85f, flyTime).SetEase (Ease.OutQuint);
				if(round == 3 && !BossDefeated){
					replayButton.transform.DOLocalMoveY (-235f, flyTime).SetEase (Ease.OutQuint);
				}
				pauseScreenTextImage1.transform.DOLocalMoveX (0f, flyTime).SetEase (Ease.OutQuint);
				pauseScreenTextImage2.transform.DOLocalMoveX (0f, flyTime).SetEase (Ease.OutQuint);

				bossLogo.transform.DOLocalMoveY(267f, flyTime).SetEase(Ease.OutQuint);
				if(round == 2){
					bossLogo.state.SetAnimation (0, "Boss", true);
				}else{
					bossLogo.state.SetAnimation (0, "Defeat", true);
				}

				continueButton.interactable = true;
			} else if (round == 3 && BossDefeated) {
				bg1.transform.localPosition = new Vector3 (bg1.transform.localPosition.x, 75f, bg1.transform.localPosition.z);
				bg2.transform.localPosition = new Vector3 (bg2.transform.localPosition.x, -160f, bg2.transform.localPosition.z);
				bg1.transform.DOScaleY (1f, flyTime).SetEase (Ease.OutQuint);
				bg2.transform.DOScaleY (3f, flyTime).SetEase (Ease.OutQuint);
				continueButton.transform.DOLocalMoveY (-530f, flyTime).SetEase (Ease.OutQuint);

				twitterButton.transform.DOLocalMoveY (-422f, flyTime).SetEase (Ease.OutQuint);
				facebookButton.transform.DOLocalMoveY (-358f, flyTime).SetEase (Ease.OutQuint);
				videoButton.transform.DOLocalMoveY (-390f, flyTime).SetEase (Ease.OutQuint);

				// Loops of -1 repeat forever, so these buttons keep pulsing while the screen stays
				// up.
				twitterButton.transform.DOShakeScale (0.5f, 0.05f, 10, 90, true).SetLoops (-1, LoopType.Yoyo);
				facebookButton.transform.DOShakeScale (0.5f, 0.05f, 10, 90, true).SetLoops (-1, LoopType.Yoyo);

				pauseScreenTextImage1.transform.localPosition = new Vector3 (pauseScreenTextImage1.transform.localPosition.x, 77f, pauseScreenTextImage1.transform.localPosition.z);
				pauseScreenTextImage1.transform.DOLocalMoveX (0, flyTime).SetEase (Ease.OutQuint);
				dataText1.transform.DOLocalMoveX (-70f, flyTime).SetEase (Ease.OutQuint);
				dataText2.transform.DOLocalMoveX (-70f, flyTime).SetEase (Ease.OutQuint);
				dataText3.transform.DOLocalMoveX (-70f, flyTime).SetEase (Ease.OutQuint);
				dataText4.transform.DOLocalMoveX (-70f, flyTime).SetEase (Ease.OutQuint);
				dataText5.transform.DOLocalMoveX (-70f, flyTime).SetEase (Ease.OutQuint);

				dataText1_0.transform.DOLocalMoveX (290f, flyTime).SetEase (Ease.OutQuint);
				dataText2_0.transform.DOLocalMoveX (290f, flyTime).SetEase (Ease.OutQuint);
				dataText3_0.transform.DOLocalMoveX (290f, flyTime).SetEase (Ease.OutQuint);
				dataText4_0.transform.DOLocalMoveX (290f, flyTime).SetEase (Ease.OutQuint);
				dataText5_0.transform.DOLocalMoveX (290f, flyTime).SetEase (Ease.OutQuint);

				dataText1_Image.transform.DOLocalMoveX (325f, flyTime).SetEase (Ease.OutQuint);
				dataText2_Image.transform.DOLocalMoveX (325f, flyTime).SetEase (Ease.OutQuint);
				dataText3_Image.transform.DOLocalMoveX (325f, flyTime).SetEase (Ease.OutQuint);
				dataText4_Image.transform.DOLocalMoveX (325f, flyTime).SetEase (Ease.OutQuint);
				dataText5_Image.transform.DOLocalMoveX (325f, flyTime).SetEase (Ease.OutQuint);

				poster.ShowPoster ();

				// Buttons stay disabled until UpdateDataTexts finishes counting and re-enables
				// them.
				continueButton.interactable = false;
				twitterButton.interactable = false;
				facebookButton.interactable = false;
			}
		} else {
			// A zero-second wait still suspends the coroutine until the next frame.
			yield return new WaitForSeconds (0f);
			// Moving the background off to x 1500 takes it out of view as it fades.
			pauseBackground.transform.localPosition = new Vector3 (1500f, 0, 0);
			pauseBackground.DOFade (0f, 0.5f);
			PlayerCanAttack = true;
			bg1.transform.DOScaleY (0f, flyTime).SetEase (Ease.InQuint);
			bg2.transform.DOScaleY (0f, flyTime).SetEase (Ease.InQuint);
			pauseScreenTextImage1.transform.DOLocalMoveX (1100f, flyTime).SetEase (Ease.InQuint);
			pauseScreenTextImage2.transform.DOLocalMoveX (-1100f, flyTime).SetEase (Ease.InQuint);
			continueButton.transform.DOLocalMoveY (-800f, flyTime).SetEase (Ease.InQuint);
			bossLogo.transform.DOLocalMoveY(1000f, flyTime).SetEase(Ease.OutQuint);
			continueButton.interactable = false;
		}
	}

	private void SetPauseScreenTexts ()
	{
		// Rounds above 3 match no case and leave the texts unchanged.
		switch (round) {
		case 0:
			// Round 0 appends "1" to the label, round 1 appends "2".
			pauseScreenTextImage1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 0) + " " + (round + 1).ToString ();
			pauseScreenTextImage2.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 1);
			break;
		case 1:
			pauseScreenTextImage1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 0) + " " + (round + 1).ToString ();
			pauseScreenTextImage2.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 2);
			break;
		case 2:
			pauseScreenTextImage1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 3);
			pauseScreenTextImage2.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI_NAMES, BossID);
			break;
		case 3:
			if (!BossDefeated) {
				pauseScreenTextImage1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 6);
				pauseScreenTextImage2.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 7);
				continueButton.interactable = true;
				// A loss is recorded as soon as its screen is shown, before any replay purchase.
				SetBossStatus ();
			} else {
				pauseScreenTextImage1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI_NAMES, BossID) + " " + LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 8);

				dataText1.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 4);
				dataText2.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 5);
				dataText3.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 9);
				dataText4.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 10);
				dataText5.text = LM.GetText (Global.GlobalConstants.T_SHICHIBUKAI, 11);
				// Rows start at "0" so the count-up begins from zero.
				dataText1_0.text = "0";
				dataText2_0.text = "0";
				dataText3_0.text = "0";
				dataText4_0.text = "0";
				dataText5_0.text = "0";
                
				StartCoroutine (UpdateDataTexts ());
			}
			break;
		}
	}

	/// <summary>
	/// Each row counts up in ten equal steps of value/10, so after ten steps it shows the full
	/// value.
	/// </summary>
	IEnumerator UpdateDataTexts ()
	{
		
		float step = 10f;
		// With MaxTime 60 and Time 15 remaining, row 1 reaches 60.0 and row 2 reaches 45.0.
		float totalTimeStep = tc.MaxTime / step;
		float usedTimeStep = (tc.MaxTime - tc.Time) / step;
		float eventPointsStep = Global.GlobalVariables.bossEventPointsReward / step;
		float acc = 0f;

		yield return new WaitForSeconds (2f);

		AnimateText (dataText1_0.gameObject);
		for (int i = 0; i < step; i++) {
			acc += totalTimeStep;
			dataText1_0.text = acc.ToString ("F01");
			yield return smallWait;
		}

		acc = 0f;
		yield return mediumWait;

		AnimateText (dataText2_0.gameObject);
		for (int i = 0; i < step; i++) {
			acc += usedTimeStep;
			dataText2_0.text = acc.ToString ("F01");
			yield return smallWait;
		}

		acc = 0f;
		yield return mediumWait;

		AnimateText (dataText3_0.gameObject);
		for (int i = 0; i < step; i++) {
			acc += eventPointsStep;
			// "F0" rounds to a whole number, which hides small float drift from adding the step
			// ten times.
			dataText3_0.text = acc.ToString ("F0");
			yield return smallWait;
		}

		acc = 0f;
		yield return mediumWait;

		float bonusProportion = tc.Time / tc.MaxTime;
		// With 15 of 60 seconds left, 0.25 times 10 floors to 2, the step is 0.2 and the row ends
		// at "2", so the time bonus is always a whole number from 0 to 10.
		float pointsToGive = Mathf.FloorToInt(bonusProportion * 10f) / step;
		AnimateText (dataText4_0.gameObject);
		for (int i = 0; i < step; i++) {
			acc += pointsToGive;
			dataText4_0.text = acc.ToString ("F0");
			yield return smallWait;
		}

		acc = 0f;
		yield return mediumWait;

		AnimateText (dataText5_0.gameObject);
		// Event points are parsed back from the rounded displayed texts, so the credited amount
		// matches what the player saw.
		int rewardPoints = int.Parse(dataText3_0.text);
		int timeBonusPoints = int.Parse(dataText4_0.text);
		eventPoints = (float)(rewardPoints + timeBonusPoints);
		// Row 5 shows the earlier balance plus this event's points, while only eventPoints are
		// sent to PlayFab.
		totalPoints = basePoints + eventPoints;
		for (int i = 0; i < step; i++) {
			acc += totalPoints / step;
			dataText5_0.text = acc.ToString ("F0");
			yield return smallWait;
		}

		// Replaced by the accumulated value actually shown in row 5.
		totalPoints = acc;
		acc = 0f;

		continueButton.interactable = true;
		twitterButton.interactable = true;
		facebookButton.interactable = true;

		AddEventPoints ((int)(float)eventPoints);
	}

	/// <summary>
	/// Online and logged in, the credit request goes out and both of its callbacks record the boss
	/// status; otherwise the status is recorded right away.
	/// </summary>
	private void AddEventPoints (int points)
	{
		if (InternetChecker.IsConnected (true) && PlayFabClientAPI.IsClientLoggedIn ()) {
			var request = new AddUserVirtualCurrencyRequest ();
			request.VirtualCurrency = StoreController.EP;
			request.Amount = points;

			PlayFabClientAPI.AddUserVirtualCurrency (request, OnVirtualCurrencySuccesful, OnVirtualCurrencyFailed);
		} else if (!hasSetBossStatus) {
			SetBossStatus ();
		}
	}

	private void OnVirtualCurrencyFailed (PlayFabError error)
	{
		if (!hasSetBossStatus) {
			SetBossStatus ();
		}
	}

	/// <summary>
	/// After recording status, notifies BackEndManager and logs the actual BalanceChange as an EP
	/// source.
	/// </summary>
	private void OnVirtualCurrencySuccesful (ModifyUserVirtualCurrencyResult result)
	{
		if (!hasSetBossStatus) {
			SetBossStatus ();	
		}

		BackEndManager.SendEventVirtualCurrencyModified ();
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, StoreController.EP, result.BalanceChange, "boss", "bosspoints");
	}

	/// <summary>
	/// Credits the points immediately, then counts row 5 up from its current displayed value over
	/// ten steps of 0.05 seconds.
	/// </summary>
	public IEnumerator AddPointsToTotal (float pointsToAdd)
	{
		AddEventPoints ((int)pointsToAdd);

		int step = 10;
		// Parses the displayed text, so row 5 must already hold a number.
		float acc = float.Parse(dataText5_0.text);
		AnimateText (dataText5_0.gameObject);
		pointsToAdd /= step;
		for (int i = 0; i < step; i++) {
			acc += pointsToAdd;
			dataText5_0.text = acc.ToString ("F0");
			yield return new WaitForSeconds (0.05f);
		}

		acc = 0f;
	}

	private void AnimateText (GameObject go)
	{
		// Four yoyo loops of 0.1 seconds grow the text to 1.5 and back twice, ending at its
		// starting scale.
		go.transform.DOScale (1.5f, 0.1f).SetLoops (4, LoopType.Yoyo);
	}

	void SetupMap ()
	{
		backgroundSR = gameObject.transform.Find ("GameBackground").GetComponent<SpriteRenderer> ();
		int localBG = 0;

		// Boss 0 uses background 4, bosses 1 and 2 use their own index, and any other id uses 0.
		if (BossID == 0) {
			localBG = 4;
		} else if (BossID == 1) {
			localBG = 1;
		} else if (BossID == 2) {
			localBG = 2;
		} else {
			localBG = 0;
		}

		backgroundSR.sprite = backgroundSprites [localBG];

		// The same index chooses the sea skeleton data, for example
		// "Atlas/Sea/mar_mundo_4_SkeletonData" for boss 0.
		var skeletonData = Resources.Load ("Atlas/Sea/mar_mundo_" + localBG + "_SkeletonData")as SkeletonDataAsset;

		// Expects nine children named "Sea/wave 0" to "Sea/wave 8"; Reset rebuilds each one with
		// the new skeleton data.
		for (int i = 0; i < 9; i++) {
			wavesSkelAnim [i] = gameObject.transform.Find ("Sea/wave " + i).GetComponent<SkeletonAnimation> ();
			wavesSkelAnim [i].skeletonDataAsset = skeletonData;
			wavesSkelAnim [i].Reset ();
		}
	}

	public void ClearMinionList ()
	{
		minionList.Clear ();
	}

	public double CalculateHitpoints ()
	{
		// Development builds give one hit point so enemies fall to a single tap.
		if (Debug.isDebugBuild) {
			return 1d;	
		}

		// Otherwise twenty taps' worth, for example tap damage 50 gives 1000.
		return TapDamage * 20f;
	}

	/// <summary>
	/// Disables the button first so repeated taps cannot start a second purchase; offline, it
	/// re-enables and shakes instead.
	/// </summary>
	private void OnClickFightWithGems ()
	{
		replayButton.interactable = false;
		if (InternetChecker.IsConnected (true) && PlayFabClientAPI.IsClientLoggedIn ()) {
			BuyConfirmation.ShowLoading (true);
			var request = new GetPlayerCombinedInfoRequest ();
			request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams ();
			request.InfoRequestParameters.GetUserVirtualCurrency = true;
			// The fresh currency balance is fetched so SubtractVC can check it before spending.
			PlayFabClientAPI.GetPlayerCombinedInfo (request, SubtractVC, GetInfoFailed);
		} else {
			replayButton.interactable = true;
			replayButton.transform.DOShakeScale (0.6f, 0.5f, 10, 90, true);
		}
	}

	private void GetInfoFailed (PlayFabError error)
	{
		BuyConfirmation.ShowLoading (false);
		replayButton.interactable = true;
		replayButton.transform.DOShakeScale (0.6f, 0.5f, 10, 90, true);
	}

	/// <summary>
	/// Subtracts gemsCost only when the VC balance covers it; otherwise the button is re-enabled
	/// and shaken.
	/// </summary>
	private void SubtractVC (GetPlayerCombinedInfoResult result)
	{
		if (result.InfoResultPayload.UserVirtualCurrency [StoreController.VC] >= gemsCost) {
			BuyConfirmation.ShowLoading (false);
			var request = new SubtractUserVirtualCurrencyRequest ();
			request.Amount = gemsCost;
			request.VirtualCurrency = StoreController.VC;
			PlayFabClientAPI.SubtractUserVirtualCurrency (request, OnSubstractedVirtualCurrency, OnSubstractionFailed);
		} else {
			replayButton.interactable = true;
			BuyConfirmation.ShowLoading (false);
			replayButton.transform.DOShakeScale (0.6f, 0.5f, 10, 90, true);
		}
	}

	private void OnSubstractionFailed (PlayFabError error)
	{
		replayButton.interactable = true;
		BuyConfirmation.ShowLoading (false);
	}

	/// <summary>
	/// After a successful charge, records the current status, notifies the backend and reloads
	/// scene 1 asynchronously.
	/// </summary>
	private void OnSubstractedVirtualCurrency (ModifyUserVirtualCurrencyResult result)
	{
		GameAnalytics.NewDesignEvent ("Events:Shichibukai:ReplayFight");

		BackEndManager.SendEventVirtualCurrencyModified ();
		BuyConfirmation.ShowLoading (false);
		SetBossStatus ();
        Application.LoadLevelAsync (1);
	}

	/// <summary>
	/// Created with the component, so it exists before SetupMap fills its nine slots.
	/// </summary>
	private SkeletonAnimation[] wavesSkelAnim = new SkeletonAnimation[9];

	/// <summary>
	/// Forces a garbage collection when this controller is destroyed.
	/// </summary>
	public void OnDestroy ()
	{
		System.GC.Collect ();
	}
}
