/*
 * Tracks the captain's level, tap damage (DPT) and upgrade cost, and drives the captain's shop
 * row. Awake caches the row's texts and button by child index. Start registers with DataManager,
 * subscribes to money and bonus events and runs Init for level-1 values. A buy raises the level
 * while money covers each step, and UpdateStats recomputes cost and damage and pushes the damage
 * to GameController. SetBuyCount turns the level and group size into a summed price that gates the
 * buy button. Only the level is saved; the other values are derived from it.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using GameAnalyticsSDK;

public class Captain : MonoBehaviour, IData, IReseteable 
{
    #region Delegates
    /// <summary>
    /// Raised after each buy click so the tutorial can advance its captain-purchase step; null when
    /// nothing listens.
    /// </summary>
    public delegate void TutorialBuyCaptain3(TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialBuyCaptain3 tutorialBuyCaptain3;

    #endregion

    double base_dpt;
    double base_cost;
    double current_dpt;
    double next_dpt_upgrade;
    double current_cost;
    int level;

    // Captain UI
    Text current_dpt_text;
    Text next_dpt_upgrade_text;
    Text current_cost_text;
    Text level_text;
    Button buy_button;

    GameObject gamecontroller;
    GameController gc;

    public CrewManager crewManager;

    // For buyGroup functionality
    public int buyCount = 1;
    /// <summary>
    /// Scratch values for SetBuyCount: the level reached after buyCount purchases, the damage
    /// preview at that level, and the summed price.
    /// </summary>
    int auxLevel;
    double auxNextDpsUpgrade;
    double accumulatedCost;

    public GameObject captainGO;
    SkeletonAnimation levelUpEffect;

    /// <summary>
    /// The child indices fix the expected layout: child 2's first child is the level text, child 3
    /// is the button with the cost and next-upgrade texts as children 0 and 1, and child 5 is the
    /// damage text. Reordering children breaks these lookups.
    /// </summary>
    void Awake()
    {
        // Instantiate the UI references
        level_text = transform.GetChild(2).GetChild(0).GetComponent<Text>();
        next_dpt_upgrade_text = transform.GetChild(3).GetChild(1).GetComponent<Text>();
        current_cost_text = transform.GetChild(3).GetChild(0).GetComponent<Text>();
        current_dpt_text = transform.GetChild(5).GetComponent<Text>();
        buy_button = transform.GetChild(3).GetComponent<Button>();
    }

    // Use this for initialization
    void Start ()
    {
        //Data
        DataManager.ReseteableObjects.Add(this);

        gc = GlobalReferences.gameController;
        levelUpEffect = GlobalReferences.lvlUpFX;

		// Callback from the button
		buy_button.onClick.AddListener(OnBuyClicked);

        // Event to check if the user has enough money to buy the uppgrade and
        // unlock the button
        GameController.OnCheckMoneyAvailableEvent += CheckIfCostReached;

        buy_button.interactable = false;

        // Runs after Awake has cached the texts, since Init writes to all of them.
        Init();

        ArtifactItem.OnDPTArtifactUpdated += UpdateData;
        TreasureItem.OnDPTArtifactUpdated += UpdateData;
        SkinItem.OnDPTArtifactUpdated += UpdateData;

        DataManager.DataObjects.Add(this);
    }

	#region Event Handler Methods
	private void OnBuyClicked()
	{
		Buy();
		if (tutorialBuyCaptain3 != null)
		{
			tutorialBuyCaptain3(TutorialManager.TUTORIAL_TYPES.TUT_BUY_CAPTAIN3);
		}
	}
	#endregion
    
    // The event checks wether the money is enough or not
    public void CheckIfCostReached(double money)
    {
        // Compares against the whole group's price, so with buyCount 10 the button stays off until
        // all ten levels are affordable.
        if (money >= accumulatedCost)
            buy_button.interactable = true;
        else
            buy_button.interactable = false;
    }
    
    // Initializes the values
    private void Init()
    {
        level = 1;
        current_cost = 5;
        accumulatedCost = 0;
        base_dpt = 1.0;
        current_dpt = System.Math.Floor((float)base_dpt * GameController.GlobalTapDamageBonus);
        current_dpt = GetCurrentDPT();
        // At level 1 this is Round(1 * 1.01) = 1; later updates use GetNextDPT instead.
        next_dpt_upgrade = System.Math.Round( level * System.Math.Pow( 1.01f, level ) );

        current_cost_text.text = Utils.ParseNumber(current_cost);
        next_dpt_upgrade_text.text = Utils.ParseNumber(next_dpt_upgrade) + " DPT";
        current_dpt_text.text = base_dpt.ToString() + " DPT";
        level_text.text = level.ToString();

        // Sends an informational analytics event with the formula's inputs when the level-1 damage
        // rounds below 1.
        if (current_dpt < 1)
        {
            GameAnalytics.NewErrorEvent(GAErrorSeverity.Info, "[DPT ERROR] Level: " + level + ", 1.01f^level: " + System.Math.Pow(1.01f, level) + ", gc.GetGlobalTapBonus(): " + GameController.GlobalTapDamageBonus + ", GameController.dps: " + GameController.dps + ", gc.GetConversion: " + GameController.DpsToTapConversion);
        }
        
    }
    
    public void Buy ()
    {
        for (int i = 0; i < buyCount; i++)
        {
            // UpdateStats refreshes current_cost after each level, so each pass checks the next
            // level's price; passes the money can't cover are skipped.
            if (GameController.money >= current_cost)
            {
                levelUpEffect.gameObject.transform.position = new Vector3(captainGO.transform.position.x, captainGO.transform.position.y, captainGO.transform.position.z - 1f);
                // The effect restarts only when its track is empty, so a multi-level buy plays one
                // effect and one sound.
                if (levelUpEffect.state.GetCurrent(0) == null)
                {
                    levelUpEffect.skeleton.SetToSetupPose();
                    levelUpEffect.state.SetAnimation(0, "Idle", false);
                    AudioManager.instance.PlaySFX(AudioManager.SFX.LevelUp);
                }
                level++;
                GameController.SubtractMoney(current_cost);

                UpdateStats();
            }
        }

        // UI
        UpdateTexts();

        // Refresh Crew stats (the ones that depend directly on the captain)
        crewManager.ShowEstimatedValuesCaptain();
    }

    public void UpdateData()
    {
        UpdateStats();
        UpdateTexts();
    }
    #region GetFunctions
    double GetCurrentDPT ()
    {
        // level * 1.02^level scaled by the global tap bonus, plus converted DPS, times the damage
        // skill factor, rounded, then scaled by the artifact and treasure percentages and rounded
        // again. With level 1, bonus 1, no DPS, factor 1 and no effects: 1.02 rounds to 1.
        double total = (System.Math.Round(((level * System.Math.Pow(1.02f, level) * GameController.GlobalTapDamageBonus) + (GameController.dps * GameController.DpsToTapConversion)) * GameController.DamageSkillDPT) * (1 + (((DamageSystem.TapDamageArtifactEffect) + TreasuresManager.TapDamageEffect)/ 100)));
        return System.Math.Round(total);
    }
    
    double GetNextDPT ()
    {
        // The same formula at level + 1: the damage after one more purchase.
        double total = ((System.Math.Round((((level + 1) * System.Math.Pow(1.02f, level + 1) * GameController.GlobalTapDamageBonus) + (GameController.dps * GameController.DpsToTapConversion)) * GameController.DamageSkillDPT)) * (1 + (((DamageSystem.TapDamageArtifactEffect) + TreasuresManager.TapDamageEffect) / 100)));
        return System.Math.Round(total);
    }
    
    // Same as the GetNextDPT but with a variable level so you can do a for loop
    // instead of getting the variable directly
    // (Used for buyGroup)
    double GetNextDPTUpgradeFunctionAux (int level)
    {
        // The parameter hides the level field; SetBuyCount passes the level reached after the
        // whole group.
        double total = (System.Math.Round(((level * System.Math.Pow(1.02f, level) * GameController.GlobalTapDamageBonus) + (GameController.dps * GameController.DpsToTapConversion)) * GameController.DamageSkillDPT) * (1 + (((DamageSystem.TapDamageArtifactEffect) + TreasuresManager.TapDamageEffect) / 100)));
        return System.Math.Round(total);
    }
    
    double GetCurrentCost ()
    {
        if (level == 1)
            return 5;

        // Price grows 5% per level with a multiplier capped at 20 from level 15. Level 2: Round(7
        // * 1.1025) = 8; level 15: Round(20 * 2.079) = 42.
        return System.Math.Round((System.Math.Min(20, 5 + level)) * System.Math.Pow(1.05f, level));
    }
    
    // Same as the Get CurrentCost but with a variable level so you can do a for loop
    // instead of getting the variable directly
    // (Used for buyGroup)
    double GetCurrentCostAux (int level)
    {
        if (level == 1)
            return 5;

        // Must match GetCurrentCost: the button's summed price comes from this and Buy charges by
        // the other.
        return System.Math.Round((System.Math.Min(20, 5 + level)) * System.Math.Pow(1.05f, level));
    }

    public int GetCaptainLevel()
    {
        return level;
    }
    #endregion
    
    // Update the values
    public void UpdateStats ()
    {
        current_cost = GetCurrentCost();
        current_dpt = GetCurrentDPT();
        next_dpt_upgrade = GetNextDPT();

        // Called after each level bought and whenever a bonus event fires.
        gc.UpdateDPT(current_dpt);
    }
    
    // Update the UI texts
    public void UpdateTexts()
    {
        SetBuyCount(buyCount);
    }

    // For buyGroup
    public void SetBuyCount (int _value)
    {
        buyCount = _value;

        // Starts at the current level, so the first price summed is that level's own cost.
        auxLevel = level;
        auxNextDpsUpgrade = next_dpt_upgrade;
        accumulatedCost = 0;

        // Manages the accumulated cost of the many buys and the dps increments
        if (level == 1)
        {
            // For level 2 and buyCount 3 this sums levels 2, 3 and 4: 8 + 9 + 11 = 28, leaving
            // auxLevel at 5.
            for (int i = 0; i < buyCount; i++)
            {
                accumulatedCost += GetCurrentCostAux(auxLevel);
                auxLevel++;
            }
        }
        else
        {
            for (int i = 0; i < buyCount; i++)
            {
                accumulatedCost += GetCurrentCostAux(auxLevel);
                auxLevel++;
            }
        }
        
        // The preview is the damage at the level after the group, 5 in that example.
        auxNextDpsUpgrade = GetNextDPTUpgradeFunctionAux(auxLevel);

        current_cost_text.text = Utils.ParseNumber(accumulatedCost);
        if (level == 1)
            current_dpt_text.text = "1 DPT";
        else
            current_dpt_text.text = Utils.ParseNumber(current_dpt) + " DPT";

        level_text.text = level.ToString();

        // One purchase previews the next damage; a group shows only its size, such as "x 10".
        if (buyCount == 1)
		{
            if (level == 1)
                next_dpt_upgrade_text.text = "+1 DPT";
            else
                next_dpt_upgrade_text.text = "" + Utils.ParseNumber(auxNextDpsUpgrade) + " DPT";
        }
		else
		{
            next_dpt_upgrade_text.text = "x " + buyCount;
		}

        // Check if we can buy it or not
        if (GameController.money >= accumulatedCost)
            buy_button.interactable = true;
        else
            buy_button.interactable = false;
    }
    
    // For buyGroup
    public void SetBuyGroupText ()
    {
        if (buyCount != 1)
            next_dpt_upgrade_text.text = "x " + buyCount;
    }

    // For buyGroup
    public int GetBuyCount ()
    {
        return buyCount;
    }

    #region SaveLoad

    public void LoadData()
    {
        if (PlayerPrefs.HasKey(Global.GlobalConstants.CAPTAIN_LEVEL) || ObscuredPrefs.HasKey(Global.GlobalConstants.CAPTAIN_LEVEL))
        {
            // A PlayerPrefs value wins over an ObscuredPrefs one; SaveData writes only
            // PlayerPrefs.
            if (PlayerPrefs.HasKey(Global.GlobalConstants.CAPTAIN_LEVEL))
                level = PlayerPrefs.GetInt(Global.GlobalConstants.CAPTAIN_LEVEL);
            else
                level = ObscuredPrefs.GetInt(Global.GlobalConstants.CAPTAIN_LEVEL);

            // Rebuilds cost, damage and texts from the loaded level; with no saved key the current
            // level stays.
            UpdateData();
            accumulatedCost = 0;
        }

        // Initialize buygroup
        SetBuyCount(1);
    }

    public void SaveData()
    {
        PlayerPrefs.SetInt(Global.GlobalConstants.CAPTAIN_LEVEL, level);
    }
    #endregion

    /// <summary>
    /// Init only sets level-1 values and texts; UpdateStats also sends the damage to
    /// GameController, and SetBuyCount rebuilds the group price.
    /// </summary>
    public void Reset()
    {
        Init();
        UpdateStats();
        buyCount = 1;
        SetBuyCount(1);
    }
    
    // Unsubscribe from the events
    void OnDestroy ()
    {
        // Static events keep references to these handlers, so without removal a destroyed captain
        // would still be called.
        GameController.OnCheckMoneyAvailableEvent -= CheckIfCostReached;
        ArtifactItem.OnDPTArtifactUpdated -= UpdateData;
        TreasureItem.OnDPTArtifactUpdated -= UpdateData;
        SkinItem.OnDPTArtifactUpdated -= UpdateData;

    }
}
