/*
 * Runs the in-game tutorial as a chain of steps. Each step is started by a static event raised
 * elsewhere in the game and handled by LaunchTutorial. A step usually removes its own
 * subscription, moves or reparents the hand cursor, may show a text popup, saves progress through
 * GlobalVariables and PlayerPrefs, sends an analytics design event, and subscribes to the event
 * that starts the next step. Init must run first: it caches the hand's parent and the text and
 * close-button references, then resumes the chain after the last saved step. This class raises
 * three of the events itself when the popup is hidden, and OnDestroy detaches the handler from the
 * static events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Global;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutorialManager : MonoBehaviour {

	/// <summary>
	/// Cached waits shared by the coroutines below: shortWait pauses one second and longWait two.
	/// </summary>
	private WaitForSeconds shortWait = new WaitForSeconds (1);
	private WaitForSeconds longWait = new WaitForSeconds (2);

	/// <summary>
	/// Parent the hand cursor had when Init ran; ResetHandPosition puts the hand back under it
	/// after a step has borrowed a button as its parent.
	/// </summary>
	private GameObject handOriginalParent;
    private Text tutorialText;
    public GlobalConstants globalConstants;
	/// <summary>
	/// Ordinary cargo box drop chance, set to 4 in Init and written back into
	/// GameController.BoxDropChance after the first-box steps had pinned it to 100 and then 0.
	/// </summary>
	private float auxCargoBoxChance;

	private Button closeButton;
    /// <summary>
    /// Written only by the BlockWheel coroutine and read through GetBlockWheel.
    /// </summary>
    private bool tutorialBlocksWheel;

	/// <summary>
	/// Step identifiers carried by the events. Their ordinal values are not the progress indices
	/// passed to SetTutorialAsCompleted: TUT_SPINNING1 saves index 13, for example. Keep the two
	/// numberings apart.
	/// </summary>
	public enum TUTORIAL_TYPES {
		TUT_WELCOME,
		TUT_TAP,
		TUT_BUY_CAPTAIN1,
		TUT_BUY_CAPTAIN2,
		TUT_BUY_CAPTAIN3,
		TUT_BUY_CREW1,
		TUT_BUY_CREW2,
		TUT_BUY_CREW3,
		TUT_MISSIONS1,
		TUT_MISSIONS2,
		TUT_WAREHOUSE1BOX1,
		TUT_WAREHOUSE1BOX2,
		TUT_WAREHOUSE1BOX3,
		TUT_WAREHOUSE5BOX1,
		TUT_WAREHOUSE5BOX2,
		TUT_WAREHOUSE5BOX3,
		TUT_VIDEO1,
		TUT_VIDEO2,
		TUT_CLOSE_MISSION,
		TUT_FIRST_FAME,
		TUT_FIRST_RESET,
		TUT_ARTIFACTS1,
		TUT_ARTIFACTS2,
		TUT_ARTIFACTS3,
		TUT_SPINNING1,
		TUT_SPINNING2,
		TUT_SPINNING3,
		TUT_SPINNING4,
		TUT_SPINNING5,
		TUT_SHOP1,
		TUT_SHOP2
	}
	
    public static event FinishedLoading OnFinishedLoading;

    /// <summary>
    /// Raises OnFinishedLoading when Unity starts this component; nothing here ties it to Init,
    /// which is a separate public call.
    /// </summary>
    void Start() {
        if (OnFinishedLoading != null) {
            OnFinishedLoading();
        }
    }

    public delegate void FinishedLoading();

	public static event FinishedInit OnFinishedInit;

	public delegate void FinishedInit();




	/// <summary>
	/// Single handler for every tutorial event. When GlobalVariables.forceNoTutorialStatic is set
	/// it returns without acting, so no step unsubscribes itself or subscribes the next one, and
	/// the chain stays where it is.
	/// </summary>
	private void LaunchTutorial(TUTORIAL_TYPES tutorial_index) {
		if (!GlobalVariables.forceNoTutorialStatic) {
			switch (tutorial_index) {
			case TUTORIAL_TYPES.TUT_WELCOME:
				// Drop chance stays 0 through the opening steps; TUT_BUY_CREW3 later raises it to
				// 100.
				GameController.BoxDropChance = 0;
				// isLocal defaults to false, so this is a world position while the hand is still
				// under its original parent.
				MoveCursor (new Vector3 (50, 280, 0));

				LoadTutorialText (0);

                GlobalVariables.SetTutorialAsCompleted(0, true);

                // Removing before adding leaves exactly one subscription even if this step runs
                // again, so one raise never calls the handler twice.
                Enemy.tutorialKillEnemy -= LaunchTutorial;
				Enemy.tutorialKillEnemy += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Welcome");
                // Convert.ToInt32 stores the completed flag as 1 or 0 under TUTORIAL_STATUS_n,
                // where n is the progress index just saved, not the enum value.
                PlayerPrefs.SetInt("TUTORIAL_STATUS_0", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(0)));
                break;
			case TUTORIAL_TYPES.TUT_TAP:
				Enemy.tutorialKillEnemy -= LaunchTutorial;

				ResetHandPosition ();

                GlobalVariables.SetTutorialAsCompleted(1, true);

                GameController.tutorialBuyCaptain1 -= LaunchTutorial;
				GameController.tutorialBuyCaptain1 += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Tap");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_1", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(1)));
                break;
			case TUTORIAL_TYPES.TUT_BUY_CAPTAIN1:
				// While vertical scrolling is off, the captain list cannot move the buy button out
				// from under the hand; TUT_BUY_CAPTAIN3 turns scrolling back on.
				GlobalVariables.captainScrollviewGO.vertical = false;
				GameController.tutorialBuyCaptain1 -= LaunchTutorial;

				MoveCursor (GlobalVariables.captainMenuButtonGO.transform.position, 25, 50);

				TUT_BUY_CAPTAIN2.tutorialBuyCaptain2 -= LaunchTutorial;
				TUT_BUY_CAPTAIN2.tutorialBuyCaptain2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_BUY_CAPTAIN2:
				TUT_BUY_CAPTAIN2.tutorialBuyCaptain2 -= LaunchTutorial;

				// The hand is parented to the button first so the local move that follows is
				// measured from it: MoveCursor(Vector3.zero, 50, 50, true) gives local (50, 50, 0)
				// relative to the button.
				SetHandAsChild (GlobalVariables.captainBuyButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				Captain.tutorialBuyCaptain3 -= LaunchTutorial;
				Captain.tutorialBuyCaptain3 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_BUY_CAPTAIN3:
				Captain.tutorialBuyCaptain3 -= LaunchTutorial;

				GlobalVariables.captainScrollviewGO.vertical = true;

				ResetHandPosition ();

				LoadTutorialText (2);

                GlobalVariables.SetTutorialAsCompleted(2, true);

                GameController.tutorialBuyCrew1 -= LaunchTutorial;
				GameController.tutorialBuyCrew1 += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:CaptainBought");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_2", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(2)));
                break;
			case TUTORIAL_TYPES.TUT_BUY_CREW1:
				GlobalVariables.crewScrollviewGO.vertical = false;
				GameController.tutorialBuyCrew1 -= LaunchTutorial;

				MoveCursor (GlobalVariables.crewMenuButtonGO.transform.position, 50, 50);

				TUT_BUY_CREW2.tutorialBuyCrew2 -= LaunchTutorial;
				TUT_BUY_CREW2.tutorialBuyCrew2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_BUY_CREW2:
				TUT_BUY_CREW2.tutorialBuyCrew2 -= LaunchTutorial;

				SetHandAsChild (GlobalVariables.crewMemberBuyButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				Tripulation.tutorialBuyCrew3 -= LaunchTutorial;
				Tripulation.tutorialBuyCrew3 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_BUY_CREW3:
				Tripulation.tutorialBuyCrew3 -= LaunchTutorial;

				GlobalVariables.crewScrollviewGO.vertical = true;

				ResetHandPosition ();

				LoadTutorialText (3);

                GlobalVariables.SetTutorialAsCompleted(3, true);

                // Sets the chance to 100 and then waits on Enemy.tutorialFirstBoxDrop1;
                // TUT_WAREHOUSE1BOX1 sets it to 0, and TUT_WAREHOUSE1BOX2 restores
                // auxCargoBoxChance.
                GameController.BoxDropChance = 100;
				Enemy.tutorialFirstBoxDrop1 += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:CrewBought");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_3", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(3)));
                break;
			// Side step started by Mission.tutorialMission1. Init subscribes it only while
			// progress index 4 is unsaved, and it runs apart from the main chain.
			case TUTORIAL_TYPES.TUT_MISSIONS1:
				Mission.tutorialMission1 -= LaunchTutorial;

				MoveMissionMenu.tutorialMissions2 -= LaunchTutorial;
				MoveMissionMenu.tutorialMissions2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_MISSIONS2:
				MoveMissionMenu.tutorialMissions2 -= LaunchTutorial;

				ResetHandPosition ();

				LoadTutorialText (4);

                GlobalVariables.SetTutorialAsCompleted(4, true);

                GameAnalytics.NewDesignEvent("Tutorial:Progress:FirstMission");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_4", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(4)));
                break;
			case TUTORIAL_TYPES.TUT_WAREHOUSE1BOX1:
				Enemy.tutorialFirstBoxDrop1 -= LaunchTutorial;

				GameController.BoxDropChance = 0;

				// Points at the fixed world spot (0, 250, 0) rather than at a button.
				MoveCursor (new Vector3 (0, 250, 0));

				CargoBox.tutorialFirstBoxDrop2 -= LaunchTutorial;
				CargoBox.tutorialFirstBoxDrop2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_WAREHOUSE1BOX2:
                CargoBox.tutorialFirstBoxDrop2 -= LaunchTutorial;

                // Back to the ordinary chance from Init, 4, once CargoBox has raised its event.
                GameController.BoxDropChance = auxCargoBoxChance;

				MoveCursor (new Vector3 (0, -160, 0));

				LoadTutorialText (5);

                GlobalVariables.SetTutorialAsCompleted(5, true);

                GlobalVariables.menuGO.CloseMenu ();

				// This class's own event, raised by ShowTutorialScreen(false). Hiding the text
				// from LoadTutorialText(5) therefore starts TUT_WAREHOUSE1BOX3.
				tutorialFirstBoxDrop3 += LaunchTutorial;

                PlayerPrefs.SetInt("TUTORIAL_STATUS_5", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(5)));
                break;
			case TUTORIAL_TYPES.TUT_WAREHOUSE1BOX3:
				tutorialFirstBoxDrop3 -= LaunchTutorial;

				MoveCursor (new Vector3 (0, -160, 0));

				Warehouse.tutorialFifthBoxDrop2 -= LaunchTutorial;
				Warehouse.tutorialFifthBoxDrop2 += LaunchTutorial;
				break;
			// Takes no action when launched; the chain continues when
			// Warehouse.tutorialFifthBoxDrop2 raises TUT_WAREHOUSE5BOX2.
			case TUTORIAL_TYPES.TUT_WAREHOUSE5BOX1:
				break;
			case TUTORIAL_TYPES.TUT_WAREHOUSE5BOX2:
				Warehouse.tutorialFifthBoxDrop2 -= LaunchTutorial;

				ResetHandPosition ();

				LoadTutorialText (35);

                // Saves progress index 6 although the text index is 35; the two numberings are
                // unrelated.
                GlobalVariables.SetTutorialAsCompleted(6, true);

                // Wheel input stays blocked while this text is up; TUT_WAREHOUSE5BOX3 unblocks it
                // one second after the text is hidden.
                GlobalVariables.wheelScript.BlockControls (true);

				tutorialFifthBoxDrop3 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_6", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(6)));
                break;
			case TUTORIAL_TYPES.TUT_WAREHOUSE5BOX3:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Warehouse");

                tutorialFifthBoxDrop3 -= LaunchTutorial;

				// Invoke finds the method by its name string, so renaming UnblockWheelControls
				// would silently stop the unblock.
				Invoke ("UnblockWheelControls", 1);

				Wheel.tutorialSpinning1 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_SPINNING1:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Roulette_1");

                Wheel.tutorialSpinning1 -= LaunchTutorial;

				LoadTutorialText (36);

                GlobalVariables.SetTutorialAsCompleted(13, true);

                // The accept button stays disabled until TUT_SPINNING3 enables it and disables
                // reroll instead.
                GlobalVariables.spinningAcceptPrizeButtonGO.GetComponent<Button> ().interactable = false;

				// Raised when this text is hidden, which starts TUT_SPINNING2.
				tutorialSpinning2 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_13", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(13)));
                break;
			case TUTORIAL_TYPES.TUT_SPINNING2:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Roulette_2");

                tutorialSpinning2 -= LaunchTutorial;

                GlobalVariables.SetTutorialAsCompleted(14, true);

                SetHandAsChild (GlobalVariables.spinningRerollButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				Wheel.tutorialSpinning3 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_14", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(14)));
                break;
			case TUTORIAL_TYPES.TUT_SPINNING3:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Roulette_3");

                Wheel.tutorialSpinning3 -= LaunchTutorial;

                GlobalVariables.spinningAcceptPrizeButtonGO.GetComponent<Button> ().interactable = true;
				GlobalVariables.spinningRerollButtonGO.GetComponent<Button> ().interactable = false;

                GlobalVariables.SetTutorialAsCompleted(15, true);

                ResetHandPosition ();

				Wheel.tutorialSpinning4 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_15", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(15)));
                break;
			case TUTORIAL_TYPES.TUT_SPINNING4:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Roulette_4");

                Wheel.tutorialSpinning4 -= LaunchTutorial;

				LoadTutorialText (37);

                GlobalVariables.SetTutorialAsCompleted(16, true);

                GlobalVariables.wheelScript.BlockControls (false);

				SetHandAsChild (GlobalVariables.spinningAcceptPrizeButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				TreasuresManager.tutorialSpinning5 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_16", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(16)));
                break;
			case TUTORIAL_TYPES.TUT_SPINNING5:

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Roulette_5");

                TreasuresManager.tutorialSpinning5 -= LaunchTutorial;

                // Re-enables the reroll button that TUT_SPINNING3 disabled.
                GlobalVariables.spinningRerollButtonGO.GetComponent<Button> ().interactable = true;

                GlobalVariables.SetTutorialAsCompleted(17, true);

                ResetHandPosition ();

                //Launch event
                GlobalVariables.eventsManagerGO.Invoke("LaunchEvent", 0);
                TreasuresManager.tutorialShop1 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_17", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(17)));
                break;
			case TUTORIAL_TYPES.TUT_SHOP1:
				TreasuresManager.tutorialShop1 -= LaunchTutorial;

				SetHandAsChild (GlobalVariables.shopMenuButtonGO);

				// The move waits shortWait (one second) and then puts the hand at local (0, 50, 0)
				// above the shop button. Until then it stays where it was, since SetParent keeps
				// the world position by default.
				StartCoroutine(MoveCursorCoroutine (Vector3.zero, 0, 50, true));

				StorefrontData.tutorialShop2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_SHOP2:

                StorefrontData.tutorialShop2 -= LaunchTutorial;

				ResetHandPosition ();

				LoadTutorialText (9);

                GlobalVariables.SetTutorialAsCompleted(18, true);

                // The null check is needed because raising an event that has no listener would
                // throw.
                if (OnActivateGemsCounterEvent != null) {
                    OnActivateGemsCounterEvent();
                }

				GlobalVariables.missionsButtonGO.SetActive (true);

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Shop");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_18", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(18)));
				break;
			case TUTORIAL_TYPES.TUT_VIDEO1:
				// Turns the hand's first child to 0 degrees, against the 180 that
				// ResetHandPosition sets; TUT_VIDEO2 resets it.
				GlobalVariables.handCursor.transform.GetChild (0).transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
					
				// 100 units below the video button's world position.
				MoveCursor (GlobalVariables.videoButtonGO.transform.position, 0, -100);

				VideoAdsManager.tutorialVideo1 -= LaunchTutorial;
				VideoAdsManager.tutorialVideo1 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_VIDEO2:
				VideoAdsManager.tutorialVideo1 -= LaunchTutorial;

				ResetHandPosition ();

                GlobalVariables.SetTutorialAsCompleted(7, true);

                GameAnalytics.NewDesignEvent("Tutorial:Progress:GoldVideo");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_7", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(7)));
                break;
			case TUTORIAL_TYPES.TUT_FIRST_FAME:
				// Started by Enemy.tutorialFirstFame, which Init subscribes only while progress
				// index 9 is unsaved.
				Enemy.tutorialFirstFame -= LaunchTutorial;

				ResetHandPosition ();

				LoadTutorialText (25);

                GlobalVariables.SetTutorialAsCompleted(9, true);

                ResetButton.tutorialReset += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Level_100");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_9", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(9)));
                break;
			case TUTORIAL_TYPES.TUT_FIRST_RESET:
				ResetButton.tutorialReset -= LaunchTutorial;

				SetHandAsChild (GlobalVariables.inventoryMenuButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				LoadTutorialText (26);

                GlobalVariables.SetTutorialAsCompleted(10, true);

                TUT_ARTIFACTS1.tutorialArtifacts1 += LaunchTutorial;

                GameAnalytics.NewDesignEvent("Tutorial:Progress:FirstReset");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_10", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(10)));
                break;
			case TUTORIAL_TYPES.TUT_ARTIFACTS1:
				TUT_ARTIFACTS1.tutorialArtifacts1 -= LaunchTutorial;

				// Resetting first also restores the 180 degree rotation of the hand's child before
				// the hand moves under the merchant button.
				ResetHandPosition ();

				SetHandAsChild (GlobalVariables.artifactsMerchantButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				ArtifactsManager.tutorialArtifacts2 += LaunchTutorial;
				break;
			case TUTORIAL_TYPES.TUT_ARTIFACTS2:
				ArtifactsManager.tutorialArtifacts2 -= LaunchTutorial;

				ResetHandPosition ();

				SetHandAsChild (GlobalVariables.artifactsInventoryButtonGO);
				MoveCursor (Vector3.zero, 50, 50, true);

				LoadTutorialText (27);

                GlobalVariables.SetTutorialAsCompleted(11, true);

                InventoryManager.tutorialArtifacts3 += LaunchTutorial;
                PlayerPrefs.SetInt("TUTORIAL_STATUS_11", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(11)));
                break;
			case TUTORIAL_TYPES.TUT_ARTIFACTS3:
				InventoryManager.tutorialArtifacts3 -= LaunchTutorial;

				ResetHandPosition ();

				LoadTutorialText (28);

                GlobalVariables.SetTutorialAsCompleted(12, true);

                GameAnalytics.NewDesignEvent("Tutorial:Progress:Artifacts");
                PlayerPrefs.SetInt("TUTORIAL_STATUS_12", Convert.ToInt32(GlobalVariables.GetTutorialCompleted(12)));
                break;
			}
		}
	}

    /// <summary>
    /// Applies the flag only after one second, so GetBlockWheel still reports the old value during
    /// that wait.
    /// </summary>
    private IEnumerator BlockWheel(bool flag) {
        yield return shortWait;
        tutorialBlocksWheel = flag;
    }

    public bool GetBlockWheel() {
        return tutorialBlocksWheel;
    }

	/// <summary>
	/// Fetches entry index of the tutorial table through LM.GetText and shows it in the popup.
	/// </summary>
	public void LoadTutorialText (int index) {
		string text = LM.GetText (Global.GlobalConstants.T_TUTORIAL, index);
		// Stored texts hold the two characters backslash and n; they are turned into real line
		// breaks before display.
		text = text.Replace (@"\n", "\n");
		tutorialText.text = text;
		ShowTutorialScreen ();
	}

	/// <summary>
	/// Shows the popup by moving it to the origin and hides it by moving it to y -3000, without
	/// deactivating it.
	/// </summary>
	public void ShowTutorialScreen (bool flag = true) {
		// The close button is locked at once in both branches; when showing, ActivateCloseButton
		// unlocks it only after two seconds.
		closeButton.interactable = false;
		if (flag) {
			StartCoroutine (ActivateCloseButton (true, 2));
			Global.GlobalVariables.tutorialPopup.transform.position = new Vector3 (0, 0, 0);
		} else {
			StartCoroutine (ActivateCloseButton (false));
			Global.GlobalVariables.tutorialPopup.transform.position = new Vector3 (0, -3000, 0);

			// Closing a text starts the step that waits on it.
			if (tutorialFirstBoxDrop3 != null) {
				// Each of these events has a listener only while its step is waiting, and that
				// step unsubscribes itself. One close therefore advances only the pending steps
				// and does not fire them again later.
				tutorialFirstBoxDrop3 (TUTORIAL_TYPES.TUT_WAREHOUSE1BOX3);
			}
			if (tutorialFifthBoxDrop3 != null) {
				tutorialFifthBoxDrop3 (TUTORIAL_TYPES.TUT_WAREHOUSE5BOX3);
			}
			if (tutorialSpinning2 != null) {
				tutorialSpinning2 (TUTORIAL_TYPES.TUT_SPINNING2);
			}
		}
	}

	/// <summary>
	/// Always waits longWait (two seconds) whatever time is passed, then sets the button's
	/// interactable state to the flag.
	/// </summary>
	private IEnumerator ActivateCloseButton (bool flag = true, float time = 0) {
		yield return longWait;

		if (flag) {
			closeButton.interactable = true;
		} else {
			closeButton.interactable = false;
		}
	}

	/// <summary>
	/// Passes the flag to the wheel script after a one second wait.
	/// </summary>
	private IEnumerator SetCanDrag (bool flag) {
		yield return shortWait;

		Global.GlobalVariables.wheelScript.SetCanDrag (flag);
	}

	/// <summary>
	/// Called by name through Invoke in TUT_WAREHOUSE5BOX3.
	/// </summary>
	private void UnblockWheelControls () {
		Global.GlobalVariables.wheelScript.BlockControls (false);
	}

	/// <summary>
	/// Adds the offsets to x and y and keeps z. With isLocal the result is relative to the hand's
	/// current parent, otherwise it is a world position. Example: position (10, 20, 5) with offsets
	/// 25 and 50 gives (35, 70, 5).
	/// </summary>
	public void MoveCursor (Vector3 position, float offsetX = 0, float offsetY = 0, bool isLocal = false) {
		if(isLocal)
			Global.GlobalVariables.handCursor.transform.localPosition = new Vector3 (position.x + offsetX, position.y + offsetY, position.z);
		else
			Global.GlobalVariables.handCursor.transform.position = new Vector3 (position.x + offsetX, position.y + offsetY, position.z);
	}

	/// <summary>
	/// Same placement as MoveCursor after shortWait (one second); it must be started with
	/// StartCoroutine, as TUT_SHOP1 does.
	/// </summary>
	public IEnumerator MoveCursorCoroutine (Vector3 position, float offsetX = 0, float offsetY = 0, bool isLocal = false) {
		yield return shortWait;

		if(isLocal)
			Global.GlobalVariables.handCursor.transform.localPosition = new Vector3 (position.x + offsetX, position.y + offsetY, position.z);
		else
			Global.GlobalVariables.handCursor.transform.position = new Vector3 (position.x + offsetX, position.y + offsetY, position.z);
	}

	/// <summary>
	/// Needs handOriginalParent from Init. Parks the hand at world (800, -3000, 0), the same y the
	/// hidden popup uses, and turns its first child to 180 degrees around z.
	/// </summary>
	public void ResetHandPosition () {
		SetHandAsChild (handOriginalParent);
		Global.GlobalVariables.handCursor.transform.position = new Vector3(800, -3000, 0);

		Global.GlobalVariables.handCursor.transform.GetChild (0).transform.rotation = Quaternion.Euler(new Vector3(0,0,180));
	}

	/// <summary>
	/// SetParent keeps the hand's world position, so callers follow with a local MoveCursor to
	/// place it on the new parent.
	/// </summary>
	public void SetHandAsChild (GameObject parent) {
		Global.GlobalVariables.handCursor.transform.SetParent (parent.transform);
	}

	/// <summary>
	/// The events are static and outlive this component, so the handler is removed from each one
	/// when the component is destroyed; otherwise a later raise would still call into this
	/// destroyed instance. Removing a handler that is not subscribed does nothing.
	/// </summary>
	void OnDestroy () {
		InventoryManager.tutorialArtifacts3 -= LaunchTutorial;
		ArtifactsManager.tutorialArtifacts2 -= LaunchTutorial;
		VideoAdsManager.tutorialVideo1 -= LaunchTutorial;
		StorefrontData.tutorialShop2 -= LaunchTutorial;
		TreasuresManager.tutorialShop1 -= LaunchTutorial;
		TreasuresManager.tutorialSpinning5 -= LaunchTutorial;
		Wheel.tutorialSpinning4 -= LaunchTutorial;
		Wheel.tutorialSpinning3 -= LaunchTutorial;
		tutorialSpinning2 -= LaunchTutorial;
		Wheel.tutorialSpinning1 -= LaunchTutorial;
		tutorialFifthBoxDrop3 -= LaunchTutorial;
		Warehouse.tutorialFifthBoxDrop2 -= LaunchTutorial;
		tutorialFirstBoxDrop3 -= LaunchTutorial;
		CargoBox.tutorialFirstBoxDrop2 -= LaunchTutorial;
		MoveMissionMenu.tutorialMissions2 -= LaunchTutorial;
		Enemy.tutorialFirstBoxDrop1 -= LaunchTutorial;
		Tripulation.tutorialBuyCrew3 -= LaunchTutorial;
		TUT_BUY_CREW2.tutorialBuyCrew2 -= LaunchTutorial;
		Captain.tutorialBuyCaptain3 -= LaunchTutorial;
		TUT_BUY_CAPTAIN2.tutorialBuyCaptain2 -= LaunchTutorial;
		GameController.tutorialBuyCaptain1 -= LaunchTutorial;
		TUT_ARTIFACTS1.tutorialArtifacts1 -= LaunchTutorial;
		ResetButton.tutorialReset -= LaunchTutorial;
		Enemy.tutorialFirstFame -= LaunchTutorial;
		Enemy.tutorialFirstBoxDrop1 -= LaunchTutorial;
		Mission.tutorialMission1 -= LaunchTutorial;
		GameController.tutorialBuyCrew1 -= LaunchTutorial;
		Enemy.tutorialKillEnemy -= LaunchTutorial;
	}

    public void Init()
    {
		auxCargoBoxChance = 4f;
		GlobalVariables.videoButtonGO.transform.parent.gameObject.SetActive (true);
        GameController.BoxDropChance = auxCargoBoxChance;
        GlobalVariables.missionsButtonGO.SetActive(true);
		// Captured before any step reparents the hand, so ResetHandPosition can return it here.
		handOriginalParent = GlobalVariables.handCursor.transform.parent.gameObject;
		// Text component found by path under the popup; the path must match the popup's hierarchy.
		tutorialText = GlobalVariables.tutorialPopup.transform.Find ("TutorialCanvas/TutorialText").GetComponent<Text> ();
		closeButton = GlobalVariables.closeTextButton.GetComponent<Button> ();

		// The side steps wait on the first finished mission and the first fame.
		if (!GlobalVariables.GetTutorialCompleted (4)) {
			Mission.tutorialMission1 += LaunchTutorial;
		}
		if (!GlobalVariables.GetTutorialCompleted (9)) {
			Enemy.tutorialFirstFame += LaunchTutorial;
		}

        // Raised after the side-step subscriptions but before the main chain resumes, so its
        // listeners run before any step that the resume launches.
        if (OnFinishedInit != null) {
			OnFinishedInit ();
		}

		// The main chain goes on from the step after the last one saved; no boxes drop before the first crew member.
		if (!GlobalVariables.GetTutorialCompleted (1)) {
			LaunchTutorial (TUTORIAL_TYPES.TUT_WELCOME);
		} else if (!GlobalVariables.GetTutorialCompleted (3)) {
			GameController.BoxDropChance = 0;
			// Example: indices 0 to 2 saved and 3 not. The drop chance is 0 and the handler waits
			// on GameController.tutorialBuyCrew1, so the next raise launches TUT_BUY_CREW1.
			if (!GlobalVariables.GetTutorialCompleted (2)) {
				GameController.tutorialBuyCaptain1 += LaunchTutorial;
			} else {
				GameController.tutorialBuyCrew1 += LaunchTutorial;
			}
		} else if (!GlobalVariables.GetTutorialCompleted (5)) {
			// The same 100 chance that TUT_BUY_CREW3 sets before waiting on the first box.
			GameController.BoxDropChance = 100;
			Enemy.tutorialFirstBoxDrop1 += LaunchTutorial;
		} else if (!GlobalVariables.GetTutorialCompleted (6)) {
			// Resumes at TUT_WAREHOUSE5BOX2, with the drop chance keeping the value 4 set above.
			Warehouse.tutorialFifthBoxDrop2 += LaunchTutorial;
		} else if (!GlobalVariables.GetTutorialCompleted (15)) {
			// Saved indices 13 or 14 do not matter here: without 15, the spinning steps restart
			// from TUT_SPINNING1.
			Wheel.tutorialSpinning1 += LaunchTutorial;
		} else if (!GlobalVariables.GetTutorialCompleted (17)) {
			// The wheel's treasure does not outlast a start, so the tutorial's reroll brings it again.
			Wheel.tutorialSpinning3 += LaunchTutorial;
		} else if (!GlobalVariables.GetTutorialCompleted (18)) {
			// Launched directly, so the hand goes straight to the shop button without waiting on
			// an event.
			LaunchTutorial (TUTORIAL_TYPES.TUT_SHOP1);
		}
    }

	/// <summary>
	/// Raised by TUT_SHOP2 when the shop step finishes.
	/// </summary>
	public static event ActivateGemsCounterEvent OnActivateGemsCounterEvent;

	public delegate void ActivateGemsCounterEvent ();

	public static event TutorialCloseMission tutorialCloseMission;

	public delegate void TutorialCloseMission (TUTORIAL_TYPES index);

	/// <summary>
	/// Raised when the tutorial text is closed. LaunchTutorial subscribes to it at TUT_WAREHOUSE1BOX2.
	/// </summary>
	public static event TutorialFirstBoxDrop3 tutorialFirstBoxDrop3;

	public delegate void TutorialFirstBoxDrop3 (TUTORIAL_TYPES index);

	/// <summary>
	/// Raised when the popup is hidden; TUT_WAREHOUSE5BOX2 subscribes to it.
	/// </summary>
	public static event TutorialFifthBoxDrop3 tutorialFifthBoxDrop3;

	public delegate void TutorialFifthBoxDrop3 (TUTORIAL_TYPES index);

	/// <summary>
	/// Raised when the popup is hidden; TUT_SPINNING1 subscribes to it.
	/// </summary>
	public static event TutorialSpinning2 tutorialSpinning2;

	public delegate void TutorialSpinning2 (TUTORIAL_TYPES index);
}
