/*
 * Builds a shop panel's buttons from catalog lists held by StoreController and grants in-game
 * rewards when a purchase succeeds. Awake subscribes to the controller's catalog-built,
 * catalog-failed and purchase-succeeded events. The first two lay out pack, gem and misc buttons
 * into one shared scroll content, and the first also starts a one-time seasonal virtual purchase.
 * Gem and pack buttons start real-money purchases, while misc buttons go through a confirmation
 * screen to a virtual purchase. ProcessPurchase maps the bought item ID to effects and fills a
 * shared treasure list that ProcessTreasures hands to TreasuresManager, waiting for the treasure
 * canvas to load when none exists yet.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Registered in GlobalVariables.visibilityItems so other code can show or hide it through the
/// SetVisibility property.
/// </summary>
public class StorefrontData : MonoBehaviour, ISetVisibility
{
	[Header("Store switcher")]
	public Button generalStoreButton;
	public Button eventsStoreButton;

	/// <summary>
	/// SwitchStore flips these two roots together, so only one is active at a time.
	/// </summary>
	public GameObject generalStoreGO;
	public GameObject eventsStoreGO;

	[Header("Storefront")]
	public GameObject storeScrollerContent;
	public Button openStoreButton;
	public GameObject offlineLabel;

	[Header("Store Prefabs")]
	public GameObject storeGreenButton_1;
	public GameObject storeGreenButton_2;	
	public GameObject storeGreenButton_3;
	public GameObject storeGreenButton_4;
	public GameObject storeGreenButton_5;
	public GameObject storeGreenButton_6;
	public GameObject storePackButton;
	public GameObject storeIdolButton;
	public GameObject storeFameButton;
	public GameObject storePotionButton;
	public GameObject storeChestButton;

	[Header("Gems Images")]
	public Sprite gem1;
	public Sprite gem2;
	public Sprite gem3;
	public Sprite gem4;
	public Sprite gem5;
	public Sprite gem6;


	/// <summary>
	/// Catalog item IDs and classes matched by ProcessPurchase and the build methods;
	/// HALLOWEEN_CLASS is also the ObscuredPrefs key that records that the seasonal purchase was
	/// already started.
	/// </summary>
	public const string STARTER_PACK = "starter_pack";	
	public const string GEMS_PACK_4300 			= "4300_gems_pack";
	public const string GEMS_PACK_7200 			= "7200_gems_pack";
	public const string GEMS_PACK_14500 		= "14500_gems_pack";
	public const string GEMS_PACK_29000 		= "29000_gems_pack";
	public const string GEMS_PACK_72500 		= "72500_gems_pack";
	public const string GEMS_PACK_145000 		= "145000_gems_pack";
	public const string FAME_STORE 				= "fame_store";
	public const string POWER_IDOL				= "power_idol";
	public const string REJUV_POTION 			= "rejuv_potion";
	public const string MOCTEZUMA_CHEST 		= "moctezuma_chest";
	public const string RANDOM_TREASURE 		= "random_treasure";
	public const string COMMON_TREASURE 		= "common_treasure";
	public const string MAGICAL_TREASURE 		= "magical_treasure";
	public const string RARE_TREASURE 			= "rare_treasure";	
	public const string TREASURE_CLASS 			= "treasure";	
	public const string HALLOWEEN_CLASS 		= "halloween_artifact";	

	/// <summary>
	/// Buttons kept so later code can destroy them after a purchase (starter pack, power idol) or
	/// refresh their amounts when the panel opens (fame, chest).
	/// </summary>
	private GameObject PowerIdolGO;
	private GameObject FameGO;
	private GameObject ChestGO;
	private GameObject PotionGO;
	private GameObject StarterPackGO;

	/// <summary>
	/// Amounts shown on the fame and chest buttons; ProcessPurchase grants these same values, so
	/// the reward matches the label, and recomputes them only when they are not positive.
	/// </summary>
	private ObscuredLong fameToGive;
	private ObscuredInt treasuresToGive;
	private ObscuredDouble goldToGive;
	private bool isVisible = false;

	/// <summary>
	/// Treasures owed by the purchase being processed; ProcessPurchase clears and fills it, and
	/// ProcessTreasures reads it, possibly later, after the treasure canvas has loaded.
	/// </summary>
	private List<GlobalMethods.TREASURE_TYPE> treasureType = new List<GlobalMethods.TREASURE_TYPE>();

	//Artifact event delegate
	public delegate void GiveArtifactEvent(int id);
	/// <summary>
	/// Raised with the purchase id when an item with the HALLOWEEN_CLASS ID is reported as bought.
	/// </summary>
	public static event GiveArtifactEvent OnGiveArtifactEvent;

	//resetSkills delegate
	public delegate void ResetSkills();
	/// <summary>
	/// Raised when a REJUV_POTION purchase succeeds; with no subscribers the purchase has no effect
	/// here.
	/// </summary>
	public static event ResetSkills OnResetSkills;

	//ChristmasEvent tutorial delegate
	public delegate void TutorialShop2(TutorialManager.TUTORIAL_TYPES index);
	/// <summary>
	/// Raised with TUT_SHOP2 each time the panel is opened while online.
	/// </summary>
	public static event TutorialShop2 tutorialShop2;

	/// <summary>
	/// Positions used by SetVisibility: inside is the on-screen spot, outside lies past the right
	/// edge of the screen.
	/// </summary>
	private Vector3 inside;
	private Vector3 outside;

	/// <summary>
	/// Reused for every visibility notification; its canvas is set once in Awake.
	/// </summary>
	private VisibilityArgs args = new VisibilityArgs();

	public event EventHandler<VisibilityArgs> OnVisibilityChanged;

	void Awake()
	{
		// The panel joins the global visibility list first, and UpdateVItems is then called so
		// that list is refreshed with it included.
		GlobalVariables.visibilityItems.Add(this);
		GlobalVariables.UpdateVItems();
		args.canvas = this.gameObject.GetComponent<Canvas>();

		// StoreController's events are reached through the class, so they outlive this object;
		// OnDestroy removes these handlers to stop callbacks into a destroyed panel.
		StoreController.OnCatalogConstructed += ConstructStorefront;
		StoreController.OnCatalogConstructionFailed += CatalogConstructionFailed;
		StoreController.OnSuccessfulVirtualPurchase += ProcessPurchase;

		inside = new Vector3(-2.55f, 94f, -2.55f);
		// x is the screen width plus five panel widths, e.g. a 1080-wide screen and a 400-wide
		// panel give x = 1080 + 2000 = 3080, well beyond the right edge.
		outside = new Vector3(Screen.width + this.GetComponent<RectTransform>().rect.width * 5f, 94, 0);

		// The listeners are lambdas with no stored reference, so OnDestroy clears them with
		// RemoveAllListeners.
		generalStoreButton.onClick.AddListener(() => { SwitchStore(true); });
		eventsStoreButton.onClick.AddListener(() => { SwitchStore(false); });
	}

	private void SwitchStore(bool mainStore)
	{
		generalStoreGO.SetActive(mainStore);
		eventsStoreGO.SetActive(!mainStore);
	}

	private void DismissTutorialScreen()
	{
		// Removes its own listener first so the close button keeps no stale handler, then parks
		// the popup far below the screen instead of deactivating it.
		GlobalVariables.tutorialPopup.transform.Find("TutorialCanvas/CloseButton").GetComponent<Button>().onClick.RemoveListener(DismissTutorialScreen);
		GlobalVariables.tutorialPopup.transform.position = new Vector3(0, -3000, 0);
	}

	//======================================================================
	//											  BUY ITEMS
	//======================================================================
	//Initialize all storefront items

	/// <summary>
	/// Initializes the storefront interface.
	/// </summary>
	private void ConstructStorefront()
	{
		// The offline notice is hidden because the catalog loaded; the call order sets the order
		// in the shared scroll content: packs, then gems, then misc items.
		offlineLabel.SetActive(false);
		BuildPackButtons();
		BuildGemButtons();
		BuildMiscButtons();

		// The seasonal artifact is bought at most once per device: the flag is set before the
		// purchase starts, so reopening the store inside the window does not start it again.
		if (!ObscuredPrefs.GetBool(HALLOWEEN_CLASS)) 
		{
			DateTime dayOne = new DateTime(2016, 10, 28); //October 28 2016
			DateTime dayTwo = new DateTime(2016, 11, 7); //November 7 2016

			if (StoreController.halloweenItem != null) {
					// Only inside a fixed inclusive date range; outside it nothing happens and the
					// flag stays unset, so a later build can still try.
					if (DateTime.Today >= dayOne && DateTime.Today <= dayTwo)
					{
						ObscuredPrefs.SetBool(HALLOWEEN_CLASS, true);

						CatalogItem storeItem = StoreController.halloweenItem;
						// The price comes from the item's own catalog entry, cast to int; the
						// result arrives later through OnSuccessfulVirtualPurchase and
						// ProcessPurchase.
						StoreController.StartVirtualPurchase(storeItem.ItemId, (int)storeItem.VirtualCurrencyPrices[StoreController.VC], storeItem.ItemClass, storeItem.CatalogVersion, StoreController.VC);
					}
			}
		}
	}

	private void CatalogConstructionFailed()
	{
		// Without a catalog the buttons are still built from whatever the controller's lists hold,
		// and gem buttons with an empty price show "Offline".
		offlineLabel.SetActive(true);
		BuildPackButtons();
		BuildGemButtons();
		BuildMiscButtons();
	}

	//Initialize GemsPack items
	private void BuildGemButtons()
	{
		// gemItems[0] is read below without a count check, so the list must hold at least one
		// entry when this runs.
		int count = StoreController.gemItems.Count;
		StoreItemDetails tempItemDetails = null;

		//If we dont have prices (catalog) then we wont sort the pack items
		//If it is the case, connect to internet and reopen the game
		if(StoreController.gemItems[0].catalogItem.Bundle != null){
			tempItemDetails = StoreController.gemItems[0];
		}

		//Sorting List
		for (int i = 0; i < count; i++)
		{			
			// Exchange sort, ascending by bundled currency amount: each position i is compared
			// with every later j and swapped whenever it holds more, so after pass i the smallest
			// remaining pack sits at i. Example: 7200, 4300, 14500 becomes 4300, 7200, 14500 in
			// the first pass. The sorted position then picks the prefab, the reward text and the
			// base of CalculatePercentage.
			if(StoreController.gemItems[i].catalogItem.Bundle != null){
				for (int j = i + 1; j < count; j++)
				{
					if (StoreController.gemItems[i].catalogItem.Bundle.BundledVirtualCurrencies[StoreController.VC] > StoreController.gemItems[j].catalogItem.Bundle.BundledVirtualCurrencies[StoreController.VC])
					{
						tempItemDetails = StoreController.gemItems[i];
						StoreController.gemItems[i] = StoreController.gemItems[j];
						StoreController.gemItems[j] = tempItemDetails;
					}
				}
			}
		}

		for (int i = 0; i < count; i++)
		{
			if(StoreController.gemItems[i].catalogItem.Bundle != null){
				uint gems = StoreController.gemItems[i].catalogItem.Bundle.BundledVirtualCurrencies[StoreController.VC];

				GameObject go;			
				// The prefab is chosen by sorted position, from the smallest pack to the largest;
				// positions past 5 reuse the first prefab.
				switch(i)
				{
					case 0: go = Instantiate(storeGreenButton_1); break;
					case 1: go = Instantiate(storeGreenButton_2); break;
					case 2: go = Instantiate(storeGreenButton_3); break;
					case 3: go = Instantiate(storeGreenButton_4); break;
					case 4: go = Instantiate(storeGreenButton_5); break;
					case 5: go = Instantiate(storeGreenButton_6); break;
					default: go = Instantiate(storeGreenButton_1); break;
				}		

				go.transform.Find("GemsTexts").Find("GemsQuantityText").GetComponent<Text>().text = gems.ToString();			

				// Spaces are stripped from the localized price; an empty price string means no
				// store price was fetched, so "Offline" is shown instead.
				string priceString = StoreController.gemItems[i].itemPriceComplete;
				priceString = priceString.Replace (" ", string.Empty);
				go.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = priceString;
				if(StoreController.gemItems[i].itemPriceComplete == string.Empty){
					go.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = "Offline";
				}

				// Counts RANDOM_TREASURE entries in the bundle for the icon and label only; the
				// treasures actually granted come from ProcessPurchase's table keyed by item ID.
				int treasures = 0;

				// Rewards are set up only for bundles that contain items; otherwise the prefab's
				// reward children keep their defaults.
				if(StoreController.gemItems[i].catalogItem.Bundle.BundledItems.Count > 0)
				{
					for (int j = 0; j < StoreController.gemItems[i].catalogItem.Bundle.BundledItems.Count; j++)
					{
						if(StoreController.gemItems[i].catalogItem.Bundle.BundledItems[j] == RANDOM_TREASURE)
						{
							treasures ++;
						}
					}

					go.transform.Find("Rewards").Find("PrizeText").GetComponent<Text>().text = "<color=\"#084949FF\">" +  treasures + "</color> " + LM.GetText(GlobalConstants.T_STORE, 0);

					// Four icons cover the counts: 1 shows the first, 2 the second, 4 the third
					// and 5 the fourth; any other count, such as 3, falls back to the third icon.
					switch(treasures)
					{
						case 1:
							go.transform.Find("Rewards").Find("1treasure").gameObject.SetActive(true);
							go.transform.Find("Rewards").Find("2treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("3treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("4treasure").gameObject.SetActive(false);
							break;
						case 2:
							go.transform.Find("Rewards").Find("1treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("2treasure").gameObject.SetActive(true);
							go.transform.Find("Rewards").Find("3treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("4treasure").gameObject.SetActive(false);
							break;
						case 4:
							go.transform.Find("Rewards").Find("1treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("2treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("3treasure").gameObject.SetActive(true);
							go.transform.Find("Rewards").Find("4treasure").gameObject.SetActive(false);
							break;
						case 5:
							go.transform.Find("Rewards").Find("1treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("2treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("3treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("4treasure").gameObject.SetActive(true);
							break;
						default:
							go.transform.Find("Rewards").Find("1treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("2treasure").gameObject.SetActive(false);
							go.transform.Find("Rewards").Find("3treasure").gameObject.SetActive(true);
							go.transform.Find("Rewards").Find("4treasure").gameObject.SetActive(false);
							break;
					}

					// Position 0, the smallest pack, shows no bonus row at all; positions 1 to 5
					// get an artifact description and a "+N%" band, which appears only when a
					// price is known because CalculatePercentage needs real prices.
					switch (i) 
					{
						case 0: 							
							go.transform.Find("PlusSign").gameObject.SetActive(false);
							go.transform.Find("Rewards").gameObject.SetActive(false);
							break;
						case 1: 							
							go.transform.Find("Rewards").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"#6666FFFF\">1 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 1) + "</color>)";
							//Percentages
							if(StoreController.gemItems[i].itemPriceComplete != string.Empty){
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(true);
								go.transform.Find("BandaPorcentaje/Text").GetComponent<Text>().text = "+" + CalculatePercentage(i, gems) + "%";
							}else{
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(false);
							}
							break;
						case 2: 
							go.transform.Find("Rewards").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"#6666FFFF\">2 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 1) + "</color>)";
							//Percentages
							if(StoreController.gemItems[i].itemPriceComplete != string.Empty){
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(true);
								go.transform.Find("BandaPorcentaje/Text").GetComponent<Text>().text = "+" + CalculatePercentage(i, gems) + "%";
							}else{
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(false);
							}
							break;
						case 3: 
							go.transform.Find("Rewards").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"#6666FFFF\">1 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 1) + "</color> " + LM.GetText(GlobalConstants.T_STORE, 2) + " <color=\"#FFF200FF\">1 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 2) +"</color>)";
							//Percentages
							if(StoreController.gemItems[i].itemPriceComplete != string.Empty){
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(true);
								go.transform.Find("BandaPorcentaje/Text").GetComponent<Text>().text = "+" + CalculatePercentage(i, gems) + "%";
							}else{
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(false);
							}
							break;
						case 4: 
							go.transform.Find("Rewards").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"#6666FFFF\">2 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 1) + "</color> " + LM.GetText(GlobalConstants.T_STORE, 2) + " <color=\"#FFF200FF\">2 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 2) +"</color>)";
							//Percentages
							if(StoreController.gemItems[i].itemPriceComplete != string.Empty){
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(true);
								go.transform.Find("BandaPorcentaje/Text").GetComponent<Text>().text = "+" + CalculatePercentage(i, gems) + "%";
							}else{
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(false);
							}
							break;
						case 5: 
							go.transform.Find("Rewards").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"#FFF200FF\">5 " + LM.GetText(GlobalConstants.T_OBJECTCLASSES, 2) +"</color>)";
							//Percentages
							if(StoreController.gemItems[i].itemPriceComplete != string.Empty){
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(true);
								go.transform.Find("BandaPorcentaje/Text").GetComponent<Text>().text = "+" + CalculatePercentage(i, gems) + "%";
							}else{
								go.transform.Find("BandaPorcentaje").gameObject.SetActive(false);
							}
							break;
					}
				}
				// Appended to the shared scroll content, after any pack buttons built earlier.
				go.transform.SetParent(storeScrollerContent.transform);			

				// Copies i into a fresh local so each lambda captures its own index and not the
				// loop variable's final value.
				int id = i;
				go.GetComponent<Button>().onClick.AddListener(() => OnBuyWithRealMoney(id));
			}		
		}
	}

	//Initialize Pack items
	private void BuildPackButtons()
	{
		int count = StoreController.packItems.Count;

		// Pack buttons are built only while the starter pack marker is missing from either
		// PlayerPrefs or ObscuredPrefs; ProcessPurchase sets the PlayerPrefs one after a starter
		// pack purchase.
		if(!PlayerPrefs.HasKey(GlobalConstants.STARTER_PACK) || !ObscuredPrefs.HasKey(GlobalConstants.STARTER_PACK))
		{
			for (int i = 0; i < count; i++)
			{
				if (StoreController.packItems[i].catalogItem.Bundle != null)
				{
					uint gems = StoreController.packItems[i].catalogItem.Bundle.BundledVirtualCurrencies[StoreController.VC];
					// CustomData is JSON whose T_STORE entry is a title text index and whose
					// T_OBJECTCLASSES entry is a class index; both go through Convert.ToInt32, so
					// a missing key or a non-numeric value throws here.
					Dictionary<string, object> customValues = Facebook.MiniJSON.Json.Deserialize(StoreController.packItems[i].catalogItem.CustomData) as Dictionary<string, object>;
					int treasuresCount = StoreController.packItems[i].catalogItem.Bundle.BundledItems.Count;

					// StarterPackGO holds only the last pack built, which is the one
					// ProcessPurchase destroys after a starter pack purchase.
					StarterPackGO = Instantiate(storePackButton);

					//Gems
					StarterPackGO.transform.Find("GemsTexts").Find("GemsQuantityText").GetComponent<Text>().text = gems.ToString();

					//Title
					StarterPackGO.transform.Find("TitleText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_STORE, Convert.ToInt32(customValues[GlobalConstants.T_STORE].ToString()));

					//Reward
					int treasuresToGive = 0;
					// treasuresCount counts every bundled item, but only RANDOM_TREASURE entries
					// are added to the local treasuresToGive, which hides the field of the same
					// name and only feeds the label.
					if (treasuresCount > 0)
					{
						for (int j = 0; j < treasuresCount; j++)
						{
							if (StoreController.packItems[i].catalogItem.Bundle.BundledItems[j] == RANDOM_TREASURE)
							{
								treasuresToGive++;
							}
						}

						StarterPackGO.transform.Find("RewardTexts").Find("PrizeText").GetComponent<Text>().text = treasuresToGive + " " + LM.GetText(GlobalConstants.T_STORE, 0);


						int classType = Convert.ToInt32(customValues[GlobalConstants.T_OBJECTCLASSES].ToString());

						string artifactColor = string.Empty;
						// Class indexes 1 and 2 get their own colours, while 0 and any unknown
						// index are white; the text lookup still uses the raw index.
						switch (classType){
							case 0: 
								artifactColor = "white"; 
								break;
							case 1: 
								artifactColor = "#6666FFFF";
								break;
							case 2:
								artifactColor = "#FFF200FF";
								break;
							default: 
								artifactColor = "white"; 
								break;
						}


						StarterPackGO.transform.Find("RewardTexts").Find("ArtifactType").GetComponent<Text>().text = "(<color=\"" + artifactColor + "\">" + LM.GetText(GlobalConstants.T_OBJECTCLASSES, classType) + "</color>)";
					}

					string priceString = StoreController.packItems[i].itemPriceComplete;
					priceString = priceString.Replace (" ", string.Empty);
					string priceValue2 =  StoreController.packItems[i].itemPriceValue.ToString();

					// Both labels come from localized texts, and the discount one ends with the
					// space-stripped price string.
					if(priceValue2 != string.Empty){
						double priceValue = Convert.ToDouble(priceValue2);
						double realValue = priceValue + ((priceValue * 30) / 100);

						StarterPackGO.transform.Find("PriceTexts").Find("RealValueText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_STORE, 7);
						StarterPackGO.transform.Find("PriceTexts").Find("DiscountText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_STORE, 8) + " " + priceString;
					}				

					StarterPackGO.transform.SetParent(storeScrollerContent.transform);
					int id = i;
					// The index is captured per button so a press buys the pack entry it was built
					// from.
					StarterPackGO.GetComponent<Button>().onClick.AddListener(() => BuyStarterPackAction(id));
				}
			}
		}		
	}

	//Initialize Misc items
	private void BuildMiscButtons()
	{
		int nCount = StoreController.nonConsumableItems.Count;
		int cCount = StoreController.consumableItems.Count;

		if(nCount > 0)
		{
			if(StoreController.nonConsumableItems[0].VirtualCurrencyPrices != null)
			{
				for (int i = 0; i < nCount; i++)
				{
					// Only the first non-consumable is checked: a button is made when GetPowerIdol
					// returns 1 and that entry's ID is POWER_IDOL, and its confirm handler is
					// bound to index 0.
					if ((int)GameController.GetPowerIdol() == 1 && StoreController.nonConsumableItems[0].ItemId == POWER_IDOL) 
					{
						PowerIdolGO = Instantiate(storeIdolButton);

						PowerIdolGO.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = StoreController.nonConsumableItems[0].VirtualCurrencyPrices[StoreController.VC].ToString();

						PowerIdolGO.transform.SetParent(storeScrollerContent.transform);

						PowerIdolGO.GetComponent<Button>().onClick.AddListener(() => OnConfirmBuyNonConsumable(0));
					}
				}
			}
		}

		if(cCount > 0)
		{
			for (int i = 0; i < cCount; i++)
			{
				// Consumables without virtual prices are skipped; the rest are matched by ID, and
				// any ID other than these three gets no button.
				if(StoreController.consumableItems[i].VirtualCurrencyPrices != null)
				{
					if (StoreController.consumableItems[i].ItemId == REJUV_POTION) 
					{
						PotionGO = Instantiate(storePotionButton);

						PotionGO.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = StoreController.consumableItems[i].VirtualCurrencyPrices[StoreController.VC].ToString();

						PotionGO.transform.SetParent(storeScrollerContent.transform);

						int id = i;
						PotionGO.GetComponent<Button>().onClick.AddListener(() => OnConfirmBuyConsumable(id));
					} 
					else if (StoreController.consumableItems[i].ItemId == FAME_STORE) 
					{
						FameGO = Instantiate(storeFameButton);

						// Computed now for the label and kept so ProcessPurchase grants the same
						// figure; SetVisibility recomputes it each time the panel opens.
						fameToGive = (ObscuredLong)LevelController.CalculateStoreFame();
						FameGO.transform.Find("DescriptionTexts").Find("2xText").GetComponent<Text>().text = fameToGive.ToString();

						FameGO.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = StoreController.consumableItems[i].VirtualCurrencyPrices[StoreController.VC].ToString();

						FameGO.transform.SetParent(storeScrollerContent.transform);

						int id = i;
						FameGO.GetComponent<Button>().onClick.AddListener(() => OnConfirmBuyConsumable(id));
					}
					else if(StoreController.consumableItems[i].ItemId == MOCTEZUMA_CHEST)
					{
						ChestGO = Instantiate(storeChestButton);

						// Passes 1440 * 60 = 86400, the number of seconds in a day, to
						// GetMoneyMadePerSecond; the result is kept for the grant and formatted
						// with Utils.ParseNumber.
						goldToGive = (ObscuredDouble)GlobalMethods.GetMoneyMadePerSecond(1440 * 60);
						ChestGO.transform.Find("DescriptionTexts").Find("2xText").GetComponent<Text>().text = "+" + Utils.ParseNumber((double)goldToGive);

						ChestGO.transform.Find("PriceTexts").Find("NormalPrice").GetComponent<Text>().text = StoreController.consumableItems[i].VirtualCurrencyPrices[StoreController.VC].ToString();

						ChestGO.transform.SetParent(storeScrollerContent.transform);

						int id = i;
						ChestGO.GetComponent<Button>().onClick.AddListener(() => OnConfirmBuyConsumable(id));
					}
				}
			}
		}
	}

	//On What need to do when you press over the Gem pack with money
	private void OnBuyWithRealMoney(int id){
		// The id is the position given when the buttons were built, so it indexes the sorted
		// gemItems; re-sorting the list later would make a button buy a different pack.
		StoreController.StartRealPurchase(StoreController.gemItems[id]);
	}

	//On what need to do when you press a pack item
	private void BuyStarterPackAction(int id){
		// Buys the pack entry at the index captured when its button was built.
		StoreController.StartRealPurchase(StoreController.packItems[id]);
	}

	//On what need to do when you press a non consumable item
	private void OnConfirmBuyNonConsumable(int id)
	{
		// The handler is added to confirmBuy before the screen opens, so the confirmation screen
		// calls back with this id once the player confirms; OnDestroy removes it.
		BuyConfirmation.confirmBuy += OnBuyNonConsumableItemWithGems;
		BuyConfirmation.ShowScreen(true, id);
	}

	//On what need to do when you press Confirm in the BuyConfirmation Screen
	private void OnBuyNonConsumableItemWithGems(int id)
	{
		// Uses the entry's own ID, its virtual price cast to int, its class and its catalog
		// version; rewards are applied later in ProcessPurchase when the controller reports
		// success.
		StoreController.StartVirtualPurchase(StoreController.nonConsumableItems[id].ItemId, (int)StoreController.nonConsumableItems[id].VirtualCurrencyPrices[StoreController.VC], StoreController.nonConsumableItems[id].ItemClass, StoreController.nonConsumableItems[id].CatalogVersion, StoreController.VC);
	}	

	//On what need to do when you press a consumable item
	private void OnConfirmBuyConsumable(int id)
	{
		// Same flow as the non-consumable case, but the confirm handler buys from consumableItems.
		BuyConfirmation.confirmBuy += OnBuyConsumableWithGems;
		BuyConfirmation.ShowScreen(true, id);
	}

	//On what need to do when you press Confirm in the BuyConfirmation Screen
	private void OnBuyConsumableWithGems(int id)
	{
		StoreController.StartVirtualPurchase(StoreController.consumableItems[id].ItemId, (int)StoreController.consumableItems[id].VirtualCurrencyPrices[StoreController.VC], StoreController.consumableItems[id].ItemClass, StoreController.consumableItems[id].CatalogVersion, StoreController.VC);
	}

	/// <summary>
	/// Process the store purchase and does action depending on the item bought.
	/// </summary>
	/// <param name="itemID">Item id in the catalog</param>
	private void ProcessPurchase(string itemID, int id = 0)
	{
		// Cleared first so treasures from an earlier purchase are not queued again.
		treasureType.Clear();

		if (itemID != null)
		{
			switch (itemID)
			{
				//Packs
				case STARTER_PACK:

					// Removes the pack button from the storefront that is currently built.
					if(StarterPackGO != null){
						Destroy(StarterPackGO);
					}
					
					//Pack does not contain the artifact so we dont need to do "ObscuredPrefs.SetBool("STARTER_PACK", true);"
					PlayerPrefs.SetInt(GlobalConstants.STARTER_PACK, 1);

					//If player has power idol bought we destroy the gameobject to prevent buying
					if(PowerIdolGO != null){
						// The starter pack also activates the power idol, so the idol's shop
						// button is removed too.
						Destroy(PowerIdolGO);
					}

					//We activate directly but pack does not contain it
					GameController.ActivatePowerIdol();

					//Give some treasures
					//We deleted the artifact so we need to give other rewards


					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					// The starter pack queues two RARE treasures; each gem pack below queues a
					// fixed mix for its tier, e.g. GEMS_PACK_72500 adds two MAGICAL and two RARE,
					// and GEMS_PACK_4300 adds none.
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);

					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);

					break;

				case GEMS_PACK_4300:
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;

				case GEMS_PACK_7200:
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;

				case GEMS_PACK_14500:
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;

				case GEMS_PACK_29000:
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;
				case GEMS_PACK_72500:
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;

				case GEMS_PACK_145000:
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, 20);
					break;

				//Consumables
				case FAME_STORE:

					// Falls back to a fresh calculation when no positive amount was stored, e.g.
					// when the fame button was never built.
					if (fameToGive <= 0 || fameToGive == null)
					{
						fameToGive = (ObscuredLong)LevelController.CalculateStoreFame();
					}

					GameController.AddObtainedFame(fameToGive);

					break;

				//Non Consumables
				case POWER_IDOL:
					if (PowerIdolGO != null)
					{
						Destroy(PowerIdolGO);
					}

					GameController.ActivatePowerIdol();

					break;

				case REJUV_POTION:
					// Skill reset is left to subscribers of OnResetSkills.
					if (OnResetSkills != null)
					{
						OnResetSkills();
					}
					break;

				case MOCTEZUMA_CHEST:
					// Grants the amount shown on the chest button, recomputing it only when no
					// positive value was stored.
					if (goldToGive <= 0 || goldToGive == null) 
					{
						goldToGive = (ObscuredDouble)GlobalMethods.GetMoneyMadePerSecond(1440 * 60);
					}

					GameController.AddMoney((double)goldToGive);
					RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 10);
					break;

				case HALLOWEEN_CLASS:
					if (OnGiveArtifactEvent != null)
				    {
						// id is 0 unless the controller passes a value.
						OnGiveArtifactEvent(id);
					}
				    break;
			}
		}
		// Treasures need the treasure canvas: when it does not exist yet, ProcessTreasures is
		// hooked to the loading-finished event (removed first so it is never subscribed twice) and
		// the canvas is created; when it exists they are queued at once. Purchases with no
		// treasures skip both.
		if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO == null) {
			TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
			TreasuresManager.OnFinishLoadingEvent += ProcessTreasures;

			GlobalVariables.InstantiateTreasureCanvas();
		} else if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO != null) {
			ProcessTreasures ();
		}
	}

	private void ProcessTreasures()
	{
		// Unhooks itself so later canvas loads do not queue the same list again, then queues every
		// pending type before a single queue check.
		TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
		for (int i = 0; i < treasureType.Count; i++)
		{
			TreasuresManager.AddBuyTreasureToQueue(treasureType[i]);
		}
		TreasuresManager.CheckTreasuresInQueue(false);
	}

	void OnDestroy()
	{
		// Mirrors Awake's subscriptions, plus the confirmation and treasure handlers that may have
		// been added after a purchase.
		generalStoreButton.onClick.RemoveAllListeners();
		eventsStoreButton.onClick.RemoveAllListeners();
		TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
		BuyConfirmation.confirmBuy -= OnBuyConsumableWithGems;
		BuyConfirmation.confirmBuy -= OnBuyNonConsumableItemWithGems;

		StoreController.OnCatalogConstructed -= ConstructStorefront;
		StoreController.OnCatalogConstructionFailed -= CatalogConstructionFailed;
		StoreController.OnSuccessfulVirtualPurchase -= ProcessPurchase;
	}

	private float CalculatePercentage(int i, uint gemsQuantity)
	{
		// Bonus relative to position 0: priceRatio is what this pack's gems would cost at the
		// smallest pack's rate, and the result is how much more that is than the actual price.
		// Example: base 100 gems for 1.00 and this pack 250 gems for 2.00 give 2.5, then 2.5 /
		// 2.00 * 100 - 100 = 25, shown as "+25%".
		float gemsBase = (float)StoreController.gemItems[0].catalogItem.Bundle.BundledVirtualCurrencies[StoreController.VC];
		float priceBase = StoreController.gemItems[0].itemPriceValue;
		
		float priceRatio = (gemsQuantity * priceBase) / gemsBase;
		float result = (priceRatio / StoreController.gemItems[i].itemPriceValue) * 100 -100;

		// Rounded to a whole percent for the label.
		return Mathf.Round(result);
	}

	//AddChangeToStore
	//---------------------------
	public bool SetVisibility {
		get {
			return isVisible;
		}
		set{
			isVisible = value;
			// Opening works only online: the client logs in again if needed, the tutorial event
			// fires, the panel moves inside, and the fame and chest amounts are recomputed so
			// labels and later grants reflect current progress.
			if(isVisible){
				if (InternetChecker.IsConnected (true)) {
					//If the client is not logged in we try to login again quickly
					if(!PlayFabClientAPI.IsClientLoggedIn ())
					{
						BackEndManager.TryInGameLogin();
					}
					if (tutorialShop2 != null) {
						tutorialShop2 (TutorialManager.TUTORIAL_TYPES.TUT_SHOP2);
					}
					transform.position = inside;
					if (FameGO != null) {
						fameToGive = (ObscuredLong)LevelController.CalculateStoreFame();
						FameGO.transform.Find("DescriptionTexts").Find("2xText").GetComponent<Text>().text = fameToGive.ToString();
					}
					if (ChestGO != null) {
						goldToGive = (ObscuredDouble)GlobalMethods.GetMoneyMadePerSecond(1440 * 60);
						ChestGO.transform.Find("DescriptionTexts").Find("2xText").GetComponent<Text>().text = Utils.ParseNumber((double)goldToGive);
					}
				} else {
					// Offline, the stored state is reset to false and the panel is not moved.
					isVisible = false;
				}
			}
			else{
				transform.position = outside;
			}
			// Listeners get the requested value in args, both on showing and on hiding.
			args.isVisible = value;
			if(OnVisibilityChanged != null)
			{
				OnVisibilityChanged(this, args);
			}
		}
	}

	//---------------------------
	public void UnsuscribeFromAllDelegates()
	{
		if(OnVisibilityChanged != null)
		{
			// GetInvocationList returns an array snapshot, so removing handlers inside the loop
			// does not disturb it; afterwards the event has no subscribers.
			Delegate[] clientList = OnVisibilityChanged.GetInvocationList();
			
			foreach (var d in clientList)
			{
				OnVisibilityChanged -= (EventHandler<VisibilityArgs>)d ;
			}
		}
	}
}
