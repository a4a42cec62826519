/*
 * Runs a panel that opens when a new treasure arrives and there is a choice to make: discard it,
 * swap it with an inventory treasure the player browses left and right, or buy an extra slot with
 * virtual currency. Start copies the new-treasure widgets into static fields, wires the buttons
 * and waits for the store catalog before the buy button is enabled. Setting SetVisibility raises
 * OnMakeVisible or OnMakeInvisible, which run MakeVisible (reset layout and record resting
 * positions) and MakeInvisible (restore positions, update the treasure counter, raise
 * OnDestroyEvent). Each action first disables the buttons and then plays a DOTween sequence.
 * Discard and substitute end in FadeOutEverything, which slides the panel away and sets
 * SetVisibility to false. A slot purchase waits for InventoryManager's success or failure event
 * before it does the same.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;
using Global;
using CodeStage.AntiCheat.ObscuredTypes;

public class TreasureSubstitution : MonoBehaviour, ISetVisibility {

	public GameObject mainContainer;

	[Header("Buttons")]
	public Button buySlotButton;
	public Button discardButton;
	public Button substituteButton;
	public Button moveLeftButton;
	public Button moveRightButton;

	[Header("Buy Slot")]
	public Text buySlotPriceText;
	public GameObject buySlotImage;

	[Header("New Treasure")]
	public GameObject newTreasure;
	public GameObject newTreasureFrame;
	public GameObject newTreasureImage;
	public Text newTreasureName;
	public Text newTreasureType;
	public Text newTreasureEffects;
	public SkeletonAnimation newTreasureFX;

	[Header("Inventory Treasure")]
	public GameObject inventoryTreasureFrame;
	public Text inventoryTreasureName;
	public Text inventoryTreasureType;
	public Text inventoryTreasureEffects;
	public SkeletonAnimation inventoryTreasureFX;

	/// <summary>
	/// inside is the world position while shown; outside is off screen to the right, e.g. a
	/// 1080-wide screen and a 400-wide panel give x = 1080 + 400 * 1.5 = 1680.
	/// </summary>
	private Vector3 inside, outside;

	/// <summary>
	/// Static mirrors of the inspector fields, assigned in Start; all instances share them, so the
	/// last instance to run Start owns them.
	/// </summary>
	public static GameObject newTreasureGO;
	private static GameObject newTreasureFrameGO;
	private static GameObject newTreasureImageGO;
	private static Text newTreasureNameGO;
	private static Text newTreasureTypeGO;
	private static Text newTreasureEffectsGO;

	/// <summary>
	/// Local positions captured in MakeVisible, used by OnSlotFailed to tween back and by
	/// MakeInvisible to undo the fly-out animations.
	/// </summary>
	private static Vector3 newTreasureGOOriginalPos;
	private static Vector3 newTreasureFrameOriginalPos;
	private static Vector3 newTreasureImageOriginalPos;
	private static Vector3 inventoryTreasureImageOriginalPos;

	private static SkeletonAnimation newTreasureFXGO;

	/// <summary>
	/// Index into InventoryManager.allTreasures of the inventory treasure on display; wrapped by
	/// the move buttons and reset to 0 in MakeVisible.
	/// </summary>
	private int currentTreasureID;

	/// <summary>
	/// Becomes true only once the catalog is loaded, so MakeVisible keeps the buy button off until
	/// a price is shown.
	/// </summary>
	private bool shouldBuyButtonBeInteractable;

	private WaitForSeconds subsEffectWait_1 = new WaitForSeconds(0.5f); // 0.5f
	private WaitForSeconds subsEffectWait_2 = new WaitForSeconds(1f); // 1f

	public event EventHandler<VisibilityArgs> OnVisibilityChanged;
	/// <summary>
	/// Static, so the visibility flag is shared by every instance.
	/// </summary>
	private static bool isVisible = false;
	public delegate void FinishLoadingEvent();
	public event FinishLoadingEvent OnFinishLoadingEvent;
	public delegate void DestroyEvent();
	public static event DestroyEvent OnDestroyEvent;
	public delegate void OnMakeVisibleEvent();
	public event OnMakeVisibleEvent OnMakeVisible;
	public delegate void OnMakeInvisibleEvent();
	public event OnMakeInvisibleEvent OnMakeInvisible;

	// Start is called before the first frame update
	void Start () {
		inside = new Vector3(-2.55f, 94f, -2.55f);
		outside = new Vector3(Screen.width + GetComponent<RectTransform>().rect.width * 1.5f, 94f, 0);

		newTreasureGO = newTreasure;
		newTreasureFrameGO = newTreasureFrame;
		newTreasureImageGO = newTreasureImage;
		newTreasureNameGO = newTreasureName;
		newTreasureTypeGO = newTreasureType;
		newTreasureEffectsGO = newTreasureEffects;
		newTreasureFXGO = newTreasureFX;

		// Stays hidden until MakeNewTreasureVisible is called.
		newTreasureGO.SetActive (false);

		// These handlers run whenever the SetVisibility setter fires the matching event.
		OnMakeVisible += MakeVisible;
		OnMakeInvisible += MakeInvisible;

		// Kept off until OnCatalogLoaded has a slot price to show.
		buySlotButton.interactable = false;

		discardButton.onClick.AddListener(() => DiscardTreasure());
		moveLeftButton.onClick.AddListener(() => MoveInventoryLeft());
		moveRightButton.onClick.AddListener(() => MoveInventoryRight());
		substituteButton.onClick.AddListener(() => SubstituteTreasure());

		// If the catalog already exists the handler runs now; otherwise it runs once when the
		// catalog is constructed.
		if (StoreController.isCatalogLoaded) {
			OnCatalogLoaded();
		} else {
			StoreController.OnCatalogConstructed += OnCatalogLoaded;
		}

		// Only handlers attached before Start runs are notified.
		if (OnFinishLoadingEvent != null) {
			OnFinishLoadingEvent ();
		}
	}

	private void OnCatalogLoaded() {
		// Unsubscribing first means the buy click listener below is added once, even if the
		// catalog is rebuilt.
		StoreController.OnCatalogConstructed -= OnCatalogLoaded;

		// Remove-then-add leaves exactly one subscription if this runs more than once.
		StoreController.OnFailedVirtualPurchase -= OnSlotFailed;
		StoreController.OnFailedVirtualPurchase += OnSlotFailed;

		// Price of the slot at index 0 in the StoreController.VC currency.
		buySlotPriceText.text = StoreController.slotItems [InventoryManager.GetSlotIDName(0)].VirtualCurrencyPrices [StoreController.VC].ToString ();

		buySlotButton.onClick.AddListener(() => BuySlotSafeCall());

		buySlotButton.interactable = true;

		shouldBuyButtonBeInteractable = true;
	}

	private void DiscardTreasure() {
		// Buttons are disabled so a second action cannot start during the animation.
		discardButton.interactable = false;
		substituteButton.interactable = false;
		buySlotButton.interactable = false;
		
		// The treasure leaves the queue immediately, before the animation plays.
		TreasuresManager.RemoveTreasureFromQueue();

		// Shakes the frame, then DiscardEffect shrinks everything to zero and fades the panel out.
		newTreasureFrameGO.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true).OnComplete(() => DiscardEffect());
	}

	private void DiscardEffect() {
		Sequence discardSequence = DOTween.Sequence ();
		 
        discardSequence.Append(newTreasureFrameGO.transform.DOScale(0, 0.5f)).Join(newTreasureGO.transform.DOScale(0, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0, 0.5f)).AppendCallback(() => FadeOutEverything());
	}

	private void SubstituteTreasure() {
		discardButton.interactable = false;
		buySlotButton.interactable = false;
		substituteButton.interactable = false;
		
		moveLeftButton.interactable = false;
		moveRightButton.interactable = false;

		// The swap with the browsed index happens at once; the animation only shows it.
		Global.GlobalVariables.treasureCanvasGO.GetComponent<TreasuresManager> ().SubstituteTreasureInInventory (currentTreasureID);

		SubstituteEffect ();
	}
	private void SubstituteEffect() {
		Sequence substituteSequence = DOTween.Sequence ();
		 
        // Three 0.5 s stages (grow, fly to the inventory frame, settle to rest scale), then the
        // fade-out; the target vectors take z = 0.
        substituteSequence.Append(newTreasureGO.transform.DOScale(1.3f, 0.5f)).Join(newTreasureFrameGO.transform.DOScale(1.3f, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0.4f, 0.5f))
			.Append(newTreasureGO.transform.DOMove(new Vector3(inventoryTreasureFrame.transform.position.x, inventoryTreasureFrame.transform.position.y), 0.5f)).Join(newTreasureFrameGO.transform.DOMove(new Vector3(inventoryTreasureFrame.transform.position.x, inventoryTreasureFrame.transform.position.y), 0.5f)).Join(newTreasureImageGO.transform.DOMove(new Vector3(inventoryTreasureFrame.transform.position.x, inventoryTreasureFrame.transform.position.y), 0.5f))
			.Append(newTreasureGO.transform.DOScale(1f, 0.5f)).Join(newTreasureFrameGO.transform.DOScale(1f, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0.35f, 0.5f)).AppendCallback(() => FadeOutEverything());
	}

	private void MoveInventoryLeft() {
		// Wraps to the last entry, e.g. with 4 treasures index 0 goes to 3.
		currentTreasureID--;
		if (currentTreasureID < 0) {
			currentTreasureID = InventoryManager.allTreasures.Count - 1;
		}

		ShowInventoryTreasure (currentTreasureID);
	}

	private void MoveInventoryRight() {
		currentTreasureID++;
		// Wraps to the first entry, e.g. with 4 treasures index 3 goes to 0.
		if (currentTreasureID > InventoryManager.allTreasures.Count - 1) {
			currentTreasureID = 0;
		}

		ShowInventoryTreasure (currentTreasureID);
	}

	private void ShowInventoryTreasure(int id) {
		inventoryTreasureFrame.GetComponent<Image>().sprite = InventoryManager.allTreasures [id].frameImage;
		// The treasure picture sits in the first child of the frame's second child.
		inventoryTreasureFrame.transform.GetChild(1).transform.GetChild(0).GetComponent<Image>().sprite = InventoryManager.allTreasures [id].treasureImage;
		// Name and type use rich-text color tags built from the treasure's color string.
		inventoryTreasureName.text = "<color=" + InventoryManager.allTreasures [id].color + ">" + InventoryManager.allTreasures [id].name + "</color>";
		inventoryTreasureType.text = "<color=" + InventoryManager.allTreasures [id].color + ">" + InventoryManager.allTreasures [id].treasureType + "</color>";
		// The type is matched against localized class names 0 to 3: class 0 and unknown types hide
		// the FX; classes 1, 2 and 3 play the magic, rare and epic animations.
		if (InventoryManager.allTreasures [id].treasureType == LM.GetText(GlobalConstants.T_OBJECTCLASSES, 0)) {
			inventoryTreasureFX.gameObject.SetActive (false);
		} else if (InventoryManager.allTreasures [id].treasureType == LM.GetText(GlobalConstants.T_OBJECTCLASSES, 1)) {
			inventoryTreasureFX.gameObject.SetActive (true);
			inventoryTreasureFX.AnimationName = "fx_t_magic";
		} else if (InventoryManager.allTreasures [id].treasureType == LM.GetText(GlobalConstants.T_OBJECTCLASSES, 2)) {
			inventoryTreasureFX.gameObject.SetActive (true);
			inventoryTreasureFX.AnimationName = "fx_t_rare";
		} else if (InventoryManager.allTreasures [id].treasureType == LM.GetText(GlobalConstants.T_OBJECTCLASSES, 3)) {
			inventoryTreasureFX.gameObject.SetActive (true);
			inventoryTreasureFX.AnimationName = "fx_t_epic";
		} else {
			inventoryTreasureFX.gameObject.SetActive (false);
		}
		string finalEffects = string.Empty;
		string finalSign = string.Empty;
		// One line per effect; values of zero or more get a "+", e.g. 5 with symbol "%" gives
		// "<b>+5%</b> description", while negatives keep their own minus.
		for (int i = 0; i < InventoryManager.allTreasures [id].numEffects; i++) {
			finalSign = string.Empty;
			if (InventoryManager.allTreasures [id].effectQuantity [i] >= 0) {
				finalSign = "+";
			}
			finalEffects = finalEffects + "<b>" + finalSign + InventoryManager.allTreasures [id].effectQuantity [i] +  InventoryManager.allTreasures [id].expressionSymbol + "</b> " + InventoryManager.allTreasures [id].effectDescription [i] + "\n";
		}

		inventoryTreasureEffects.text = finalEffects;
	}

	/// <summary>
	/// Starts the fly-to-slot animation at once. It then flags the purchase as coming from this
	/// screen and hooks success and failure before calling OnBuySlot, so the result comes back
	/// here.
	/// </summary>
	private void BuySlotSafeCall() {
		discardButton.interactable = false;
		buySlotButton.interactable = false;
		substituteButton.interactable = false;
		moveLeftButton.interactable = false;
		moveRightButton.interactable = false;

		BuySlotEffect ();

		InventoryManager.isSlotBoughtFromSubstitutionScreen = true;
		// Remove-then-add prevents double subscriptions across repeated attempts.
		InventoryManager.OnSlotBought -= OnSlotSuccesfullyBought;
		InventoryManager.OnSlotBought += OnSlotSuccesfullyBought;

		InventoryManager.OnBuySlotFailed -= OnSlotFailed;
		InventoryManager.OnBuySlotFailed += OnSlotFailed;
		InventoryManager.OnBuySlot();
	}
	private void BuySlotEffect() {
		Sequence buySlotSequence = DOTween.Sequence ();

        // Grows and flies to the buy-slot image but does not settle; OnSlotSuccesfullyBought or
        // OnSlotFailed finishes the motion.
        buySlotSequence.Append(newTreasureGO.transform.DOScale(1.2f, 0.5f)).Join(newTreasureFrameGO.transform.DOScale(1.2f, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0.4f, 0.5f))
			.Append(newTreasureGO.transform.DOMove(new Vector3(buySlotImage.transform.position.x, buySlotImage.transform.position.y), 0.5f)).Join(newTreasureFrameGO.transform.DOMove(new Vector3(buySlotImage.transform.position.x, buySlotImage.transform.position.y), 0.5f)).Join(newTreasureImageGO.transform.DOMove(new Vector3(buySlotImage.transform.position.x, buySlotImage.transform.position.y), 0.5f));
	}
	private void OnSlotSuccesfullyBought() {
		// OnSlotBought is static, so the flag filters out slot purchases started elsewhere.
		if (InventoryManager.isSlotBoughtFromSubstitutionScreen) {
			InventoryManager.OnSlotBought -= OnSlotSuccesfullyBought;

			InventoryManager.isSlotBoughtFromSubstitutionScreen = false;

			// The new treasure goes into the freshly bought slot, then the price is re-read for
			// the next purchase.
			Global.GlobalVariables.treasureCanvasGO.GetComponent<TreasuresManager>().AddTreasureToInventory();
			buySlotPriceText.text = StoreController.slotItems [InventoryManager.GetSlotIDName(0)].VirtualCurrencyPrices [StoreController.VC].ToString ();

			Sequence buySlotSequence = DOTween.Sequence ();
			 
            buySlotSequence.Append(newTreasureGO.transform.DOScale(1f, 0.5f)).Join(newTreasureFrameGO.transform.DOScale(1f, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0.35f, 0.5f)).AppendCallback(() => FadeOutEverything());
		}
	}
	/// <summary>
	/// Reached from InventoryManager.OnBuySlotFailed or StoreController.OnFailedVirtualPurchase; it
	/// drops only the first subscription, and MakeInvisible drops the second.
	/// </summary>
	private void OnSlotFailed() {
		InventoryManager.OnBuySlotFailed -= OnSlotFailed;
		
		buySlotButton.interactable = true;
		discardButton.interactable = true;
		substituteButton.interactable = true;
		moveLeftButton.interactable = true;
		moveRightButton.interactable = true;

		InventoryManager.isSlotBoughtFromSubstitutionScreen = false;

		Sequence discardSequence = DOTween.Sequence ();
		 
        // Returns the treasure to the positions and scales recorded in MakeVisible while shaking
        // the buy button.
        discardSequence.Append(newTreasureGO.transform.DOLocalMove(newTreasureGOOriginalPos, 0.5f)).Join(newTreasureFrameGO.transform.DOLocalMove(newTreasureFrameOriginalPos, 0.5f)).Join(newTreasureImageGO.transform.DOLocalMove(newTreasureImageOriginalPos, 0.5f))
			.Join(newTreasureGO.transform.DOScale(1f, 0.5f)).Join(newTreasureFrameGO.transform.DOScale(1f, 0.5f)).Join(newTreasureImageGO.transform.DOScale(0.35f, 0.5f))
			.Join(buySlotButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true));
	}
		
	private void FadeOutEverything() {
		// Fades the blocking background to transparent over 0.7 s without ignoring time scale.
		gameObject.transform.Find ("BlockingBackground").GetComponent<Image> ().CrossFadeAlpha (0f, 0.7f, false);

		Sequence substituteSequence = DOTween.Sequence ();
		
		// Slides the container and the treasure pieces toward outside.x; when the sequence ends,
		// clearing SetVisibility runs MakeInvisible.
		substituteSequence.Append(mainContainer.transform.DOMoveX(outside.x, 0.5f).SetDelay(0.5f)).Join(inventoryTreasureFrame.transform.GetChild(1).GetChild(0).DOLocalMoveX(outside.x, 0.5f)).Join(newTreasureGO.transform.DOLocalMoveX(outside.x, 0.5f)).Join(newTreasureFrameGO.transform.DOLocalMoveX(outside.x, 0.5f)).Join(newTreasureImageGO.transform.DOLocalMoveX(outside.x, 0.5f)).AppendCallback(() => SetVisibility = false);
	}

	private void MakeVisible() {
		// Puts the container back at its shown position after an earlier slide-out.
		mainContainer.transform.localPosition = new Vector3 (0, -140f);
		// Restores full background alpha instantly after an earlier fade.
		gameObject.transform.Find ("BlockingBackground").GetComponent<Image> ().CrossFadeAlpha (1f, 0f, true);

		discardButton.interactable = true;
		substituteButton.interactable = true;
		moveLeftButton.interactable = true;
		moveRightButton.interactable = true;
		// Stays off if the catalog has not loaded yet.
		buySlotButton.interactable = shouldBuyButtonBeInteractable;

		ShowInventoryTreasure (0);
		currentTreasureID = 0;

		// Zero-duration tweens reset the scales left by earlier animations.
		newTreasureGO.transform.DOScale(1f, 0f);
		newTreasureFrameGO.transform.DOScale(1f, 0f);
		newTreasureImageGO.transform.DOScale(0.35f, 0f);

		transform.position = inside;

		// Recorded after the scale reset so later reverts use the resting layout.
		newTreasureGOOriginalPos = newTreasureGO.transform.localPosition;
		newTreasureFrameOriginalPos = newTreasureFrameGO.transform.localPosition;
		newTreasureImageOriginalPos = newTreasureImageGO.transform.localPosition;
		inventoryTreasureImageOriginalPos = inventoryTreasureFrame.transform.GetChild(1).GetChild(0).transform.localPosition;
	}

	private void MakeInvisible() {
		transform.position = outside;

		newTreasureGO.transform.localPosition = newTreasureGOOriginalPos;
		newTreasureFrameGO.transform.localPosition = newTreasureFrameOriginalPos;
		newTreasureImageGO.transform.localPosition = newTreasureImageOriginalPos;
		inventoryTreasureFrame.transform.GetChild(1).GetChild(0).transform.localPosition = inventoryTreasureImageOriginalPos;
		
		newTreasureGO.SetActive (false);

		// Dropping the failure handlers keeps a later failed purchase from animating the hidden
		// panel.
		StoreController.OnFailedVirtualPurchase -= OnSlotFailed;
		InventoryManager.OnBuySlotFailed -= OnSlotFailed;

		// The counter rises only when the treasure queue is empty. The rating screen opens when
		// the rating state is 0 and the count, read before the increment, is a positive multiple
		// of 3; e.g. 3 opens it and stores 4.
		int timesGotTreasure;
		if (ObscuredPrefs.HasKey (GlobalConstants.TIMES_GOT_TREASURE)) {
			timesGotTreasure = ObscuredPrefs.GetInt (GlobalConstants.TIMES_GOT_TREASURE);
		} else {
			timesGotTreasure = 0;
		}
		if (TreasuresManager.GetTreasuresInQueue() <= 0) {
			if (ObscuredPrefs.HasKey (GlobalConstants.RATING_STATE)) {
				int ratingState = ObscuredPrefs.GetInt (GlobalConstants.RATING_STATE);

				if (ratingState == 0 && timesGotTreasure > 0 && timesGotTreasure % 3 == 0) {
					GameObject ratingScreen = (GameObject) Resources.Load("Prefabs/UI/Rating Screen");
					Instantiate (ratingScreen);
				}
			}
			timesGotTreasure++;
			ObscuredPrefs.SetInt (GlobalConstants.TIMES_GOT_TREASURE, timesGotTreasure);
		}

		// Static event telling listeners the panel has closed.
		if (OnDestroyEvent != null) {
			OnDestroyEvent ();
		}
	}

	/// <summary>
	/// Fills the new-treasure side; the effects text comes preformatted, unlike the inventory side
	/// built in ShowInventoryTreasure, and the FX animation is set only when hasFX is true.
	/// </summary>
	public void SetupNewTreasure(Sprite frameImage, Sprite treasureImage, string treasureName, string treasureType, string treasureEffects, bool hasFX, string treasureFXAnimationName = "") {
		newTreasureFrameGO.GetComponent<Image>().sprite = frameImage;
		newTreasureImageGO.GetComponent<Image>().sprite = treasureImage;
		newTreasureNameGO.text = treasureName;
		newTreasureTypeGO.text = treasureType;
		newTreasureEffectsGO.text = treasureEffects;

		if (hasFX) {
			newTreasureFXGO.gameObject.SetActive (true);
			newTreasureFXGO.AnimationName = treasureFXAnimationName;
		} else {
			newTreasureFXGO.gameObject.SetActive (false);
		}
	}

	public void MakeNewTreasureVisible() {
		
		// Made visible separately from SetupNewTreasure because Start hides it.
		newTreasureGO.SetActive (true);
	}

	/// <summary>
	/// The setter fires its event on every assignment, even when the value is unchanged, so the
	/// handlers rerun.
	/// </summary>
	public bool SetVisibility {
		get {
			return isVisible;
		}
		set {
			isVisible = value;
			if (isVisible) {
				if (OnMakeVisible != null) {
					OnMakeVisible ();
				}
			} else {
				if (OnMakeInvisible != null) {
					OnMakeInvisible ();
				}
			}
		}
	}

	/// <summary>
	/// Removes every handler from OnVisibilityChanged; the other events keep their subscribers.
	/// </summary>
	public void UnsuscribeFromAllDelegates() {
		if (OnVisibilityChanged != null) {
			foreach (var d in OnVisibilityChanged.GetInvocationList())
				OnVisibilityChanged -= d as EventHandler<VisibilityArgs>;
		}
	}
}
