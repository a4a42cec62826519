/*
 * Keeps the game's gold, fame, crew and tap damage totals and bonus multipliers as static state,
 * with one component instance that sets that state up. Other code changes the values through
 * static methods and properties. Several setters recompute damage or refresh crew and captain
 * stats. Money changes rewrite the money label and raise events for tutorials and affordability
 * checks. Start clears every static, finds the crew and captain in the scene, and waits until
 * every crew member reports loaded before refreshing crew values and working out the offline gold
 * reward. That reward is paid from a spawned screen, once or doubled after a video. LoadData and
 * SaveData keep money, fame, the idol state, the daily bonuses and the upgrade count in
 * PlayerPrefs and ObscuredPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Global;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using GameAnalyticsSDK;
using DG.Tweening;
using System.Xml.Serialization;

/// <summary>
/// The fields are static, so static callers can reach them without a reference to this component,
/// but they only hold usable values once Start has run.
/// </summary>
public class GameController : MonoBehaviour, IData, IReseteable {

    public delegate void AddMoneyEvent(double money);
    /// <summary>
    /// Raised with the amount just added, not the new balance, and only when the addition is not a
    /// prize.
    /// </summary>
    public static event AddMoneyEvent OnMoneyAdded;

    public delegate void CheckMoneyAvailableEvent(double money);
    /// <summary>
    /// Raised with the whole balance after every accepted add and every subtract, and once at the
    /// end of LoadData.
    /// </summary>
    public static event CheckMoneyAvailableEvent OnCheckMoneyAvailableEvent;

    public delegate void FameUpdated(long obtainedFame, long queuedFame);
    /// <summary>
    /// Every fame change raises this with both totals, obtained first, whichever of the two
    /// changed.
    /// </summary>
    public static event FameUpdated OnFameUpdated;

    public delegate void TutorialBuyCaptain1(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// AddMoney raises this on every accepted gain while the balance is at least 5, so listeners
    /// get repeated calls.
    /// </summary>
    public static event TutorialBuyCaptain1 tutorialBuyCaptain1;

    public delegate void TutorialBuyCrew1(TutorialManager.TUTORIAL_TYPES index);
    /// <summary>
    /// Same pattern as the captain tutorial event, with a threshold of 50.
    /// </summary>
    public static event TutorialBuyCrew1 tutorialBuyCrew1;

    [Header("Money (Cuidado! El oro que pongas se guardara)")]
    public bool overrideMoney = false;
    /// <summary>
    /// Applied in LoadData after the stored balance is read and checked, so this value replaces it,
    /// and the next SaveData writes it back.
    /// </summary>
    public double overridenMoney = 1;

    /// <summary>
    /// When set, LoadData takes both fame totals from the two fields below instead of from
    /// ObscuredPrefs.
    /// </summary>
    public bool overrideFame = false;
    public long overridenGivenFame = 0;
    public long overridenQueuedFame = 0;

    [Header("Gold Reward Screen")]
    public GameObject goldScreenPrefabReference;

    private static GameObject goldScreenPrefab;
    /// <summary>
    /// Non-null while the offline-reward screen exists. Unity's overloaded == makes it compare
    /// equal to null once the object has been destroyed.
    /// </summary>
    private static GameObject goldScreenGO;    

    /// <summary>
    /// Cleared by Reset for three seconds. During that time AddMoney ignores every gain, prizes
    /// included, while SubtractMoney still works.
    /// </summary>
    private static bool canEarnMoney = true;
    public static double money = 0;
    public static double dps = 0;
    public static double dpt = 1;
    /// <summary>
    /// Queued fame builds up until Reset moves it into obtained fame. Both use the anti-cheat
    /// library's obscured long, so the value is not held as a plain long in memory.
    /// </summary>
    private static ObscuredLong queuedFame = 0;
    private static ObscuredLong obtainedFame = 0;
    private static float bonusDamageSkillDPS = 1f;
    private static float bonusDamageSkillDPT = 1f;

    [Header("UI")]
    public GameObject powerIdolGO;
    public Text dpt_text;
    public Text dps_text;
    private static Text dps_textGO;
    public static Text money_text;
    /// <summary>
    /// Number of entries of daño_tripulantes that UpdateDPS adds together.
    /// </summary>
    private static int numTripulantes = CrewManager.MAX_CREW_MEMBERS;
    /// <summary>
    /// One damage value per crew slot, indexed by the id passed to UpdateDPSid.
    /// </summary>
    private static double[] daño_tripulantes;
    private static double daño_capitan = 1;
    /// <summary>
    /// Created once and yielded by both money coroutines, so no new wait object is made for each
    /// part.
    /// </summary>
    private WaitForSeconds moneyWaitForSeconds = new WaitForSeconds(0.05f);

    /// <summary>
    /// The artifact effects are percentages: an effect of 20 adds 20% of the base value it applies
    /// to.
    /// </summary>
    private static float increaseDPSArtifactEffect;
    private static float tripulationCostArtifactEffect;
    private static float tapCriticalDamageArtifactEffect;
    private static float tapCriticalChanceArtifactEffect;
    private static float goldEnemyChanceArtifactEffect;

    /// <summary>
    /// 1 means inactive and 2 means active. ActivatePowerIdol only moves it to 2, and Reset leaves
    /// it unchanged.
    /// </summary>
    private static ObscuredInt powerIdol = 1;
    public static GameObject powerIdolGOStatic;

    private static float goldDailyRewardBonus = 1;
    private static float dpsDailyRewardBonus = 1;

    private int totalArtifactsDPS;

    //Bonus
    private static float globalDamageBonus;
    private static float globalGoldBonus;
    private static float criticalChance;
    private static float criticalDamage;
    private static float boxDropChance;
    private static float globalTapDamageBonus;
    private static float dpsToTapConversion;
    private static float goldVideoBonus;
    public static float mimicChance;

    public static Tripulation[] crewMembers;
    public static Captain captain;

    /// <summary>
    /// Offline gold waiting to be claimed from the reward screen. GiveReward sets it back to 0.
    /// </summary>
    private static double totalMoneyReward = 0;
    /// <summary>
    /// Counts every crew level upgrade. Each multiple of 2000 queues one fame.
    /// </summary>
    public static ObscuredInt totalTripulationLevelsUpgraded = 0;
    private bool canGivePauseMoney;
    private int numCrewMembersLoaded;
    private const string TOTAL_TRIPULATION_LEVELS_UPGRADED = "totalTripulationLevelsUpgraded";

    /// <summary>
    /// Unity keeps static fields across scene loads, so every static is set back to its starting
    /// value before any use.
    /// </summary>
    void Start() {
        goldScreenPrefab = null;
        goldScreenGO = null;
        canEarnMoney = true;
        money = 0;
        dps_textGO = null;
        money_text = null;
        dps = 0;
        dpt = 1;
        queuedFame = 0;
        obtainedFame = 0;
        bonusDamageSkillDPS = 1;
        bonusDamageSkillDPT = 1;
        daño_tripulantes = new double[CrewManager.MAX_CREW_MEMBERS];
        numTripulantes = CrewManager.MAX_CREW_MEMBERS;
        daño_capitan = 1;
        increaseDPSArtifactEffect = 0;
        tripulationCostArtifactEffect = 0;
        tapCriticalDamageArtifactEffect = 0;
        tapCriticalChanceArtifactEffect = 0;
        goldEnemyChanceArtifactEffect = 0;
        powerIdol = 1;
        powerIdolGOStatic = null;
        globalDamageBonus = 1;
        globalGoldBonus = 0;
        criticalChance = 0;
        criticalDamage = 0;
        boxDropChance = 0;
        goldVideoBonus = 0;
        mimicChance = 0;
        goldDailyRewardBonus = 1;
        dpsDailyRewardBonus = 1;
        crewMembers = new Tripulation[CrewManager.MAX_CREW_MEMBERS];
        captain = null;
        totalMoneyReward = 0;
        totalTripulationLevelsUpgraded = 0;

        // Registers this instance in DataManager's reset and data lists.
        DataManager.ReseteableObjects.Add(this);
        DataManager.DataObjects.Add(this);

        //Load crew members
        for (int i = 0; i < CrewManager.MAX_CREW_MEMBERS; ++i) {
            // Crew member i must sit at the child named "Crew (i)" under this path.
            // GameObject.Find returns null for a missing path, and GetComponent on null then
            // throws.
            crewMembers[i] = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Crew/layer 0/ScrollView/Content/Crew (" + i + ")").GetComponent<Tripulation>();
        }
        captain = GameObject.Find("Captain").GetComponent<Captain>();

        money_text = GameObject.Find("Menu/UI/Top/Canvas/Money").GetComponent<Text>();

        // The inspector references are copied into statics so the static methods can reach them.
        dps_textGO = dps_text;
        powerIdolGOStatic = powerIdolGO;
        goldScreenPrefab = goldScreenPrefabReference;
        ObscuredInt.SetNewCryptoKey(8954);

        // Subscribed here so OnCrewLoaded can count the loaded reports of all crew members.
        Tripulation.OnLoadedEvent += OnCrewLoaded;

        // The artifact effects were just set to 0, so this gives the plain starting multipliers.
        SetBasicMultipliers();

        Tripulation.OnLevelUpgraded += OnLevelUpgraded;

        VideoAdsManager.onDoubleGoldVideoCompleted += DoubleGoldVideoCompleted;
    }

    /// <summary>
    /// When the count reaches MAX_CREW_MEMBERS, the handler unsubscribes so later load events
    /// change nothing. Crew values are refreshed before the offline gold reward is calculated.
    /// </summary>
    private void OnCrewLoaded() {
        ++numCrewMembersLoaded;

        if (numCrewMembersLoaded >= CrewManager.MAX_CREW_MEMBERS) {
            Tripulation.OnLoadedEvent -= OnCrewLoaded;
            UpdateCrewValues();
            CalculateGoldReward();
        }
    }

    private void OnLevelUpgraded() {
        ++totalTripulationLevelsUpgraded;

        // Fires on upgrades 2000, 4000, 6000 and so on, each queuing one fame.
        if (totalTripulationLevelsUpgraded % 2000 == 0) {
            AddQueuedFame(1);
        }
    }

    /// <summary>
    /// The id must be a valid index into daño_tripulantes. The whole total is recomputed after each
    /// change.
    /// </summary>
    public static void UpdateDPSid(int id, double value) {
        daño_tripulantes[id] = value;
        UpdateDPS();
    }

    /// <summary>
    /// Adds the crew damages and scales the sum by the DPS skill multiplier. For example, damages
    /// 10 and 20 with the rest 0 and a multiplier of 2 give 60. Needs Start to have run, because
    /// dps_textGO and captain are set there. The captain is refreshed after dps changes.
    /// </summary>
    public static void UpdateDPS() {

        double currentDPS = 0;

        for (int i = 0; i < numTripulantes; i++) {
            currentDPS += daño_tripulantes[i];
        }

        dps = currentDPS * bonusDamageSkillDPS;
        dps_textGO.text = Utils.ParseNumber(dps);

        captain.UpdateStats();
        captain.UpdateTexts();
    }

    public static void UpdateCrewValues() {
        for (int i = 0; i < crewMembers.Length; ++i) {
            crewMembers[i].RefreshStats();
        }
    }

    /// <summary>
    /// Keeps daño_capitan and dpt equal and writes only the number to the label. UpdateDPTText
    /// writes the same number followed by a tap damage caption.
    /// </summary>
    public void UpdateDPT(double value) {
        daño_capitan = value;
        dpt = daño_capitan;
        dpt_text.text = Utils.ParseNumber(value);
    }

    void UpdateDPTText() {
        dpt_text.text = Utils.ParseNumber(dpt) + "\n Tap damage";
    }

    /// <summary>
    /// Same loop as UpdateCrewValues.
    /// </summary>
    public static void UpdateCrewMemberStats() {
        for (int i = 0; i < crewMembers.Length; ++i) {
            crewMembers[i].RefreshStats();
        }
    }

    /// <summary>
    /// The balance is rounded up after each addition: 10 plus 2.3 gives 13. isPrize only suppresses
    /// OnMoneyAdded. The balance check event is still raised.
    /// </summary>
    public static void AddMoney(double value, bool isPrize = false, bool comingFromPause = false) {
        if (canEarnMoney) {
            money += value;
            money = System.Math.Ceiling(money);
            money_text.text = Utils.ParseNumber(money);

            if (money >= 5 && tutorialBuyCaptain1  != null) {
                tutorialBuyCaptain1(TutorialManager.TUTORIAL_TYPES.TUT_BUY_CAPTAIN1);
            }

            if (money >= 50 && tutorialBuyCrew1 != null) {
                tutorialBuyCrew1(TutorialManager.TUTORIAL_TYPES.TUT_BUY_CREW1);
            }

            if (OnMoneyAdded != null && !isPrize) {
                OnMoneyAdded(value);
            }

            if (OnCheckMoneyAvailableEvent != null) {
                OnCheckMoneyAvailableEvent(money);
            }
        }
    }

    /// <summary>
    /// Not rounded and not blocked by canEarnMoney. The balance can go below zero here, and
    /// LoadData's check only sets it back to 0 on the next load.
    /// </summary>
    public static void SubtractMoney(double value) {
        money -= value;
        money_text.text = Utils.ParseNumber(money);

        if (OnCheckMoneyAvailableEvent != null) {
            OnCheckMoneyAvailableEvent(money);
        }
    }

    /// <summary>
    /// The coroutine runs on this component, so deactivating or destroying its GameObject stops
    /// payment part way through.
    /// </summary>
    public void AddMoneyOverTime(double value) {
        StartCoroutine(CAddMoneyOverTime(value));
    }

    /// <summary>
    /// Amounts of 5 or more are paid in five parts 0.05 s apart, smaller ones in one part. Each
    /// part is whole, the rounded-up running total minus the one before, so 7 gold is paid as
    /// 2, 1, 2, 1, 1 and AddMoney's rounding adds nothing more.
    /// </summary>
    IEnumerator CAddMoneyOverTime(double value) {
        int numSteps = 1;

        if (value >= 5) {
            numSteps = 5;
        }

        var step = value / numSteps;

        for (var i = 0; i < numSteps; i++) {
            // Each part waits first, so even a single part arrives 0.05 s after the call.
            yield return moneyWaitForSeconds;

            // Zero or negative amounts pay nothing. A value of -10 gives one part of -10, which is
            // skipped.
            if (step > 0) {
                AddMoney(System.Math.Ceiling(value * (i + 1) / numSteps) - System.Math.Ceiling(value * i / numSteps));
            }
        }
    }

    public void SubMoneyOverTime(double value) {
        StartCoroutine(CSubMoneyOverTime(value));
    }

    /// <summary>
    /// Always five equal parts, without the threshold or rounding of the add path. Taking 7 removes
    /// 1.4 five times, and any fraction left in the balance is rounded up by the next AddMoney.
    /// </summary>
    IEnumerator CSubMoneyOverTime(double value) {
        var step = value / 5d;

        for (var i = 0; i < 5; i++) {
            yield return moneyWaitForSeconds;
            SubtractMoney(step);
        }
    }

    /// <summary>
    /// Fame rises from world level 80 in steps of 25. worldLevel is an int, so the division
    /// truncates first: level 155 gives (75/25)^1.3 = 3^1.3 ≈ 4.17, floored to 4. Below
    /// level 56 the base is negative, Pow returns NaN and the cast result is undefined.
    /// </summary>
    public static long CalculateFame() {
        return (long)System.Math.Floor(System.Math.Pow((LevelController.worldLevel - 80) / 25, 1.3));
    }

    public static ObscuredLong GetQueuedFame() {
        return queuedFame;
    }

    public static ObscuredLong GetObtainedFame() {
        return obtainedFame;
    }

    /// <summary>
    /// Obtained fame is the spendable total that HasEnoughFame checks.
    /// </summary>
    public static ObscuredLong AddObtainedFame(long quantity) {
        obtainedFame += quantity;

        if (OnFameUpdated != null) {
            OnFameUpdated(obtainedFame, queuedFame);
        }

        return obtainedFame;
    }

    public static ObscuredLong AddQueuedFame(long quantity) {
        queuedFame += quantity;

        if (OnFameUpdated != null) {
            OnFameUpdated(obtainedFame, queuedFame);
        }

        return queuedFame;
    }

    /// <summary>
    /// Does not check the balance first. HasEnoughFame compares against the same obtained total.
    /// </summary>
    public static ObscuredLong SubstractObtainedFame(long quantity) {
        obtainedFame -= quantity;

        if (OnFameUpdated != null) {
            OnFameUpdated(obtainedFame, queuedFame);
        }

        return obtainedFame;
    }

    /// <summary>
    /// Queued fame is not counted: with 5 obtained and 10 queued, asking for 6 returns false.
    /// </summary>
    public static bool HasEnoughFame(long fameNeeded) {
        if (fameNeeded <= GetObtainedFame()) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Does nothing once the idol is already active, so repeated calls do not refresh the crew
    /// again.
    /// </summary>
    public static void ActivatePowerIdol() {
        if (powerIdol != 2) {
            powerIdolGOStatic.SetActive(true);
            powerIdol = 2;
            UpdateCrewMemberStats();
        }
    }

    public int GetCaptainLevel() {
        return captain.GetCaptainLevel();
    }

    public static ObscuredInt GetPowerIdol() {
        return powerIdol;
    }

    public static float CriticalChance {
        get {
            return criticalChance;
        }
        set {
            criticalChance = value;
        }
    }

    /// <summary>
    /// The getter floors the stored value. A 15% artifact effect makes 3.45, which reads as 3, and
    /// the reading only reaches 4 from an effect of about 33.4%.
    /// </summary>
    public static float CriticalDamage {
        get {
            return Mathf.Floor(criticalDamage);
        }
        set {
            criticalDamage = value;
        }
    }

    /// <summary>
    /// Changing tap damage refreshes the captain's stats and texts at once.
    /// </summary>
    public static float GlobalTapDamageBonus {
        get {
            return globalTapDamageBonus;
        }
        set {
            globalTapDamageBonus = value;
            captain.UpdateStats();
            captain.UpdateTexts();
        }
    }

    public static float DamageSkillDPT {
        get {
            return bonusDamageSkillDPT;
        }
        set {
            bonusDamageSkillDPT = value;
            captain.UpdateStats();
            captain.UpdateTexts();
        }
    }

    /// <summary>
    /// Setting this runs UpdateDPS, which refreshes dps, its label and the captain.
    /// </summary>
    public static float GlobalDamageBonus {
        get {
            return globalDamageBonus;
        }
        set {
            globalDamageBonus = value;
            UpdateDPS();
        }
    }

    public static float MimicChance {
        get {
            return mimicChance;
        }
        set {
            mimicChance = value;
        }
    }

    public static float DamageSkillDPS {
        get {
            return bonusDamageSkillDPS;
        }
        set {
            bonusDamageSkillDPS = value;
            UpdateDPS();
        }
    }

    /// <summary>
    /// Refreshes every crew member, whose stats may read this bonus.
    /// </summary>
    public static float DPSDailyBonus {
        get {
            return dpsDailyRewardBonus;
        }
        set {
            dpsDailyRewardBonus = value;
            UpdateCrewValues();
        }
    }

    /// <summary>
    /// This and the next few properties only store the value. Readers get it the next time they
    /// ask.
    /// </summary>
    public static float GoldDailyBonus {
        get {
            return goldDailyRewardBonus;
        }
        set {
            goldDailyRewardBonus = value;
        }
    }

    public static float BoxDropChance {
        get {
            return boxDropChance;
        }
        set {
            boxDropChance = value;
        }
    }

    public static float GlobalGoldBonus {
        get {
            return globalGoldBonus;
        }
        set {
            globalGoldBonus = value;
        }
    }

    public static float GoldVideoBonus {
        get {
            return goldVideoBonus;
        }
        set {
            goldVideoBonus = value;
        }
    }

    public static float DpsToTapConversion {
        get {
            return dpsToTapConversion;
        }
        set {
            dpsToTapConversion = value;
        }
    }

    /// <summary>
    /// Both artifact effects refresh every crew member when set.
    /// </summary>
    public static float IncreaseDPSArtifactEffect {
        get {
            return increaseDPSArtifactEffect;
        }
        set {
            increaseDPSArtifactEffect = value;
            UpdateCrewMemberStats();
        }
    }

    public static float TripulationCostArtifactEffect {
        get {
            return tripulationCostArtifactEffect;
        }
        set {
            tripulationCostArtifactEffect = value;
            UpdateCrewMemberStats();
        }
    }

    /// <summary>
    /// Write-only. It rebuilds criticalDamage from a base of 3, overwriting any value set through
    /// CriticalDamage: an effect of 50 gives 4.5.
    /// </summary>
    public static float TapCriticalDamageArtifactEffect {
        set {
            tapCriticalDamageArtifactEffect = value;
            criticalDamage = 3f;
            criticalDamage += criticalDamage * tapCriticalDamageArtifactEffect / 100;
        }
    }

    /// <summary>
    /// Same rebuild for critical chance: an effect of 20 gives 3 plus 0.6, which is 3.6.
    /// </summary>
    public static float TapCriticalChanceArtifactEffect {
        set {
            tapCriticalChanceArtifactEffect = value;
            criticalChance = 3f;
            criticalChance += criticalChance * tapCriticalChanceArtifactEffect / 100;
        }
    }

    /// <summary>
    /// Rebuilds mimic chance from a base of 3: an effect of 10 gives 3.3.
    /// </summary>
    public static float GoldEnemyChanceArtifactEffect {
        set {
            goldEnemyChanceArtifactEffect = value;
            mimicChance = 3f;
            mimicChance += mimicChance * goldEnemyChanceArtifactEffect / 100;
        }
    }

    public void LoadData() {
        bool playerPrefsHasGameMoney = PlayerPrefs.HasKey(GlobalConstants.GAME_MONEY);

        if (playerPrefsHasGameMoney || ObscuredPrefs.HasKey(GlobalConstants.GAME_MONEY)) {
            if (playerPrefsHasGameMoney)
                money = System.Convert.ToDouble(PlayerPrefs.GetString(GlobalConstants.GAME_MONEY));
            else
                money = System.Convert.ToDouble(ObscuredPrefs.GetString(GlobalConstants.GAME_MONEY));

            money_text.text = Utils.ParseNumber(money);

            // The upgrade count is only read when a money key exists.
            if (PlayerPrefs.HasKey(TOTAL_TRIPULATION_LEVELS_UPGRADED)) {
                totalTripulationLevelsUpgraded = PlayerPrefs.GetInt(TOTAL_TRIPULATION_LEVELS_UPGRADED);
            } else if (ObscuredPrefs.HasKey(TOTAL_TRIPULATION_LEVELS_UPGRADED)) {
                totalTripulationLevelsUpgraded = ObscuredPrefs.GetInt(TOTAL_TRIPULATION_LEVELS_UPGRADED);
            }
        }

        // Bad stored values fall back to 0: NaN, infinity or a negative balance.
        if (double.IsNaN(money) || double.IsInfinity(money) || money < 0) {
            money = 0;
            money_text.text = "0";
        }

        if (!overrideFame) {
            if (ObscuredPrefs.HasKey(GlobalConstants.QUEUED_FAME)) {
                queuedFame = ObscuredPrefs.GetLong(GlobalConstants.QUEUED_FAME);
            }
            if (ObscuredPrefs.HasKey(GlobalConstants.OBTAINED_FAME)) {
                obtainedFame = ObscuredPrefs.GetLong(GlobalConstants.OBTAINED_FAME);
            }
        } else {
            queuedFame = overridenQueuedFame;
            obtainedFame = overridenGivenFame;
        }

        if (PlayerPrefs.HasKey(GlobalConstants.POWER_IDOL)) {
            powerIdol = PlayerPrefs.GetInt(GlobalConstants.POWER_IDOL);
        } else if (ObscuredPrefs.HasKey(GlobalConstants.POWER_IDOL)) {
            powerIdol = ObscuredPrefs.GetInt(GlobalConstants.POWER_IDOL);
        }


        // Any value other than 1 shows the idol object.
        if (powerIdol == 1) {
            powerIdolGOStatic.SetActive(false);
        } else {
            powerIdolGOStatic.SetActive(true);
        }

        if (overrideMoney) {
            money = overridenMoney;
            money_text.text = Utils.ParseNumber(money);
        }

        // Both events fire after every value is loaded, so listeners see the final balance and
        // fame.
        if (OnFameUpdated != null) {
            OnFameUpdated(obtainedFame, queuedFame);
        }

        if (OnCheckMoneyAvailableEvent != null) {
            OnCheckMoneyAvailableEvent(money);
        }

        // Only writes a rating state of 0 when none exists, leaving a stored one as it is.
        if (!ObscuredPrefs.HasKey(GlobalConstants.RATING_STATE)) {
            ObscuredPrefs.SetInt(GlobalConstants.RATING_STATE, 0);
        }

        // A missing daily bonus falls back to the neutral multiplier 1.
        if (ObscuredPrefs.HasKey(GlobalConstants.GOLD_DAILY_BONUS)) {
            goldDailyRewardBonus = ObscuredPrefs.GetFloat(GlobalConstants.GOLD_DAILY_BONUS);
        } else {
            goldDailyRewardBonus = 1;
        }

        if (ObscuredPrefs.HasKey(GlobalConstants.DPS_DAILY_BONUS)) {
            dpsDailyRewardBonus = ObscuredPrefs.GetFloat(GlobalConstants.DPS_DAILY_BONUS);
        } else {
            dpsDailyRewardBonus = 1;
        }
    }

    public void SaveData() {
        ObscuredPrefs.SetLong(GlobalConstants.QUEUED_FAME, queuedFame);
        ObscuredPrefs.SetLong(GlobalConstants.OBTAINED_FAME, obtainedFame);
        // Saved and loaded in the current culture's number format.
        PlayerPrefs.SetString(GlobalConstants.GAME_MONEY, "" + money.ToString());
        PlayerPrefs.SetInt(GlobalConstants.POWER_IDOL, powerIdol);
        ObscuredPrefs.SetFloat(GlobalConstants.GOLD_DAILY_BONUS, goldDailyRewardBonus);
        ObscuredPrefs.SetFloat(GlobalConstants.DPS_DAILY_BONUS, dpsDailyRewardBonus);
        PlayerPrefs.SetInt(TOTAL_TRIPULATION_LEVELS_UPGRADED, totalTripulationLevelsUpgraded);

        // An infinite or NaN damage value is reported to analytics under the player's id, with the
        // id converted to a float; an id that is not numeric is sent as 0.
        if (double.IsInfinity(dpt) || double.IsInfinity(dps) || double.IsNaN(dpt) || double.IsNaN(dps)) {
            if (PlayerPrefs.HasKey(GlobalConstants.PLAYFAB_ID) || ObscuredPrefs.HasKey(GlobalConstants.PLAYFAB_ID)) {
                string id = "";
                if (PlayerPrefs.HasKey(GlobalConstants.PLAYFAB_ID)) {
                    id = PlayerPrefs.GetString(GlobalConstants.PLAYFAB_ID);
                } else {
                    id = ObscuredPrefs.GetString(GlobalConstants.PLAYFAB_ID);
                }
                float idValue;
                float.TryParse(id, out idValue);
                GameAnalytics.NewDesignEvent("Checks:Corrupt", idValue);
            }
        }
    }

    /// <summary>
    /// Does nothing while a screen already exists. The child objects are found by name.
    /// RemoveAllListeners clears only listeners added in code, not ones set in the inspector. The
    /// normal button reads totalMoneyReward when it is clicked, not the amount shown.
    /// </summary>
    private static void InstantiateGoldScreen(double totalMoneyMade) {
        if (goldScreenGO == null) {
            goldScreenGO = Instantiate(goldScreenPrefab);
            goldScreenGO.transform.Find("MoneyInfo").GetComponent<Text>().text = Utils.ParseNumber(totalMoneyMade);
            goldScreenGO.transform.Find("NormalGoldButton").GetComponent<Button>().onClick.RemoveAllListeners();
            goldScreenGO.transform.Find("NormalGoldButton").GetComponent<Button>().onClick.AddListener(delegate {
                GiveReward(totalMoneyReward);
            });

            goldScreenGO.transform.Find("DoubleGoldButton").GetComponent<Button>().onClick.RemoveAllListeners();
            goldScreenGO.transform.Find("DoubleGoldButton").GetComponent<Button>().onClick.AddListener(DoubleGold);
        }
    }

    /// <summary>
    /// Only starts the video. Payment comes from DoubleGoldVideoCompleted when the ad manager
    /// raises its completion event.
    /// </summary>
    private static void DoubleGold() {
        VideoAdsManager.videoID = 3;
        VideoAdsManager.ShowVideoAd();
    }

    /// <summary>
    /// A pending 1500 pays 3000. GiveReward then clears the pending amount, so a later completion
    /// adds 0.
    /// </summary>
    private void DoubleGoldVideoCompleted() {
        GiveReward(totalMoneyReward * 2);
    }

    /// <summary>
    /// Does nothing until a last saved time exists. A last compared time later than now counts as
    /// the clock going back: the gold given last time is taken away and no reward is offered.
    /// </summary>
    public static void CalculateGoldReward() {
        System.DateTime currentDate = GlobalMethods.GetCurrentTime();

        if (ObscuredPrefs.HasKey(GlobalConstants.LAST_SAVED_TIME)) {
            if (ObscuredPrefs.HasKey(GlobalConstants.LAST_COMPARED_TIME)) {
                System.TimeSpan difTimeCompared = GlobalMethods.CalculateTimeDifference(currentDate, GlobalMethods.ConvertKeyToDateTime(ObscuredPrefs.GetString(GlobalConstants.LAST_COMPARED_TIME)));

                // The whole span is checked, so a clock set back by whole minutes or hours counts too.
                if (difTimeCompared.TotalSeconds < 0) {
                    // Changes money directly, without AddMoney's rounding, label update or events.
                    money -= System.Convert.ToDouble(ObscuredPrefs.GetString(GlobalConstants.LAST_GIVEN_GOLD));
                    // Records now, so the next check measures from the earlier clock time.
                    ObscuredPrefs.SetString(GlobalConstants.LAST_COMPARED_TIME, GlobalMethods.GetCurrentTime().ToBinary().ToString());
                    return;
                }
            }

            System.TimeSpan difTime = GlobalMethods.CalculateTimeDifference(currentDate, GlobalMethods.ConvertKeyToDateTime(ObscuredPrefs.GetString(GlobalConstants.LAST_SAVED_TIME)));

            // Elapsed whole seconds: 1 day, 2 h, 3 min and 4 s gives 86400 + 7200 + 180 + 4, which
            // is 93784.
            int saveSeconds = (difTime.Days * 86400) + (difTime.Hours * 3600) + (difTime.Minutes * 60) + difTime.Seconds;

            ObscuredPrefs.SetString(GlobalConstants.LAST_COMPARED_TIME, GlobalMethods.GetCurrentTime().ToBinary().ToString());

            totalMoneyReward = GlobalMethods.GetMoneyMadePerSecond(saveSeconds);

            // Stored so that a later backward clock can take this amount away again.
            ObscuredPrefs.SetString(GlobalConstants.LAST_GIVEN_GOLD, totalMoneyReward.ToString());

            if (totalMoneyReward > 0) {
                InstantiateGoldScreen(totalMoneyReward);
            }
        }
    }

    /// <summary>
    /// Paid as a prize, so OnMoneyAdded is not raised. If gains are paused by Reset, AddMoney adds
    /// nothing, yet the pending reward is still cleared.
    /// </summary>
    private static void GiveReward(double totalMoneyMade) {
        if (goldScreenGO != null) {
            Destroy(goldScreenGO);
        }

        AddMoney(totalMoneyMade, true);

        totalMoneyReward = 0;
    }

    /// <summary>
    /// Clears the balance and pauses gains for three seconds. Queued fame moves into obtained fame:
    /// 12 obtained and 5 queued become 17 and 0. The idol, the daily bonuses and the artifact
    /// effects are kept.
    /// </summary>
    public void Reset() {
        money = 0;
        money_text.text = "0";
        CancelMoneyEarn();
        obtainedFame += queuedFame;
        queuedFame = 0;

        if (OnFameUpdated != null) {
            OnFameUpdated(obtainedFame, queuedFame);
        }

        for (int i = 0; i < numTripulantes; i++) {
            daño_tripulantes[i] = 0;
        }
        daño_capitan = 0;

        dps = 0;
        dpt = 1;
        totalTripulationLevelsUpgraded = 0;

        SetBasicMultipliers();
    }

    /// <summary>
    /// Starting values, with the current artifact percentages applied on top: a critical chance
    /// effect of 20 gives 3.6.
    /// </summary>
    private void SetBasicMultipliers() {
        globalDamageBonus = 1;
        globalGoldBonus = 1;
        criticalChance = 3;
        criticalDamage = 3;
        boxDropChance = 4;
        globalTapDamageBonus = 1;
        dpsToTapConversion = 0;
        goldVideoBonus = 1;
        mimicChance = 2;

        criticalChance += criticalChance * tapCriticalChanceArtifactEffect / 100;
        criticalDamage += criticalDamage * tapCriticalDamageArtifactEffect / 100;
        mimicChance += mimicChance * goldEnemyChanceArtifactEffect / 100;
    }

    /// <summary>
    /// Each call schedules its own DOTween delayed call. A second Reset within three seconds leaves
    /// the first call running, and that call turns gains back on early.
    /// </summary>
    private void CancelMoneyEarn() {
        canEarnMoney = false;
        DOVirtual.DelayedCall(3, ReactivateMoneyEarn);
    }

    private void ReactivateMoneyEarn() {
        canEarnMoney = true;
    }

    /// <summary>
    /// Assumes crewMembers and daño_tripulantes both hold at least 25 entries. The level-upgrade
    /// and double-gold video handlers are unsubscribed here.
    /// </summary>
    void OnDestroy() {
        // Clears the damage and crew references, so a later UpdateDPS before the next Start sums
        // zeros.
        for (int i = 0; i < crewMembers.Length; i++) {
            daño_tripulantes[i] = 0;
            crewMembers[i] = null;
        }

        Tripulation.OnLevelUpgraded -= OnLevelUpgraded;
        VideoAdsManager.onDoubleGoldVideoCompleted -= DoubleGoldVideoCompleted;
    }
}
