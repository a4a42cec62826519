/*
 * Configures one shared popup for several uses: a generic layout with one or two buttons driven by
 * text IDs, a chest reward, a gold offer and a no-video notice. Start caches the button labels,
 * the scene's EventChest ChestEvent and the info text's starting position, then raises
 * OnFinishedLoading. Each Set...Popup call moves and toggles the same children (central sprite,
 * halo, texts, gold and gem counters), so each layout must put back whatever another one moved.
 * The Show... helpers switch single parts on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;

public class PopUp : MonoBehaviour 
{
	[Header ("Options")]

	public bool singleButton;

	[Header ("Texts")]
	public Text infoText;
	public Text infoText2;
	public Button okLeftButton;
	public Button okMiddleButton;
	public Button cancelButton;

	[Header ("IDs")]	
	public int infoID;
	public int infoID2;
	public int okLeftButtonID;
	public int okMiddleButtonID;
	public int cancelButtonID;

	private Text okMiddleButtonText;
	private Text okLeftButtonText;
	private Text CancelButtonText;


    [Header ("Sprites")]	

    public Sprite gold_centralSprite;
    public Sprite chest_centralSprite;


    [Header ("Gold & Gems")]
    public GameObject goldGO;
    public GameObject gemsGO;

    private ChestEvent chestEvent;
    private Vector3 infoTextPosition;


    /// <summary>
    /// Raised at the end of Start, once the cached references exist, and again whenever
    /// SendFinishedLoadingEvent is called.
    /// </summary>
    public delegate void FinishedLoading();
	public static event FinishedLoading OnFinishedLoading;

	// Use this for initialization
	void Start () 
	{
		okMiddleButtonText = okMiddleButton.transform.Find ("Text").GetComponent<Text>();
		okLeftButtonText = okLeftButton.transform.Find ("Text").GetComponent<Text>();
		CancelButtonText = cancelButton.transform.Find ("Text").GetComponent<Text>();
		chestEvent = GameObject.Find ("EventChest").GetComponent<ChestEvent>();
		// Kept so SetChestPopup can put the info text back after SetGoldPopup or SetNoVideoPopup
		// has moved it.
		infoTextPosition = infoText.transform.localPosition;

		if (OnFinishedLoading != null) OnFinishedLoading ();
	}

	public static void SendFinishedLoadingEvent()
	{
		if (OnFinishedLoading != null) OnFinishedLoading ();
	}

	/// <summary>
	/// Single-button mode shows only the middle button; otherwise the left and cancel pair is
	/// shown. Both info texts are set either way, and the cached label Texts from Start must
	/// already exist.
	/// </summary>
	public void UpdatePopUpInfo()
	{				
		if (singleButton)
		{									
			okLeftButton.gameObject.SetActive(false);
			cancelButton.gameObject.SetActive(false);
			okMiddleButton.gameObject.SetActive(true);
			okMiddleButtonText.text = LM.GetText (GlobalConstants.T_POPUP, okMiddleButtonID);
		}
		else 
		{
			okLeftButton.gameObject.SetActive(true);
			cancelButton.gameObject.SetActive(true);
			okMiddleButton.gameObject.SetActive(false);			

			okLeftButtonText.text = LM.GetText (GlobalConstants.T_POPUP, okLeftButtonID);
			CancelButtonText.text = LM.GetText (GlobalConstants.T_POPUP, cancelButtonID);
		}
		infoText.text = LM.GetText (GlobalConstants.T_POPUP, infoID);
		infoText2.text = LM.GetText (GlobalConstants.T_POPUP, infoID2);
	}

	/// <summary>
	/// Hides everything first, then shows only the counter that matches the type; any other type
	/// shows neither. Gold shows coinVideoValue × 5 formatted by Utils.ParseNumber. Gems add "+N"
	/// when FriendsArtifact.GemsToGive is above 0, e.g. "12+3".
	/// </summary>
	public void SetChestPopup(ChestEvent.CHEST_TYPE type) {
		ShowInfo2Text (false);
		ShowGems (false);
		ShowGold (false);
		gameObject.transform.Find ("Screen/CentralSprite").GetComponent<Image> ().sprite = chest_centralSprite;
		gameObject.transform.Find ("Screen/CentralSprite").GetComponent<RectTransform> ().sizeDelta = new Vector2 (310f, 310f);
		gameObject.transform.Find ("Screen/CentralSprite").gameObject.transform.localPosition = new Vector3 (0f, -87f, 0f);
		gameObject.transform.Find ("Screen/Halo").gameObject.transform.localPosition = new Vector3 (0f, -87f, 0f);
		// Restores the position cached in Start, undoing the shifts made by the gold and no-video
		// layouts.
		infoText.transform.localPosition = infoTextPosition;
		infoText.text = LM.GetText (GlobalConstants.T_POPUP, 9);
		if (type == ChestEvent.CHEST_TYPE.GOLD) {
			goldGO.gameObject.SetActive (true);
			goldGO.transform.Find ("GoldText").GetComponent<Text> ().text = Utils.ParseNumber (chestEvent.coinVideoValue * 5d);
		} else if (type == ChestEvent.CHEST_TYPE.GEMS) {
			gemsGO.gameObject.SetActive (true);
			if (FriendsArtifact.GemsToGive > 0) {
				gemsGO.transform.Find ("GemText").GetComponent<Text> ().text = chestEvent.rndGems.ToString () + "+" + FriendsArtifact.GemsToGive;
			} else {
				gemsGO.transform.Find ("GemText").GetComponent<Text> ().text = chestEvent.rndGems.ToString ();
			}
		}
		okLeftButtonText.text = LM.GetText (GlobalConstants.T_POPUP, 13);
		CancelButtonText.text = LM.GetText (GlobalConstants.T_POPUP, 14);

	}

	public void SetGoldPopup() {
		ShowInfo2Text (true);
		ShowGems (false);
		ShowGold (false);
		// Uses a larger central sprite placed higher, lifts the info text to y = 181 and keeps
		// infoText2 visible with its x reset to 0.
		gameObject.transform.Find ("Screen/CentralSprite").GetComponent<Image> ().sprite = gold_centralSprite;
		gameObject.transform.Find ("Screen/CentralSprite").GetComponent<RectTransform> ().sizeDelta = new Vector2 (421f,421f);
		gameObject.transform.Find ("Screen/CentralSprite").gameObject.transform.localPosition = new Vector3 (0f, -10f, 0f);
		gameObject.transform.Find ("Screen/Halo").gameObject.transform.localPosition = new Vector3 (0f, -10f, 0f);
		infoText.transform.localPosition = new Vector3 (0f, 181f, 0f);
		infoText.text = LM.GetText (GlobalConstants.T_POPUP, 11);
		infoText2.text = LM.GetText (GlobalConstants.T_POPUP, 12);
		infoText2.transform.localPosition = new Vector3 (0f, infoText2.transform.localPosition.y, infoText2.transform.localPosition.z );
		okLeftButtonText.text = LM.GetText (GlobalConstants.T_POPUP, 15);
		CancelButtonText.text = LM.GetText (GlobalConstants.T_POPUP, 16);
	}

	/// <summary>
	/// Pushes the central sprite and halo far below view instead of deactivating them, and the
	/// other layouts set their positions back. The middle label is a literal string, not an ID
	/// lookup.
	/// </summary>
	public void SetNoVideoPopup() {
		ShowInfo2Text (false);
		ShowGems (false);
		ShowGold (false);
		gameObject.transform.Find ("Screen/CentralSprite").gameObject.transform.localPosition = new Vector3 (0f, -10000f, 0f);
		gameObject.transform.Find ("Screen/Halo").gameObject.transform.localPosition = new Vector3 (0f, -10000f, 0f);
		infoText.text = LM.GetText (GlobalConstants.T_POPUP, 17);
		infoText.transform.localPosition = new Vector3 (0f, 0f, 0f);
		okMiddleButtonText.text = "Ok";
	}

	/// <summary>
	/// Each Show helper sets its object's active state to the given flag.
	/// </summary>
	public void ShowInfo2Text(bool flag) {
		if (flag) {
			infoText2.gameObject.SetActive (true);
		} else {
			infoText2.gameObject.SetActive (false);
		}
	}

	public void ShowGems(bool flag) {
		if (flag) {
			gemsGO.gameObject.SetActive (true);
		} else {
			gemsGO.gameObject.SetActive (false);
		}
	}

	public void ShowGold(bool flag) {
		if (flag) {
			goldGO.gameObject.SetActive (true);
		} else {
			goldGO.gameObject.SetActive (false);
		}
	}
}
