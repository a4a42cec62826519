/*
 * Runs one tappable enemy from spawn to death. Init picks a Spine skeleton from the asset loader
 * that Start looks up, decides whether the enemy is a mimic or a boss, loops the idle animation,
 * and after short delays makes itself the damage system's target and touchable. KillEnemy then
 * plays sounds, spawns coins, updates kill counters and either sub-level progress or fame, may
 * drop a cargo box, and finally hands the enemy back to the level controller. The static artifact
 * effects are shared by all enemies and are applied as percentage bonuses.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using DG.Tweening;

public class Enemy : MonoBehaviour
{
    //Private
    private int level;
    private double hitPoints;
    private double maxHitPoints;
    /// <summary>
    /// Base for the coin value in CoinCreation; unlike hitPoints, nothing in this class zeroes it
    /// on death.
    /// </summary>
    private double originalHitPoints;
    private bool isBoss;
    private bool isMimic;
    /// <summary>
    /// Boss countdown in seconds, starting at 30 plus the boss-time artifact bonus.
    /// </summary>
    private float timeToKill;
    private bool isDead;
    /// <summary>
    /// False until 0.25 s after Init and false again once the enemy dies.
    /// </summary>
    private bool canTouch;

    private DamageSystem ds;
    private LevelController lc;
    private SpriteRenderer sr;
    private GameController gc;
    private CoinManager cm;

    /// <summary>
    /// Seconds added to every boss's starting timer; the other three statics are percentages.
    /// </summary>
    private static int bossTimeArtifactEffect;
    private static double goldValueArtifactEffect;
    public static float boxProbalityArtifactEffect;
    public static float mimicGoldQuantityArtifactEffect;
    [SpineAnimation]
    public string idleAnim;
    [SpineAnimation]
    public string tapAnim;

    private SkeletonAnimation skeletonAnimation;
    private SkeletonDataAsset skelData;
    private string enemyName;
    private SkeletonAnimation boxSmokeAnimation;

    private AssetLoader assetLoader;

    public int moneyModifier = 1;


    public static event TutorialKillEnemy tutorialKillEnemy;

    public delegate void TutorialKillEnemy(TutorialManager.TUTORIAL_TYPES index);

    public static event TutorialFirstBoxDrop1 tutorialFirstBoxDrop1;

    public delegate void TutorialFirstBoxDrop1(TutorialManager.TUTORIAL_TYPES index);


    public static event TutorialFirstFame tutorialFirstFame;

    public delegate void TutorialFirstFame(TutorialManager.TUTORIAL_TYPES index);



    //Auxiliar Properties
    public bool IsBoss { get { return isBoss; } set { isBoss = value; } }
    public bool IsMimic { get { return isMimic; } set { isMimic = value; } }
    public double Hitpoints { get { return hitPoints; } set { hitPoints = value; } }
    public double MaxHitpoints { get { return maxHitPoints; } set { maxHitPoints = value; } }
    public double OriginalHitpoints { get { return originalHitPoints; } set { originalHitPoints = value; } }
    public int Level { get { return level; } set { level = value; } }
    public bool IsDead { get { return isDead; } set { isDead = value; } }
    public bool CanTouch { get { return canTouch; } set { canTouch = value; } }

    public static int BossTimeArtifactEffect { set { bossTimeArtifactEffect = value; } }

    public static float BoxProbalityArtifactEffect { set { boxProbalityArtifactEffect = value; } }

    public static double GoldValueArtifactEffect { set { goldValueArtifactEffect = value; } }

    public static float MimicGoldQuantityArtifactEffect { set { mimicGoldQuantityArtifactEffect = value; } }

    public float TimeToKill
    {
        get { return timeToKill; }
        set
        {
            timeToKill = value;
            // Any assignment that leaves the timer at zero or below starts LeaveBossBattle on the
            // level controller.
            if (timeToKill <= 0)
            {
                lc.StartCoroutine(lc.LeaveBossBattle());
            }
        }
    }

    //Initialization

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        // One shared smoke effect, found by its scene path, is moved to each dropped box.
        boxSmokeAnimation = GameObject.Find("Game/boxEffect").GetComponent<SkeletonAnimation>();
    }

    private void Start()
    {
        lc = GlobalReferences.gameController.GetComponent<LevelController>();
        gc = GlobalReferences.gameController.GetComponent<GameController>();
        ds = GlobalReferences.gameController.GetComponent<DamageSystem>();
        cm = GlobalReferences.gameController.GetComponent<CoinManager>();

        assetLoader = GlobalReferences.assetLoader.GetComponent<AssetLoader>();
    }

    public void Init(bool loadPreviousBoss = false, string name = "NONE")
    {

        if (loadPreviousBoss)
        {
            skelData = assetLoader.GetEnemyByName(name);
        }
        else
        {
            skelData = assetLoader.GetOrderedEnemy();
        }

        // A mimic is recognised only by its skeleton data asset name.
        isMimic = skelData.name == "E_0_0_SkeletonData";

        skeletonAnimation.skeletonDataAsset = skelData;
        // Reset rebuilds the skeleton after the data asset is swapped, before any animation is
        // queued.
        skeletonAnimation.Reset();

        // Idle loops on track 1, the same track SetHurtAnim uses, so taps interrupt it and idle is
        // queued back.
        skeletonAnimation.state.AddAnimation(1, idleAnim, true, 0f);

        skeletonAnimation.state.TimeScale = 2;
        level = LevelController.worldLevel;
        // Every fifth world level is a boss, e.g. level 15 is a boss and level 17 is not.
        isBoss = (level % 5) == 0;


        timeToKill = 30 + bossTimeArtifactEffect;
        enemyName = skelData.name;

        skeletonAnimation.state.Complete += AnimationComplete;

        // Becomes the damage target at 0.1 s but can only be tapped from 0.25 s.
        DOVirtual.DelayedCall(0.1f, SetAsEnemy);
        DOVirtual.DelayedCall(0.25f, SetTouchable);
    }

    /// <summary>
    /// When a track finishes an animation, mimics get a full skeleton reset and other enemies only
    /// return to the setup pose.
    /// </summary>
    void AnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (isMimic)
        {
            skeletonAnimation.Reset();
        }
        else
        {
            skeletonAnimation.skeleton.SetToSetupPose();
        }
    }

    private void SetAsEnemy()
    {
        //Set this enemy as the current target
        ds.SetEnemy(this);
    }

    public void SetTouchable()
    {
        canTouch = true;
    }

    public void KillEnemy()
    {
        // Launch first killing enemy event
        if (tutorialKillEnemy != null)
        {
            tutorialKillEnemy(TutorialManager.TUTORIAL_TYPES.TUT_TAP);
        }

        // The coroutine runs on the AudioManager, so destroying this enemy does not cut the coin
        // sounds short.
        AudioManager.instance.StartCoroutine(AudioManager.instance.RandomizeCoins(AudioManager.instance.s_coinDrop));
        AudioManager.instance.PlaySFX(AudioManager.SFX.EnemyDies);

        canTouch = false;
        isDead = true;

        // Coins are created before anything else changes; CoinCreation also hides the enemy by
        // zeroing its scale.
        CoinCreation();

        // Hit points are zeroed before the box roll, which reads the full hit points instead.
        hitPoints = 0;

        if (isBoss)
        {
            LevelController.numBossesKilled++;
            CheckFameAddition();
        }
        else
        {
            LevelController.numEnemiesKilled++;
            // Only normal kills advance the sub-level; bosses advance the level in DestroyEnemy.
            lc.AddSubLevel();
        }

        CargoBoxCreation();

        // Runs last because it clears the damage system's target and hands the enemy to the level
        // controller.
        DestroyEnemy();
    }

    private void CoinCreation()
    {
        // Coin count equals the world level up to 3, e.g. level 2 gives 2 coins, and bosses and
        // mimics always give 10.
        int coins = 0;
        if (LevelController.worldLevel < 3) {
            coins = LevelController.worldLevel;
        } else {
            coins = 3;
        }

        if (isBoss || isMimic)
        {
            coins = 10;
        }

        Vector3 coinSpawn = transform.position;
        Vector3 worldWidth = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));

        // Spawn x is picked within 10% of the screen's right-edge world x on either side of the
        // enemy.
        coinSpawn.x = Random.Range(coinSpawn.x - worldWidth.x * 0.1f, coinSpawn.x + worldWidth.x * 0.1f);

        gameObject.transform.localScale = new Vector3(0f, 0f, 0f);

        double coinVal;

        if (isMimic)
        {
            // Worked example with all bonuses at 1: 1500 original hit points at level 50 gives
            // ceil(100) = 100 gold, 33.3 per coin for 3 coins. The level factor is 1.025 raised to
            // levels above 75, capped at 3, which it reaches from level 120. Mimics multiply by 10
            // before the split and then add their artifact percentage.
            coinVal = System.Math.Ceiling((originalHitPoints / 15) * Mathf.Min(3f, Mathf.Pow(1.025f, Mathf.Max(0, level - 75))) * GameController.GlobalGoldBonus * moneyModifier * GameController.GoldDailyBonus * GameController.GoldVideoBonus * FriendsArtifact.ExtraGold * 10) / coins;
            coinVal += coinVal * mimicGoldQuantityArtifactEffect / 100;
        }
        else
        {
            coinVal = System.Math.Ceiling((originalHitPoints / 15) * Mathf.Min(3f, Mathf.Pow(1.025f, Mathf.Max(0, level - 75))) * GameController.GlobalGoldBonus * moneyModifier * GameController.GoldDailyBonus * GameController.GoldVideoBonus * FriendsArtifact.ExtraGold) / coins;
        }

        // The percentage bonuses compound, so 20% and then 10% give 1.2 × 1.1 = 1.32 times the
        // value.
        coinVal += coinVal * goldValueArtifactEffect / 100;
        coinVal += coinVal * TreasuresManager.GoldQuantityEffect / 100;

        // Every coin carries the same value, so the total gold is coinVal times the coin count.
        for (int i = 0; i < coins; i++)
        {
            cm.CreateCoin(coinVal, coinSpawn, "enemy");
        }
    }

    /// <summary>
    /// A level 100 boss first adds one queued fame point, then any pending givenFame is queued, and
    /// the pending amount is cleared.
    /// </summary>
    private void CheckFameAddition()
    {
        // Priorize Boss 100 fame bonus, then kill boss fame.
        if (level == 100)
        {
            GameController.AddQueuedFame(1);

            if (!Global.GlobalVariables.GetTutorialCompleted(9))
            {
                // Subscribes before instantiating so the event is sent once the new tutorial
                // finishes its init; an existing tutorial gets it straight away.
                TutorialManager.OnFinishedInit += SendTutorialEvent;
                if (Global.GlobalVariables.tutorialGO == null)
                {
                    Global.GlobalVariables.InstantiateTutorial();
                }
                else
                {
                    SendTutorialEvent();
                }
            }
        }
        if (LevelController.givenFame > 0)
        {
            GameController.AddQueuedFame(LevelController.givenFame);
        }

        LevelController.givenFame = 0;
        LevelController.resetGivenFame = true;
    }

    private void SendTutorialEvent()
    {
        // Unsubscribes itself, so the tutorial event fires at most once per subscription.
        TutorialManager.OnFinishedInit -= SendTutorialEvent;

        if (tutorialFirstFame != null)
        {
            tutorialFirstFame(TutorialManager.TUTORIAL_TYPES.TUT_FIRST_FAME);
        }
    }

    private void DestroyEnemy()
    {

        hitPoints = 0;
        if (isBoss)
        {
            lc.ResetBossName();
            // A boss on a multiple of 10 also advances the world map before the level is added.
            if (level % 10 == 0)
            {
                lc.IncrementWorldMap();

                // UI: Show world map transition title. Show it before updating worldLevel.
                if (LevelController.worldLevel > 1 && !Wheel.isPlayingWheel)
                {
                    lc.ShowtransitionScreen();
                }

                lc.AddLevel();
                // level follows the new world level after AddLevel.
                level = LevelController.worldLevel;

            }
            else
            {
                lc.AddLevel();
                level = LevelController.worldLevel;
            }

            lc.DestroyEnemy(true);

        }
        else
        {
            lc.DestroyEnemy(false);

        }

        ds.SetEnemyNull();
    }

    private void CargoBoxCreation()
    {
        // No box can drop while five or more are floating or stored.
        if (Warehouse.boxesInWater + Warehouse.currentBoxes < 5)
        {
            // Range(int, int) excludes the maximum, so this rolls 1 to 100. A drop chance of 100
            // therefore always drops.
            int boxProbability = UnityEngine.Random.Range(1, 101);

            float boxDropBase = GameController.BoxDropChance;
            // Bonuses compound here too, e.g. base 10 with a 50% artifact gives 15, and a further
            // 20% treasure effect gives 18.
            boxDropBase += boxDropBase * boxProbalityArtifactEffect / 100;
            boxDropBase += boxDropBase * TreasuresManager.BoxProbabilityEffect / 100;

            // The time the enemy's full life takes at the current DPS (hitPoints is already 0 here).
            double killDuration = maxHitPoints / GameController.dps;

            // After going back to a previous level, a drop also needs the kill to have taken over
            // 1.5 s at current DPS, e.g. 300 max hit points at 100 DPS gives 3 s, which qualifies.
            if ((!lc.wentToPreviousLevel && boxProbability <= boxDropBase) || (lc.wentToPreviousLevel && killDuration > 1.5 && boxProbability <= boxDropBase))
            {
                if (tutorialFirstBoxDrop1 != null)
                {
                    tutorialFirstBoxDrop1(TutorialManager.TUTORIAL_TYPES.TUT_WAREHOUSE1BOX1);
                }
            
                var box = Instantiate(Resources.Load("Prefabs/CargoBox")) as GameObject;
                // One unit closer in z than the enemy.
                box.transform.position = new Vector3(this.gameObject.transform.position.x, this.gameObject.transform.position.y, this.gameObject.transform.position.z - 1);
                // Counting the box here makes it part of the five-box cap.
                Warehouse.boxesInWater++;

                boxSmokeAnimation.gameObject.transform.position = box.transform.position;
                // The shared smoke plays once at the box position.
                boxSmokeAnimation.state.SetAnimation(0, "Idle_yellow", false);

            }

        }
    }

    //Animations
    public void SetHurtAnim()
    {
        skeletonAnimation.state.SetAnimation(1, tapAnim, false);
        skeletonAnimation.state.AddAnimation(1, idleAnim, true, 0f);
    }

    public void SetIdleAnim()
    {
    }

    public void HitByCannon()
    {
        // Removes ten times the tap damage; it does not check for death.
        hitPoints -= GameController.dpt * 10;
    }

    public string GetEnemyName()
    {
        return enemyName;
    }

    /// <summary>
    /// Only skeleton names E_1_0 to E_10_0 map to localised names at indices 0 to 9; anything else,
    /// including the mimic skeleton, returns an empty string.
    /// </summary>
    public string GetRealName()
    {
        string skeletonDataName = GetEnemyName();

        for (int i = 1; i < 11; i++)
        {
            if (skeletonDataName == "E_" + i + "_0_SkeletonData")
            {
                return LM.GetText(Global.GlobalConstants.T_ENEMY_NAMES, i - 1);
            }
        }

        return string.Empty;
    }

    private void OnDestroy()
    {
        // Removes the tutorial handler in case the enemy is destroyed before the tutorial finishes
        // its init.
        TutorialManager.OnFinishedInit -= SendTutorialEvent;
    }
}
