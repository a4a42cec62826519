/*
 * Runs the artifact shop: it loads the artifact catalogue from an XML asset, shows a random set of
 * unowned artifacts on the placeholder buttons, and lets the player buy one for fame, reroll the
 * set, or receive one for free through StorefrontData's event. Selecting a placeholder fills the
 * shared text fields in SetDataText, and SerializeToXML turns those fields into a slot document
 * handed to InventoryManager. Most state is static, so the static helpers GetImageByID and
 * UpdateDPSEffect work without an instance. Start must run before LoadData, which needs the
 * placeholders, the catalogue and the buttons; SaveData and LoadData keep the shown IDs in
 * PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Xml;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Storage;
using DG.Tweening;
using Global;


public class ArtifactsManager : MonoBehaviour, IData {
	#region delegates
	public delegate void TutorialArtifacts2 ( TutorialManager.TUTORIAL_TYPES index );
	public static event TutorialArtifacts2 tutorialArtifacts2;
	#endregion

	#region Artifact Placeholders
	[Header("XML")]
	public	TextAsset		xmlArtifacts;
	[Header("Artifact Placeholders")]
	public	GameObject []	placeholdersGO;
	[Header("Buttons")]
	public	Button			buyButton;
	public	Button			rerollButton;
	public	Button			closeMenuButton;
	[Header("Texts")]
	public	Text			artifactName;
	public	Text			artifactType;
	public	Text			artifactStory;
	public	Text			artifactEffects;
	public	Text			buyArtifactPrice;
	public	Text			rerollArtifactsPrice;
	public	Text			maxLvl;
	/// <summary>
	/// Not read anywhere here; GetRandomArtifacts and LoadData take their range from
	/// totalNumArtifacts, the count of artifact elements in the XML.
	/// </summary>
	public static int NUM_TOTAL_ARTIFACTS = 28;
	private static XmlDocument				xmlData;
	private XmlDocument						xmlSerialized;
	private XmlNodeList						artifactsList;
	private string							xmlText;
	/// <summary>
	/// Static copy of placeholdersGO, set in Start, so the static GetImageByID can loop over it.
	/// </summary>
	private static GameObject[]				placeholders;
	private	Sprite[]						artifactSprites;
	/// <summary>
	/// Keyed by sprite name, which SetSprites and GetImageByID match against each artifact's
	/// "image" attribute.
	/// </summary>
	private static Dictionary <string, Sprite> artifactsDictionary;
	/// <summary>
	/// IDs currently on the placeholders, in placeholder order: index i of this list belongs to
	/// placeholders[i].
	/// </summary>
	private	static List <int>				IDsShown 			= new List <int>();
	public static List <int>				IDsOwned 			= new List <int>();
	/// <summary>
	/// Scratch pool of unowned IDs, rebuilt by GetRandomArtifacts and LoadData; after a draw it
	/// holds whatever was not picked.
	/// </summary>
	private static List <int>				IDsAvailables 		= new List <int>();
	private Button							OpenArtifactsMenuButton;
	private int								totalNumArtifacts;
	private static float 					dpsEffect;
	public static int 						numArtifactsObtained;
	#endregion

	#region Global vars
	/// <summary>
	/// Buy and reroll prices start in LoadData at 2 and 1, and UpdateCosts raises them once for
	/// each owned artifact.
	/// </summary>
	private ObscuredLong 					buyPrice;
	private ObscuredLong 					rerollPrice;
	/// <summary>
	/// Text fields below are filled by SetDataText for selectedID and read afterwards by
	/// SerializeToXML, so the two must run in that order for the same ID.
	/// </summary>
	private string							effectText 		= string.Empty;
	private string							typeText 		= string.Empty;
	private string							symbolText 		= string.Empty;
	private string							maxLvlText 		= string.Empty;
	private string							upgradeCostText = string.Empty;
	private string							categoryText 	= string.Empty;
	private string							influenceText	= string.Empty;
	private string							optionalInfoText= string.Empty;
	private string							baseDPSText		= string.Empty;
	
	private bool							isVisible 		= false;
	/// <summary>
	/// Panel positions toggled by SetVisible; outside is set in Start from the screen width.
	/// </summary>
	private Vector3 						inside; 
	private Vector3 						outside;
	private int								selectedID;

	// Efectos visuales
	private WaitForSeconds 					buyArtEffectWait_1 	= new WaitForSeconds (1.5f);
	private WaitForSeconds 					buyArtEffectWait_2 	= new WaitForSeconds (0.6f);
	private WaitForSeconds 					buyArtEffectWait_3 	= new WaitForSeconds (0.5f);
	private WaitForSeconds 					rerollEffectWait_1  = new WaitForSeconds (0.6f);
	private WaitForSeconds 					rerollEffectWait_2  = new WaitForSeconds (0.1f);
	#endregion

	#region Unity Functions
	/// <summary>
	/// Subscribed in Awake and removed in OnDestroy, so the static event never calls back into a
	/// destroyed manager.
	/// </summary>
	void Awake() {
		StorefrontData.OnGiveArtifactEvent += GiveArtifact;
	}

	// Use this for initialization
	void Start () {
		DataManager.DataObjects.Add (this);
	
		// posociones de la UI
		inside 	 	= new Vector3 (-2.55f, 94f, -2.55f );
		// Places the panel to the right of the screen, one and a half panel widths past its edge.
		outside 	= new Vector3 (Screen.width + GetComponent <RectTransform> ().rect.width * 1.5f, 94f, 0 );

		// cojo los sprites
		placeholders 		= placeholdersGO;
		xmlSerialized 		= new XmlDocument ();
		xmlData 			= new XmlDocument ();
		xmlData.LoadXml (xmlArtifacts.text);
		// Kept as a live node list; SetSprites searches it by the "id" attribute.
		artifactsList 		= xmlData.GetElementsByTagName ("artifact");
		totalNumArtifacts 	= xmlData.GetElementsByTagName ("artifact").Count;

		// Cargo de recursos los sprites de los artefactos
		artifactSprites 		= Resources.LoadAll  <Sprite>  ("Atlas/Artifacts");

		// creo un diccionario de sprites por nombre
		artifactsDictionary 	= new Dictionary <string,Sprite> ();
		for (int i = 0; i < artifactSprites.Length; i++) {
			// Dictionary.Add throws if two sprites in the atlas share a name.
			artifactsDictionary.Add (artifactSprites [i].name, artifactSprites [i]);
		}

		// limpio los textos de información
		artifactEffects.text  = string.Empty;
		artifactName.text 	  = string.Empty;



		// añado las acciones de los botones
		buyButton.onClick.AddListener (() => { BuyArtifact ();  });
		rerollButton.onClick.AddListener (() => { RerollArtifacts ();  });
		// el botón para abrir el menú de Artefactos de la HOME
		OpenArtifactsMenuButton = GameObject.Find( "Menu/UI/Bottom/Menu/Layers/Canvas Artifacts/layer 0/ScrollView/Content/ArtifactsButton" ).GetComponent<Button> ();

		// desactivo el botón de compra
		SetButtonsInteractable (false, true);
	}
	#endregion

	/// <summary>
	/// The Contains check stops a second purchase of an ID already owned. Both buttons and the
	/// close button are turned off at once, and the coroutine turns them back on when the animation
	/// ends.
	/// </summary>
	public void BuyArtifact () {
		if( GameController.HasEnoughFame( buyPrice ) && !IDsOwned.Contains( selectedID )) {
			closeMenuButton.interactable = false;
			SetButtonsInteractable(false, false);
			GameController.SubstractObtainedFame(buyPrice);
			// Serialized before the price changes, so the slot records the price actually paid;
			// UpdateCosts runs later inside the coroutine.
			SerializeToXML();
			InventoryManager.AddArtifactToInventory(xmlSerialized);
			// Runs after the slot was passed to InventoryManager, because it sums currentDPS over
			// InventoryManager.allArtifacts.
			UpdateDPSEffect();
			numArtifactsObtained ++;
			IDsOwned.Add(selectedID);
			StartCoroutine( BuyArtifactVisualEffect());
		}
	}

	/// <summary>
	/// Grants an artifact without charging fame and without changing prices. An ID already in
	/// IDsOwned is ignored. SetDataText must run first because SerializeToXML reads the text fields
	/// it fills; the menu's own pick and its texts come back afterwards.
	/// </summary>
	public void GiveArtifact(int id)
	{
		bool isOwned = false;
		for (int i = 0; i < IDsOwned.Count; i++) {
			if (IDsOwned[i] == id) {
				isOwned = true;
				break;
			}
		}
		if (!isOwned) {
			int shownID = selectedID;
			selectedID = id;
			SetDataText();
			SerializeToXML();
			InventoryManager.AddArtifactToInventory(xmlSerialized);
			// Unlike BuyArtifact, UpdateDPSEffect is not called here, so DPSEffect keeps its
			// previous sum until it is next recomputed.
			numArtifactsObtained ++;
			IDsOwned.Add(selectedID);
			selectedID = shownID;
			SetDataText();
		}

	}

	/// <summary>
	/// Finds the placeholder that shows selectedID, flies it and its parent to the origin while
	/// scaling up, then shrinks it. It then raises prices, draws a new set and fades the slot back
	/// in. If no placeholder matches, selectedPlaceholder stays 0.
	/// </summary>
	IEnumerator BuyArtifactVisualEffect() {
		int selectedPlaceholder = 0;
		Vector3 placeHPosition = new Vector3 ();
		for (int i = 0; i < IDsShown.Count; i++) {

			if( selectedID == IDsShown[i] ) { // lo haremos del que tengamos seleccionado
				placeHPosition = placeholders[i].transform.position;

				//mover también el padre
				Sequence mySequence = DOTween.Sequence ();
				mySequence.Append(
					placeholders[i].transform.parent.DOMove(new Vector3(0,0,0), 0.5f, false )
					).Join(
					placeholders[i].transform.parent.DOScale(2f, 0.5f)

				).Join(
					placeholders[i].transform.DOMove(new Vector3(0, 0,0), 0.5f, false)
				).Join(
					placeholders[i].transform.DOScale(0.9f, 0.5f)
				);

				
				selectedPlaceholder = i;
				break;
			}
		}
		
		// Locks every placeholder button so nothing else can be picked during the animation; only
		// the bought one is re-enabled below.
		for (int i = 0; i < placeholders.Length; i++) {
			placeholders[i].transform.GetComponentInParent <Button> ().interactable = false;
		}
		// volvemos a activar el seleccionado
		placeholders[selectedPlaceholder].transform.GetComponentInParent <Button> ().interactable = true;
		
		yield return buyArtEffectWait_1;
		
		
		placeholders[selectedPlaceholder].transform.parent.DOScale (0, 0.5f);
		// espera a que acabe el tweening
		yield return placeholders[selectedPlaceholder].transform.DOScale (0, 0.5f).WaitForCompletion();
		// Resets scale and position by hand after the tween, so the slot returns to its place in
		// the layout before it is shown again.
		placeholders[selectedPlaceholder].transform.parent.localScale = new Vector3 (0, 0);
		placeholders[selectedPlaceholder].transform.parent.position = placeHPosition;
		
		
		
		// Order matters: prices rise first, then the texts show the new values, then the new draw
		// already leaves out the ID just added to IDsOwned.
		UpdateCosts ();
		UpdateFameTexts ();
		GetRandomArtifacts ();
		
		
		placeholders[selectedPlaceholder].transform.parent.DOScale (1, 0f);
		placeholders[selectedPlaceholder].transform.DOScale (0.9f, 0f);
		placeholders[selectedPlaceholder].GetComponentInParent <Image> ().DOFade (1f, 0.3f);
		yield return placeholders[selectedPlaceholder].GetComponent <SpriteRenderer> ().DOFade (1f, 0.3f).WaitForCompletion ();
		
		//reactivar todos los botones
		for (int i = 0; i < placeholders.Length; i++) {
			placeholders[i].GetComponentInParent <Button> ().interactable = true;
			if( i != 0 ) {
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (0.5f, 0.1f);
				placeholders[i].GetComponentInParent <Image> ().CrossFadeAlpha (0.5f, 0.1f, false);
			} else {
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (1f, 0.1f);
				placeholders[i].GetComponentInParent <Image> ().CrossFadeAlpha (1f, 0.1f, false);
			}
		}
		if (IDsShown.Count > 0)
		{
			OnArtifactSelected(IDsShown[0]);
		}
		// Ends with buy disabled and reroll enabled; the reroll check below may still turn reroll
		// off.
		SetButtonsInteractable (false, true);
		// Rerolling is pointless when no artifact is left undrawn. This uses the leftover count
		// after the draw in GetRandomArtifacts.
		if (IDsAvailables.Count <= 0) {
			rerollButton.interactable = false;
		}
		
		closeMenuButton.interactable = true;
		yield return null;
	}
	
	/// <summary>
	/// The fee is taken straight away. rerollPrice does not change here; only UpdateCosts, after a
	/// purchase or in LoadData, raises it.
	/// </summary>
	public void RerollArtifacts () {
		if (GameController.HasEnoughFame (rerollPrice)) {
			GameController.SubstractObtainedFame (rerollPrice);
			StartCoroutine (RerollVisualEffect ());
		}
	}
	
	/// <summary>
	/// Shrinks all placeholders over 0.6 s and waits for that before redrawing, so the sprite swap
	/// in GetRandomArtifacts happens while they are invisible. It then grows them back and selects
	/// the first one.
	/// </summary>
	IEnumerator RerollVisualEffect() {
		
		SetButtonsInteractable (false, false);
		for (int i = 0; i < placeholders.Length; i++) {
			placeholders[i].transform.parent.DOScale (0, 0.6f);
			placeholders[i].transform.DOScale (0, 0.6f);
		}
		
		yield return rerollEffectWait_1;
		
		// Refreshes the texts because fame was spent in RerollArtifacts.
		UpdateFameTexts ();
		GetRandomArtifacts ();
		yield return rerollEffectWait_2;

		
		// Ponemos los botones de los artefactos visibles
		for (int i = 0; i < placeholders.Length; i++) {
			placeholders[i].transform.parent.DOScale(1, 0.6f);
			placeholders[i].transform.DOScale (0.9f, 0.6f);
		}
		
		yield return rerollEffectWait_1;
		
		if (IDsShown.Count > 0) {
			OnArtifactSelected(IDsShown[0]);
		}
	}
	
	/// <summary>
	/// Treats artifact IDs as the integers 0 to totalNumArtifacts-1 and offers every one not in
	/// IDsOwned. It then draws without replacement, one for each placeholder. Example: 28
	/// artifacts, 26 owned and 3 placeholders leave 2 available, so only 2 are shown, reroll is
	/// disabled and IDsAvailables ends empty.
	/// </summary>
	public void GetRandomArtifacts () {
		bool notOwned;
		int numPlacehold = placeholders.Length;
		
		IDsShown.Clear ();
		IDsAvailables.Clear ();
		// compruebo todos los artefactos que existen
		for (int i = 0; i < totalNumArtifacts; i++) {
			notOwned = true;
			// compruebo los que tenemos
			for (int j = 0; j < IDsOwned.Count; j++) {
				if( IDsOwned[j] == i ) {
					notOwned = false;
					break;
				}
			}
			// si no los tenemos los añadimos
			if( notOwned ) {
				IDsAvailables.Add(i);
			}
		}
		
		// Muestro también los que de los que no hemos comprado
		if (IDsAvailables.Count < numPlacehold) {
			numPlacehold = IDsAvailables.Count;
			rerollButton.interactable = false;
		}
		
		for (int i = 0; i < numPlacehold; i++) {
			// Random.Range with int arguments excludes the upper bound, so rnd is always a valid
			// index. RemoveAt keeps the same ID from being drawn twice.
			int rnd = UnityEngine.Random.Range (0, IDsAvailables.Count);
			IDsShown.Insert (IDsShown.Count, IDsAvailables[rnd]);
			IDsAvailables.RemoveAt (rnd);
		}
		
		// dejo la información en blanco al generar un nuevo reroll
		artifactName.text 		= string.Empty;
		artifactEffects.text 	= string.Empty;
		maxLvl.text 			= string.Empty;
		artifactStory.text 		= string.Empty;
		// The type line stays hidden until SetDataText shows it again for a new selection.
		artifactType.gameObject.SetActive (false);
		//setteo los textos y sprites de los botones
		
		SetSprites ();
	}
	
	/// <summary>
	/// Sets the sprites acording to those that are shown by the Reroll method
	/// </summary>
	void SetSprites () {
		// Each placeholder whose index lies within IDsShown gets the sprite named by its
		// artifact's "image" attribute and a fresh click listener. Placeholders with no ID, or
		// whose ID has no matching XML node, lose their listeners and are disabled and hidden.
		bool active = false;
		for (int i = 0; i < placeholders.Length; i++) {
			active = false;
			if( i < IDsShown.Count)
			{
				for (int j = 0, count = artifactsList.Count; j < count; j++) {
					if( artifactsList[j].Attributes["id"].Value == IDsShown[i].ToString() ) { // comprueba si el id del artefacto es igual a los shown
						string artName = artifactsList[j].Attributes["image"].Value;
						// Copied into a local so each lambda keeps its own ID and not the loop
						// variable.
						int artID = IDsShown[i];
						placeholders[i].GetComponent <SpriteRenderer> ().sprite = artifactsDictionary[artName];
						// Old listeners are removed first; otherwise every redraw would stack
						// another OnArtifactSelected call on the button.
						placeholders[i].transform.GetComponentInParent <Button> ().onClick.RemoveAllListeners ();
						placeholders[i].transform.GetComponentInParent <Button> ().onClick.AddListener (() => { OnArtifactSelected(artID); } );
						active = true;
						break;
					}
				}
			}
			if (!active) {
				placeholders [i].transform.GetComponentInParent <Button> ().onClick.RemoveAllListeners ();
				placeholders [i].transform.GetComponentInParent <Button> ().interactable = false;
				placeholders [i].SetActive (false);
			} else if (active && !placeholders[i].activeInHierarchy){
				placeholders [i].SetActive (true);
			}
		}
	}

	/// <summary>
	/// Static lookup of an artifact's sprite by ID. If no node has that ID, imageName stays empty
	/// and the dictionary indexer throws KeyNotFoundException.
	/// </summary>
	public static Sprite GetImageByID (int id) {
		XmlNodeList artifactsList = xmlData.GetElementsByTagName ("artifact");
		string imageName = string.Empty;
		for (int i = 0; i < placeholders.Length; i++) {
			for (int j = 0, count = artifactsList.Count; j < count; j++) {
				if( artifactsList[j].Attributes["id"].Value == id.ToString() ) { // comprueba si el id del artefacto es igual a los shown
					imageName = artifactsList[j].Attributes["image"].Value;
					break;
				}
			}
		}
		return artifactsDictionary[imageName];
	}
	
	/// <summary>
	/// Makes id the current selection, refreshes both buttons against current fame, fills the info
	/// texts, and dims every shown placeholder except the selected one to half alpha.
	/// </summary>
	void OnArtifactSelected (int id) {
		selectedID = id;
		
		UpdateButtons ();
		SetDataText ();
		
		for (int i = 0; i < placeholders.Length; i++) {
			
			if( i < IDsShown.Count && selectedID != IDsShown[i] ) {
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (0.5f, 0.1f);
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (0.5f, 0.1f);
				
			} else {
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (1f, 0.1f);
				placeholders[i].GetComponent <SpriteRenderer> ().DOFade (1f, 0.1f);
			}
		}
	}
	
	/// <summary>
	/// Reads the artifact's first child element: its text is the effect value, and its attributes
	/// give type, max level, upgrade cost, optional info, category, influence and base DPS. If no
	/// node matches selectedID, the previous values stay in the fields.
	/// </summary>
	void SetDataText () {
		XmlNodeList artifactsList 	= xmlData.GetElementsByTagName ("artifact");
		
		for (int j = artifactsList.Count, i = 0; i < j; i++) {
			if( artifactsList[i].Attributes["id"].Value == selectedID.ToString() )
			{
				effectText 		= artifactsList[i].ChildNodes.Item(0).InnerText;
				typeText		= artifactsList[i].ChildNodes.Item(0).Attributes ["type"].Value;
				maxLvlText 		= artifactsList[i].ChildNodes.Item(0).Attributes["maxlevel"].Value;
				upgradeCostText	= artifactsList[i].ChildNodes.Item(0).Attributes["upgradecost"].Value;
				optionalInfoText= artifactsList[i].ChildNodes.Item(0).Attributes["optionalinfo"].Value;
				categoryText	= artifactsList[i].ChildNodes.Item(0).Attributes["category"].Value;
				influenceText	= artifactsList[i].ChildNodes.Item(0).Attributes["influence"].Value;
				baseDPSText		= artifactsList[i].ChildNodes.Item(0).Attributes["basedps"].Value;
				// Guardo la historia
				artifactStory.text = LM.GetText(GlobalConstants.T_ARTIFACT_STORIES, selectedID);

				// Añadir texto de máximo nivel
				if( maxLvlText == "-1") {
					// A max level of "-1" is replaced with UI text 7 from LM.
					maxLvlText = LM.GetText(GlobalConstants.T_UI, 7); 
				}
				
				// Texto de tipo
				if( typeText == "i" ) { // immediate
					// Type "i" prints no suffix after the effect value; any other type is appended
					// as it stands.
					typeText = string.Empty;
				} 
				
				break;
			}
		}
		
		
		
		
		// Adds "+" only when the effect parses as a number of zero or more. Examples: "5" shows
		// "+5", "0.25" shows "+0.25", "-3" keeps its own minus, and text that parses as neither
		// gets no symbol.
		symbolText	 			= string.Empty;
		int value;
		if (Int32.TryParse (effectText, out value)) {
			if (value >= 0) {
				symbolText = "+";
			}
		} else {
			float valueF;
			if( Single.TryParse (effectText, out valueF)) {
				if( valueF >= 0) {
					symbolText = "+";
				}
			}
		} 
		artifactName.text 		= LM.GetText(GlobalConstants.T_ARTIFACT_NAMES, selectedID);
		artifactEffects.text 	= "<b>" + symbolText +  effectText + typeText + "</b> " + LM.GetText(GlobalConstants.T_ARTIFACT_DESCRIPTION, selectedID) + "\n";
		// Adds a second line with the base DPS as a percentage, labelled with substitution text 7.
		artifactEffects.text		+= LM.GetText(GlobalConstants.T_TREASURE_SUBSTITUTION, 7) + ": " + baseDPSText + "%\n";
		maxLvl.text				= maxLvlText;
		artifactType.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Builds a one-slot XML document from the fields that SetDataText last filled, plus the
	/// localized name and description and buyPrice. New slots start at level 1, with upgrade-cost
	/// step 1 and current effect and DPS equal to their base values.
	/// </summary>
	void SerializeToXML( ){
		xmlSerialized = new XmlDocument ();
		
		xmlText = "<slot id=\"" + selectedID + "\">";
		xmlText += string.Format ("<name>{0}</name>", LM.GetText (GlobalConstants.T_ARTIFACT_NAMES, selectedID) );
		xmlText += string.Format ("<id>{0}</id>", selectedID);
		xmlText += string.Format ("<category>{0}</category>", categoryText); // catégorie
		xmlText += string.Format ("<influence>{0}</influence>", influenceText); // effet influence : personnage
		xmlText += string.Format ("<effect>{0}</effect>", effectText); // effet
		xmlText += string.Format ("<expression>{0}</expression>", typeText); // forme d'express mult / add / relative
		xmlText += string.Format ("<effectdesc>{0}</effectdesc>",  LM.GetText (GlobalConstants.T_ARTIFACT_DESCRIPTION, selectedID)); // description véritable
		xmlText += string.Format ("<maxlvl>{0}</maxlvl>", maxLvlText);
		xmlText += string.Format ("<upgradecost>{0}</upgradecost>", upgradeCostText);
		xmlText += string.Format ("<currentupgradecost>{0}</currentupgradecost>", 1);
		xmlText += string.Format ("<currenteffect>{0}</currenteffect>", effectText);
		xmlText += string.Format ("<currentlvl>{0}</currentlvl>", 1);
		xmlText += string.Format ("<optionalInfo>{0}</optionalInfo>", optionalInfoText);
		xmlText += string.Format ("<basedps>{0}</basedps>", baseDPSText);
		xmlText += string.Format ("<currentdps>{0}</currentdps>", baseDPSText);
		xmlText += string.Format ("<price>{0}</price>", buyPrice);
		xmlText += "</slot>";
		
		// LoadXml throws an XmlException if the assembled string is not well-formed XML.
		xmlSerialized.LoadXml (xmlText);
	}


	
	void SetButtonsInteractable (bool  buyInteractable, bool rerollInteractable) {
		buyButton.interactable 		= buyInteractable;
		rerollButton.interactable 	= rerollInteractable;
	}
	
	/// <summary>
	/// Each button needs both enough fame for its price and at least one artifact on show.
	/// </summary>
	void UpdateButtons () {
		
		if ( GameController.HasEnoughFame( buyPrice ) && IDsShown.Count > 0) {
			buyButton.interactable = true;
		} else { 
			buyButton.interactable = false;
		}
		
		if (GameController.HasEnoughFame (rerollPrice) && IDsShown.Count > 0) {
			rerollButton.interactable = true;
		} else { 
			rerollButton.interactable = false;
		}
	}
	
	void UpdateFameTexts(){
		buyArtifactPrice.text = Utils.ParseNumber (buyPrice ).ToString();
		rerollArtifactsPrice.text = Utils.ParseNumber (rerollPrice ).ToString();
	}
	
	/// <summary>
	/// Each call multiplies and rounds up: buy goes 2, 4, 8, 16 and reroll goes 1, 2, 3, 5, 8. The
	/// long-to-double conversion loses precision once prices pass 2^53.
	/// </summary>
	void UpdateCosts () {
		buyPrice 		= (long) Math.Ceiling (buyPrice * 1.9);
		rerollPrice 	= (long) Math.Ceiling (rerollPrice * 1.5);
	}
	
	/// <summary>
	/// Buy price after num purchases, using the same steps as UpdateCosts: 0 gives 2, 1 gives 4, 3
	/// gives 16.
	/// </summary>
	public static long CalculateFamePrice (int num) {
		long currentPrice = 2; // precio del artefacto
		for (int i = 0; i < num; i++) {
			currentPrice 		= (long) Math.Ceiling (currentPrice * 1.9);
		}
		
		return currentPrice;
	}
	
	#region Getter / Setters 
	/// <summary>
	/// Setting true fires the tutorial event, selects the first shown artifact, enables the buttons
	/// from fame and moves the panel in. Setting false moves it out and enables the menu's open
	/// button only when something is on show.
	/// </summary>
	public bool SetVisible {
		get {return isVisible;}
		set { 
			isVisible = value;
			if (isVisible) {
				// Le damos el aviso de que está visible, por si es una visita del Tutorial
				if( tutorialArtifacts2 != null ) {
					tutorialArtifacts2(TutorialManager.TUTORIAL_TYPES.TUT_ARTIFACTS2);
				}
				
				// activamos los botones de compra o reroll
				if (IDsShown.Count > 0)
				{
					OnArtifactSelected(IDsShown[0]);
				}
				if (GameController.HasEnoughFame (rerollPrice) && IDsShown.Count > 0) {
					rerollButton.interactable = true;
				} else { 
					rerollButton.interactable = false;
				}
				
				// fama
				if( GameController.HasEnoughFame( buyPrice ) && IDsShown.Count > 0) { 
					buyButton.interactable = true;
				} else { 
					buyButton.interactable = false;
				}
				
				transform.position = inside;
			} else { 
				transform.position = outside;
				// además, compruebo si ha abierto el menú de artefactos por primera vez, lo activo
				OpenArtifactsMenuButton.interactable = IDsShown.Count > 0 ? true : false;
			}
		}
	}
	
	public static float DPSEffect {
		get { return dpsEffect; }
	} 
	
	/// <summary>
	/// Rebuilds the total from zero by summing every inventory artifact's currentDPS, then asks
	/// GameController to recompute crew values and DPS with the new total.
	/// </summary>
	public static void UpdateDPSEffect () {
		dpsEffect = 0f;
		
		// calculo el dinero extra
		for (int i = 0; i < InventoryManager.allArtifacts.Count; i++) {
			dpsEffect += InventoryManager.allArtifacts[i].currentDPS;	
		}
		GameController.UpdateCrewValues ();
		GameController.UpdateDPS ();
	}
	#endregion
	/// <summary>
	/// Rebuilds both prices by replaying UpdateCosts once for each owned artifact, then restores
	/// the shown set from saved prefs, or draws a new one when none were saved.
	/// </summary>
	public void LoadData ( ) {
		// carga de los precios
		buyPrice = 2;
		rerollPrice = 1;
		
		// calcula los precios en base al número de artefactos que tienes
		for (int i = 0; i < InventoryManager.allArtifacts.Count; i++) {
			UpdateCosts ();
		}
		
		UpdateFameTexts ();
		
		if (PlayerPrefs.HasKey (GlobalConstants.NUM_ARTIFACTS_GENERATED) || 
		    ObscuredPrefs.HasKey (GlobalConstants.NUM_ARTIFACTS_GENERATED)) {
			
			// PlayerPrefs is read first and ObscuredPrefs only when the key is missing there;
			// SaveData writes only to PlayerPrefs.
			int numShown = PlayerPrefs.HasKey (GlobalConstants.NUM_ARTIFACTS_GENERATED) ? PlayerPrefs.GetInt (GlobalConstants.NUM_ARTIFACTS_GENERATED) : ObscuredPrefs.GetInt (GlobalConstants.NUM_ARTIFACTS_GENERATED);
			int numPlacehold = placeholders.Length;
			for (int i = 0; i < numShown; i++) {
				
				bool notOwned;
				bool isRestored = false;
				int savedID = PlayerPrefs.HasKey (GlobalConstants.ARTIFACT_PLACEHOLDER_ + i) ? 
					PlayerPrefs.GetInt (GlobalConstants.ARTIFACT_PLACEHOLDER_ + i) : ObscuredPrefs.GetInt (GlobalConstants.ARTIFACT_PLACEHOLDER_ + i);
				
				// compruebo todos los artefactos que existen que no tenga el jugador
				// (one list per slot, without those already on show)
				IDsAvailables.Clear ();
				// The pool excludes owned IDs and IDs already restored into earlier slots, so one
				// ID cannot fill two slots.
				for (int j = 0; j < totalNumArtifacts; j++) {
					notOwned = true;
					// compruebo los que tenemos
					for (int k = 0; k < IDsOwned.Count; k++) {
						if( IDsOwned[k] == j ) {
							notOwned = false;
							break;
						}
					}
					// si no los tenemos los añadimos
					if( notOwned && !IDsShown.Contains( j )) {
						IDsAvailables.Add(j);
					}
				}
				for (int j = 0; j < IDsAvailables.Count; j++) {
					if( savedID == IDsAvailables[j]) {
						// A saved ID is kept only if it is still unowned and not already shown.
						IDsShown.Insert (IDsShown.Count, savedID);
						isRestored = true;
						break;
					}
				}
				
				// When the saved ID cannot be used, random IDs are drawn from this slot's pool,
				// numPlacehold of them, with numPlacehold lowered to the pool size when fewer
				// remain.
				if( !isRestored ) { // si no lo tiene, genero uno aleatorio
					// Muestro también los que de los que no hemos comprado
					if (IDsAvailables.Count < numPlacehold) {
						numPlacehold = IDsAvailables.Count;
						rerollButton.interactable = false;
					} // definimos el número
					
					
					
					for (int j = 0; j < numPlacehold; j++) {
						int rnd = UnityEngine.Random.Range (0, IDsAvailables.Count);
						IDsShown.Insert (IDsShown.Count, IDsAvailables[rnd]);
						IDsAvailables.RemoveAt (rnd);
					} // generar aleatoria
				}
			}
			
			// ponemos los sprites
			SetSprites ();
		} else { // sino genera random
			
			GetRandomArtifacts();
		}
		
		// compruebo que el botón de Artefactos esté discapacitado por no tenerlos visibles, o está comprado en el tutorial
		OpenArtifactsMenuButton.interactable = IDsShown.Count > 0 ? true : false;
	}
	
	public void SaveData () {
		// Stores the count and one key per slot index, which LoadData reads back in the same
		// order.
		PlayerPrefs.SetInt (GlobalConstants.NUM_ARTIFACTS_GENERATED, IDsShown.Count);
		for (int i = 0; i < IDsShown.Count; i++) {
			PlayerPrefs.SetInt (GlobalConstants.ARTIFACT_PLACEHOLDER_ + i, IDsShown [i]);
		}
	}

	/// <summary>
	/// Must stay paired with the subscription in Awake.
	/// </summary>
	public void OnDestroy()
	{
		StorefrontData.OnGiveArtifactEvent -= GiveArtifact;
	}
}
