/*
 * Runs one crew member's row in the shop: its level, the cost of the next purchase, its damage per
 * second (DPS) and the skill icons unlocked at levels 10, 25, 50, 100, 200, 400, 800 and 1000.
 * Awake wires up the row's UI children. Start registers the row, hides all but the first skill
 * slot, sets the base cost and skills, and subscribes to money checks and data loading. When data
 * loads, FakeLoad restores the level and replays the unlocked skills into GameController's static
 * bonuses. SetBuyCount prices the next batch of levels into accumulatedCost, CheckIfCostReached
 * enables the buy button from that value, and Buy spends it. The static crewGameobjects list and
 * the static events are shared by every row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Global;
public class Tripulation : MonoBehaviour, IData, IReseteable
{
    public delegate void OnLevelUpgrade();
    public delegate void OnLoaded();
    public delegate void TutorialBuyCrew3(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Raised once per level in a purchase, so buying 10 levels invokes subscribers 10 times.
    /// </summary>
    public static event OnLevelUpgrade OnLevelUpgraded;
    /// <summary>
    /// Raised at the end of every FakeLoad, whether or not a saved level was found.
    /// </summary>
    public static event OnLoaded OnLoadedEvent;
    /// <summary>
    /// Raised only from row 0's buy button, with TUT_BUY_CREW3 as the argument.
    /// </summary>
    public static event TutorialBuyCrew3 tutorialBuyCrew3;
    /// <summary>
    /// Selects this row's base cost, skill table and save key, and names its scene object
    /// "Crew/CrewMember {id}"; rows other than 0 start hidden.
    /// </summary>
    public int id;
    public Sprite s_originalButton;
    public Sprite s_skillButton;
    /// <summary>
    /// Eight slots, one per milestone level, filled in SetUpSkills and activated in milestone
    /// order.
    /// </summary>
    private CrewSkills[] skills = new CrewSkills[8];
    private Image[] skillImages = new Image[8];
    private Text[] skillTexts = new Text[8];
    /// <summary>
    /// Design-time local positions of the skill icons, saved in Start so hidden slots can be moved
    /// back when revealed.
    /// </summary>
    private Vector3[] skillImagesTransforms = new Vector3[8];
    /// <summary>
    /// Off-screen spot used to hide locked skill icons and their placeholder texts instead of
    /// deactivating them.
    /// </summary>
    private Vector3 outScreenPosition = new Vector3(3000, 3000);

    /// <summary>
    /// The per-id constant from Init that drives both the cost curve and the DPS formula.
    /// </summary>
    private double base_dps = 0;
    private double base_cost = 0;
    private double current_dps = 0;
    private double next_dps_upgrade = 0;
    private double current_cost = 0;
    private int level = 0;
    private Text current_dps_text;
    private Text next_dps_upgrade_text;
    private Text current_cost_text;
    private Text level_text;
    private Button buy_button;
    private Image buyButtonImage;
    private Button skillInfoButton;
    private Text name_text;
    /// <summary>
    /// Count of milestones already applied; it also indexes the next skill slot to reveal and never
    /// exceeds 8.
    /// </summary>
    private int skillsBought = 0;
    private Vector3 skillTextsTransform;
    /// <summary>
    /// Product of the DPS factors of this row's activated skills; it starts at 1 and Reset puts it
    /// back to 1.
    /// </summary>
    private float skillDamageBonus = 1;
    private Captain captain;
    private CrewManager crewManager;
    private GameObject parent;
    /// <summary>
    /// Number of levels a single purchase buys; SetBuyCount prices exactly this many levels.
    /// </summary>
    public int buyCount = 1;
    private SkeletonDataAsset skelData;
    private SkeletonAnimation skeletonAnimation;
    private AssetLoader assetLoader;
    /// <summary>
    /// Shared by all rows: each Init without reset appends its crew object, and any row's OnDestroy
    /// clears the whole list.
    /// </summary>
    public static List<GameObject> crewGameobjects;
    private GameObject crewGO;

    /// <summary>
    /// Scratch level counter written by SetBuyCount; Buy declares its own local of the same name.
    /// </summary>
    private int auxLevel = 0;
    private double auxNextDpsUpgrade;
    /// <summary>
    /// Total price of the next buyCount levels, set by SetBuyCount; Buy subtracts this exact value,
    /// and CheckIfCostReached compares money against it.
    /// </summary>
    private double accumulatedCost;
    private SkeletonAnimation levelUpEffect;
    /// <summary>
    /// Extra DPS factor above level 1000, rebuilt on each GetCurrentDps call and read by both
    /// next-level DPS methods.
    /// </summary>
    private double evo_multiplier = 1;
    /// <summary>
    /// Finds UI parts by child index (child 2/0 level, 3/0 cost, 3/1 next DPS, 4/0 name, 5 current
    /// DPS, 6 skill icons, 7 info button, 3 buy button), so reordering the prefab's children breaks
    /// these lookups.
    /// </summary>
    void Awake()
    {
        level_text = transform.gameObject.transform.GetChild(2).GetChild(0).GetComponent<Text>();
        next_dps_upgrade_text = transform.gameObject.transform.GetChild(3).GetChild(1).GetComponent<Text>();
        current_cost_text = transform.gameObject.transform.GetChild(3).GetChild(0).GetComponent<Text>();
        current_dps_text = transform.gameObject.transform.GetChild(5).GetComponent<Text>();
        name_text = transform.gameObject.transform.GetChild(4).GetChild(0).GetComponent<Text>();
        // If no object exists at this path, Find returns null and this line throws, so every id
        // needs a matching CrewMember object.
        crewGO = GameObject.Find("Game/Barco/Crew/CrewMember " + id).gameObject;
        skeletonAnimation = crewGO.GetComponent<SkeletonAnimation>();
        skillInfoButton = transform.GetChild(7).GetComponent<Button>();
        buy_button = transform.GetChild(3).GetComponent<Button>();
        buyButtonImage = buy_button.gameObject.GetComponent<Image>();
    }
    void Start()
    {
        // Registers for Reset calls. Start creates the shared list on first use, because Init
        // below appends to it.
        DataManager.ReseteableObjects.Add(this);
        // All static
        if (crewGameobjects == null)
        {
            crewGameobjects = new List<GameObject>();
        }
        levelUpEffect = GlobalReferences.lvlUpFX;
        assetLoader = GlobalReferences.assetLoader;
        // Freezes the crew animation, and a random delay of 0.1 to 3 seconds restarts it, so rows
        // do not animate in lockstep.
        skeletonAnimation.timeScale = 0;
        var timeToDelay = UnityEngine.Random.Range(0.1f, 3f);
        DOVirtual.DelayedCall(timeToDelay, SetAnimationTimeScale);
        captain = GlobalReferences.captain;
        parent = GlobalReferences.parent;
        crewManager = GlobalReferences.crewManager;
        // Only row 0 stays visible at start. Deactivating here does not stop the rest of Start
        // from running.
        if (id != 0)
        {
            this.gameObject.SetActive(false);
        }
        // Slot 0 stays in place and slots 1 to 7 move off-screen. The offset of slot 0's text is
        // captured once and reused for every slot's text when it is revealed.
        var skillParentTransform = transform.GetChild(6);
        for (int i = 0; i < skillImages.Length; i++)
        {
            skillImages[i] = skillParentTransform.GetChild(i).GetComponent<Image>();
            skillTexts[i] = skillImages[i].transform.GetChild(0).GetComponent<Text>();
            skillImagesTransforms[i] = skillImages[i].transform.localPosition;
            if (i > 0)
            {
                skillImages[i].transform.localPosition = outScreenPosition;
                skillTexts[i].transform.localPosition = outScreenPosition;
            }
            else
            {
                skillTextsTransform = skillImages[i].transform.GetChild(0).localPosition;
            }
        }
        buy_button.onClick.AddListener(OnBuyButtonClicked);
        skillInfoButton.onClick.AddListener(OnSkillInfoButtonClicked);
        // Every row listens to the money event, and each one toggles its own buy button from its
        // own accumulatedCost.
        GameController.OnCheckMoneyAvailableEvent += CheckIfCostReached;
        // Starts disabled until the first money check or SetBuyCount runs.
        buy_button.interactable = false;
        // Init must run before SetUpSkills and before any load, because it sets base_cost and
        // resets level, which every cost and DPS formula reads.
        Init();
        SetUpSkills();
        name_text.text = LM.GetText(GlobalConstants.T_CREWMEMBER_NAMES, id);
        
        DataManager.DataObjects.Add(this);
        // Removing before adding keeps a single FakeLoad subscription even if Start's registration
        // runs more than once.
        DataManager.OnAllDataLoaded -= FakeLoad;
        DataManager.OnAllDataLoaded += FakeLoad;
        // Four seconds later, the batch price is recomputed for one level, whether or not a load
        // has already done so.
        DOVirtual.DelayedCall(4f,SetBuy);

    }

    /// <summary>
    /// Buy relies on accumulatedCost from the last SetBuyCount; the captain is updated after the
    /// level changes.
    /// </summary>
    void OnBuyButtonClicked()
    {
        Buy();
        captain.UpdateStats();
        captain.UpdateTexts();
        if (id == 0 && tutorialBuyCrew3 != null)
        {
            tutorialBuyCrew3.Invoke(TutorialManager.TUTORIAL_TYPES.TUT_BUY_CREW3);
        }
    }

    void OnSkillInfoButtonClicked()
    {
        crewManager.SetUpCrewInfo(id);
    }

    private void SetBuy()
    {
        SetBuyCount(1);
    }

    private void SetAnimationTimeScale()
    {
        skeletonAnimation.timeScale = 1;
    }

    /// <summary>
    /// The button is enabled when money is at least accumulatedCost, so an exact match counts as
    /// affordable. Only row 0 triggers the crew-visibility check, so it runs once per money event
    /// rather than once per row.
    /// </summary>
    public void CheckIfCostReached(double money)
    {
        if (accumulatedCost > money)
        {
            buy_button.interactable = false;
        }
        else
        {
            buy_button.interactable = true;
        }
        if(id == 0)
        {
            crewManager.SetBuyableCrewMembersVisible();
        }
    }
    #region GETS_AND_SETS
    /// <summary>
    /// Level-scaled DPS without the post-1000 factor. For id 0 the ceiling term is 5 (50/10 × (1 −
    /// 0.0188·2)² ≈ 4.63). Because Init calls this with level 0, the result there is 0. Since the
    /// id+2 term is capped at 14, ids 12 and up share the base 0.7368 and differ only in exponent.
    /// </summary>
    private double GetBaseDPS()
    {
        return Math.Ceiling(base_cost / 10f * Math.Pow((1 - 0.0188f * Math.Min((id + 2), 14)), (id + 2))) * level * skillDamageBonus * GameController.GlobalDamageBonus * GameController.DamageSkillDPS* GameController.DPSDailyBonus * (1+ GameController.IncreaseDPSArtifactEffect / 100) * (1+(TreasuresManager.DPSEffect+ ArtifactsManager.DPSEffect)/100) * FriendsArtifact.ExtraDps * (int)GameController.GetPowerIdol();
    }
    /// <summary>
    /// Above level 1000 this rebuilds evo_multiplier as 4 raised to the number of full 25-level
    /// steps past 1000. Levels 1001 to 1024 give 1, level 1025 gives 4 and level 1060 gives 16. At
    /// level 1000 and below, evo stays 1 and the field is left as it was.
    /// </summary>
    private double GetCurrentDps(bool actualiseEvoMultiplier = true)
    {
        double evo = 1;
        if (level > 1000)
        {
            evo_multiplier = 1;
            double aux = level - 1000;
            aux = Math.Floor(aux / 25f);
            for(int i = 0; i < aux; i++)
            {
                evo_multiplier *= 4f;
            }
            
            evo = evo_multiplier;
        }

        return Math.Ceiling(base_cost / 10f * Math.Pow((1 - 0.0188f * Math.Min((id + 2), 14)), (id + 2))) * level * skillDamageBonus  * GameController.GlobalDamageBonus * evo *  GameController.DamageSkillDPS  * GameController.DPSDailyBonus * (1 + GameController.IncreaseDPSArtifactEffect / 100) * (1 + (TreasuresManager.DPSEffect+ ArtifactsManager.DPSEffect) / 100) * FriendsArtifact.ExtraDps * (int)GameController.GetPowerIdol();
    }
    /// <summary>
    /// Same product as GetCurrentDps for level+1, using the evo_multiplier already stored. Callers
    /// run GetCurrentDps first so that value matches the current level.
    /// </summary>
    private double GetNextDpsUpgradeFunction()
    {
        double evo = 1;
        if (level > 1000)
        {
            evo = evo_multiplier;
        }
        return Math.Ceiling(base_cost / 10f * Math.Pow((1 - 0.0188f * Math.Min((id + 2), 14)), (id + 2))) * (level + 1) * skillDamageBonus * GameController.GlobalDamageBonus * evo * GameController.DamageSkillDPS * GameController.DPSDailyBonus * (1 + GameController.IncreaseDPSArtifactEffect / 100) * (1 + (TreasuresManager.DPSEffect+ ArtifactsManager.DPSEffect) / 100) * FriendsArtifact.ExtraDps * (int)GameController.GetPowerIdol();
    }
    /// <summary>
    /// The parameter shadows the level field, and the DPS is for the given level plus one. The evo
    /// factor is the one last stored by GetCurrentDps; the given level only decides whether it
    /// applies.
    /// </summary>
    private double GetNextDpsUpgradeFunctionAux(int level)
    {
        double evo = 1;
        if (level > 1000)
        {
            evo = evo_multiplier;
        }
        return Math.Ceiling(base_cost / 10d * Math.Pow((1 - 0.0188f * Math.Min((id + 2), 14)), (id + 2))) * (level + 1) * skillDamageBonus * GameController.GlobalDamageBonus * evo * GameController.DamageSkillDPS * GameController.DPSDailyBonus * (1 + GameController.IncreaseDPSArtifactEffect / 100) * (1 + (TreasuresManager.DPSEffect+ ArtifactsManager.DPSEffect) / 100) * FriendsArtifact.ExtraDps * (int)GameController.GetPowerIdol();
    }
    /// <summary>
    /// Cost grows 7% per level. For id 0 with no cost artifact, level 0 is 50 and level 1 is about
    /// 53.5, which Math.Round (round half to even) makes 54.
    /// </summary>
    private double GetCurrentCost()
    {
        return Math.Round(base_cost * Math.Pow(1.07f, level) * (1 + GameController.TripulationCostArtifactEffect / 100));
    }
    /// <summary>
    /// Price of the single step from the given level to the next. Steps that land on a milestone
    /// (from 9, 24, 49, 99, 199, 399, 799 or 999) cost five times as much. For id 0 at level 9 that
    /// is 50 × 1.07⁹ ≈ 91.9, times 5 ≈ 460.
    /// </summary>
    private double GetCurrentCostAux(int level)
    {
        int aux = 1;
        if (level == 9 || level == 24 || level == 49 || level == 99 || level == 199 || level == 399 || level == 799 || level == 999)
        {
            aux = 5;
        }
        return Math.Round(aux * base_cost * Math.Pow(1.07f, level) * (1 + GameController.TripulationCostArtifactEffect / 100));
    }
    #endregion
    /// <summary>
    /// Called by Start and by Reset. Only the first call adds the crew object to the shared list,
    /// so resets do not duplicate it.
    /// </summary>
    private void Init(bool isReset = false)
    {
        if (!isReset)
        {
            crewGameobjects.Add(crewGO);
        }
        level = 0;
        // Starting cost per row id. An id outside 0 to 24 keeps its previous base_cost (0 on first
        // run), which makes every cost and DPS zero. The f-suffixed factors widen from float, so
        // those costs carry float rounding (3.6f is about 3.5999999).
        switch (id)
        {
            case 0:
                base_cost = 50;
                break;
            case 1:
                base_cost = 250;
                break;
            case 2:
                base_cost = 1000;
                break;
            case 3:
                base_cost = 4000;
                break;
            case 4:
                base_cost = 20000;
                break;
            case 5:
                base_cost = 100000;
                break;
            case 6:
                base_cost = 400000;
                break;
            case 7:
                base_cost = 2500000;
                break;
            case 8:
                base_cost = 15000000;
                break;
            case 9:
                base_cost = 100000000;
                break;
            case 10:
                base_cost = 800000000;
                break;
            case 11:
                base_cost = 6500000000;
                break;
            case 12:
                base_cost = 50000000000;
                break;
            case 13:
                base_cost = 450000000000;
                break;
            case 14:
                base_cost = 4000000000000;
                break;
            case 15:
                base_cost = 3.6f * Math.Pow(10, 13);
                break;
            case 16:
                base_cost = 3.2f * Math.Pow(10, 14);
                break;
            case 17:
                base_cost = 2.7f * Math.Pow(10, 15);
                break;
            case 18:
                base_cost = 2.4f * Math.Pow(10, 16);
                break;
            case 19:
                base_cost = 3 * Math.Pow(10, 17);
                break;
            case 20:
                base_cost = 9 * Math.Pow(10, 18);
                break;
            case 21:
                base_cost = 3.5 * Math.Pow(10, 20);
                break;
            case 22:
                base_cost = 1.4f * Math.Pow(10, 22);
                break;
            case 23:
                base_cost = 4.2f * Math.Pow(10, 24);
                break;
            case 24:
                base_cost = 2.1f * Math.Pow(10, 27);
                break;
        }
        current_cost = GetCurrentCost();
        next_dps_upgrade = GetBaseDPS();
        // The cost label shows base_cost directly. Pricing for the buy button comes later from
        // SetBuyCount.
        current_cost_text.text = Utils.ParseNumber(base_cost);
        next_dps_upgrade_text.text = Utils.ParseNumber(next_dps_upgrade) + " DPS";
        current_dps_text.text = current_dps + " DPS";
    }
    /// <summary>
    /// Builds eight fresh skill objects, then fills each from this id's row. In every row, slot 7
    /// gets a large parsed value as its first argument and the only true flag. ActivateSkill reads
    /// the seven numeric values back through seven getters.
    /// </summary>
    private void SetUpSkills()
    {
        for (int i = 0; i < 8; i++)
        {
            skills[i] = new CrewSkills();
        }
        switch (id)
        {
            case 0:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 1:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1f, 1, 0, 0, 0.2f, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[5].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 2:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0, 0.15f, false);
                skills[6].Init(1, 1, 1, 0f, 0, 0, 0.25f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 3:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1.25f, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0, 0.2f, false);
                skills[6].Init(1, 1, 1, 0f, 0.2f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 4:
                skills[0].Init(1f, 1.2f, 1, 0, 0, 0, 0, false);
                skills[1].Init(1, 1.2f, 1, 0, 0, 0, 0, false);
                skills[2].Init(1, 1.2f, 1, 0, 0.1f, 0, 0, false);
                skills[3].Init(1, 1.2f, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[5].Init(1, 1, 1.05f, 0, 0, 0, 0, false);
                skills[6].Init(1, 1, 1, 0f, 0, 0, 0.25f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 5:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0f, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 6:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1.25f, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.2f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 7:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0, 0.2f, 0, false);
                skills[6].Init(1, 1, 1, 0, 0.15f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 8:
                skills[0].Init(1, 1, 1, 0, 0, 1f, 0, false);
                skills[1].Init(2.25f, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2.25f, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1f, 1, 0, 0, 0, 0.2f, false);
                skills[4].Init(1, 1, 1, 0, 0, 1f, 0, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0f, 0, 0.3f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 9:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.15f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0f, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 10:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0.1f, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0.2f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 11:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0.5f, 0, false);
                skills[5].Init(1, 1, 1, 0, 0, 0.5f, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0f, 0.2f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 12:
                skills[0].Init(1f, 1.25f, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1.05f, 0, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0f, 0.2f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 13:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2,1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0, 0.1f, false);
                skills[6].Init(1, 1, 1, 0f, 0, 0, 0.2f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 14:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1.0f, 1, 0, 0.25f, 0, 0, false);
                skills[4].Init(1, 1f, 1, 0, 0.25f, 0, 0, false);
                skills[5].Init(1, 1f, 1, 0, 0.25f, 0, 0, false);
                skills[6].Init(1, 1f, 1, 0f, 0.5f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 15:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0f, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0, 0.1f, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 16:
                skills[0].Init(2.25f, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2.25f, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2.25f, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1, 1.05f, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1.05f, 0, 0, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 17:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2.5f, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0f, 0.2f, 0, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 18:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(1, 1.2f, 1, 0, 0, 0, 0, false);
                skills[2].Init(1, 1.2f, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1, 1, 0, 0, 0.1f, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0.1f, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 19:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1.1f, 1, 0, 0.1f, 0, 0, false);
                skills[4].Init(1, 1, 1.05f, 0, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[6].Init(1, 1, 1, 0, 0f, 0, 0.1f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 20:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0.1f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0f, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 21:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(2,1, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1, 1, 0, 0, 0.1f, 0, false);
                skills[4].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0, 0.1f, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);

                break;
            case 22:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(1, 1.1f, 1, 0, 0, 0, 0, false);
                skills[2].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[3].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1.05f, 0, 0f, 0, 0, false);
                skills[5].Init(1, 1, 1, 0, 0.25f, 0, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.3f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 23:
                skills[0].Init(1, 1.25f, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(1, 1.25f, 1, 0, 0, 0, 0, false);
                skills[3].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0.1f, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0, 0.1f, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
            case 24:
                skills[0].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[1].Init(2, 1, 1, 0, 0, 0, 0, false);
                skills[2].Init(1, 1.25f, 1, 0, 0, 0, 0, false);
                skills[3].Init(1, 1, 1, 0.04f, 0, 0, 0, false);
                skills[4].Init(1, 1, 1, 0, 0, 0, 0.01f, false);
                skills[5].Init(1, 1, 1, 0, 0f, 0.2f, 0, false);
                skills[6].Init(1, 1, 1, 0, 0, 0.2f, 0, false);
                skills[7].Init(float.Parse("18.46e19", NumberStyles.Float, CultureInfo.InvariantCulture), 1, 1, 0, 0, 0, 0, true);
                break;
        }
    }

    /// <summary>
    /// The added flag makes this idempotent: a skill's bonuses go into the shared GameController
    /// statics at most once until Reset clears the flag. DPS, global DPS and tap factors multiply,
    /// while conversion, gold and critical values add.
    /// </summary>
    private void ActivateSkill(int i)
    {
        // Calcular las mejoras
        skills[i].SetActive(true);
        if (skills[i].GetActive() && !skills[i].GetAdded())
        {
            skillDamageBonus *= skills[i].GetDps();
            GameController.GlobalDamageBonus *= skills[i].GetGlobalDps();
            GameController.GlobalTapDamageBonus *= skills[i].GetGlobalTap();
            GameController.DpsToTapConversion += skills[i].GetDpsConverted();
            GameController.GlobalGoldBonus += skills[i].GetGold();
            GameController.CriticalChance += skills[i].GetCriticalChance();
            GameController.CriticalDamage += skills[i].GetCriticalDamage();
            skills[i].SetAdded(true);
        }
    }
    /// <summary>
    /// Counts the milestones crossed by moving from level to level+buyCount. For example, level 8
    /// with buyCount 20 reaches 28, crossing 10 and 25, so two skills unlock.
    /// </summary>
    public void Buy(bool cost_money = true)
    {
        int auxLevel = level + buyCount;
        int auxSkillBough = 0;
        if (level < 10 && auxLevel >= 10)
        {
            auxSkillBough++;
        }
        if (level < 25 && auxLevel >= 25)
        {
            auxSkillBough++;
        }
        if (level < 50 && auxLevel >= 50)
        {
            auxSkillBough++;
        }
        if (level < 100 && auxLevel >= 100)
        {
            auxSkillBough++;
        }
        if (level < 200 && auxLevel >= 200)
        {
            auxSkillBough++;
        }
        if (level < 400 && auxLevel >= 400)
        {
            auxSkillBough++;
        }
        if (level < 800 && auxLevel >= 800)
        {
            auxSkillBough++;
        }
        if (level < 1000 && auxLevel >= 1000)
        {
            auxSkillBough++;
        }

        // Reveals and activates each newly earned slot in order. Each step hides the slot's
        // placeholder text and moves the next slot on-screen. Eight milestones exist, so the index
        // stays within the eight slots.
        for (int i = skillsBought; i < skillsBought + auxSkillBough; i++)
        {
            skillImages[i].sprite = assetLoader.GetSkillSprite(skills[i].GetSkillType());
            skillImages[i].color = Color.white;
            skillTexts[i].transform.localPosition = outScreenPosition;
            if (i < skillImages.Length - 1)
            {
                skillImages[i + 1].transform.localPosition = skillImagesTransforms[i + 1];
                skillTexts[i + 1].transform.localPosition = skillTextsTransform;
            }
            ActivateSkill(i);
        }
        skillsBought += auxSkillBough;

        // unlock new Crew?
        if (id == (crewManager.GetLastVisibleCrew() - 1))
        {
            crewManager.EnableNewCrewButton(false);
        }


        // Moves the shared level-up effect onto this crew member, one unit lower on z.
        levelUpEffect.gameObject.transform.position = new Vector3(crewGO.transform.position.x, crewGO.transform.position.y, crewGO.transform.position.z - 1f);
        // The level is still the old value here, so level+1 is the first level of this batch. The
        // green effect plays when a milestone was crossed or that level is a 25-step above 1000.
        // Otherwise the normal effect plays only if no level-up animation is running.
        if (auxSkillBough > 0 || (level + 1 > 1000 && (level + 1) % 25 == 0))
        {
            levelUpEffect.skeleton.SetToSetupPose();
            levelUpEffect.state.SetAnimation(0, "Idle_green", false);
        }
        else if (levelUpEffect.state.GetCurrent(0) == null)
        {
            levelUpEffect.skeleton.SetToSetupPose();
            levelUpEffect.state.SetAnimation(0, "Idle", false);
            AudioManager.instance.PlaySFX(AudioManager.SFX.LevelUp);
        }

        // The crew member's scene object appears on its first purchase, when the level is still 0.
        if (level == 0)
        {
            crewGO.SetActive(true);
        }
        // Charges the batch price computed earlier. The level only changes after that, so the
        // button labels from PrepareButtonForSkill use the new level.
        GameController.SubtractMoney(accumulatedCost);
        level += buyCount;
        PrepareButtonForSkill();
        level_text.text = level.ToString();
        crewManager.ShowEstimatedValues();
        GameController.UpdateCrewValues();
        for (int i = 0; i < buyCount; i++)
        {
            if (OnLevelUpgraded != null)
            {
                OnLevelUpgraded();
            }
        }
    }
    /// <summary>
    /// Recomputes cost, current DPS and next DPS in that order, because GetCurrentDps refreshes
    /// evo_multiplier before the next-level DPS reads it. It then reports the row's DPS to
    /// GameController.
    /// </summary>
    private void UpdateStats()
    {
        current_cost = GetCurrentCost();
        current_dps = GetCurrentDps();
        next_dps_upgrade = GetNextDpsUpgradeFunction();
        GameController.UpdateDPSid(id, current_dps);
    }
    private void UpdateTexts()
    {
        // Relabels by re-pricing the current batch size, which also refreshes accumulatedCost and
        // the button state.
        SetBuyCount(buyCount);
    }
    private void UpdateSkillText()
    {

        next_dps_upgrade_text.text = LM.GetText(GlobalConstants.T_UI, 11);
        // Shows five times the single-level cost, matching the surcharge GetCurrentCostAux applies
        // on the step into a milestone.
        current_cost_text.text = Utils.ParseNumber(current_cost * 5f);
    }

    private void UpdateDamageUpgradeText()
    {
        next_dps_upgrade_text.text = LM.GetText(GlobalConstants.T_UI, 15);

    }
    /// <summary>
    /// Public recompute after outside multipliers change. A row at level 0 reports 0 DPS and skips
    /// GetCurrentDps, leaving evo_multiplier untouched.
    /// </summary>
    public void RefreshStats()
    {
        current_cost = GetCurrentCost();
        current_dps = level != 0 ? GetCurrentDps(false) : 0;
        next_dps_upgrade = GetNextDpsUpgradeFunction();
        GameController.UpdateDPSid(id, current_dps);
        UpdateTexts();
    }
    #region GETSANDSETS

    public int GetLevel()
    {
        return level;
    }
    /// <summary>
    /// Returns the array itself, so callers see and can change this row's live skill objects.
    /// </summary>
    public CrewSkills[] GetCrewSkills()
    {
        return skills;
    }
    public int GetSkillsBought()
    {
        return skillsBought;
    }
    public double GetCurrentCostValue()
    {
        return current_cost;
    }
    public int GetBuyCount()
    {
        return buyCount;
    }

    /// <summary>
    /// Sums the single-step prices from the current level for buyCount steps. For example, level 5
    /// with buyCount 10 adds levels 5 through 14, including the fivefold step at 9. The next-DPS
    /// label then shows the DPS at level 15. With buyCount 0 the price is 0 and the DPS shown is
    /// for the current level.
    /// </summary>
    public void SetBuyCount(int _value)
    {
        buyCount = _value;
        auxLevel = level;
        if (auxLevel < 0)
        {
            auxLevel = 0;
        }
        auxNextDpsUpgrade = next_dps_upgrade;
        accumulatedCost = 0;
        for (int i = 0; i < buyCount; i++)
        {
            accumulatedCost += GetCurrentCostAux(auxLevel);
            auxLevel++;
        }
        // auxLevel has been advanced once per level, so auxLevel − 1 is the last level bought and
        // this yields the DPS just after the whole batch.
        auxNextDpsUpgrade = GetNextDpsUpgradeFunctionAux(auxLevel - 1);
        current_cost_text.text = Utils.ParseNumber(accumulatedCost);
        if (buyCount == 1)
        {
            next_dps_upgrade_text.text = string.Empty + Utils.ParseNumber(auxNextDpsUpgrade) + " DPS";
        }
        else
        {
            next_dps_upgrade_text.text = "x " + buyCount;
        }
        level_text.text = string.Empty + level;
        current_dps_text.text = Utils.ParseNumber(current_dps) + " DPS";
        // Runs after the labels are set, so on milestone levels it overwrites the cost and
        // next-DPS texts with the skill versions.
        PrepareButtonForSkill();
        if (GameController.money >= accumulatedCost)
        {
            buy_button.interactable = true;
        }
        else
        {
            buy_button.interactable = false;
        }
    }
    /// <summary>
    /// Restores the "x N" label for batch sizes other than 1 and leaves the single-level label
    /// unchanged.
    /// </summary>
    public void SetBuyGroupText()
    {
        if (buyCount != 1)
        {
            next_dps_upgrade_text.text = "x " + buyCount;

        }
    }
    #endregion
    /// <summary>
    /// Levels one step below a milestone get the skill-styled button. Above 1000, the level just
    /// before each 25-level step gets the damage-upgrade styling; for example, level 1024 shows it
    /// because 1025 raises evo_multiplier. Every other level gets the normal button and colours.
    /// </summary>
    private void PrepareButtonForSkill()
    {
        if (level == 9 || level == 24 || level == 49 || level == 99 || level == 199 || level == 399 || level == 799 || level == 999)
        {
            UpdateSkillText();
            buyButtonImage.sprite = s_skillButton;
            next_dps_upgrade_text.color = new Color32(255, 230, 221, 255);
            current_cost_text.color = new Color32(23, 45, 57, 255);
        }
        else if (level + 1 > 1000 && (level + 1) % 25 == 0)
        {
            UpdateDamageUpgradeText();
            buyButtonImage.sprite = s_skillButton;
            next_dps_upgrade_text.color = new Color32(255, 230, 221, 255);
            current_cost_text.color = new Color32(23, 45, 57, 255);
        }
        else
        {
            buyButtonImage.sprite = s_originalButton;
            next_dps_upgrade_text.color = new Color32(122, 0, 0, 255);
            current_cost_text.color = new Color32(50, 50, 50, 255);
        }
    }

    public void LoadData()
    {

    }
    /// <summary>
    /// Runs when all data has loaded. A key in PlayerPrefs takes precedence over one in
    /// ObscuredPrefs. With no saved key, accumulatedCost is set to the level-0 cost so money checks
    /// work before any SetBuyCount.
    /// </summary>
    public void FakeLoad()
    {
        if (PlayerPrefs.HasKey(GlobalConstants.CREW + id) || ObscuredPrefs.HasKey(GlobalConstants.CREW + id))
        {
            if (PlayerPrefs.HasKey(GlobalConstants.CREW + id))
                level = PlayerPrefs.GetInt(GlobalConstants.CREW + id);
            else
                level = ObscuredPrefs.GetInt(GlobalConstants.CREW + id);
            // A row with saved levels shows itself and the next row, if there is one, so the next
            // crew member can be bought.
            if (level != 0)
            {
                crewManager.MakeCrewMemberVisible(id);
                if (id + 1 < CrewManager.MAX_CREW_MEMBERS)
                {
                    crewManager.MakeCrewMemberVisible(id + 1);
                }
                crewGO.SetActive(true);
            }
            // skillsBought is zeroed first because LoadTripulationData recounts it by
            // incrementing. Any skills already applied are skipped by ActivateSkill's added flag.
            skillsBought = 0;
            LoadTripulationData();
            captain.UpdateStats();
            captain.UpdateTexts();
            SetBuyCount(1);
        }
        else
        {
            accumulatedCost = GetCurrentCost();
        }
        if (OnLoadedEvent != null)
        {
            OnLoadedEvent();
        }


    }

    /// <summary>
    /// Counts the milestones at or below the saved level, such as 3 for level 60. It then reveals
    /// and activates slots 0 up to that count with the same steps Buy uses.
    /// </summary>
    private void LoadTripulationData()
    {
        if (level >= 10f)
        {
            skillsBought++;
        }
        if (level >= 25f)
        {
            skillsBought++;
        }
        if (level >= 50f)
        {
            skillsBought++;
        }
        if (level >= 100f)
        {
            skillsBought++;
        }
        if (level >= 200f)
        {
            skillsBought++;
        }
        if (level >= 400f)
        {
            skillsBought++;
        }
        if (level >= 800f)
        {
            skillsBought++;
        }
        if (level >= 1000f)
        {
            skillsBought++;
        }
        for (int i = 0; i < skillsBought; i++)
        {
            skillImages[i].sprite = assetLoader.GetSkillSprite(skills[i].GetSkillType());
            skillImages[i].color = Color.white;
            skillTexts[i].transform.localPosition = outScreenPosition;
            if (i < skillImages.Length - 1)
            {
                skillImages[i + 1].transform.localPosition = skillImagesTransforms[i + 1];
                skillTexts[i + 1].transform.localPosition = skillTextsTransform;
            }
            ActivateSkill(i);
        }
        if (id == (crewManager.GetLastVisibleCrew() - 1))
        {
            crewManager.EnableNewCrewButton(false);
        }
        level_text.text = string.Empty + level;
    }

    /// <summary>
    /// Writes only to PlayerPrefs, which FakeLoad reads before ObscuredPrefs, so the last save
    /// wins.
    /// </summary>
    public void SaveData()
    {
        PlayerPrefs.SetInt(GlobalConstants.CREW + id, level);
    }

    /// <summary>
    /// Returns the row to its unbought state. Init(true) resets level and base cost without
    /// re-adding to the shared list, and stats and texts are recomputed from that. All icons are
    /// darkened and hidden except slot 0, and every skill's added and active flags are cleared so
    /// milestones can apply again.
    /// </summary>
    public void Reset()
    {
        Init(true);
        UpdateStats();
        UpdateTexts();
        skillsBought = 0;
        evo_multiplier = 1;
        level = 0;
        skillDamageBonus = 1f;
        for (int i = 0; i < skillImages.Length; i++)
        {
            skillImages[i].color = new Color32(24, 13, 1, 255);
            skillTexts[i].transform.localPosition = outScreenPosition;
            skillImages[i].transform.localPosition = outScreenPosition;
        }
        skillImages[0].transform.localPosition = skillImagesTransforms[0];
        skillTexts[0].transform.localPosition = skillTextsTransform;

        for (int i = 0; i < 8; i++)
        {
            skills[i].SetAdded(false);
            skills[i].SetActive(false);
        }
        if (id != 0)
        {
            this.gameObject.SetActive(false);
        }
        crewGO.SetActive(false);
        buyCount = 1;
        // Re-prices one level at level 0. CheckIfCostReached(0) then disables the button unless
        // that price is 0.
        SetBuyCount(1);
        CheckIfCostReached(0);
    }

    /// <summary>
    /// Unsubscribes from both static events. Clearing the shared list empties it for every row, not
    /// just this one.
    /// </summary>
    private void OnDestroy()
    {
        DataManager.OnAllDataLoaded -= FakeLoad;
        GameController.OnCheckMoneyAvailableEvent -= CheckIfCostReached;

        crewGameobjects.Clear();
    }

}
