using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Deals the damage to the current enemy: the captain's taps (and the auto tap skill) with critical
/// hits, the crew's damage per second, and the boss timer. It also gives each new enemy its hit
/// points. While the game is stopped (wheel, world transition) nothing is dealt.
/// </summary>
public class DamageSystem : MonoBehaviour
{
    public delegate void TapDamageDealt(double damage);
    public static event TapDamageDealt OnTapDamageDealt;

    public delegate void EnemyKilled();
    public static event EnemyKilled OnEnemyKilled;

    public delegate void BossKilled();
    public static event BossKilled OnBossKilled;

    public static long numTaps;

    private static float tapDamageArtifactEffect;
    private static float bossLifeArtifactEffect;

    // Bosses every 10 levels have ten times the life of an enemy, mini bosses five times.
    const double BOSS_LIFE = 10;
    const double MINI_BOSS_LIFE = 5;

    public Text hitpointsText;
    public Text bossTimeText;

    private Enemy enemy;
    private bool isGameStopped;
    private CaptainAnimation captainAnimation;

    public static float TapDamageArtifactEffect
    {
        get { return tapDamageArtifactEffect; }
        set { tapDamageArtifactEffect = value; }
    }

    /// <summary>
    /// Percentage added to a boss's life; negative values shorten it.
    /// </summary>
    public static float BossLifeArtifactEffect
    {
        get { return bossLifeArtifactEffect; }
        set { bossLifeArtifactEffect = value; }
    }

    /// <summary>
    /// Statics outlive a scene load, so they start again here, before any data loads.
    /// </summary>
    void Awake()
    {
        numTaps = 0;
        tapDamageArtifactEffect = 0;
        bossLifeArtifactEffect = 0;
    }

    void Start()
    {
        captainAnimation = GlobalReferences.captain.captainGO.GetComponent<CaptainAnimation>();
        ShowTexts();
    }

    void Update()
    {
        if (isGameStopped)
            return;

        // One input source per platform, so a touch that also moves the mouse counts once.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            CheckMobileInput();
        else
            CheckInput();

        if (enemy != null && !enemy.IsDead && GameController.dps > 0)
            Hit(GameController.dps * Time.deltaTime);

        if (enemy != null && enemy.IsBoss)
        {
            float timeLeft = enemy.TimeToKill - Time.deltaTime;
            if (timeLeft <= 0)
            {
                // Time is up: the setter starts LeaveBossBattle, which removes this boss.
                Enemy boss = enemy;
                SetEnemyNull();
                boss.TimeToKill = 0;
            }
            else
            {
                enemy.TimeToKill = timeLeft;
            }
        }

        ShowTexts();
    }

    void CheckMobileInput()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                Tap();
        }
    }

    void CheckInput()
    {
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
            Tap();
    }

    /// <summary>
    /// A player's tap: counted, animated, and dealt as tap damage. Between enemies it does nothing.
    /// </summary>
    void Tap()
    {
        if (!CanHit())
            return;

        numTaps++;
        captainAnimation.AddTap();
        captainAnimation.ChangeAttackAnim();
        DealTapDamage();
    }

    /// <summary>
    /// Called repeatedly by name while the auto tap skill runs.
    /// </summary>
    public void AutoTap()
    {
        if (isGameStopped || !CanHit())
            return;

        DealTapDamage();
    }

    bool CanHit()
    {
        return enemy != null && enemy.CanTouch && !enemy.IsDead;
    }

    /// <summary>
    /// The captain's damage per tap; a critical hit (CriticalChance percent, raised by treasures) multiplies it by
    /// CriticalDamage.
    /// </summary>
    void DealTapDamage()
    {
        double damage = GameController.dpt;

        // A treasure's critical chance raises the game's chance by its percent, as the artifacts do.
        float criticalChance = GameController.CriticalChance + GameController.CriticalChance * TreasuresManager.CriticProbabilityEffect / 100;
        if (UnityEngine.Random.Range(0f, 100f) < criticalChance)
        {
            damage *= GameController.CriticalDamage;
            AudioManager.instance.PlaySFX(AudioManager.SFX.TapCritical);
        }
        else
        {
            AudioManager.instance.RandomizeSfx(AudioManager.instance.s_tap1, AudioManager.instance.s_tap2, AudioManager.instance.s_tap3, AudioManager.instance.s_tap4);
        }

        enemy.SetHurtAnim();

        if (OnTapDamageDealt != null)
            OnTapDamageDealt(damage);

        Hit(damage);
    }

    void Hit(double damage)
    {
        enemy.Hitpoints -= damage;

        if (enemy.Hitpoints <= 0)
        {
            Enemy killed = enemy;
            bool isBoss = killed.IsBoss;

            // KillEnemy pays the coins, moves the level on and clears the target.
            killed.KillEnemy();
            SetEnemyNull();

            if (isBoss)
            {
                if (OnBossKilled != null)
                    OnBossKilled();
            }
            else
            {
                if (OnEnemyKilled != null)
                    OnEnemyKilled();
            }
        }
    }

    /// <summary>
    /// Makes the enemy the target and gives it its life for its level: 10 * (1.6^(L-1) + L - 1)
    /// with L capped at 140, times 1.15 per level above 140 (the coin base the gold formulas use),
    /// more for bosses, where the boss life artifact and held treasures apply.
    /// </summary>
    public void SetEnemy(Enemy e)
    {
        int level = Math.Max(e.Level, 1);
        int cappedLevel = Math.Min(level, 140);
        double life = Math.Ceiling(10 * (Math.Pow(1.6f, cappedLevel - 1) + cappedLevel - 1) * Math.Pow(1.15f, Math.Max(level - 140, 0)));

        if (e.IsBoss)
        {
            life *= level % 10 == 0 ? BOSS_LIFE : MINI_BOSS_LIFE;
        }

        e.OriginalHitpoints = life;

        if (e.IsBoss)
        {
            // The artifacts' effect is negative; the treasures' is kept positive and shown with a minus.
            life = Math.Ceiling(life + life * (bossLifeArtifactEffect - TreasuresManager.BossLifeEffect) / 100);
        }

        e.MaxHitpoints = life;
        e.Hitpoints = life;
        e.IsDead = false;

        enemy = e;
        ShowTexts();
    }

    public void SetEnemyNull()
    {
        enemy = null;
        ShowTexts();
    }

    /// <summary>
    /// true stops taps, damage per second and the boss timer; false lets them go on.
    /// </summary>
    public void StopGame(bool stop)
    {
        isGameStopped = stop;
    }

    void ShowTexts()
    {
        if (enemy == null)
        {
            hitpointsText.text = string.Empty;
            bossTimeText.text = string.Empty;
            return;
        }

        hitpointsText.text = Utils.ParseNumber(Math.Ceiling(Math.Max(enemy.Hitpoints, 0))) + " / " + Utils.ParseNumber(enemy.MaxHitpoints);
        bossTimeText.text = enemy.IsBoss ? enemy.TimeToKill.ToString("F1") : string.Empty;
    }
}
