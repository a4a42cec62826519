/*
 * Builds the in-game store catalog from PlayFab and prices it with the device billing products. It
 * also runs virtual-currency and real-money purchases and reports their outcomes through static
 * events. Startup goes InitService, then an inventory read in ProcessPurchasedItems that consumes
 * again or restores owned items, then LoadCatalog, ConstructCatalog and SetUpCatalogItems, which
 * fills the static lists and raises OnCatalogConstructed. Virtual buys go StartVirtualPurchase,
 * PlayFab PurchaseItem, then a consume of the granted item; real buys go StartRealPurchase, the
 * billing plugin, Google Play receipt validation through PlayFab, then a consume of the validated
 * inventory. The purchase in flight is held in static fields such as itemID and itemPurchasePrice,
 * which later callbacks read, so only one purchase context exists at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using Global;
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using VoxelBusters.NativePlugins;
using System;
using VoxelBusters.Utility;

/// <summary>
/// Unity adds a BackEndManager to the same GameObject when this component is added, if one is not
/// already there.
/// </summary>
[RequireComponent(typeof(BackEndManager))]
public class StoreController : MonoBehaviour
{
    #region Class Variables
    /// <summary>
    /// Catalog lists are static so other screens read them directly; SetUpCatalogItems appends to
    /// them and OnDestroy clears them.
    /// </summary>
    public static List<CatalogItem> consumableItems = new List<CatalogItem>();
    public static List<CatalogItem> nonConsumableItems = new List<CatalogItem>();
    /// <summary>
    /// Gem and pack entries are wrapped in StoreItemDetails so each carries the store price in
    /// hundredths, the localized price text and the currency code next to the catalog item.
    /// </summary>
    public static List<StoreItemDetails> gemItems = new List<StoreItemDetails>();
    public static List<StoreItemDetails> packItems = new List<StoreItemDetails>();
    /// <summary>
    /// Keyed by catalog ItemId; Dictionary.Add throws if two slot items share an id.
    /// </summary>
    public static Dictionary<string, CatalogItem> slotItems = new Dictionary<string, CatalogItem>();
    /// <summary>
    /// Keyed by the order in which skill items appear in the catalog, starting at 0.
    /// </summary>
    public static Dictionary<int, CatalogItem> skillItems = new Dictionary<int, CatalogItem>();
    /// <summary>
    /// Each holds a single catalog entry; when several catalog items have the class, the last one
    /// seen wins. OnDestroy sets both to null, so readers after teardown must handle null.
    /// </summary>
    public static CatalogItem sellArtifactItem = new CatalogItem();
    public static CatalogItem halloweenItem = new CatalogItem();
    public static List<CatalogItem> skinItems = new List<CatalogItem>();
    public static List<CatalogItem> chestItems = new List<CatalogItem>();
    private static ObscuredString halloweenClass = "halloween_artifact";

    /// <summary>
    /// Raw PlayFab catalog, kept between ConstructCatalog and SetUpCatalogItems, which runs only
    /// once the billing products arrive.
    /// </summary>
    private List<CatalogItem> items;

    /// <summary>
    /// Set only after a successful SetUpCatalogItems; while it is true, LoadCatalog does not
    /// request the catalog again.
    /// </summary>
    public static bool isCatalogLoaded = false;
    private static bool isBuying = false;
    /// <summary>
    /// Context of the purchase in progress, shared by the static purchase methods and the instance
    /// billing callbacks. A new purchase overwrites it, and consume callbacks report whatever
    /// itemID holds when they run.
    /// </summary>
    private static string itemType = string.Empty;
    private static string itemID = string.Empty;
    private static uint gemsQuantity;
    private static int itemPurchasePrice = 0;
    private static int itemVirtualPrice = 0;
    private static string itemCurrencyCode = string.Empty;

    private static string catalogVersion;
    /// <summary>
    /// Currency codes for other classes; empty until InitService copies them from the fields below.
    /// </summary>
    public static string VC = string.Empty;
    public static string RC = string.Empty;
    public static string EP = string.Empty;
    private ObscuredString virtualCurrencyCode = "GM";
    private ObscuredString realCurrencyCode = "RM";
    private ObscuredString eventPoinsCurrencyCode = "EP";
    
    private ObscuredString consumableItemClass = "consumable";
    private ObscuredString nonConsumableItemClass = "non-consumable";
    private ObscuredString gemsItemClass = "gems";
    private ObscuredString slotItemClass = "slot";
    private ObscuredString packItemClass = "pack";
    private ObscuredString skillItemClass = "skill";
    private ObscuredString sellArtifactClass = "sellartifact";
    private ObscuredString skinsClass = "skin";
    private ObscuredString chestClass = "chest";

    /// <summary>
    /// Treasures found in the inventory at startup, waiting to be queued once the catalog is ready.
    /// </summary>
    private List<GlobalMethods.TREASURE_TYPE> treasureType = new List<GlobalMethods.TREASURE_TYPE>();
    #endregion

    #region Real Purchase Variables
    // Billing is supported or not.
    private bool isBillingSupported = true;
    /// <summary>
    /// Kept from the billing transaction so the analytics business event sent after validation
    /// carries the same receipt and signature.
    /// </summary>
    private string receipt = string.Empty;
    private string signature = string.Empty;
    #endregion

    #region Events
    public delegate void CatalogConstructed();
    /// <summary>
    /// Raised after SetUpCatalogItems sorts the catalog and sets isCatalogLoaded.
    /// </summary>
    public static event CatalogConstructed OnCatalogConstructed;

    public delegate void CatalogConstructionFailedEvent();
    /// <summary>
    /// Raised by LoadCatalog only when there is no internet connection.
    /// </summary>
    public static event CatalogConstructionFailedEvent OnCatalogConstructionFailed;

    public delegate void SuccessfulVirtualPurchase(string itemID, int id = 0);
    /// <summary>
    /// Raised for completed virtual purchases, completed consumes and validated real purchases, and
    /// for durable items restored from the inventory at startup; id is 0 except for the halloween
    /// artifact.
    /// </summary>
    public static event SuccessfulVirtualPurchase OnSuccessfulVirtualPurchase;

    public delegate void FailedVirtualPurchase();
    public static event FailedVirtualPurchase OnFailedVirtualPurchase;
    #endregion

    #region Business Start, Routine, Destroy
    /// <summary>
    /// Resets the shared store state and starts the load chain. StartRealPurchase looks up gems
    /// under VC, which stays empty until this runs.
    /// </summary>
    public void InitService()
    {
        // Instantiate lists.
        consumableItems     = new List<CatalogItem>();
        nonConsumableItems  = new List<CatalogItem>();
        gemItems            = new List<StoreItemDetails>();
        packItems           = new List<StoreItemDetails>();
        slotItems           = new Dictionary<string, CatalogItem>();
        skillItems          = new Dictionary<int, CatalogItem>();

        // Initialize variables.
        isCatalogLoaded     = false;
        itemType            = string.Empty;
        itemID              = string.Empty;
        gemsQuantity        = 0;
        itemPurchasePrice   = 0;
        itemVirtualPrice    = 0;
        itemCurrencyCode    = string.Empty;
        catalogVersion      = string.Empty;
        VC                  = virtualCurrencyCode;
        RC                  = realCurrencyCode;
        EP                  = eventPoinsCurrencyCode;

        // Removing before adding keeps a second InitService call from subscribing the handlers
        // twice, which would process each billing result twice.
        Billing.DidFinishRequestForBillingProductsEvent   -= SetUpCatalogItems;
        Billing.DidFinishRequestForBillingProductsEvent   += SetUpCatalogItems;

        Billing.DidFinishProductPurchaseEvent             -= OnRealPurchaseSucceded;
        Billing.DidFinishProductPurchaseEvent             += OnRealPurchaseSucceded;
        
        // When logged in and online, owned items are processed first and ProcessPurchasedItems
        // calls LoadCatalog itself; otherwise the catalog loads directly and no restore happens.
        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            var request                     = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(request, ProcessPurchasedItems, OnPlayFabError);
        } else
            LoadCatalog();
    }

    /// <summary>
    /// Walks the player's inventory once. Consumables bought on or after purchaseDateLimit with
    /// uses left are consumed again, which raises OnSuccessfulVirtualPurchase so the game grants
    /// them; treasures are collected into treasureType and consumed; durable items restore the
    /// power idol, bought slots, the premium skin and the halloween artifact. It then grows the
    /// inventory slots, hooks CheckTreasuresBought to both catalog events and loads the catalog.
    /// </summary>
    private void ProcessPurchasedItems(GetUserInventoryResult result)
    {
        var itemQuantity                = result.Inventory.Count;
        int numSlotBought               = 0;
        bool isHalloweenArtifact        = false;
        bool hasRetrievedHalloween      = false;
        DateTime purchaseDateLimit      = new DateTime(2016, 3, 19);
        DateTime halloweenPurchaseMin   = new DateTime(2016, 10, 28);
        DateTime halloweenPurchaseMax   = new DateTime(2016, 11, 7);
        treasureType.Clear();

        for (int i = 0; i < itemQuantity; i++)
        {
            if (result.Inventory[i].ItemClass != "treasure")
            {
                // PurchaseDate and RemainingUses are nullable; a null on either makes these lifted
                // comparisons false, so the item is left alone.
                if (result.Inventory[i].PurchaseDate >= purchaseDateLimit)
                {
                    if (result.Inventory[i].RemainingUses > 0)
                        ConsumeVirtualItem(result.Inventory[i].ItemInstanceId, result.Inventory[i].ItemId);
                }
            }
            if (result.Inventory[i].ItemClass == "treasure")
            {
                if (result.Inventory[i].PurchaseDate >= purchaseDateLimit)
                {
                    if (result.Inventory[i].RemainingUses > 0)
                    {
                        // Only these three ids add an entry. The index captured below points at
                        // the entry just added, so a failed consume removes that entry.
                        if (result.Inventory[i].ItemId == "common_treasure")
                            treasureType.Add(GlobalMethods.TREASURE_TYPE.COMMON);
                        else if (result.Inventory[i].ItemId == "magical_treasure")
                            treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
                        else if (result.Inventory[i].ItemId == "rare_treasure")
                            treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);

                        // Consume Treasure
                        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
                        {
                            var catalogReq      = new ConsumeItemRequest() { ConsumeCount = 1, ItemInstanceId = result.Inventory[i].ItemInstanceId };
                            int index           = treasureType.Count - 1;
                            // The success callback does nothing because the entry stays queued; on
                            // failure, the bounds check covers the list having shrunk or been
                            // cleared before the callback runs.
                            PlayFabClientAPI.ConsumeItem(catalogReq, r => { return; }, error => { if (index >= 0 && index < treasureType.Count) treasureType.RemoveAt(index); }); 
                        }
                        else
                            treasureType.RemoveAt(treasureType.Count - 1);
                    }
                }
            }

            // Buy slots.
            if (result.Inventory[i].RemainingUses == null)
            {
                // The flag limits the power idol event to a single raise however many copies the
                // inventory holds.
                if (!isHalloweenArtifact && result.Inventory[i].ItemId == "power_idol")
                {
                    isHalloweenArtifact = true;
                    if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase("power_idol");
                }
                if (result.Inventory[i].ItemClass == slotItemClass) numSlotBought++;

                // Premium skins.
                
                    if ((result.Inventory[i].ItemClass == skinsClass) && (result.Inventory[i].ItemId == GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.SUNNY_ID].name))
                    {
                        // Only the Sunny skin is restored here; it is flagged as bought and then
                        // activated.
                        GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.SUNNY_ID].wasBought = true;
                        GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.SUNNY_ID].ActivatePremiumSkin();
                    }

                // Halloween artifact
                if (!hasRetrievedHalloween)
                {
                    if (result.Inventory[i].ItemId == "halloween_artifact")
                    {
                        DateTime purchaseDate = result.Inventory[i].PurchaseDate.Value;
                        if (purchaseDate.Date >= halloweenPurchaseMin.Date &&
                            purchaseDate.Date <= halloweenPurchaseMax.Date)
                        {
                            hasRetrievedHalloween = true;
                            if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase("halloween_artifact", 27);
                        }
                    }
                }
            }
        }

        // Base capacity is three slots plus one per bought slot, and slots are added only when the
        // current maximum is below that. Example: maxSlots 3 with two slot items gives 3 < 5, so
        // the loop runs twice, leaving maxSlots at 5 and idSlotToBuy two higher.
        if(InventoryManager.maxSlots < (3 + numSlotBought))
        {
            for (int i = 0; i < numSlotBought; i++)
            {
                InventoryManager.idSlotToBuy++;
                InventoryManager.maxSlots++;
                InventoryManager.AddEmptySlot();
            }
            // Moves the buy-slot object to the end of its parent's child list.
            InventoryManager.buySlot.transform.SetAsLastSibling();
        }

        // Hooked to both outcomes so queued treasures are handled whether the catalog builds or
        // the load reports no connection. CheckTreasuresBought unhooks itself, making it a
        // one-shot.
        OnCatalogConstructionFailed     -= CheckTreasuresBought;
        OnCatalogConstructionFailed     += CheckTreasuresBought;
        OnCatalogConstructed            -= CheckTreasuresBought;
        OnCatalogConstructed            += CheckTreasuresBought;
        LoadCatalog();
    }

    /// <summary>
    /// With pending treasures and no treasure canvas yet, it creates the canvas and waits for
    /// TreasuresManager to finish loading before queueing. With a canvas already present, it queues
    /// them at once; an empty treasureType does nothing.
    /// </summary>
    private void CheckTreasuresBought()
    {
        OnCatalogConstructionFailed     -= CheckTreasuresBought;
        OnCatalogConstructed            -= CheckTreasuresBought;

        if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO == null)
        {
            TreasuresManager.OnFinishLoadingEvent   -= ProcessTreasures;
            TreasuresManager.OnFinishLoadingEvent   += ProcessTreasures;
            GlobalVariables.InstantiateTreasureCanvas();
        }
        else if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO != null)
            ProcessTreasures();
    }

    private void ProcessTreasures()
    {
        // Unhooking first makes this run once per canvas load.
        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
        for (int i = 0; i < treasureType.Count; i++)
        {
            TreasuresManager.AddBuyTreasureToQueue(treasureType[i]);
        }
        TreasuresManager.CheckTreasuresInQueue(false);
    }

    /// <summary>
    /// Logs the inventory error and still loads the catalog, so the store opens without the restore
    /// step.
    /// </summary>
    private void ProcessPurchasedItemsFailed(PlayFabError error)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "[PlayfabError] Error: " + error.ErrorMessage);
        LoadCatalog();
    }

    /// <summary>
    /// Requests the catalog only when it is not yet loaded and the device is online. Offline, it
    /// raises OnCatalogConstructionFailed instead; when already loaded and online, it does nothing.
    /// </summary>
    public void LoadCatalog()
    {
        if (!isCatalogLoaded && InternetChecker.IsConnected(false))
        {
			var request 		= new GetCatalogItemsRequest();
			PlayFabClientAPI.GetCatalogItems(request, ConstructCatalog, OnPlayFabError);
        } else
        {
            if (!InternetChecker.IsConnected(false) && OnCatalogConstructionFailed != null) OnCatalogConstructionFailed();
        }
    }

    #region Catalog Build Pipeline
    /// <summary>
    /// The billing products are requested next; their DidFinishRequestForBillingProductsEvent
    /// reaches SetUpCatalogItems, which joins them with the items stored here.
    /// </summary>
    private void ConstructCatalog(GetCatalogItemsResult result)
    {
        items = result.Catalog;
        NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
    }

	/// <summary>
	/// On a billing error it only logs a warning, leaving isCatalogLoaded false and raising no
	/// event. Otherwise each catalog item takes its store price from the billing product with the
	/// same identifier and is placed in the list for its ItemClass. The skin and chest lists are
	/// then put in display order before the catalog is marked loaded.
	/// </summary>
	private void SetUpCatalogItems(BillingProduct[] regProductsList, string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, "[Store] Item request failed: " + error);
        }
        else
        {
            int skillIndex = 0;
            // Organize the CatalogItems in their respective lists.
            for (int i = 0; i < items.Count; i++)
            {
                // Reset for each item, so an item with no billing product is stored with an empty
                // price text and a value of 0. Items whose ItemClass matches none of the class
                // fields below go into no list.
                var iapCatalogID        = string.Empty;
                int iapCatalogValue     = 0;

                // With no product list, every item keeps those defaults.
                if (regProductsList != null)
                {
                    // Give items their price.
                    bool exists     = false;
                    int j           = 0;
                    // After break, j is the index of the match; without a match it ends at Length
                    // and is not read.
                    for (j = 0; j < regProductsList.Length; j++)
                    {
                        if (items[i].ItemId == regProductsList[j].ProductIdentifier)
                        {
                            exists                  = true;
                            break;
                        }
                    }

                    if (exists)
                    {
                        iapCatalogID                = regProductsList[j].LocalizedPrice;
                        // Price is stored in hundredths as an int, so a price of 2.50 becomes 250;
                        // OnRealPurchaseSucceded later sends this as PurchasePrice.
                        iapCatalogValue             = (int)(regProductsList[j].Price * 100);
                        itemCurrencyCode            = regProductsList[j].CurrencyCode;
                    }
                } // Item price

                // Add the item to the corresponding list, consumable, nonconsumable, gems, pack or slot.
                  if ((ObscuredString)items[i].ItemClass == consumableItemClass)
                    consumableItems.Add(items[i]);
                else if ((ObscuredString)items[i].ItemClass == gemsItemClass)
                    gemItems.Add(new StoreItemDetails(items[i], iapCatalogValue, iapCatalogID, itemCurrencyCode, true));
                else if ((ObscuredString)items[i].ItemClass == packItemClass)
                    packItems.Add(new StoreItemDetails(items[i], iapCatalogValue, iapCatalogID, itemCurrencyCode, true));
                else if ((ObscuredString)items[i].ItemClass == slotItemClass)
                    slotItems.Add(items[i].ItemId, items[i]);
                else if ((ObscuredString)items[i].ItemClass == nonConsumableItemClass)
                    nonConsumableItems.Add(items[i]);
                else if ((ObscuredString)items[i].ItemClass == skillItemClass)
                {
                    // Skill keys follow catalog order: the first skill item gets 0, the next 1.
                    skillItems.Add(skillIndex, items[i]);
                    skillIndex++;
                }
                else if ((ObscuredString)items[i].ItemClass == sellArtifactClass)
                    sellArtifactItem    = items[i];
                else if ((ObscuredString)items[i].ItemClass == skinsClass)
                    skinItems.Add(items[i]);
                else if ((ObscuredString)items[i].ItemClass == chestClass)
                    chestItems.Add(items[i]);
                else if ((ObscuredString)items[i].ItemClass == halloweenClass)
                     halloweenItem = items[i];
            }

            // A time scale of 1 runs game time at normal speed once the catalog is ready.
            Time.timeScale  = 1.0f;

            // Sorting runs after every item is placed, since each swap can target any index in the
            // list.
            SortSkinsItems();
            SortChestItems();

            isCatalogLoaded = true;
            if (OnCatalogConstructed != null) OnCatalogConstructed();
        }
    }

    /// <summary>
    /// Moves each known skin to a fixed index, Sunny at 0 through Goblin at 6, by swapping it with
    /// whatever is there. After a swap, i is set to 0, so the scan continues from index 1 and
    /// rechecks the moved items. A known skin found out of place needs the list to reach its target
    /// index.
    /// </summary>
    private void SortSkinsItems()
    {
        int skinItemsCount      = skinItems.Count;
        for (int i = 0; i < skinItemsCount; i++)
        {
            if((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.SUNNY_ID].name) && i != 0)
            {
                CatalogItem backup  = skinItems[0];
                skinItems[0]        = skinItems[i];
                skinItems[i]        = backup;
                i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.BLACKOYSTER_ID].name) && i != 1)
            {
                CatalogItem backup  = skinItems[1];
                skinItems[1]        = skinItems[i];
                skinItems[i]        = backup;
                i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.DRAKKAR_ID].name) && i != 2)
            {
                CatalogItem backup  = skinItems[2];
                skinItems[2]        = skinItems[i];
                skinItems[i]        = backup;
                 i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.DUTCHMAN_ID].name) && i != 3)
            {
                CatalogItem backup  = skinItems[3];
                skinItems[3]        = skinItems[i];
                skinItems[i]        = backup;
                 i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.RAMEN_ID].name) && i != 4)
            {
                CatalogItem backup  = skinItems[4];
                skinItems[4]        = skinItems[i];
                skinItems[i]        = backup;
                 i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.HALLOWEEN_ID].name) && i != 5)
            {
                CatalogItem backup  = skinItems[5];
                skinItems[5]        = skinItems[i];
                skinItems[i]        = backup;
                i                   = 0;
            } else if ((skinItems[i].ItemId == Global.GlobalVariables.skinsDictionary[SkinsManager.SKINS_ID.GOBLIN_ID].name) && i != 6)
            {
                CatalogItem backup  = skinItems[6];
                skinItems[6]        = skinItems[i];
                skinItems[i]        = backup;
                i                   = 0;
            }
        }
    }

    /// <summary>
    /// Puts the small, medium and big chests at indexes 0, 1 and 2 with the same swap-and-restart
    /// scan. Example: [big, small, medium] at i=0 swaps big to 2, giving [medium, small, big]; the
    /// scan restarts at 1 and swaps small to 0, giving [small, medium, big]; restarting at 1,
    /// medium and big are already in place and the scan ends.
    /// </summary>
    private void SortChestItems()
    {
        int itemsCount      = chestItems.Count;
        for (int i = 0; i < itemsCount; i++)
        {
            if ((chestItems[i].ItemId == "small_chest") && i != 0)
            {
                CatalogItem backup      = chestItems[0];
                chestItems[0]           = chestItems[i];
                chestItems[i]           = backup;
                i                       = 0;
            } else if ((chestItems[i].ItemId == "medium_chest") && i != 1)
            {
                CatalogItem backup      = chestItems[1];
                chestItems[1]           = chestItems[i];
                chestItems[i]           = backup;
                i                       = 0;
            } else if ((chestItems[i].ItemId == "big_chest") && i != 2)
            {
                CatalogItem backup      = chestItems[2];
                chestItems[2]           = chestItems[i];
                chestItems[i]           = backup;
                i                       = 0;
            }
        }
    }
    #endregion Catalog
    #endregion

    #region Buy Things With Premium Currency - PlayFab
    /// <summary>
    /// Shared PlayFab error handler that only reports to GameAnalytics; it raises no store event
    /// and leaves the loading indicator unchanged.
    /// </summary>
    private static void OnPlayFabError(PlayFabError error)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "[PlayfabError] Error: " + error.ErrorMessage);
    }

    /// <summary>
    /// Stores the purchase context and shows the loading indicator before sending PurchaseItem with
    /// the given currency and price. When offline or logged out, it hides the indicator and raises
    /// no event, so callers hear nothing back.
    /// </summary>
    public static void StartVirtualPurchase(string _itemID, int _itemPrice, string _itemType, string _catalogVersion, string _currencyType)
    {
        itemVirtualPrice    = _itemPrice;
        itemID              = _itemID;
        itemType            = _itemType;
        catalogVersion      = _catalogVersion;

        BuyConfirmation.ShowLoading(true);
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            var virtualPurchaseRequest  = new PlayFab.ClientModels.PurchaseItemRequest()
            {
                CatalogVersion          = catalogVersion,
                VirtualCurrency         = _currencyType,
                Price                   = itemVirtualPrice,
                ItemId                  = itemID
            };
            PlayFabClientAPI.PurchaseItem(virtualPurchaseRequest, OnVirtualPurchaseSucceded, OnVirtualPurchaseFailed);
        } else BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Logs the spent currency as a sink, then handles each granted item. Slots and the halloween
    /// artifact raise success directly; anything else is consumed first and reports success from
    /// OnVirtualItemConsumed.
    /// </summary>
    private static void OnVirtualPurchaseSucceded(PurchaseItemResult result)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, VC, (float)itemVirtualPrice, itemType, itemID);
        for (int i = 0; i < result.Items.Count; i++)
        {
            if(result.Items[i].ItemClass == "slot")
            {
                BuyConfirmation.ShowLoading(false);
                if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase(result.Items[i].ItemId);
            }
            else if ((ObscuredString)result.Items[i].ItemClass == halloweenClass)
            {
                BuyConfirmation.ShowLoading(false);
                if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase("halloween_artifact", 27);
            }
            else
                ConsumeVirtualItem(result.Items[i].ItemInstanceId, result.Items[i].ItemId);
        }
    }

    private static void OnVirtualPurchaseFailed(PlayFabError error)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "[Store] OnVirtualPurchaseFailed: " + error.ErrorMessage);
        BuyConfirmation.ShowLoading(false);
        if (OnFailedVirtualPurchase != null) OnFailedVirtualPurchase();
    }

    #region Virtual Consume
    /// <summary>
    /// Consumes one use of an instance and records its catalog id in itemID for
    /// OnVirtualItemConsumed to report. Offline, it only hides the loading indicator, so no success
    /// or failure event follows.
    /// </summary>
    private static void ConsumeVirtualItem(string vItemInstanceID, string itemCatalogID)
    {
        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            itemID                      = itemCatalogID;
            var virtualConsumeRequest   = new ConsumeItemRequest() { ConsumeCount = 1, ItemInstanceId = vItemInstanceID };
            PlayFabClientAPI.ConsumeItem(virtualConsumeRequest, OnVirtualItemConsumed, OnVirtualItemConsumeFailed);
        } else BuyConfirmation.ShowLoading(false);
    }

    private static void OnVirtualItemConsumed(ConsumeItemResult result)
    {
        BuyConfirmation.ShowLoading(false);
        // Reports the itemID stored by the latest ConsumeVirtualItem, which also covers consumes
        // started from ProcessPurchasedItems.
        if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase(itemID);
    }

    private static void OnVirtualItemConsumeFailed(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
        if (OnFailedVirtualPurchase != null) OnFailedVirtualPurchase();
    }
    #endregion /Virtual Consume
    #endregion  Buy Things With Premium Currency - PlayFab

    #region Buy Things With Real Currency - NPBinding
    /// <summary>
    /// Stores the real-money purchase context, then asks the billing plugin to buy the store
    /// product with the same id; the result arrives in OnRealPurchaseSucceded. gemsQuantity is read
    /// from the item's bundle under the VC code, and the dictionary indexer throws if that code is
    /// absent. When offline or logged out, the context is cleared and nothing is bought.
    /// </summary>
    public static void StartRealPurchase(StoreItemDetails itemDetails)
    {
        itemID              = itemDetails.catalogItem.ItemId;
        itemPurchasePrice   = itemDetails.itemPriceValue;
        itemType            = itemDetails.catalogItem.ItemClass;
        gemsQuantity        = itemDetails.catalogItem.Bundle.BundledVirtualCurrencies[VC];
        itemCurrencyCode    = itemDetails.itemCurrencyCode;

        BuyConfirmation.ShowLoading(true);
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            isBuying        = true;
            DataManager.shouldShowGoldScreen = false;
            NPBinding.Billing.BuyProduct(NPBinding.Billing.GetStoreProduct(itemID));
        } else
        {
            itemID              = string.Empty;
            itemPurchasePrice   = 0;
            itemType            = string.Empty;
            gemsQuantity        = 0;
            itemCurrencyCode    = string.Empty;
            
            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Handles every billing result. A transaction with no error logs the gems gained, then sends
    /// the raw purchase data and receipt to PlayFab for Google Play validation, with the stored
    /// currency code and the price in hundredths. A null or failed transaction only hides the
    /// loading indicator.
    /// </summary>
    private void OnRealPurchaseSucceded(BillingTransaction transaction)
	{
		if((transaction != null) && (String.IsNullOrEmpty(transaction.Error)))
		{
            if (gemsQuantity > 0)
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, VC, (float)gemsQuantity, itemType, itemID);

            receipt = transaction.RawPurchaseData;
            signature = transaction.TransactionReceipt;
            PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest()
            {
                ReceiptJson = receipt,
                Signature = signature,
                CurrencyCode = itemCurrencyCode,
                PurchasePrice = (uint)itemPurchasePrice
            },
            OnAndroidSuccessfulPurchase, OnAndroidFailedPurchase);
		}
		else if(transaction == null)
        {
            BuyConfirmation.ShowLoading(false);
        } else
        {
            BuyConfirmation.ShowLoading(false);
        }
    }

    // Android
    private void OnAndroidSuccessfulPurchase(ValidateGooglePlayPurchaseResult result)
    {
        GameAnalytics.NewBusinessEventGooglePlay(itemCurrencyCode, itemPurchasePrice, itemType, itemID, "shop", receipt, signature);

        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            var request = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(request, ConsumeValidatedItem, OnPlayFabError);
        }

        BuyConfirmation.ShowLoading(false);
        if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase(itemID);
    }
    private void OnAndroidFailedPurchase(PlayFabError error)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "[Store] Couldn't validate GooglePlay purchase" + error.Error + " " + error.ErrorMessage + " " + error.ErrorDetails);
        BuyConfirmation.ShowLoading(false);
    }

    // iPhone
    private void OnIOSSuccessfulPurchase(ValidateIOSReceiptResult result)
    {
        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            var request = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(request, ConsumeValidatedItem, OnPlayFabError); 
        }
        BuyConfirmation.ShowLoading(false);
        if (OnSuccessfulVirtualPurchase != null) OnSuccessfulVirtualPurchase(itemID);
    }

    private void OnIOSFailedPurchase(PlayFabError error)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "[Store] Couldn't validate IOS purchase: " + error.ErrorMessage);
        BuyConfirmation.ShowLoading(false);
    }
    
    // Consume should be done on Android Validation, do NOT do this manually!
    private void ConsumeValidatedItem(GetUserInventoryResult result)
    {
        for (int i = result.Inventory.Count, j = 0; j < i; j++)
        {
            if (result.Inventory[j].RemainingUses > 0 && result.Inventory[j].ItemId != "random_treasure")
            {
                if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
                {
                    itemID = result.Inventory[j].ItemId;
                    PlayFabClientAPI.ConsumeItem(new ConsumeItemRequest() { ConsumeCount = 1, ItemInstanceId = result.Inventory[j].ItemInstanceId }, ItemSuccesfullyConsumed, ItemConsumeFailed);
                }
            }
        }
    }
    /// <summary>
    /// Consume results are not acted on; success was already raised by the validation handler.
    /// </summary>
    private void ItemSuccesfullyConsumed(ConsumeItemResult result)
    {

    }
    private void ItemConsumeFailed(PlayFabError error)
    {

    }
    #endregion
    #region Catalog Unloading
    /// <summary>
    /// The static lists, purchase context and event subscriptions outlive this component, so they
    /// are cleared here. Without the unsubscribes, the static billing, catalog and treasure events
    /// would keep calling into a destroyed instance.
    /// </summary>
    void OnDestroy()
    {
        consumableItems.Clear();
        nonConsumableItems.Clear();
        gemItems.Clear();
        packItems.Clear();
        slotItems.Clear();
        skillItems.Clear();
        treasureType.Clear();
        skinItems.Clear();
        chestItems.Clear();

        // These two start as empty CatalogItem objects but stay null after teardown until the
        // catalog is rebuilt.
        sellArtifactItem    = null;
        halloweenItem       = null;

        isCatalogLoaded     = false;
        isBuying            = false;
        itemType            = string.Empty;
        itemID              = string.Empty;
        receipt             = string.Empty;
        signature           = string.Empty;
        itemCurrencyCode    = string.Empty;
        catalogVersion      = string.Empty;
        gemsQuantity        = 0;
        itemPurchasePrice   = 0;
        itemVirtualPrice    = 0;

        OnCatalogConstructed            -= CheckTreasuresBought;
        OnCatalogConstructionFailed     -= CheckTreasuresBought;
        TreasuresManager.OnFinishLoadingEvent   -= ProcessTreasures;
        Billing.DidFinishProductPurchaseEvent             -= OnRealPurchaseSucceded;
        Billing.DidFinishRequestForBillingProductsEvent   -= SetUpCatalogItems;
    }
    #endregion
}
