/*
 * Keeps the player's artifacts and treasures as two pairs of static lists, item data in
 * allArtifacts and allTreasures and slot buttons in allArtifactsSlots and allTreasuresSlots, where
 * index i of one list matches index i of the other. Items arrive as XML documents, either read
 * from prefs by LoadData and LoadArtifacts or passed in by other callers. Each add builds a slot
 * button whose listener fills one shared detail panel. Treasure capacity is maxSlots: empty
 * placeholders fill the gap, and a buy-slot button runs a confirmation, then a store purchase,
 * then raises capacity. Start creates the lists and copies inspector references into statics, so
 * the static add and load methods rely on it having run.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using static GameController;
using static Global.GlobalVariables;
using Spine.Unity;

public class InventoryManager : MonoBehaviour, IData, ISetVisibility
{
    /// <summary>
    /// Inspector references. Start copies these into the static fields below so the static methods
    /// can reach the scene objects without an instance.
    /// </summary>
    [HeaderAttribute("General")]
    public GameObject slotPrefabGO;
    public GameObject selectedTreasureGO;
    public GameObject descriptionContainerGO;
    public GameObject lvlUpBtnGO;
    public GameObject buySlotPlaceholderGO;
    public GameObject emptySlotPlaceholderGO;
    /// <summary>
    /// One shared Spine animation behind the selected item, whose AnimationName is switched by
    /// rarity on each selection.
    /// </summary>
    public SkeletonAnimation treasureFXGO;
    public Button sellArtifactButtonGO;
    public GameObject sellArtifactPrefabGO;

    [HeaderAttribute("Scroll Views")]
    public GameObject treasuressScrollView;
    public GameObject artifactsScrollView;

    [HeaderAttribute("Containers")]
    public GameObject artifactsContainerGO;
    public GameObject treasuresContainerGO;

    [HeaderAttribute("Buttons")]
    public Button artifactsButtonGO;
    public Button treasuresButtonGO;

    //Instances
    static GameObject slotPrefab;
    static GameObject selectedTreasure;
    static GameObject descriptionContainer;
    static GameObject lvlUpBtn;
    static GameObject artifactsContainer;
    static GameObject treasuresContainer;
    static GameObject buySlotPlaceholder;
    static GameObject emptySlotPlaceholder;
    static SkeletonAnimation treasureFX;
    static Button artifactsButton;
    static Button treasuresButton;
    static Button sellArtifactButton;
    static GameObject sellArtifactPrefab;
    /// <summary>
    /// The sell dialog is created on the first sell request and reused after that, so only one copy
    /// exists.
    /// </summary>
    static GameObject sellArtifactInstance;

    /// <summary>
    /// Recreated on every LoadData and kept as the last child of the treasures container, so it
    /// sits after the treasures and placeholders.
    /// </summary>
    public static GameObject buySlot;

    static Text currentLvlText;

    static Text artifactNameText;
    static Text artifactTypeText ;
    static Text artifactEffectsText;
    static Text treasurestEffectsText;
    static Text artifactMaxLvlText;
    static Text artifactMaxLvlLabel;
    static Text artifactDescriptionText;
    static Text artifactPerLvlText;
    static Text artifactPerLvlLabel;


    /// <summary>
    /// Treasure capacity. AddTreasureToInventory refuses items once the count reaches it, and each
    /// successful slot purchase raises it by one. SaveData and LoadData persist it.
    /// </summary>
    public static ObscuredInt maxSlots = 3;
    /// <summary>
    /// GetSlotIDName turns this into the catalog key, capped at 9.
    /// </summary>
    public static ObscuredInt idSlotToBuy = 1; // id of the next slot to buy in the store catalog

    /// <summary>
    /// Width of the slot prefab, used as both sides of the square grid cells.
    /// </summary>
    float slotSize;
    /// <summary>
    /// Set by the first artifact added, so later adds leave the current selection alone.
    /// </summary>
    static bool isAnArtifactSelected = false;
    bool isVisible;
    /// <summary>
    /// Panel positions: the panel tweens to inside when shown and snaps to outside when hidden.
    /// </summary>
    Vector3 inside;
    Vector3 outside;
    VisibilityArgs args = new VisibilityArgs();
    /// <summary>
    /// Kept in a field so OnDestroy can remove the same delegate from the static OnCloseInventory
    /// event.
    /// </summary>
    CloseInventoryEvent closeInventoryHandler;

    /// <summary>
    /// Placeholder objects shown for unused treasure capacity. New ones are appended and the oldest
    /// is removed first.
    /// </summary>
    static List<GameObject> allArtifactsSlots;
    static List<GameObject> allTreasuresSlots;
    static List<GameObject> allEmptySlots;

    public static List<ArtifactItem> allArtifacts;
    public static List<TreasureItem> allTreasures;

    public static bool isSlotBoughtFromSubstitutionScreen = false;
    /// <summary>
    /// Shared by artifact and treasure selection, so it may hold a treasure index. OnSellArtifact
    /// only checks it against the artifact count.
    /// </summary>
    static int selectedID = 0;

    public delegate void BuySlotEvent();
    public event EventHandler<VisibilityArgs> OnVisibilityChanged;
    /// <summary>
    /// Raised after a slot purchase completes and capacity has grown.
    /// </summary>
    public static event BuySlotEvent OnSlotBought;

    public delegate void BuySlotFailedEvent();
    public static event BuySlotFailedEvent OnBuySlotFailed;


    public delegate void TutorialArtifacts3(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised each time the panel is made visible, with the TUT_ARTIFACTS3 step.
    /// </summary>
    public static event TutorialArtifacts3 tutorialArtifacts3;


    public delegate void CloseInventoryEvent();
    // gets fired when last artifact is sold
    public static event CloseInventoryEvent OnCloseInventory;



    /// <summary>
    /// Runs before Start. It subscribes to the sold and close events and registers with the
    /// visibility and data registries, so those systems can reach this panel even before Start has
    /// filled the static references.
    /// </summary>
    void Awake()
    {
        // SellArtifact reports the value given to its Init, which is the artifact's saveID. This
        // works as a list index because saveIDs are renumbered to match positions after every
        // removal.
        SellArtifact.OnArtifactSold += RemoveArtifactFromInventory;

        // The lambda captures this instance, while the event is static. Without the removal in
        // OnDestroy, a destroyed panel would stay subscribed.
        closeInventoryHandler = () => { this.SetVisibility = false; };
        OnCloseInventory += closeInventoryHandler;

        Global.GlobalVariables.visibilityItems.Add(this);
        // The Canvas is passed along with every visibility change.
        args.canvas = gameObject.GetComponent<Canvas>();
        DataManager.DataObjects.Add(this);
    }


    // Use this for initialization
    void Start()
    {
        allArtifactsSlots = new List<GameObject>();
        allTreasuresSlots = new List<GameObject>();
        allEmptySlots = new List<GameObject>();

        allArtifacts = new List<ArtifactItem>();
        allTreasures = new List<TreasureItem>();

        inside = new Vector3(0f, 0f, 0f);
        // Off-screen to the right by one and a half panel widths beyond the screen width, with a
        // fixed y of 94.
        outside = new Vector3(Screen.width + this.GetComponent<RectTransform>().rect.width * 1.5f, 94f, 0f);
        artifactsContainer = artifactsContainerGO;
        treasuresContainer = treasuresContainerGO;
        slotPrefab = slotPrefabGO;
        selectedTreasure = selectedTreasureGO;
        descriptionContainer = descriptionContainerGO;
        lvlUpBtn = lvlUpBtnGO;
        buySlotPlaceholder = buySlotPlaceholderGO;
        emptySlotPlaceholder = emptySlotPlaceholderGO;

        treasuresButton = treasuresButtonGO;
        artifactsButton = artifactsButtonGO;

        treasureFX = treasureFXGO;
        sellArtifactButton = sellArtifactButtonGO;
        
        sellArtifactButton.onClick.AddListener(OnSellArtifact);
        sellArtifactPrefab = sellArtifactPrefabGO;


        // Relies on child order: the level label must be the third child of the selected-item
        // view.
        currentLvlText = selectedTreasure.transform.GetChild(2).GetComponent<Text>();

        // These lookups go by child name, so renaming a child in the prefab leaves its field
        // unset.
        artifactNameText = descriptionContainer.transform.Find("TreasureName").GetComponent<Text>();
        artifactTypeText = descriptionContainer.transform.Find("TreasureType").GetComponent<Text>();

        artifactEffectsText = descriptionContainer.transform.Find("EffectsText").GetComponent<Text>();
        treasurestEffectsText = descriptionContainer.transform.Find("TreasureEffectsText").GetComponent<Text>();

        artifactMaxLvlText = descriptionContainer.transform.Find("MaxLvlText").GetComponent<Text>();
        artifactMaxLvlLabel = descriptionContainer.transform.Find("MaxLvlLabel").GetComponent<Text>();
        artifactDescriptionText = descriptionContainer.transform.Find("DescriptionText").GetComponent<Text>();


        artifactPerLvlText = descriptionContainer.transform.Find("NextLvlText").GetComponent<Text>();
        artifactPerLvlLabel = descriptionContainer.transform.Find("NextLvlLabel").GetComponent<Text>();

        // Detail widgets start hidden and are turned on by the first artifact or treasure
        // selection.
        selectedTreasure.SetActive(false);
        descriptionContainer.SetActive(false);
        lvlUpBtn.SetActive(false);
        treasuressScrollView.SetActive(false);
        currentLvlText.gameObject.SetActive(false);
        treasurestEffectsText.gameObject.SetActive(false);
        sellArtifactButton.gameObject.SetActive(false);


        slotSize = slotPrefab.GetComponent<RectTransform>().rect.size.x;
        // Makes the artifact grid cells square, sized from the prefab's width.
        artifactsContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(slotSize, slotSize);
    }





    /// <summary>
    /// Uses the current count as the id, so the new artifact's list index, its slot index and the
    /// id captured by its button all match. Example: with two artifacts held, the new one gets id
    /// 2, sits at index 2, and its slot selects index 2.
    /// </summary>
    public static void AddArtifactToInventory(XmlDocument xml)
    {
        int _id = allArtifacts.Count;
        ArtifactItem artifact = new ArtifactItem(_id, xml);

        allArtifacts.Add(artifact);
        // load saved effect level
        artifact.LoadEffect();

        AddArtifactSlot(_id);

        // Only the first artifact added fills the detail panel automatically.
        if (!isAnArtifactSelected)
        {
            isAnArtifactSelected = true;
            OnArtifactSelected(_id);
        }
    }

    /// <summary>
    /// id is a position in both allArtifacts and allArtifactsSlots. Example: selling index 1 out of
    /// 0, 1, 2 leaves two artifacts whose saveIDs are set to 0 and 1, and both slots are rebuilt so
    /// slot 1 now shows and selects the artifact that used to be at index 2.
    /// </summary>
    public static void RemoveArtifactFromInventory(int id)
    {

        string savedIDName = Global.GlobalConstants.ART_ID + allArtifacts[id].saveID;
            
        // Every saved artifact key from 0 up to NUM_TOTAL_ARTIFACTS is deleted, plain or protected,
        // not only the sold one, because the indices shift after removal; the remaining artifacts
        // are expected to be written back under their new saveIDs by a later SaveData.
        for (int i = 0; i < ArtifactsManager.NUM_TOTAL_ARTIFACTS; i++)
        {
                
            if (PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + i))
            {
                PlayerPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
            }
            ObscuredPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
        }

        // The sold artifact's effect is taken off before it goes.
        allArtifacts[id].currentEffectQuantity = 0;
        allArtifacts[id].LoadEffect();
        // Removal comes after LoadEffect so the effect is applied with the zeroed quantity before
        // the item leaves the list.
        allArtifacts.RemoveAt(id);
        // Totals are recomputed from the artifacts that remain.
        ArtifactsManager.UpdateDPSEffect();

        // destroy respective object and removing it from the list
        allArtifactsSlots[id].GetComponent<Button>().onClick.RemoveAllListeners();
        // The slot is destroyed and removed at the same index, so the two lists stay aligned.
        Destroy(allArtifactsSlots[id]);
        allArtifactsSlots.RemoveAt(id);
        
        // saveID is renumbered to the list position so the next SaveData writes keys 0 to count-1
        // with no gaps, which LoadArtifacts needs since it stops at the first missing key.
        for (int i = 0; i < allArtifacts.Count; i++)
        {
            allArtifacts[i].saveID = i;
        }

        // writing all the slots again

        for (int i = 0; i < allArtifactsSlots.Count; i++)
        {
            // Every remaining slot is refilled from the artifact now at its index, because items
            // after the removed one have shifted down by one.
            allArtifactsSlots[i].transform.GetChild(0).GetComponent<Image>().sprite = allArtifacts[i].artifactImage;
            allArtifactsSlots[i].transform.GetChild(1).GetComponent<Text>().text = "Lvl. " + allArtifacts[i].currentLvl;
            allArtifactsSlots[i].GetComponent<Button>().onClick.RemoveAllListeners();

            // Copied into a local on each pass so every listener captures its own index. A C#
            // for-loop variable is shared across iterations, so capturing i directly would leave
            // every button selecting the final value.
            int selectID = i;
            allArtifactsSlots[i].GetComponent<Button>().onClick.AddListener(() => OnArtifactSelected(selectID));
        }

        // Selects the new first artifact, or, when the last one was sold, raises OnCloseInventory,
        // which hides this panel through the handler set in Awake.
        if (allArtifacts.Count > 0)
        {
            OnArtifactSelected(0);
        }
        else
        {
            if(OnCloseInventory != null)
            OnCloseInventory();
        }
            
    }

    /// <summary>
    /// When all slots are full, the treasure is dropped without notice and the obtained counter is
    /// not incremented. Callers can check AreTreasureSlotsFull first.
    /// </summary>
    public static void AddTreasureToInventory(XmlDocument xml)
    {
        if (allTreasures.Count < maxSlots)
        {
            int _id = allTreasures.Count;
            allTreasures.Add(new TreasureItem(_id, xml));

            AddTreasureSlot(_id);
            Global.GlobalVariables.numTreasuresObtained++;
        }
        
        
    }

    /// <summary>
    /// Replaces the treasure at id in place. Its slot GameObject and button listener stay, since
    /// the listener already selects index id. Only the plain-prefs key for that index is deleted
    /// here.
    /// </summary>
    public static void SubstituteTreasure(int id, XmlDocument xml)
    {
        // The replaced treasure's bonuses are taken back out of the totals.
        for (int e = 0; e < allTreasures[id].numEffects; e++) allTreasures[id].effectQuantity[e] *= -1;
        allTreasures[id].LoadEffect();
        allTreasures.RemoveAt(id);

        PlayerPrefs.DeleteKey(Global.GlobalConstants.TRS_ID + id);

        // Inserted at the same index it was removed from, so the slot list and item list stay
        // aligned.
        allTreasures.Insert(id, new TreasureItem(id, xml));


        // Only the sprites change, because the slot's click handler already points at this index.
        allTreasuresSlots[id].GetComponent<Image>().sprite = allTreasures[id].frameImage;
        allTreasuresSlots[id].transform.GetChild(0).GetComponent<Image>().sprite = allTreasures[id].treasureImage;

        Global.GlobalVariables.numTreasuresObtained++;
    }

    /// <summary>
    /// Full means the count has reached or passed maxSlots. Example: 3 treasures with maxSlots 3
    /// returns true.
    /// </summary>
    public static bool AreTreasureSlotsFull()
    {
        return (allTreasures.Count < maxSlots)?false:true;
    }

    /// <summary>
    /// Appends a slot at the end of the slot list. The id passed in is captured by the click
    /// listener and also picks the sprites and level shown.
    /// </summary>
    static void AddArtifactSlot(int id)
    {
        allArtifactsSlots.Add(Instantiate(slotPrefab));
        int index = allArtifactsSlots.Count - 1;
        allArtifactsSlots[index].GetComponent<Image>().sprite = allArtifacts[id].frameImage;
        allArtifactsSlots[index].transform.GetChild(0).GetComponent<Image>().sprite = allArtifacts[id].artifactImage;

        // Parenting to the container lets its GridLayoutGroup place the slot.
        allArtifactsSlots[index].transform.SetParent(artifactsContainer.transform);

        // The second child is the level label, which is shown for artifacts and hidden for
        // treasures.
        allArtifactsSlots[index].transform.GetChild(1).gameObject.SetActive(true);
        allArtifactsSlots[index].transform.GetChild(1).GetComponent<Text>().text = "Lvl. " + allArtifacts[id].currentLvl;

        allArtifactsSlots[index].GetComponent<Button>().onClick.AddListener(() => OnArtifactSelected(id));
    }

    /// <summary>
    /// Each new treasure slot becomes the first child of the container, so treasures come before
    /// placeholders and the buy slot. Display order is the reverse of list order: adding treasures
    /// 0 then 1 shows 1, 0, placeholders, buy slot.
    /// </summary>
    static void AddTreasureSlot(int id)
    {
        allTreasuresSlots.Add(Instantiate(slotPrefab));
        int index = allTreasuresSlots.Count - 1;
        allTreasuresSlots[index].GetComponent<Image>().sprite = allTreasures[id].frameImage;
        allTreasuresSlots[index].transform.GetChild(0).GetComponent<Image>().sprite = allTreasures[id].treasureImage;

        allTreasuresSlots[index].transform.SetParent(treasuresContainer.transform);
        allTreasuresSlots[index].transform.SetAsFirstSibling();

        allTreasuresSlots[index].transform.GetChild(1).gameObject.SetActive(false);

        allTreasuresSlots[index].GetComponent<Button>().onClick.AddListener(() => OnTreasureSelected(id));

        // A filled slot takes the place of one empty placeholder. This does nothing when no
        // placeholders exist.
        RemoveEmptySlot();
    }

    public static void AddEmptySlot()
    {
        allEmptySlots.Add(Instantiate(emptySlotPlaceholder));
        int index = allEmptySlots.Count - 1;

        // Scaled to zero instantly, then tweened to full size over 0.8 seconds, so the placeholder
        // pops in.
        allEmptySlots[index].transform.DOScale(0f, 0f);

        allEmptySlots[index].transform.SetParent(treasuresContainer.transform);

        allEmptySlots[index].transform.DOScale(1f, 0.8f);
    }

    /// <summary>
    /// Removes the oldest placeholder first. This is a no-op when the list is empty.
    /// </summary>
    static void RemoveEmptySlot()
    {
        if (allEmptySlots.Count > 0)
        {
            Destroy(allEmptySlots[0]);
            allEmptySlots.RemoveAt(0);
        }
    }

    /// <summary>
    /// Appended after whatever the container already holds. Its click starts the purchase flow.
    /// </summary>
    static void AddBuySlot()
    {
        buySlot = Instantiate(buySlotPlaceholder);
        buySlot.transform.SetParent(treasuresContainer.transform);

        buySlot.GetComponent<Button>().onClick.AddListener(() => OnBuySlot());
    }

    /// <summary>
    /// Shows the price from the catalog entry for the key given by GetSlotIDName. It runs when the
    /// catalog is built and again after each purchase, when the key has moved on.
    /// </summary>
    public static void UpdateBuySlotPrice()
    {
        buySlot.transform.Find("PriceText").GetComponent<Text>().text = StoreController.slotItems[GetSlotIDName()].VirtualCurrencyPrices[StoreController.VC].ToString();
    }

    /// <summary>
    /// Puts the shared panel into artifact mode and binds the level-up button to this index. A
    /// maxLvl of -1 means no cap.
    /// </summary>
    static void OnArtifactSelected(int id)
    {
        selectedID = id;

        if (!selectedTreasure.activeInHierarchy)
        {
            selectedTreasure.SetActive(true);
            descriptionContainer.SetActive(true);
        }

        artifactEffectsText.gameObject.SetActive(true);
        treasurestEffectsText.gameObject.SetActive(false);
        artifactMaxLvlLabel.gameObject.SetActive(true);
        currentLvlText.gameObject.SetActive(true);
        artifactMaxLvlText.gameObject.SetActive(true);
        sellArtifactButton.gameObject.SetActive(true);

        lvlUpBtn.SetActive(true);
        lvlUpBtn.GetComponent<Button>().interactable = true;

        // Every artifact uses the legendary effect, whatever its data.
        treasureFX.gameObject.SetActive(true);
        treasureFX.AnimationName = "fx_t_legendary";

        // Level-up is disabled when the artifact is capped and at its cap, or when fame is short
        // of its upgrade cost.
        if ((allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) || !GameController.HasEnoughFame(allArtifacts[id].upgradeCost))
        {
            lvlUpBtn.GetComponent<Button>().interactable = false;
        }

        // Old listeners are cleared first so one click only upgrades the artifact currently shown.
        lvlUpBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        lvlUpBtn.GetComponent<Button>().onClick.AddListener(() => OnLvlUp(id));

        lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 8) + " <color=white>" + allArtifacts[id].upgradeCost + "</color>";

        // At the cap, the cost text is replaced by a fixed UI string.
        if(allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl)
        {
            lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 22);
        }



        selectedTreasure.GetComponent<Image>().sprite = allArtifacts[id].frameImage;
        selectedTreasure.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = allArtifacts[id].artifactImage;

        artifactNameText.text = allArtifacts[id].name;

        artifactTypeText.text = LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES,4);

        currentLvlText.text = "Lvl " + allArtifacts[id].currentLvl.ToString();

        // A plus sign is added only for zero or positive values, since negative numbers already
        // print their minus sign. Example: 5 shows "+5" and -3 shows "-3".
        string _symbol = string.Empty;
        if (allArtifacts[id].currentEffectQuantity >= 0) { _symbol = "+"; }
        artifactDescriptionText.text = LM.GetText(Global.GlobalConstants.T_ARTIFACT_STORIES,allArtifacts[id].id);

        artifactEffectsText.text = "<b>" + _symbol + allArtifacts[id].currentEffectQuantity + allArtifacts[id].expressionSymbol + "</b> " + allArtifacts[id].effectDescription + "\n";
        artifactEffectsText.text += "<color=#454583FF>" + LM.GetText(Global.GlobalConstants.T_TREASURE_SUBSTITUTION,7) + ": " + allArtifacts[id].currentDPS + "% (+" + allArtifacts[id].baseDPS + "%)</color>\n";

        // Reset for the per-level value, because the earlier check may have left a plus sign in
        // place.
        if (allArtifacts[id].effectQuantity >= 0) { _symbol = "+"; } else { _symbol = string.Empty; }
        artifactPerLvlText.text = _symbol + allArtifacts[id].effectQuantity + allArtifacts[id].expressionSymbol;

        // Uncapped artifacts show a UI text in place of a number.
        if (allArtifacts[id].maxLvl == -1)
        {
            artifactMaxLvlText.text = LM.GetText(Global.GlobalConstants.T_UI, 7);
        } else
        {
            artifactMaxLvlText.text = allArtifacts[id].maxLvl.ToString();
        }
    }

    /// <summary>
    /// Puts the shared panel into treasure mode: artifact-only controls such as level, sell and
    /// level-up are hidden, and every effect the treasure has is listed.
    /// </summary>
    static void OnTreasureSelected(int id)
    {
        selectedID = id;

        if (!selectedTreasure.activeInHierarchy)
        {
            selectedTreasure.SetActive(true);
            descriptionContainer.SetActive(true);
        }

        treasurestEffectsText.gameObject.SetActive(true);
        artifactEffectsText.gameObject.SetActive(false);
        artifactMaxLvlLabel.gameObject.SetActive(false);
        currentLvlText.gameObject.SetActive(false);
        sellArtifactButton.gameObject.SetActive(false);
        lvlUpBtn.SetActive(false);
        


        artifactMaxLvlText.gameObject.SetActive(false);

        selectedTreasure.GetComponent<Image>().sprite = allTreasures[id].frameImage;
        selectedTreasure.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = allTreasures[id].treasureImage;

        artifactNameText.text = "<color=" + allTreasures[id].color + ">" + allTreasures[id].name + "</color>";

        artifactTypeText.text = "<color=" + allTreasures[id].color + ">" + allTreasures[id].treasureType + "</color>";

        // The effect is chosen by comparing the localized type text with object classes 0 to 3.
        // Class 0 hides the effect. A type matching none of them leaves the effect as the previous
        // selection set it.
        if(allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES,0))
        {
            treasureFX.gameObject.SetActive(false);
        }
        else if (allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 1))
        {
            treasureFX.gameObject.SetActive(true);
            treasureFX.AnimationName = "fx_t_magic";
        }
        else if (allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 2))
        {
            treasureFX.gameObject.SetActive(true);
            treasureFX.AnimationName = "fx_t_rare";
        }
        else if (allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 3))
        {
            treasureFX.gameObject.SetActive(true);
            treasureFX.AnimationName = "fx_t_epic";
        }

        string _symbol = string.Empty;
        string _allEffects = string.Empty;
        // Builds one bold signed line per effect, using the same plus-sign rule as the artifact
        // view.
        for (int i = 0; i < allTreasures[id].numEffects; i++)
        {
            _symbol = string.Empty;
            if (allTreasures[id].effectQuantity[i] >= 0) { _symbol = "+"; }
            _allEffects += "<b>" + _symbol + allTreasures[id].effectQuantity[i] + allTreasures[id].expressionSymbol + "</b> " + allTreasures[id].effectDescription[i] + "\n";
        }

        treasurestEffectsText.text = _allEffects;

    }

    /// <summary>
    /// Opens the sell dialog for the selected artifact, passing its saveID, price and image. When
    /// selectedID is past the end of the artifact list, the button shakes.
    /// </summary>
    static void OnSellArtifact()
    {
        if(selectedID < allArtifacts.Count)
        {

            if (sellArtifactInstance == null)
            {
                sellArtifactInstance = Instantiate(sellArtifactPrefab);
            }

            sellArtifactInstance.GetComponent<SellArtifact>().Init(allArtifacts[selectedID].saveID, allArtifacts[selectedID].price, allArtifacts[selectedID].artifactImage);
        }
        else
        {
            sellArtifactButton.transform.DOShakePosition(0.4f, 1f, 10, 0f, false, true);
        }


    }

    /// <summary>
    /// Removing before adding means repeated clicks never stack duplicate handlers on the
    /// confirmation events.
    /// </summary>
    public static void OnBuySlot()
    {
        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.confirmBuy += OnBuySlotAction;

        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;
        BuyConfirmation.cancelBuyEvent += BuySlotFailed;

        BuyConfirmation.ShowScreen(true, 0);
    }


    /// <summary>
    /// Runs on confirmation. It drops the confirmation handlers at once and disables the buy slot
    /// while the purchase is pending. It buys only when connected, the slot catalog is loaded and
    /// the PlayFab client is logged in; otherwise it goes straight to the failure path.
    /// </summary>
    public static void OnBuySlotAction(int i)
    {
        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;
        buySlot.GetComponent<Button>().interactable = false;

        if (InternetChecker.IsConnected(true) && StoreController.slotItems != null && PlayFabClientAPI.IsClientLoggedIn())
        {
            string _slotData = InventoryManager.GetSlotIDName();            
            // The catalog key comes from GetSlotIDName, so the purchased item matches the price
            // UpdateBuySlotPrice showed.
            CatalogItem _item = StoreController.slotItems[_slotData];
            StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;
            StoreController.OnSuccessfulVirtualPurchase += OnBuySlotSuccessful;

            StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
            StoreController.OnFailedVirtualPurchase += BuySlotFailed;

            // The price is cast to int before it is passed to the store.
            StoreController.StartVirtualPurchase(_item.ItemId, (int)_item.VirtualCurrencyPrices[StoreController.VC], _item.ItemClass, _item.CatalogVersion, StoreController.VC);
        }
        else
        {
            BuySlotFailed();
        }
    }

    /// <summary>
    /// Shared by cancel, store failure and the offline case. It removes all four subscriptions so a
    /// later attempt starts clean, re-enables and shakes the buy slot, then raises OnBuySlotFailed.
    /// </summary>
    static void BuySlotFailed()
    {
        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;

        StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;

        StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
        buySlot.GetComponent<Button>().interactable = true;

        buySlot.transform.DOShakeScale(0.6f, 0.1f, 10, 90, true);

        if (OnBuySlotFailed != null)
            OnBuySlotFailed();
    }


    /// <summary>
    /// The catalog key moves on before the price is refreshed. Example: with idSlotToBuy at 1, the
    /// purchase sets it to 2, maxSlots grows by one, and the price shown is read from key SLOT_ID +
    /// 2.
    /// </summary>
    static void OnBuySlotSuccessful(string itemID, int id = 0)
    {
        StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
        StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;

        
        idSlotToBuy++;
        maxSlots++;
        UpdateBuySlotPrice();


        // The new placeholder is appended after the buy slot, so the buy slot is moved back to the
        // end.
        AddEmptySlot();

        buySlot.transform.SetAsLastSibling();
        buySlot.GetComponent<Button>().interactable = true;

        if (OnSlotBought != null)
            OnSlotBought();
    }

    /// <summary>
    /// Fame is subtracted using the cost before LvlUp runs. The button state is then checked again
    /// against the artifact after the level change.
    /// </summary>
    static void OnLvlUp(int id)
    {
        SubstractObtainedFame(allArtifacts[id].upgradeCost);

        allArtifacts[id].LvlUp();
        

        if ((allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) || !GameController.HasEnoughFame(allArtifacts[id].upgradeCost))
        {

            lvlUpBtn.GetComponent<Button>().interactable = false;
        }

        UpdateLvlInfo(id);
    }

    /// <summary>
    /// Refreshes the panel text and this artifact's slot label after a level change. The cost here
    /// goes through Utils.ParseNumber, whereas OnArtifactSelected prints the raw value.
    /// </summary>
    static void UpdateLvlInfo(int id)
    {
        currentLvlText.text = "Lvl. " + allArtifacts[id].currentLvl.ToString();
        allArtifactsSlots[id].transform.GetChild(1).GetComponent<Text>().text = "Lvl. " + allArtifacts[id].currentLvl;

        lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 8) + " <color=white>" + Utils.ParseNumber(allArtifacts[id].upgradeCost) + "</color>";


        if (allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl)
        {
            lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 22);
        }

        string _symbol = string.Empty;
        if (allArtifacts[id].currentEffectQuantity >= 0) { _symbol = "+"; }
        artifactEffectsText.text = "<b>" + _symbol + allArtifacts[id].currentEffectQuantity + allArtifacts[id].expressionSymbol + "</b> " + allArtifacts[id].effectDescription + "\n";
        artifactEffectsText.text += LM.GetText(Global.GlobalConstants.T_TREASURE_SUBSTITUTION,7) + ": " + allArtifacts[id].currentDPS + "% (+" + allArtifacts[id].baseDPS + "%)";
    }

   
    /// <summary>
    /// Showing the panel picks the starting tab. The two tab buttons are only interactive when both
    /// artifacts and treasures exist. The artifacts view is used unless only treasures are held.
    /// Hiding snaps the panel off-screen. Both paths notify OnVisibilityChanged listeners.
    /// </summary>
    public bool SetVisibility
    {
        get { return isVisible; }
        set
        {
            isVisible = value;

            if (isVisible)
            {
                if (tutorialArtifacts3 != null)
                    tutorialArtifacts3(TutorialManager.TUTORIAL_TYPES.TUT_ARTIFACTS3);

                if (allArtifacts.Count == 0 && allTreasures.Count == 0)
                {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = true;
                }
                else if (allArtifacts.Count > 0 && allTreasures.Count == 0)
                {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = true;
                }
                else if (allArtifacts.Count == 0 && allTreasures.Count > 0)
                {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = false;
                }
                else if (allArtifacts.Count > 0 && allTreasures.Count > 0)
                {
                    treasuresButton.interactable = true;
                    artifactsButton.interactable = true;
                    SwitchScrollView = true;
                }

                // A near-instant tween rather than a direct assignment.
                this.transform.DOMove(inside, 0.01f);
            }
            else this.transform.position = outside;

            args.isVisible = value;

            if (OnVisibilityChanged != null)
            {
                OnVisibilityChanged(this, args);
            }
        }
    }

    /// <summary>
    /// Removes every subscriber from this instance's visibility event. The static events are left
    /// as they are.
    /// </summary>
    public void UnsuscribeFromAllDelegates()
    {
        if (OnVisibilityChanged != null)
        {
            Delegate[] delArray = OnVisibilityChanged.GetInvocationList();
            foreach (var item in delArray)
            {
                OnVisibilityChanged -= item as EventHandler<VisibilityArgs>;
            }
        }
    }

    /// <summary>
    /// True shows the artifacts view and false shows the treasures view. Each switch clears the
    /// per-level text.
    /// </summary>
    public bool SwitchScrollView
    {
        set
        {
            artifactsScrollView.SetActive(value);
            treasuressScrollView.SetActive(!value);

            artifactDescriptionText.gameObject.SetActive(value);
            artifactPerLvlLabel.gameObject.SetActive(value);
            artifactPerLvlText.text = string.Empty;

                // The treasure view opens on treasure 0 when any exist. Otherwise the name, type,
                // effect and level widgets are cleared and hidden.
                if(!value && allTreasures.Count > 0)
                {
                    OnTreasureSelected(0);
                }
                else
                {
                    artifactNameText.text = string.Empty;
                    artifactMaxLvlText.text = string.Empty;
                    artifactEffectsText.text = string.Empty;
                    artifactTypeText.text = string.Empty;
                    selectedTreasure.SetActive(false);
                artifactMaxLvlLabel.gameObject.SetActive(false);
                    lvlUpBtn.SetActive(false);
                }
            // Runs after the clearing branch, so selecting artifact 0 turns the selected-item view
            // back on, which that branch had hidden.
            if (value && allArtifacts.Count > 0)
            {
                OnArtifactSelected(0);
            }
        }
    }


    /// <summary>
    /// Builds the catalog key as SLOT_ID plus idSlotToBuy minus num while idSlotToBuy is below 9.
    /// From 9 on, the key is always SLOT_ID plus 9, whatever num is. Example: idSlotToBuy 4 with
    /// num 1 gives SLOT_ID + 3, and idSlotToBuy 12 gives SLOT_ID + 9.
    /// </summary>
    public static string GetSlotIDName(int num = 0)
    {
        string _result = string.Empty;
        int _slotID = idSlotToBuy - num;
        if (idSlotToBuy < 9)
        {
            _result = Global.GlobalConstants.SLOT_ID + _slotID;
        }
        else
            _result = Global.GlobalConstants.SLOT_ID + 9;

        return _result;
        
    }
    


    public void LoadData()
    {
        // check if we need to decode it
        if (PlayerPrefs.HasKey(Global.GlobalConstants.MAX_TREASURES))
        {
            // Plain prefs take precedence. If neither store has the key, the current value is
            // kept.
            maxSlots = PlayerPrefs.GetInt(Global.GlobalConstants.MAX_TREASURES);
        }
        else if (ObscuredPrefs.HasKey(Global.GlobalConstants.MAX_TREASURES))
        {
            maxSlots = ObscuredPrefs.GetInt(Global.GlobalConstants.MAX_TREASURES);
        }

       


        if (PlayerPrefs.HasKey(Global.GlobalConstants.STORE_SLOT_ID))
        {
            idSlotToBuy = PlayerPrefs.GetInt(Global.GlobalConstants.STORE_SLOT_ID);
        }
        else if (ObscuredPrefs.HasKey(Global.GlobalConstants.STORE_SLOT_ID))
        {
            idSlotToBuy = ObscuredPrefs.GetInt(Global.GlobalConstants.STORE_SLOT_ID);
        }

        // A reload (after a cloud download) starts from what the prefs hold: the artifacts and
        // treasures held now, their effects and their slots go first.
        for (int i = 0; i < allArtifacts.Count; i++)
        {
            // Zeroing the quantity before LoadEffect matches the removal path used when an
            // artifact is sold.
            allArtifacts[i].currentEffectQuantity = 0;
            allArtifacts[i].LoadEffect();
            Destroy(allArtifactsSlots[i]);
        }
        for (int i = 0; i < allTreasures.Count; i++)
        {
            // Flipping each effect's sign before LoadEffect matches the reversal in
            // SubstituteTreasure.
            for (int e = 0; e < allTreasures[i].numEffects; e++) allTreasures[i].effectQuantity[e] *= -1;
            allTreasures[i].LoadEffect();
            Destroy(allTreasuresSlots[i]);
        }
        // Both pairs of lists are cleared together so they stay index-aligned for the rebuild
        // below.
        allArtifacts.Clear();
        allArtifactsSlots.Clear();
        allTreasures.Clear();
        allTreasuresSlots.Clear();
        ArtifactsManager.IDsOwned.Clear();
        ArtifactsManager.UpdateDPSEffect();

        LoadArtifacts();

        int _lastTreasureID = 0;

        // Counts consecutive treasure keys from 0 in either store, stopping at the first gap or at
        // 500. Keys past a gap are not loaded.
        for (int i = 0; i < 500; i++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.TRS_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.TRS_ID + i))
            {
                _lastTreasureID++;
            }
            else
            {
                break;
            }
        }

        // The store to read from is decided once by key 0 and used for every index.
        bool treasuresInPlainPrefs = PlayerPrefs.HasKey(Global.GlobalConstants.TRS_ID + "0");

        for (int i = 0; i < _lastTreasureID; i++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.TRS_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.TRS_ID + i))
            {
                XmlDocument _xml = new XmlDocument();

                if (treasuresInPlainPrefs)
                {
                    _xml.LoadXml(PlayerPrefs.GetString(Global.GlobalConstants.TRS_ID + i));
                }
                else
                {
                    _xml.LoadXml(ObscuredPrefs.GetString(Global.GlobalConstants.TRS_ID + i));
                }
                
                // Goes through the normal add path, so the maxSlots value loaded above still
                // limits how many treasures come back.
                AddTreasureToInventory(_xml);
            }
        }



        // to check in new slots
        while (allEmptySlots.Count > 0) RemoveEmptySlot();
        // The buy slot is rebuilt after the placeholders so it ends up last in the container.
        if (buySlot != null) Destroy(buySlot);
        // Example: maxSlots 5 with 3 treasures loaded gives 2 placeholders.
        int _slotDif = maxSlots - allTreasures.Count;
        for (int i = 0; i < _slotDif; i++)
        {
            AddEmptySlot();
        }

        
        AddBuySlot();

        // Removing before adding keeps repeated loads from stacking price-update handlers.
        StoreController.OnCatalogConstructed -= UpdateBuySlotPrice;
        StoreController.OnCatalogConstructed += UpdateBuySlotPrice;
    }


    /// <summary>
    /// Reads artifacts from consecutive keys starting at 0, up to NUM_TOTAL_ARTIFACTS, in the store
    /// chosen by key 0. It fills in a missing price and skips and deletes entries whose identifying
    /// text repeats an earlier one.
    /// </summary>
    static void LoadArtifacts()
    {
        int _lastArtifactID = 0;
        for (int i = 0; i < ArtifactsManager.NUM_TOTAL_ARTIFACTS; i++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.ART_ID + i))
            {
                _lastArtifactID++;
            }
            else
            {
                break;
            }
        }

        List<XmlDocument> _loadedArtifacts = new List<XmlDocument>();

        // So the load won't fail and also will cast Items the right way
        bool artifactsInPlainPrefs = true;
        if (_lastArtifactID > 0)
        {
            // As with treasures, key 0 decides plain or protected reading for all indices.
            artifactsInPlainPrefs = (PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + 0)) ? true : false;
        }
        

        for (int i = 0; i < _lastArtifactID; i++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.ART_ID + i))
            {
                XmlDocument _xml = new XmlDocument();

                if (artifactsInPlainPrefs)
                {
                    _xml.LoadXml(PlayerPrefs.GetString(Global.GlobalConstants.ART_ID + i));
                }
                else
                {
                    _xml.LoadXml(ObscuredPrefs.GetString(Global.GlobalConstants.ART_ID + i));
                }

                // also check for old saves so we dont have artifacts of just protection

                bool paraNoTeDupliques = false;

                XmlNode itemPrice = _xml.SelectSingleNode("/slot/price");
                if (itemPrice == null)
                {
                    // No price element, so add it as child of the slot element
                    XmlNode price = _xml.CreateElement("price");
                    // The price is computed from the load index i, not from any value stored in
                    // the XML.
                    price.InnerText = ArtifactsManager.CalculateFamePrice(i).ToString();
                    // Appended under the document's first child, which the XPath above expects to
                    // be the slot element.
                    _xml.FirstChild.AppendChild(price);
                }

                for (int j = 0; j < _loadedArtifacts.Count; j++)
                {
                    // Two entries count as duplicates when the inner text of the first child of
                    // their first element is the same. The later copy's key is deleted from the
                    // store it was read from.
                    if (_xml.ChildNodes.Item(0).ChildNodes.Item(0).InnerText == _loadedArtifacts[j].ChildNodes.Item(0).ChildNodes.Item(0).InnerText)
                    {
                        paraNoTeDupliques = true;

                        if (artifactsInPlainPrefs)
                        {                            
                            PlayerPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
                        }
                        else
                        {
                            ObscuredPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
                        }
                        break;
                    }
                }

                if (!paraNoTeDupliques)
                {
                    _loadedArtifacts.Add(_xml);
                    AddArtifactToInventory(_xml);
                    // The artifact just added is last in the list, so its id is recorded as owned.
                    ArtifactsManager.IDsOwned.Add(allArtifacts[allArtifacts.Count - 1].id);

                    // Totals are recomputed once, when the last counted index is added.
                    if (i + 1 == _lastArtifactID)
                    {
                        ArtifactsManager.UpdateDPSEffect();
                    }
                }                
            }
        }

        _loadedArtifacts.Clear();

    }

    public void SaveData()
    {
        // The counters are written to plain PlayerPrefs. LoadData checks plain prefs first, so
        // these values win over any protected copies.
        PlayerPrefs.SetInt(Global.GlobalConstants.MAX_TREASURES, maxSlots);
        PlayerPrefs.SetInt(Global.GlobalConstants.STORE_SLOT_ID, idSlotToBuy);

        // Each item writes its own entry. Artifacts use their saveID, which
        // RemoveArtifactFromInventory keeps equal to the list index.
        for (int i = 0; i < allArtifacts.Count; i++)
        {
            allArtifacts[i].SaveData();
        }

        for (int i = 0; i < allTreasures.Count; i++)
        {
            allTreasures[i].SaveData();
        }
    }

    /// <summary>
    /// Removes this panel's handlers from static events that outlive it, so a destroyed panel is
    /// not called.
    /// </summary>
    private void OnDestroy()
    {
        SellArtifact.OnArtifactSold -= RemoveArtifactFromInventory;
        StoreController.OnCatalogConstructed -= UpdateBuySlotPrice;

        OnCloseInventory -= closeInventoryHandler;
        
    }
}
