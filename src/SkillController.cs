/*
 * Runs one buyable, upgradable, timed skill of five kinds, chosen by skillType. It sells levels
 * for in-game money, adds a temporary bonus to GameController or DamageSystem when activated, then
 * counts a cooldown down once a second. Start registers the instance with DataManager and event
 * sources, then calls Init, which finds the UI references and base numbers for the kind. Buy
 * raises level, effect and cost. ActivateSkill starts the effect, and StopInvoke removes it and
 * starts DecreaseCooldown. timePassed is the shared cooldown progress that SaveData writes and
 * LoadData extends with offline time, and a PlayFab virtual-currency purchase can end a cooldown
 * early.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Global;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;
using DG.Tweening;
using System;

/// <summary>
/// Implements IData through LoadData and SaveData and IReseteable through Reset; Start adds the
/// instance to both DataManager lists.
/// </summary>
public class SkillController : MonoBehaviour, IData, IReseteable
{
    [Header("Type")]
    public SKILLTYPE skillType;
    [Header("SkeletonData")]
    public Spine.Unity.SkeletonAnimation slashAnimation;
    public Spine.Unity.SkeletonAnimation cptSkel;

    [Header("Others")]
    public GameObject skillButton;
    /// <summary>
    /// Offer to end the cooldown for virtual currency; StopInvoke shows it only with a connection
    /// and a logged-in PlayFab client, and finishing or resetting the cooldown hides it.
    /// </summary>
    public Button buyCooldownButton;

    private Text costText;
    private Text upgradeText;
    private Text levelText;
    private Text statusText;
    private Text cooldownText;
    /// <summary>
    /// fillAmount 1 means ready, 0 at activation, then timePassed / cooldown while the cooldown
    /// runs.
    /// </summary>
    private Image fillImage;
    private Image bgImage;
    private Button activationButton;
    private Button buySkillButton;

    /// <summary>
    /// Index into StoreController.skillItems, set in Start; it follows the initial_skill suffixes
    /// rather than the enum order, so DPS_INCREASE is 1 and CRITICAL_CHANCE_INCREASE is 2.
    /// </summary>
    private int id;
    /// <summary>
    /// Price of the next level; a double because base prices reach 109000000000000 and each
    /// purchase multiplies them by 160 to 200.
    /// </summary>
    private double cost;
    private int level;
    /// <summary>
    /// Set to 20 by Init; Buy and CheckIfCostReached refuse purchases at this level.
    /// </summary>
    private int maxLevel;
    /// <summary>
    /// AUTOTAP taps per second; ActivateSkill turns it into a tap interval of 1 / tps seconds.
    /// </summary>
    private int tps;
    /// <summary>
    /// Virtual-currency price read from the catalog and shown on buyCooldownButton.
    /// </summary>
    private int buyCooldownPrice;

    private bool isBought;
    /// <summary>
    /// isOnCooldown becomes true at activation, so it covers the effect and the cooldown, and
    /// DecreaseCooldown clears it when the countdown ends; isActive covers only the effect.
    /// </summary>
    private bool isOnCooldown;
    private bool isActive;

    /// <summary>
    /// Effect length in seconds; initialDuration keeps Init's base so the Duration setters add a
    /// bonus to it instead of stacking.
    /// </summary>
    private float duration;
    private float initialDuration;
    /// <summary>
    /// Seconds of cooldown elapsed; a nonzero saved value is how LoadData knows a cooldown was
    /// running.
    /// </summary>
    private float timePassed;

    /// <summary>
    /// Cooldown in seconds after percentage changes; initialCooldown keeps Init's base so
    /// UpdateCooldown never compounds them.
    /// </summary>
    [System.NonSerialized] public float cooldown;
    [System.NonSerialized] public float initialCooldown;
    /// <summary>
    /// Both percentages are summed by UpdateCooldown; each setter replaces only its own share.
    /// </summary>
    private float targetCooldownDecreasePercentage;
    private float allCooldownDecreasePercentage;

    /// <summary>
    /// Percent values: ActivateSkill divides tapDamage and dpsMultiplier by 100, while
    /// criticalDamage and criticalChance are added to GameController unchanged.
    /// </summary>
    private float tapDamage;
    private float dpsMultiplier;

    private float criticalDamage;
    private float criticalChance;
    /// <summary>
    /// Copies of the effect taken at activation, so StopInvoke removes exactly what was added even
    /// if Buy raised the effect meanwhile.
    /// </summary>
    private float originalCriticalChance;
    private float originalCriticalDamage;
    private float originalMultiplier;
    private float originalTapDamage;

    /// <summary>
    /// Cached one-second wait reused by StopInvoke.
    /// </summary>
    private WaitForSeconds normalWait = new WaitForSeconds(1f);

    private string skillName = string.Empty;

    private DamageSystem damageSystem;

    /// <summary>
    /// Countdowns shown in cooldownText: durationAux for the effect, cooldownAux for the cooldown.
    /// </summary>
    private float durationAux;
    private float cooldownAux;

    public enum SKILLTYPE { AUTOTAP, CRITICAL_CHANCE_INCREASE, CRITICAL_DAMAGE_INCREASE, DPS_INCREASE, TAP_DAMAGE_INCREASE };

    /// <summary>
    /// First-level value and per-level increment of each kind; suffix 0 is AUTOTAP, 1 DPS_INCREASE,
    /// 2 CRITICAL_CHANCE_INCREASE, 3 CRITICAL_DAMAGE_INCREASE and 4 TAP_DAMAGE_INCREASE, matching
    /// id.
    /// </summary>
    private int initial_skill_0 = 5;
    private int upgrade_skill_0 = 1;

    private int initial_skill_1 = 50;
    private int upgrade_skill_1 = 25;

    private int initial_skill_2 = 20;
    private int upgrade_skill_2 = 2;

    private int initial_skill_3 = 5;
    private int upgrade_skill_3 = 2;

    private int initial_skill_4 = 50;
    private int upgrade_skill_4 = 25;

    void Start()
    {
        DataManager.ReseteableObjects.Add(this);

        //Event subscription

        StorefrontData.OnResetSkills += ResetCooldown;

        // Both store events are removed in OnDestroy; OnResetSkills ends a running cooldown
        // through ResetCooldown.
        StoreController.OnCatalogConstructed += SetBuyCooldownPrice;

        //Inicialización

        if (skillType == SKILLTYPE.AUTOTAP)
        {
            // The AUTOTAP slash stays invisible until ActivateSkill sets its alpha to 1.
            slashAnimation.skeleton.A = 0;
        }

        // Must run before UpdateTexts and the cooldownText lines, since Init is where those Text
        // and Image references are found.
        Init();
        
        damageSystem = GlobalReferences.gameController.GetComponent<DamageSystem>();

        buySkillButton = transform.Find("BuyButton").GetComponent<Button>();

        buySkillButton.onClick.AddListener(Buy);

        UpdateTexts();

        // Prepares the countdown label in white but keeps it hidden until ActivateSkill or
        // LoadData enables it.
        cooldownText.text = Utils.FloatToTime(duration);
        cooldownText.color = Color.white;
        cooldownText.enabled = false;

        // From here the buy button follows money updates; it starts disabled until the first event
        // arrives.
        GameController.OnCheckMoneyAvailableEvent += CheckIfCostReached;

        buySkillButton.interactable = false;

        buyCooldownButton.onClick.AddListener(BuyResetCooldown);

        DataManager.DataObjects.Add(this);

        // id picks this skill's catalog entry for the cooldown-reset purchase.
        switch(skillType)
        {
            case SKILLTYPE.AUTOTAP:
                id = 0;
                break;

            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                id = 2;
                break;

            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                id = 3;
                break;

            case SKILLTYPE.DPS_INCREASE:
                id = 1;
                break;

            case SKILLTYPE.TAP_DAMAGE_INCREASE:
                id = 4;
                break;
        }
    }

    /// <summary>
    /// Finds the per-kind references, sets the base numbers and clears level and state; Reset calls
    /// it again to return to the starting values.
    /// </summary>
    void Init()
    {
        //Búsqueda de referencias

        costText = transform.Find("BuyButton/coste").GetComponent<Text>();
        upgradeText = transform.Find("BuyButton/upgrade_text").GetComponent<Text>();
        levelText = transform.Find("level scroll/nivel").GetComponent<Text>();
        statusText = transform.Find("status_text").GetComponent<Text>();

        switch (skillType)
        {
            case SKILLTYPE.AUTOTAP:
                // GameObject.Find searches only active objects by full path, so the skill time
                // text must be active when Init runs; the images and activation button are
                // siblings under the same grandparent.
                cooldownText = GameObject.Find("SkillCanvas/SkillTimes/Skill0Time").GetComponent<Text>();

                fillImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill0Image").GetComponent<Image>();
                bgImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill0ImageBackground").GetComponent<Image>();

                activationButton = cooldownText.gameObject.transform.parent.parent.Find("SkillActivationButtons/Skill0Button").GetComponent<Button>();

                // The effect value set here is also the starting point that LoadData's rebuild
                // loop adds increments to.
                cost = 10000;
                duration = 30;
                tps = initial_skill_0;

                cooldown = 600;

                skillName = "skill_autotap";

                break;

            case SKILLTYPE.DPS_INCREASE:

                cooldownText = GameObject.Find("SkillCanvas/SkillTimes/Skill1Time").GetComponent<Text>();

                fillImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill1Image").GetComponent<Image>();
                bgImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill1ImageBackground").GetComponent<Image>();

                activationButton = cooldownText.gameObject.transform.parent.parent.Find("SkillActivationButtons/Skill1Button").GetComponent<Button>();

                cost = 185000;
                duration = 30;
                dpsMultiplier = initial_skill_1;

                cooldown = 900;

                skillName = "skill_dps_increase";

                break;

            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:

                cooldownText = GameObject.Find("SkillCanvas/SkillTimes/Skill2Time").GetComponent<Text>();

                fillImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill2Image").GetComponent<Image>();
                bgImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill2ImageBackground").GetComponent<Image>();

                activationButton = cooldownText.gameObject.transform.parent.parent.Find("SkillActivationButtons/Skill2Button").GetComponent<Button>();

                cost = 110300000;
                duration = 30;
                criticalChance = initial_skill_2;

                cooldown = 1800;

                skillName = "skill_critchance_increase";

                break;

            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:

                cooldownText = GameObject.Find("SkillCanvas/SkillTimes/Skill3Time").GetComponent<Text>();

                fillImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill3Image").GetComponent<Image>();
                bgImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill3ImageBackground").GetComponent<Image>();

                activationButton = cooldownText.gameObject.transform.parent.parent.Find("SkillActivationButtons/Skill3Button").GetComponent<Button>();

                cost = 15000000000;
                duration = 30;
                criticalDamage = initial_skill_3;

                cooldown = 3600;

                skillName = "skill_critdamage_increase";

                break;

            case SKILLTYPE.TAP_DAMAGE_INCREASE:

                cooldownText = GameObject.Find("SkillCanvas/SkillTimes/Skill4Time").GetComponent<Text>();

                fillImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill4Image").GetComponent<Image>();
                bgImage = cooldownText.gameObject.transform.parent.parent.Find("SkillImages/Skill4ImageBackground").GetComponent<Image>();

                activationButton = cooldownText.gameObject.transform.parent.parent.Find("SkillActivationButtons/Skill4Button").GetComponent<Button>();

                cost = 109000000000000;
                duration = 30;
                tapDamage = initial_skill_4;

                cooldown = 3600;

                skillName = "skill_tapdamage_increase";
                break;
        }

        activationButton.onClick.AddListener(() => ActivateSkill());

        maxLevel = 20;

        level = 0;

        timePassed = 0f;
        isBought = false;
        isOnCooldown = false;
        isActive = false;

        // The Aux countdowns start full; initialDuration and initialCooldown hold the bases for
        // the setters and UpdateCooldown.
        initialDuration = duration;
        durationAux = duration;

        initialCooldown = cooldown;
        cooldownAux = cooldown;
    }

    /// <summary>
    /// Handler for GameController.OnCheckMoneyAvailableEvent: enables buying only when money covers
    /// cost and the level cap is not reached.
    /// </summary>
    void CheckIfCostReached(double money)
    {
        if (money < cost || level == maxLevel)
        {
            buySkillButton.interactable = false;
        }
        else
        {
            buySkillButton.interactable = true;
        }
    }

    /// <summary>
    /// upgradeText shows what the next purchase adds and statusText the current bonus; at level 0
    /// these are the initial value and +0. Critical damage is shown times 10, so the initial 5
    /// reads +50% and each increment of 2 reads +20%.
    /// </summary>
    void UpdateTexts()
    {
        switch(skillType)
        {
            case SKILLTYPE.AUTOTAP:
                if (level == 0)
                {
                    upgradeText.text = "+" + initial_skill_0.ToString();
                    statusText.text = "+" + 0 + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 6);
                }
                else
                {
                    upgradeText.text = "+" + upgrade_skill_0.ToString();
                    statusText.text = "+" + tps + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 6);
                }
                break;
            case SKILLTYPE.DPS_INCREASE:
                if (level == 0)
                {
                    upgradeText.text = "+" + initial_skill_1 + "%";
                    statusText.text = "+" + 0 + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 7);
                }
                else
                {
                    upgradeText.text = "+" + upgrade_skill_1 + "%";
                    statusText.text = "+" + dpsMultiplier + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 7);
                }
                break;
            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                if (level == 0)
                {
                    upgradeText.text = "+" + initial_skill_2 + "%";
                    statusText.text = "+" + 0 + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 8);
                }
                else
                {
                    upgradeText.text = "+" + upgrade_skill_2 + "%";
                    statusText.text = "+" + criticalChance + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 8);
                }
                break;
            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                if (level == 0)
                {
                    upgradeText.text = "+" + (initial_skill_3 * 10) + "%";
                    statusText.text = "+" + 0 + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 9);
                }
                else
                {
                    upgradeText.text = "+" + (upgrade_skill_3 * 10) + "%";
                    statusText.text = "+" + (criticalDamage * 10) + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 9);
                }
                break;
            case SKILLTYPE.TAP_DAMAGE_INCREASE:
                if (level == 0)
                {
                    upgradeText.text = "+" + initial_skill_4 + "%";
                    statusText.text = "+" + 0 + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 10);
                }
                else
                {
                    upgradeText.text = "+" + upgrade_skill_4 + "%";
                    statusText.text = "+" + tapDamage + "%" + " " + LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 10);
                }
                break;
        }

        // At the cap, the cost label shows a localized text instead of a price and no upgrade gain
        // is shown.
        if (level == maxLevel)
        {
            costText.text = LM.GetText(GlobalConstants.T_ACTIVE_SKILLS, 0);
            levelText.text = level.ToString();
            upgradeText.text = string.Empty;
        }
        else
        {
            costText.text = Utils.ParseNumber(cost);
            levelText.text = level.ToString();
        }
    }

    /// <summary>
    /// Re-checks money and the cap on press; when either fails it only disables the button.
    /// </summary>
    void Buy()
    {
        if (cost <= GameController.money && level < maxLevel)
        {
            // The first purchase reveals the skill's widgets, as MarkAsBought does when LoadData
            // finds a level above 0.
            if (!isBought)
            {
                isBought = true;

                costText.gameObject.SetActive(true);
                upgradeText.gameObject.SetActive(true);
                levelText.gameObject.SetActive(true);
                statusText.gameObject.SetActive(true);
                cooldownText.gameObject.SetActive(true);
                fillImage.gameObject.SetActive(true);
                bgImage.gameObject.SetActive(true);
                skillButton.SetActive(true);
                activationButton.gameObject.SetActive(true);
            }
           
            fillImage.fillAmount = 1;

            GameController.SubtractMoney(cost);

            // The level 0 branch sets the initial effect and later levels add the increment. Cost
            // then grows geometrically: AUTOTAP goes 10000, 2000000, 400000000 over two buys,
            // equal to LoadData's 10000 × 200². tps reads 5, 6, 7 after one, two and three buys.
            switch(skillType)
            {
                case SKILLTYPE.AUTOTAP:
                    if (level == 0)
                    {
                        tps = initial_skill_0;
                    }
                    else
                    {
                        tps = Mathf.RoundToInt(tps + upgrade_skill_0);
                    }
                    
                    cost *= 200;
                    break;
                case SKILLTYPE.DPS_INCREASE:
                    if (level == 0)
                    {
                        dpsMultiplier = initial_skill_1;
                    }
                    else
                    {
                        dpsMultiplier = Mathf.RoundToInt(dpsMultiplier + upgrade_skill_1);
                    }
                    cost *= 190;
                    break;
                case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                    if (level == 0)
                    {
                        criticalChance = initial_skill_2;
                    }
                    else
                    {
                        criticalChance = Mathf.RoundToInt(criticalChance + upgrade_skill_2);
                    }
                    cost *= 180;
                    break;
                case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                    if (level == 0)
                    {
                        criticalDamage = initial_skill_3;
                    }
                    else
                    {
                        criticalDamage = Mathf.Floor(criticalDamage + upgrade_skill_3);
                    }
                    cost *= 170;
                    break;
                case SKILLTYPE.TAP_DAMAGE_INCREASE:
                    if(level == 0)
                    {
                        tapDamage = initial_skill_4;
                    }
                    else
                    {
                        tapDamage = Mathf.RoundToInt(tapDamage + upgrade_skill_4);
                    }
                    cost *= 160;
                    break;
            }

            // Raised after the switch, so each level == 0 branch above means the first purchase.
            level++;

            UpdateTexts();

            // Compares against the new, higher cost so the button is disabled at once when the
            // next level is unaffordable.
            if (GameController.money < cost)
            {
                buySkillButton.interactable = false;
            }
        }
        else
        {
            buySkillButton.interactable = false;
        }

    }

    /// <summary>
    /// Runs only when bought and neither active nor cooling down. Zeroes the fill, restarts both
    /// countdowns from the current duration and cooldown, marks the skill active and on cooldown,
    /// applies the effect, then starts the one-second display tick and StopInvoke.
    /// </summary>
    public void ActivateSkill()
    {
        if(isBought && !isActive && !isOnCooldown)
        {
            fillImage.fillAmount = 0f;

            durationAux = duration;

            cooldownAux = cooldown;

            cooldownText.enabled = true;
            cooldownText.color = Color.yellow;

            cooldownText.text = Utils.FloatToTime(durationAux);

            timePassed = 0f;

            isOnCooldown = isActive = true;

            switch (skillType)
            {
                case SKILLTYPE.AUTOTAP:
                    slashAnimation.skeleton.A = 1;
                    slashAnimation.state.SetAnimation(0, "Idle", true);
                    // DamageSystem calls AutoTap now and then every 1 / tps seconds: tps 5 gives
                    // 0.2 s. The float cast keeps 1 / 5 from being integer division, which would
                    // give 0.
                    damageSystem.InvokeRepeating("AutoTap", 0, 1 / (float)tps);
                    break;
                case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                    // Critical values are added directly; StopInvoke subtracts the saved copies.
                    originalCriticalChance = criticalChance;
                    GameController.CriticalChance += criticalChance;
                    break;
                case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                    originalCriticalDamage = criticalDamage;
                    GameController.CriticalDamage += criticalDamage;
                    break;
                case SKILLTYPE.DPS_INCREASE:
                    originalMultiplier = dpsMultiplier;
                    isOnCooldown = isActive = true;
                    // Sets rather than adds the factor: dpsMultiplier 50 gives 1.5, with the float
                    // division keeping the fraction.
                    GameController.DamageSkillDPS = 1 + (dpsMultiplier / 100);
                    break;
                case SKILLTYPE.TAP_DAMAGE_INCREASE:
                    originalTapDamage = tapDamage;
                    // Adds a fraction: tapDamage 50 adds 0.5 to DamageSkillDPT.
                    GameController.DamageSkillDPT += tapDamage / 100;

                    break;
            }

            // First call at once, then every second, counting durationAux down in cooldownText.
            InvokeRepeating("IncreaseActivationTime", 0, 1);

            StartCoroutine(StopInvoke());
        }
    }

    /// <summary>
    /// Waits duration - 1 seconds, removes the effect, then starts DecreaseCooldown one second
    /// later. With duration 30, the effect ends at 29 s, when IncreaseActivationTime shows 0, and
    /// the cooldown count starts at 30 s. The reading passes from the wait time to StartCoroutine,
    /// since WaitForSeconds reads duration before the first yield.
    /// </summary>
    IEnumerator StopInvoke()
    {
        yield return new WaitForSeconds(duration - 1);

        switch (skillType)
        {
            case SKILLTYPE.AUTOTAP:
                damageSystem.CancelInvoke("AutoTap");
                break;
            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                GameController.CriticalChance -= originalCriticalChance;
                break;
            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                GameController.CriticalDamage -= originalCriticalDamage;
                break;
            case SKILLTYPE.DPS_INCREASE:
                isActive = false;
                GameController.DamageSkillDPS = 1f;
                break;
            case SKILLTYPE.TAP_DAMAGE_INCREASE:
                GameController.DamageSkillDPT -= originalTapDamage / 100;
                break;
        }
        // Cleared for every kind; isOnCooldown stays true until DecreaseCooldown finishes.
        isActive = false;

        //Botón de cooldown
        if(InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            // The reset offer needs a connection and a PlayFab login; otherwise it stays hidden.
            buyCooldownButton.gameObject.SetActive(true);
        }
        else
        {
            buyCooldownButton.gameObject.SetActive(false);
        }

        // The text stays yellow one more second after the cooldown count starts, then turns white.
        InvokeRepeating("DecreaseCooldown", 1, 1);

        yield return normalWait;

        cooldownText.color = Color.white;
    }

    /// <summary>
    /// Counts durationAux down by one per call; once it is 0 it hides the AUTOTAP slash and cancels
    /// its own repeating invoke.
    /// </summary>
    public void IncreaseActivationTime()
    {
        if(durationAux > 0)
        {
            durationAux -= 1;

            cooldownText.text = Utils.FloatToTime(durationAux);
        }
        else
        {
            if(skillType == SKILLTYPE.AUTOTAP)
            {
                slashAnimation.skeleton.A = 0;
                slashAnimation.state.ClearTracks();
            }
            CancelInvoke("IncreaseActivationTime");
        }
    }

    /// <summary>
    /// Called each second. The fill uses timePassed before the increment, so with cooldown 600 the
    /// fill is 0.5 on the call where timePassed is 300. When timePassed reaches cooldown, it
    /// restores the ready state, clears isOnCooldown, stops itself and hides the reset offer.
    /// </summary>
    void DecreaseCooldown()
    {
        if (timePassed < cooldown)
        {
            fillImage.fillAmount = timePassed / cooldown;

            timePassed += 1;

            cooldownAux -= 1;

            cooldownText.text = Utils.FloatToTime(cooldownAux);
        }
        else
        {
            if(skillType == SKILLTYPE.AUTOTAP)
            {
                slashAnimation.skeleton.A = 0;
            }

            fillImage.fillAmount = 1;
            cooldownText.enabled = false;
            cooldownText.color = Color.white;
            isOnCooldown = false;

            CancelInvoke("DecreaseCooldown");

            buyCooldownButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds cooldown from initialCooldown and the sum of both percentages, e.g. 600 with
    /// percentages summing to 10 gives 660, then recomputes the remaining countdown from
    /// timePassed.
    /// </summary>
    void UpdateCooldown()
    {
        cooldown = initialCooldown + (initialCooldown * (targetCooldownDecreasePercentage + allCooldownDecreasePercentage) / 100);

        // The +1 offsets DecreaseCooldown subtracting 1 before it shows the value: cooldown 600
        // and timePassed 100 give 501, shown as 500. Remainders below 1 become 0.
        cooldownAux = cooldown - timePassed + 1;
        if (cooldownAux < 1)
        {
            cooldownAux = 0;
        }
    }

    /// <summary>
    /// The change shows on the next DecreaseCooldown call, which then takes its finish branch;
    /// ActivateSkill later sets timePassed back to 0.
    /// </summary>
    void ResetCooldown()
    {
        timePassed = cooldown;

        buyCooldownButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Used by Reset to stop running effects: AUTOTAP stops tapping and hides the slash, the DPS
    /// factor returns to 1, DamageSkillDPT is set to 1, and the two critical kinds change nothing
    /// here.
    /// </summary>
    void CancelSkills()
    {
        switch (skillType)
        {
            case SKILLTYPE.AUTOTAP:
                damageSystem.CancelInvoke("AutoTap");
                slashAnimation.skeleton.A = 0;
                slashAnimation.state.ClearTracks();
                break;
            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                break;
            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                break;
            case SKILLTYPE.DPS_INCREASE:
                isActive = false;
                GameController.DamageSkillDPS = 1f;
                break;
            case SKILLTYPE.TAP_DAMAGE_INCREASE:
                GameController.DamageSkillDPT = 1f;
                break;
        }
        isActive = false;
        cooldownText.color = Color.white;
    }

    /// <summary>
    /// Each percentage setter replaces its share and recomputes cooldown and cooldownAux at once;
    /// the Local variants have identical bodies.
    /// </summary>
    public float TargetCooldownDecreasePercentage
    {
        set
        {
            targetCooldownDecreasePercentage = value;
            UpdateCooldown();
        }
    }

    public float AllCooldownDecreasePercentage
    {
        set
        {
            allCooldownDecreasePercentage = value;
            UpdateCooldown();
        }
    }
    public float TargetCooldownDecreasePercentageLocal
    {
        set
        {
            targetCooldownDecreasePercentage = value;
            UpdateCooldown();
        }
    }

    public float AllCooldownDecreasePercentageLocal
    {
        set
        {
            allCooldownDecreasePercentage = value;
            UpdateCooldown();
        }
    }
    /// <summary>
    /// Sets duration to initialDuration plus a bonus, so repeated sets do not stack: 30 + 5 gives
    /// 35 however often it is called. It affects the next activation, whose countdown and
    /// StopInvoke wait read duration.
    /// </summary>
    public float Duration
    {
        set
        {
            duration = initialDuration + value;
        }
    }
    public float DurationLocal
    {
        set
        {
            duration = initialDuration + value;
        }
    }
    /// <summary>
    /// Writes cooldown directly, without UpdateCooldown, so cooldownAux and initialCooldown stay as
    /// they are.
    /// </summary>
    public float Cooldown
    {
        get
        {
            return cooldown;
        }
        set
        {
            cooldown = value;
        }
    }
    public double Cost
    {
        get
        {
            return cost;
        }
        set
        {
            cost = value;
        }
    }
    /// <summary>
    /// Raw access with no text refresh or cap check.
    /// </summary>
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            level = value;
        }
    }
    public int MaxLevel
    {
        get
        {
            return maxLevel;
        }
        set
        {
            maxLevel = value;
        }
    }

    public int Tps
    {
        get
        {
            return tps;
        }
        set
        {
            tps = value;
        }
    }

    public bool IsBought
    {
        get
        {
            return isBought;
        }
        set
        {
            isBought = value;
        }
    }

    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            isActive = value;
        }
    }

    public bool IsOnCooldown
    {
        get
        {
            return isOnCooldown;
        }
        set
        {
            isOnCooldown = value;
        }
    }

    public double GetCost()
    {
        return cost;
    }

    public int GetLevel()
    {
        return level;
    }

    /// <summary>
    /// Invokes and coroutines stop before CancelSkills, so no pending StopInvoke or tick runs after
    /// the state is rebuilt. cooldownText's object is made active before Init because
    /// GameObject.Find only finds active objects, and it is hidden again afterwards with the other
    /// skill bar parts.
    /// </summary>
    public void Reset()
    {
        cooldownText.text = string.Empty;

        CancelInvoke();

        StopAllCoroutines();

        CancelSkills();

        cooldownText.gameObject.SetActive(true);

        Init();

        UpdateTexts();

        fillImage.fillAmount = 0;

        isBought = false;

        cooldownText.gameObject.SetActive(false);
        fillImage.gameObject.SetActive(false);
        bgImage.gameObject.SetActive(false);
        skillButton.SetActive(false);

        // Passing 0 money keeps the buy button disabled until the next money event.
        CheckIfCostReached(0);

        buyCooldownButton.gameObject.SetActive(false);

    }

    /// <summary>
    /// On pause during an active effect, timePassed becomes 1 and is saved, so a reload sees a
    /// nonzero value and resumes the cooldown from one second plus the time away.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            if (isActive)
            {
                timePassed = 1;

                SaveData();
            }
        }
    }

    /// <summary>
    /// Rebuilds level, cost and effect from saved values, preferring a PlayerPrefs key and
    /// otherwise reading ObscuredPrefs, then resumes any cooldown with the time spent away. It
    /// expects Init's base values, because cost is multiplied and the effect stepped up from them.
    /// </summary>
    public void LoadData()
    {
        // Ready state, unless a saved cooldown below replaces it.
        fillImage.fillAmount = 1;

        bool loadFromPlayerPrefs = false;

        switch (skillType)
        {
            case SKILLTYPE.AUTOTAP:

                loadFromPlayerPrefs = PlayerPrefs.HasKey(GlobalConstants.SKILL_AUTO_TAP);

                if (loadFromPlayerPrefs || ObscuredPrefs.HasKey(GlobalConstants.SKILL_AUTO_TAP))
                {
                    level = loadFromPlayerPrefs ? PlayerPrefs.GetInt(GlobalConstants.SKILL_AUTO_TAP) : ObscuredPrefs.GetInt(GlobalConstants.SKILL_AUTO_TAP);
                    if(level > 0)
                    {
                        MarkAsBought();
                    }
                    // Matches the per-purchase growth in Buy: level 2 gives 10000 × 200² =
                    // 400000000.
                    cost *= Math.Pow(200, level);

                    if (level == 0)
                    {
                        // At level 0, UpdateTexts prints +0 and Buy overwrites this value with the
                        // initial one on the first purchase.
                        tps = 10;
                    }
                    else
                    {
                        // The loop runs level-1 times, so the value stored for level 1 counts as
                        // the starting point of the rebuild, with the same steps Buy uses.
                        for(var i = 1; i < level; i++)
                        {
                            tps = Mathf.RoundToInt(tps + upgrade_skill_0);
                        }
                    }

                    // Read only when the level key exists; otherwise timePassed keeps Init's 0 and
                    // no cooldown resumes.
                    timePassed = loadFromPlayerPrefs ? PlayerPrefs.GetFloat(GlobalConstants.CD_SKILL_AUTO_TAP) : ObscuredPrefs.GetFloat(GlobalConstants.CD_SKILL_AUTO_TAP);
                }
                break;

            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:

                loadFromPlayerPrefs = PlayerPrefs.HasKey(GlobalConstants.SKILL_CRITICAL_CHANCE);

                if (loadFromPlayerPrefs || ObscuredPrefs.HasKey(GlobalConstants.SKILL_CRITICAL_CHANCE))
                {
                    level = loadFromPlayerPrefs ? PlayerPrefs.GetInt(GlobalConstants.SKILL_CRITICAL_CHANCE) : ObscuredPrefs.GetInt(GlobalConstants.SKILL_CRITICAL_CHANCE);
                    if (level > 0)
                    {
                        MarkAsBought();
                    }
                    cost *= Math.Pow(180, level);

                    if (level == 0)
                    {
                        criticalChance = 20;
                    }
                    else
                    {
                        for (var i = 1; i < level; i++)
                        {
                            criticalChance = Mathf.RoundToInt(criticalChance + upgrade_skill_2);
                        }
                    }

                    timePassed = loadFromPlayerPrefs ? PlayerPrefs.GetFloat(GlobalConstants.CD_SKILL_CRITICAL_CHANCE) : ObscuredPrefs.GetFloat(GlobalConstants.CD_SKILL_CRITICAL_CHANCE);
                }
                break;

            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:

                loadFromPlayerPrefs = PlayerPrefs.HasKey(GlobalConstants.SKILL_CRITICAL_DAMAGE);

                if (loadFromPlayerPrefs || ObscuredPrefs.HasKey(GlobalConstants.SKILL_CRITICAL_DAMAGE))
                {
                    level = loadFromPlayerPrefs ? PlayerPrefs.GetInt(GlobalConstants.SKILL_CRITICAL_DAMAGE) : ObscuredPrefs.GetInt(GlobalConstants.SKILL_CRITICAL_DAMAGE);
                    if (level > 0)
                    {
                        MarkAsBought();
                    }
                    cost *= Math.Pow(170, level);

                    if (level == 0)
                    {
                        criticalDamage = 10;
                    }
                    else
                    {
                        for (var i = 1; i < level; i++)
                        {
                            // Steps from Init's 5 in increments of 2 with RoundToInt; on these
                            // whole numbers it gives the same 5, 7, 9 as Buy's Floor.
                            criticalDamage = Mathf.RoundToInt(criticalDamage + upgrade_skill_3);
                        }
                    }

                    timePassed = loadFromPlayerPrefs ? PlayerPrefs.GetFloat(GlobalConstants.CD_SKILL_CRITICAL_DAMAGE) : ObscuredPrefs.GetFloat(GlobalConstants.CD_SKILL_CRITICAL_DAMAGE);
                }
                break;

            case SKILLTYPE.DPS_INCREASE:

                loadFromPlayerPrefs = PlayerPrefs.HasKey(GlobalConstants.SKILL_DPS_INCREASE);

                if (loadFromPlayerPrefs || ObscuredPrefs.HasKey(GlobalConstants.SKILL_DPS_INCREASE))
                {
                    level = loadFromPlayerPrefs ? PlayerPrefs.GetInt(GlobalConstants.SKILL_DPS_INCREASE) : ObscuredPrefs.GetInt(GlobalConstants.SKILL_DPS_INCREASE);
                    if (level > 0)
                    {
                        MarkAsBought();
                    }
                    cost *= Math.Pow(190, level);

                    if (level == 0)
                    {
                        dpsMultiplier = 100;
                    }
                    else
                    {
                        for (var i = 1; i < level; i++)
                        {
                            dpsMultiplier = Mathf.RoundToInt(dpsMultiplier + upgrade_skill_1);
                        }
                    }

                    timePassed = loadFromPlayerPrefs ? PlayerPrefs.GetFloat(GlobalConstants.CD_SKILL_DPS_INCREASE) : ObscuredPrefs.GetFloat(GlobalConstants.CD_SKILL_DPS_INCREASE);
                }
                break;

            case SKILLTYPE.TAP_DAMAGE_INCREASE:

                loadFromPlayerPrefs = PlayerPrefs.HasKey(GlobalConstants.SKILL_TAP_DAMAGE);

                if (loadFromPlayerPrefs || ObscuredPrefs.HasKey(GlobalConstants.SKILL_TAP_DAMAGE))
                {
                    level = loadFromPlayerPrefs ? PlayerPrefs.GetInt(GlobalConstants.SKILL_TAP_DAMAGE) : ObscuredPrefs.GetInt(GlobalConstants.SKILL_TAP_DAMAGE);
                    if (level > 0)
                    {
                        MarkAsBought();
                    }
                    cost *= Math.Pow(160, level);

                    if (level == 0)
                    {
                        tapDamage = 100;
                    }
                    else
                    {
                        for (var i = 1; i < level; i++)
                        {
                            tapDamage = Mathf.RoundToInt(tapDamage + upgrade_skill_4);
                        }
                    }

                    timePassed = loadFromPlayerPrefs ? PlayerPrefs.GetFloat(GlobalConstants.CD_SKILL_TAP_DAMAGE) : ObscuredPrefs.GetFloat(GlobalConstants.CD_SKILL_TAP_DAMAGE);
                }
                break;
        }

        UpdateTexts();
           
        if (timePassed != 0) // An active skill exists
        {
            isOnCooldown = true;

            DateTime now = GlobalMethods.GetCurrentTime();

            // The time away is measured from the saved LAST_SAVED_TIME string, again preferring
            // PlayerPrefs.
            TimeSpan timeDifference = PlayerPrefs.HasKey(GlobalConstants.LAST_SAVED_TIME) ?
                                      GlobalMethods.CalculateTimeDifference(now, GlobalMethods.ConvertKeyToDateTime(PlayerPrefs.GetString(GlobalConstants.LAST_SAVED_TIME))) :
                                      GlobalMethods.CalculateTimeDifference(now, GlobalMethods.ConvertKeyToDateTime(ObscuredPrefs.GetString(GlobalConstants.LAST_SAVED_TIME)));

            double secondsPassed = timeDifference.TotalSeconds;

            // Time away is capped at 30000 seconds before it is added.
            if (secondsPassed > 30000)
            {
                secondsPassed = 30000;
            }

            timePassed += (float)secondsPassed;

            if(timePassed >= cooldown) // If the skill time has passed the max cooldown, it will be set as ready
            {
                timePassed = cooldown;
            }

            // Example: cooldown 900, saved timePassed 200 and 300 s away give timePassed 500 and
            // cooldownAux 401, shown as 400 after the immediate first DecreaseCooldown call.
            cooldownAux = cooldown - timePassed + 1;
            if (cooldownAux < 1)
            {

                cooldownAux = 0;
            }

            cooldownText.enabled = true;

            cooldownText.text = Utils.FloatToTime(cooldownAux);

            fillImage.fillAmount = timePassed / cooldown;

            // Starts at once, matching the +1 above; a cooldown already complete ends on this
            // first call.
            InvokeRepeating("DecreaseCooldown", 0, 1);
        }
    }

    /// <summary>
    /// Same widget reveal as Buy's first purchase, used by LoadData when the saved level is above
    /// 0.
    /// </summary>
    void MarkAsBought()
    {
        isBought = true;

        costText.gameObject.SetActive(true);
        upgradeText.gameObject.SetActive(true);
        levelText.gameObject.SetActive(true);
        statusText.gameObject.SetActive(true);
        cooldownText.gameObject.SetActive(true);
        fillImage.gameObject.SetActive(true);
        bgImage.gameObject.SetActive(true);
        skillButton.SetActive(true);
        activationButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Writes level and timePassed to PlayerPrefs only; LoadData prefers those keys over
    /// ObscuredPrefs when both exist, and a timePassed of 0 means no cooldown to resume.
    /// </summary>
    public void SaveData()
    {
        switch (skillType)
        {
            case SKILLTYPE.AUTOTAP:
                PlayerPrefs.SetInt(GlobalConstants.SKILL_AUTO_TAP, level);
                PlayerPrefs.SetFloat(GlobalConstants.CD_SKILL_AUTO_TAP, timePassed);
                break;
            case SKILLTYPE.CRITICAL_CHANCE_INCREASE:
                PlayerPrefs.SetInt(GlobalConstants.SKILL_CRITICAL_CHANCE, level);
                PlayerPrefs.SetFloat(GlobalConstants.CD_SKILL_CRITICAL_CHANCE, timePassed);
                break;
            case SKILLTYPE.CRITICAL_DAMAGE_INCREASE:
                PlayerPrefs.SetInt(GlobalConstants.SKILL_CRITICAL_DAMAGE, level);
                PlayerPrefs.SetFloat(GlobalConstants.CD_SKILL_CRITICAL_DAMAGE, timePassed);
                break;
            case SKILLTYPE.DPS_INCREASE:
                PlayerPrefs.SetInt(GlobalConstants.SKILL_DPS_INCREASE, level);
                PlayerPrefs.SetFloat(GlobalConstants.CD_SKILL_DPS_INCREASE, timePassed);
                break;
            case SKILLTYPE.TAP_DAMAGE_INCREASE:
                PlayerPrefs.SetInt(GlobalConstants.SKILL_TAP_DAMAGE, level);
                PlayerPrefs.SetFloat(GlobalConstants.CD_SKILL_TAP_DAMAGE, timePassed);
                break;
        }
    }

    /// <summary>
    /// Removes the handlers added in Start and in BuyResetCooldown.
    /// </summary>
    private void OnDestroy()
    {
        BuyConfirmation.confirmBuy -= BuyResetCooldownAction;

        GameController.OnCheckMoneyAvailableEvent -= CheckIfCostReached;

        StorefrontData.OnResetSkills -= ResetCooldown;

        StoreController.OnCatalogConstructed -= SetBuyCooldownPrice;
    }

    #region PlayFab functions

    /// <summary>
    /// Handler for StoreController.OnCatalogConstructed: reads the price in currency
    /// StoreController.VC from the catalog entry at id, shows it, and shows the offer only while on
    /// cooldown.
    /// </summary>
    void SetBuyCooldownPrice()
    {
        buyCooldownPrice = (int)StoreController.skillItems[id].VirtualCurrencyPrices[StoreController.VC];
        buyCooldownButton.transform.Find("PriceText").GetComponent<Text>().text = buyCooldownPrice.ToString();

        if (isOnCooldown)
        {
            buyCooldownButton.gameObject.SetActive(true);
        }
        else
        {
            buyCooldownButton.gameObject.SetActive(false);
        }
    }

    void BuyResetCooldown()
    {
        // It subscribes on every tap; a second tap while the popup is open closes it, and closing
        // clears every handler, so at most one is attached when the purchase is confirmed.
        BuyConfirmation.confirmBuy += BuyResetCooldownAction;

        BuyConfirmation.ShowScreen(true, 0);

    }

    /// <summary>
    /// Runs when the confirmation is accepted. The button is disabled during the request, and each
    /// result handler is removed before it is added so a repeat never leaves two attached. The int
    /// parameter shadows the field, so the catalog entry is read through this.id.
    /// </summary>
    void BuyResetCooldownAction(int id)
    {
        buyCooldownButton.interactable = false;

        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            StoreController.OnSuccessfulVirtualPurchase -= OnSubstractedVirtualCurrency;
            StoreController.OnFailedVirtualPurchase -= OnSubstractionFailed;

            StoreController.OnSuccessfulVirtualPurchase += OnSubstractedVirtualCurrency;
            StoreController.OnFailedVirtualPurchase += OnSubstractionFailed;

            CatalogItem item = StoreController.skillItems[this.id];

            StoreController.StartVirtualPurchase(item.ItemId, (int)item.VirtualCurrencyPrices[StoreController.VC], item.ItemClass,
                                                    item.CatalogVersion, StoreController.VC);
        }
        else
        {
            // Offline or logged out: the button is enabled again, shaken as feedback, and the
            // loading view closes.
            buyCooldownButton.interactable = true;

            buyCooldownButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90);

            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Each result handler detaches both, so each request is handled once.
    /// </summary>
    void OnSubstractionFailed()
    {
        StoreController.OnSuccessfulVirtualPurchase -= OnSubstractedVirtualCurrency;
        StoreController.OnFailedVirtualPurchase -= OnSubstractionFailed;

        buyCooldownButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90);

        buyCooldownButton.interactable = true;

        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// On success, reports the currency change to the backend, restores the button and ends the
    /// cooldown through ResetCooldown.
    /// </summary>
    void OnSubstractedVirtualCurrency(string itemID, int id = 0)
    {
        StoreController.OnSuccessfulVirtualPurchase -= OnSubstractedVirtualCurrency;
        StoreController.OnFailedVirtualPurchase -= OnSubstractionFailed;

        BackEndManager.SendEventVirtualCurrencyModified();

        buyCooldownButton.interactable = true;

        BuyConfirmation.ShowLoading(false);

        ResetCooldown();
    }
    #endregion
}
