/*
 * Runs level progression: it keeps a static world level and sub-level, spawns one pooled enemy per
 * step, and on every fifth level shows boss banners and enter or leave buttons. Normal play goes
 * AddSubLevel, then AddLevel when the sub-levels wrap, then the SpawnEnemy coroutine. The boss
 * buttons go through EnterBossBattle and LeaveBossBattle, which change the level and then rejoin
 * that path. The state lives in static fields shared with the static artifact setters. LoadData
 * relies on Start having cached the sub-level text, and it creates the pool and enemy that every
 * later spawn and destroy uses.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage;
using CodeStage.AntiCheat;
using CodeStage.AntiCheat.ObscuredTypes;
using DG;
using DG.Tweening;
using Global;
using Spine.Unity;
using GameAnalyticsSDK;

public class LevelController : MonoBehaviour, IData, IReseteable
{
	public delegate void AddLevelEvent();

	public delegate void LevelLoaded();

	/// <summary>
	/// Raised at the end of AddLevel, and only once the new level is above 1.
	/// </summary>
	public static event AddLevelEvent OnLevelAdded;

	public static event LevelLoaded OnLevelLoaded;
	
	[Header("Levels (El nivel que pongas se guarda!")]
	public bool overrideWorldLevel = false;
	public int goToWorldLevel = 1;
	public int goToWorldSubLevel = 1;
	
	[Header("Enemies")]
	public Button enterBossButton;
	public Button leaveBossButton;

	public GameObject pooledGameObject;
	public Text fameText;

	public static int worldLevel = 0;
	/// <summary>
	/// One-based counter; the text shows worldSubLevel - 1, so sub-level 4 with a max of 10 reads
	/// "3 / 10".
	/// </summary>
	static int worldSubLevel = 0;
	static int initialMaxSubLevel = 0;
	/// <summary>
	/// Equals initialMaxSubLevel plus the bonus passed to MaxSubLevelArtifactEffect.
	/// </summary>
	static int maxSubLevel = 0;

	/// <summary>
	/// Raised by AddLevel but never lowered by RemoveLevel, so CalculateStoreFame sees the best
	/// level reached.
	/// </summary>
	public static ObscuredInt highestZone;

	public static long numEnemiesKilled = 0;
	public static long numBossesKilled = 0;

	[Header("World Maps")]
	public Sprite[] worldMapSprites = new Sprite[9];
	public GameObject backgroundToChange;
	GameObject transitionScreen;
	public GameObject transitionScreenPrefab;
	public GameObject[] wavesGO = new GameObject[5];
	public SkeletonDataAsset[] wavesSkeletons = new SkeletonDataAsset[9];
	public Text bossTextImage1;
	public Text bossTextImage2;
	public Image bg1;
	public Image bg2;
	Vector3 T_bossTextImage1;
	Vector3 T_bossTextImage2;
	Vector3 T_bg1;
	Vector3 T_bg2;

	Text worldCompletedText;
	Text newLevelText;
	Text levelText;
	static Text subLevelText;
	Image bgImage;

	GameObject enemyReference;
	Enemy enemyScript;
	FastPool fastPool;

	DamageSystem ds;
	SpriteRenderer bgTochangeSpriteRenderer;
	static Text worldSubLevelTextComponent;
	AssetLoader al;

	WaitForSeconds superShortWait = new WaitForSeconds(.1f);
	WaitForSeconds shortWait = new WaitForSeconds(.2f);
	WaitForSeconds mediumWait = new WaitForSeconds(2f);
	WaitForSeconds longWait = new WaitForSeconds(2.5f);

	/// <summary>
	/// "NONE" means no boss is remembered; RemoveLevel stores the current enemy's name, and
	/// SpawnEnemy reuses it on levels divisible by 5 until ResetBossName clears it.
	/// </summary>
	string bossNameReference = "NONE";

	SkeletonAnimation[] wavesSkAnim = new SkeletonAnimation[5];

	// Fame
	public static ObscuredLong givenFame;
	/// <summary>
	/// Gate for CalculateFameToGive, which rolls fame only while this is true and then sets it
	/// false.
	/// </summary>
	public static ObscuredBool resetGivenFame;
	
	// Artifact
	static float fameProbabilityArtifactEffect = 0;
	static float fameQuantityArtifactEffect = 0;
	
	// Artifact
	static int initialLevelArtifactEffect = 0;

	/// <summary>
	/// True after leaving a boss: AddSubLevel respawns without advancing, and Check shows the enter
	/// button.
	/// </summary>
	public bool wentToPreviousLevel = false;
	bool needsToLoadSameBoss = false;

	public static int worldMapIndex = 0;
	public const int MAX_MAP_SPRITES = 10;

	/// <summary>
	/// Static fields keep their values across scene loads, so every one is reset here before this
	/// instance registers itself with DataManager.
	/// </summary>
	void Start()
	{
		worldSubLevelTextComponent = null;

		// Reset static
		givenFame = 0;
		resetGivenFame = true;
		fameProbabilityArtifactEffect = 0;
		fameQuantityArtifactEffect = 0;
		initialLevelArtifactEffect = 0;
		worldLevel = 0;
		worldSubLevel = 0;
		initialMaxSubLevel = 10;
		maxSubLevel = 10;
		highestZone = 1;
		numEnemiesKilled = 0;
		numBossesKilled = 0;
		subLevelText = null;
		worldMapIndex = 0;

		DataManager.ReseteableObjects.Add(this);

		ds = GlobalReferences.gameController.GetComponent<DamageSystem>();
		bgTochangeSpriteRenderer = backgroundToChange.GetComponent<SpriteRenderer>();
		// Cached statically so MaxSubLevelArtifactEffect can fall back to it before LoadData has
		// set subLevelText.
		worldSubLevelTextComponent = GameObject.Find("Menu/UI/Top/Canvas/WorldSubLevel").GetComponent<Text>();
		al = gameObject.transform.parent.Find("AssetLoader").GetComponent<AssetLoader>();

		T_bossTextImage1 = bossTextImage1.transform.localPosition;
		T_bossTextImage2 = bossTextImage2.transform.localPosition;
		T_bg1 = bg1.transform.localPosition;
		T_bg2 = bg2.transform.localPosition;
		
		for (int i = 0; i < wavesGO.Length; i++)
		{
			wavesSkAnim[i] = wavesGO[i].GetComponent<SkeletonAnimation>();
		}

		// Both handlers are coroutines because each waits one frame before changing the level.
		enterBossButton.onClick.AddListener(() => { StartCoroutine(EnterBossBattle()); });
		leaveBossButton.onClick.AddListener(() => { StartCoroutine(LeaveBossBattle()); });
		DataManager.DataObjects.Add(this);
	}

	/// <summary>
	/// While wentToPreviousLevel is set, the level isn't incremented and only the respawn and UI
	/// refresh run. Every tenth level saves prefs and spawns on the next frame: going from 9 to 10
	/// gives 10 % 10 == 0, so SaveLocalPrefs runs and there is no 0.2 s wait.
	/// </summary>
	public void AddLevel()
	{
		if (!wentToPreviousLevel)
		{
			if (worldLevel > 1)
			{
				GameAnalytics.NewProgressionEvent (GAProgressionStatus.Complete, "Level " + worldLevel);
			}
			
			worldLevel++;
		}
		
		if (worldLevel > highestZone)
		{
			highestZone = worldLevel;
		}
		
		if (worldLevel % MAX_MAP_SPRITES == 0)
		{
			DataManager.SaveLocalPrefs();
			StartCoroutine(SpawnEnemy(null));
		}
		else
		{
			StartCoroutine(SpawnEnemy(shortWait));
		}

		levelText.text = worldLevel.ToString();
		subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;

		if (OnLevelAdded != null && worldLevel > 1)
        {
            OnLevelAdded();
        }
		
		CheckBossButtonStatus();

		GameAnalytics.NewProgressionEvent (GAProgressionStatus.Start, "Level " + worldLevel);
	}

	/// <summary>
	/// The sub-level wraps when it is a multiple of maxSubLevel. With a max of 10, sub-level 10
	/// becomes 1 and AddLevel runs, and sub-level 0 just after Start also goes to AddLevel.
	/// Otherwise it increments and spawns, on the next frame on boss levels or after 0.2 s
	/// elsewhere.
	/// </summary>
	public void AddSubLevel()
	{
		StopCoroutine(SpawnEnemy(null));
		if (!wentToPreviousLevel)
		{
			if (worldSubLevel % maxSubLevel == 0)
			{
				worldSubLevel = 1;
				AddLevel();
			}
			else
			{
				worldSubLevel++;
				if (worldLevel % 5 == 0)
				{
					StartCoroutine(SpawnEnemy(null));
				}
				else
				{
					StartCoroutine(SpawnEnemy(shortWait));
				}
			}

			// Boss levels hide the sub-level counter.
			if (worldLevel % 5 == 0)
			{
				subLevelText.text = string.Empty; 
			}
			else
			{
				subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;
			}

		}
		else
		{
			// After leaving a boss, the counters stay as they are and a new enemy is spawned at
			// the current level.
			if (worldLevel % 5 == 0)
			{
				StartCoroutine(SpawnEnemy(null));
			}
			else
			{
				StartCoroutine(SpawnEnemy(shortWait));
			}
		}
		
		CheckBossButtonStatus();
	}

	/// <summary>
	/// Moves back one level and shows its last sub-level. For example, leaving level 15 with a max
	/// of 10 gives level 14 and "10 / 10", since this text skips the -1.
	/// </summary>
	public void RemoveLevel()
	{
		// The name is captured only once, so repeated leaves keep the first boss.
		if (bossNameReference == "NONE")
		{
			bossNameReference = enemyScript.GetEnemyName();
		}

		worldLevel--;
		worldSubLevel = maxSubLevel;
		levelText.text = worldLevel.ToString();
		subLevelText.text = worldSubLevel + " / " + maxSubLevel;
		
		CheckBossButtonStatus();

		StartCoroutine(SpawnEnemy(null));
	}

	/// <summary>
	/// Restarts at 1 + initialLevelArtifactEffect, so a bonus of 4 starts at level 5. Enemy assets
	/// are unloaded and the initial set reloaded before the new spawn.
	/// </summary>
	public void Reset()
	{
		ds.SetEnemyNull();

		wentToPreviousLevel = false;
		fameText.transform.parent.gameObject.SetActive(false);
		fameText.text = string.Empty;
		givenFame = 0;
		worldLevel = 1 + initialLevelArtifactEffect;
		worldSubLevel = 1;
		worldMapIndex = 0;
		levelText.text = worldLevel.ToString();
		subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;
		ChangeWorldBackground();
		enterBossButton.gameObject.SetActive(false);
		leaveBossButton.gameObject.SetActive(false);
		DestroyEnemy();
		al.UnloadAllEnemies();
		al.LoadInitialEnemies();

		StartCoroutine(SpawnEnemy(null));
	}

	/// <summary>
	/// Both buttons stay unclickable for 0.1 s, until Check decides which one is visible.
	/// </summary>
	void CheckBossButtonStatus()
	{
		enterBossButton.interactable = false;
		leaveBossButton.interactable = false;
		DOVirtual.DelayedCall(.1f, Check);
	}

	/// <summary>
	/// On a boss level without a prior leave, the leave button appears only from level 15, so level
	/// 10 shows neither button. After a leave, a normal level shows the enter button.
	/// </summary>
	void Check()
	{
		enterBossButton.interactable = true;
		leaveBossButton.interactable = true;
		if (wentToPreviousLevel)
		{
			if (worldLevel % 5 == 0)
			{
				MoveBossBattleTexts();
				enterBossButton.gameObject.SetActive(false);
				leaveBossButton.gameObject.SetActive(true);
				subLevelText.text = string.Empty;
			}
			else
			{
				enterBossButton.gameObject.SetActive(true);
				leaveBossButton.gameObject.SetActive(false);
			}
		}
		else
		{
			if (worldLevel % 5 == 0)
			{
				MoveBossBattleTexts();
				enterBossButton.gameObject.SetActive(false);
				if (worldLevel >= 15)
				{
					leaveBossButton.gameObject.SetActive(true);
				}
				else
				{
					leaveBossButton.gameObject.SetActive(false);
				}
				subLevelText.text = string.Empty;
			}
			else
			{
				enterBossButton.gameObject.SetActive(false);
				leaveBossButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// DestroyEnemy(true) clears wentToPreviousLevel, so the flag must be set after it or
	/// RemoveLevel would run with it false.
	/// </summary>
	public IEnumerator LeaveBossBattle()
	{
		DestroyEnemy(true);
		ds.SetEnemyNull();
		wentToPreviousLevel = true;
		yield return null;
		RemoveLevel();
	}

	/// <summary>
	/// Level 14 becomes 15 with sub-level 1. After one frame, AddSubLevel raises the sub-level to 2
	/// and spawns on the next frame because 15 % 5 == 0.
	/// </summary>
	public IEnumerator EnterBossBattle()
	{
		ds.SetEnemyNull();	
		DestroyEnemy();
		worldLevel++;
		worldSubLevel = 1;
		levelText.text = worldLevel.ToString();
		subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;
		wentToPreviousLevel = false;
		yield return null;
		AddSubLevel();
		enterBossButton.gameObject.SetActive(false);
		leaveBossButton.gameObject.SetActive(true);
	}

	public void ResetBossName()
	{
		bossNameReference = "NONE";
	}

	/// <summary>
	/// Every tenth level shows "BOSS" with the current enemy's real name on a second banner; other
	/// multiples of 5 show only "MINI BOSS". Each banner grows over 1 s and shrinks over 1 s while
	/// its text slides to centre and then out to ±1100.
	/// </summary>
	void MoveBossBattleTexts()
	{
		if (worldLevel % MAX_MAP_SPRITES == 0)
		{
			bossTextImage1.text = "BOSS";
			bossTextImage2.text = enemyScript.GetRealName();
			bg2.gameObject.SetActive(true);
			bossTextImage2.gameObject.SetActive(true);
		}
		else
		{
			bossTextImage1.text = "MINI BOSS";
			bg2.gameObject.SetActive(false);
			bossTextImage2.gameObject.SetActive(false);
		}

		// Positions and scales are reset first so a repeated call starts from the same pose.
		bossTextImage1.transform.localPosition = T_bossTextImage1;
		bossTextImage2.transform.localPosition = T_bossTextImage2;
		bg1.transform.localScale = new Vector3(bg1.transform.localScale.x, 0, bg1.transform.localScale.z);
		bg2.transform.localScale = new Vector3(bg2.transform.localScale.x, 0, bg2.transform.localScale.z);

		float speed = 1f;

		Sequence bgMove1 = DOTween.Sequence();

		bgMove1.Append(bg1.transform.DOScaleY(1f, speed).SetEase(Ease.OutQuint));
		bgMove1.Append(bg1.transform.DOScaleY(0f, speed).SetEase(Ease.InQuint));

		Sequence bgMove2 = DOTween.Sequence();
		
		bgMove2.Append(bg2.transform.DOScaleY(1f, speed).SetEase(Ease.OutQuint));
		bgMove2.Append(bg2.transform.DOScaleY(0f, speed).SetEase(Ease.InQuint));

		Sequence txtMove1 = DOTween.Sequence();

		txtMove1.Append(bossTextImage1.transform.DOLocalMoveX(0f, speed, false).SetEase(Ease.OutQuint));
		txtMove1.Append(bossTextImage1.transform.DOLocalMoveX(1100f, speed, false).SetEase(Ease.InQuint));
		
		Sequence txtMove2 = DOTween.Sequence();

		txtMove2.Append(bossTextImage2.transform.DOLocalMoveX(0f, speed, false).SetEase(Ease.OutQuint));
		txtMove2.Append(bossTextImage2.transform.DOLocalMoveX(-1100f, speed, false).SetEase(Ease.InQuint));
	}

	/// <summary>
	/// Waits one frame when waitFor is null, otherwise the given delay. It then initializes the
	/// cached Enemy, takes an instance from the pool at zero scale and tweens it over 0.2 s to 1.2,
	/// or 1.4 for bosses.
	/// </summary>
	IEnumerator SpawnEnemy(WaitForSeconds waitFor)
	{
		if (waitFor == null)
			yield return null;
		else
			yield return waitFor;

		if (bossNameReference != "NONE" && (worldLevel % 5 == 0))
		{
			enemyScript.Init(true, bossNameReference);
		}
		else
		{
			enemyScript.Init(false, "NONE");
		}

		enemyReference = fastPool.FastInstantiate(new Vector3(0f, 148f, 426f), Quaternion.identity, null);
		enemyReference.transform.localScale = Vector2.zero;

		// The integer overload returns 0..99, so rnd < 50 mirrors the enemy on x exactly half the
		// time.
		float rnd = UnityEngine.Random.Range(0, 100);

		if (enemyScript.IsBoss)
		{
			// A positive cached fame from SaveData is reused; otherwise a new roll runs, and "+N"
			// shows only if the result is positive.
			if (!ObscuredPrefs.HasKey(Global.GlobalConstants.BOSS_CACHED_FAME) || ObscuredPrefs.GetLong (Global.GlobalConstants.BOSS_CACHED_FAME) <= 0)
			{
				CalculateFameToGive();
				
			}
			else
			{
				givenFame = ObscuredPrefs.GetLong (Global.GlobalConstants.BOSS_CACHED_FAME);
			}
			
			if (givenFame > 0)
			{
				fameText.transform.parent.gameObject.SetActive(true);
				fameText.text = "+" + givenFame;
			}
			
			if (rnd < 50)
			{
				enemyReference.transform.DOScale(new Vector3(-1.4f, 1.4f, 1f), 0.2f);
			}
			else
			{
				enemyReference.transform.DOScale(new Vector3(1.4f, 1.4f, 1f), 0.2f);
			}
		}
		else
		{
			if (rnd < 50)
			{
				enemyReference.transform.DOScale(new Vector3(-1.2f, 1.2f, 1f), 0.2f);
			}
			else
			{
				enemyReference.transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.2f);
			}
		}
		
		yield return superShortWait;
		
	}

	/// <summary>
	/// Called once, 1 s after LoadData. It sets the scale at once on the instance LoadData created
	/// instead of pooling a new one, and it always passes "NONE" so no remembered boss is used.
	/// </summary>
	void SpawnEnemyNoCoroutine()
	{
		enemyScript.Init(false, "NONE");

		if (enemyScript.IsBoss)
		{
			if (!ObscuredPrefs.HasKey(Global.GlobalConstants.BOSS_CACHED_FAME) || ObscuredPrefs.GetLong (Global.GlobalConstants.BOSS_CACHED_FAME) <= 0)
			{
				CalculateFameToGive();
				
			}
			else
			{
				givenFame = ObscuredPrefs.GetLong (Global.GlobalConstants.BOSS_CACHED_FAME);
			}
			
			if (givenFame > 0)
			{
				fameText.transform.parent.gameObject.SetActive(true);
				fameText.text = "+" + givenFame + string.Empty;
			}
		}

		float rnd = UnityEngine.Random.Range(0, 100);
		if (rnd < 50)
		{
			enemyReference.transform.localScale = new Vector3(-1.2f, 1.2f, 1f);
		}
		else
		{
			enemyReference.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		}	
	}

	/// <summary>
	/// The enemy's coroutines and Invokes are stopped before the object goes back to the pool, so
	/// none of them run on the pooled object.
	/// </summary>
	public void DestroyEnemy(bool isBoss = false)
	{
		enemyScript.StopAllCoroutines();
		enemyScript.CancelInvoke();
		fastPool.FastDestroy(enemyReference);
		
		if (isBoss)
		{
			wentToPreviousLevel = false;
			fameText.transform.parent.gameObject.SetActive(false);
			fameText.text = string.Empty;
		}
	}

	/// <summary>
	/// Rolls only from level 100, and only while resetGivenFame is true. Multiples of 50 always
	/// grant fame; other levels roll 0..100 and win at or below 25 plus the bonus, 26 of 101 values
	/// with no bonus. The amount is base + ceil(base * quantity / 100), so 200 with 15 gives 230,
	/// and a failed roll leaves givenFame as it was.
	/// </summary>
	void CalculateFameToGive()
	{
		if (worldLevel >= 100)
		{
			if (resetGivenFame)
			{
				if (worldLevel % 50 == 0)
				{
					long fameNumber = GameController.CalculateFame();
					givenFame = fameNumber + Mathf.CeilToInt((fameNumber * fameQuantityArtifactEffect) / 100);
				}
				else
				{
					int probability = UnityEngine.Random.Range(0, 101);
					long fameNumber = GameController.CalculateFame();
					if (probability >= 0 && probability <= (25f + fameProbabilityArtifactEffect))
					{
						givenFame = fameNumber + Mathf.CeilToInt((fameNumber * fameQuantityArtifactEffect) / 100);
					}
				}
				resetGivenFame = false;
			}
            		
		}
	}

	/// <summary>
	/// highestZone 110 with no artifacts starts at 1, adds 1 for i=105 ((25/25)^1.3) and 1 for
	/// i=110 (1.2^1.3 ≈ 1.27, truncated), for a sum of 3. It returns (long)(3 * 0.20) + 7 = 7, and
	/// below 100 the result is also 7. Artifact values are truncated to int first.
	/// </summary>
	public static long CalculateStoreFame()
	{
		int probability = (int)fameProbabilityArtifactEffect;
		int quantityEffect = (int)fameQuantityArtifactEffect;
		int fameSum = highestZone >= 100 ? 1 : 0;

		for (int i = 105; i <= highestZone; i += 5)
		{
			fameSum += (int)(System.Math.Pow((i - 80) / 25.0, 1.3) * (1 + (quantityEffect / 100.0)));
		}
		
		return (long)(fameSum * ((20 + probability) / 100.0)) + 7;
	}

	/// <summary>
	/// If both stores hold a level, PlayerPrefs wins and ObscuredPrefs is read only as a fallback.
	/// A new game starts at level 1, sub-level 1.
	/// </summary>
	public void LoadData()
	{
		levelText = GameObject.Find("Menu/UI/Top/Canvas/WorldLevel").GetComponent<Text>();
		subLevelText = worldSubLevelTextComponent;
		
		//Load Levels
		
		if (PlayerPrefs.HasKey(Global.GlobalConstants.WORLD_LEVEL) || ObscuredPrefs.HasKey(Global.GlobalConstants.WORLD_LEVEL))
		{
			if (PlayerPrefs.HasKey(Global.GlobalConstants.WORLD_LEVEL))
			{
				worldLevel = PlayerPrefs.GetInt(Global.GlobalConstants.WORLD_LEVEL);
				worldSubLevel = PlayerPrefs.GetInt(Global.GlobalConstants.WORLD_SUB_LEVEL);
				worldMapIndex = PlayerPrefs.GetInt(Global.GlobalConstants.WORLD_INDEX);
				highestZone = PlayerPrefs.GetInt(Global.GlobalConstants.HIGHEST_ZONE);
			}
			else
			{
				worldLevel = ObscuredPrefs.GetInt(Global.GlobalConstants.WORLD_LEVEL);
				worldSubLevel = ObscuredPrefs.GetInt(Global.GlobalConstants.WORLD_SUB_LEVEL);
				worldMapIndex = ObscuredPrefs.GetInt(Global.GlobalConstants.WORLD_INDEX);
				highestZone = ObscuredPrefs.GetInt(Global.GlobalConstants.HIGHEST_ZONE);
			}

			// Fix for maps
			if (worldMapIndex == MAX_MAP_SPRITES)
			{
				worldMapIndex = 0;
			}

			//Fix for subzones with artifacts
			if (worldSubLevel > maxSubLevel)
			{
				worldSubLevel = maxSubLevel;
			}

		}
		else
		{
			worldLevel = 1;
			worldSubLevel = 1;
			worldMapIndex = 0;
		}

		if (overrideWorldLevel)
		{
			worldLevel = goToWorldLevel;
			worldSubLevel = goToWorldSubLevel;
		}
		
		ChangeWorldBackground();
		
		CheckBossButtonStatus();

		levelText.text = worldLevel.ToString();

		if (worldLevel % 5 == 0)
		{
			subLevelText.text = string.Empty;
		}
		else
		{
			subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;
		}
		
		//Load Enemies
		
		if (enemyReference != null) fastPool.FastDestroy(enemyReference);
		// The Enemy component of this first instance becomes enemyScript, which every later spawn
		// initializes.
		fastPool = FastPoolManager.CreatePool(pooledGameObject, true, 1, 0);
		enemyReference = fastPool.FastInstantiate(new Vector3(0f, 148f, 426f), Quaternion.identity, null);
		enemyScript = enemyReference.GetComponent<Enemy>();
		
		DOVirtual.DelayedCall(1f, SpawnEnemyNoCoroutine);

		if (OnLevelLoaded != null)
        {
            OnLevelLoaded();
        }
	}
	
	/// <summary>
	/// The cached boss fame lets SpawnEnemy reuse the same reward after reloading instead of
	/// rolling again.
	/// </summary>
	public void SaveData()
	{
		PlayerPrefs.SetInt(Global.GlobalConstants.WORLD_LEVEL, worldLevel);
		PlayerPrefs.SetInt(Global.GlobalConstants.WORLD_SUB_LEVEL, worldSubLevel);
		PlayerPrefs.SetInt(Global.GlobalConstants.WORLD_INDEX, worldMapIndex);
		PlayerPrefs.SetInt(Global.GlobalConstants.HIGHEST_ZONE, highestZone);
		ObscuredPrefs.SetLong(Global.GlobalConstants.BOSS_CACHED_FAME, givenFame);
	}

	/// <summary>
	/// The game pauses, and the titles slide in from ±900 over 2 s. At 2 s the background is
	/// swapped behind the screen. From 2.5 s the titles slide out, at 3.5 s the screen fades and
	/// play resumes, and 1.5 s later it is destroyed. A map index of 0 uses MAX_MAP_SPRITES as the
	/// title key.
	/// </summary>
	public void ShowtransitionScreen()
	{
		ds.StopGame(true);
		if (transitionScreen == null)
		{
			transitionScreen = Instantiate(transitionScreenPrefab);
		}
		worldCompletedText = transitionScreen.transform.Find("Canvas/t_WorldCompleted").GetComponent<Text>();
		newLevelText = transitionScreen.transform.Find("Canvas/t_NewLevelText").GetComponent<Text>();
		bgImage = transitionScreen.transform.Find("Canvas/BackgroundImage").GetComponent<Image>();
		
		if (worldMapIndex > 0)
		{
			worldCompletedText.text = LM.GetText(GlobalConstants.T_MAPS, worldMapIndex);
		}
		else
		{
			worldCompletedText.text = LM.GetText(GlobalConstants.T_MAPS, MAX_MAP_SPRITES);
		}
		
		newLevelText.text = LM.GetText(GlobalConstants.T_MAPS, 0);

		worldCompletedText.gameObject.transform.localPosition = new Vector3(-900f, -59f, 0f);
		newLevelText.gameObject.transform.localPosition = new Vector3(900f, 88f, 0f);
		
		bgImage.CrossFadeAlpha(1, 0.5f, true);
		newLevelText.gameObject.transform.DOLocalMoveX (0f, 2f);
		worldCompletedText.gameObject.transform.DOLocalMoveX (0f, 2f);
		
		DOVirtual.DelayedCall (2f, ChangeWorldBackground);
		
		newLevelText.gameObject.transform.DOLocalMoveX (-900f, 2f).SetDelay(2.5f);
		worldCompletedText.gameObject.transform.DOLocalMoveX (900f, 2f).SetDelay(2.5f);
		
		DOVirtual.DelayedCall (3.5f, SetAlphaToTransitionScreen).OnComplete(() => {
			DOVirtual.DelayedCall (1.5f, DestroyTransitionScreen);
		});
		
	}
	
	/// <summary>
	/// The references are cleared so the next call instantiates a new screen and finds its children
	/// again.
	/// </summary>
	void DestroyTransitionScreen()
	{
		Destroy(transitionScreen);
		transitionScreen = null;
		newLevelText = null;
		worldCompletedText = null;
		bgImage = null;
	}
	
	void SetAlphaToTransitionScreen()
	{
		bgImage.CrossFadeAlpha(0f, 0.5f, true);
		ds.StopGame(false);
	}

	/// <summary>
	/// The same worldMapIndex selects the sprite and the skeleton for every wave. Each wave gets a
	/// random speed of 0.8 to 1 so they don't move in step.
	/// </summary>
	void ChangeWorldBackground()
	{
		bgTochangeSpriteRenderer.sprite = worldMapSprites[worldMapIndex];
		
		for (int i = 0; i < wavesGO.Length; i++)
		{
			wavesSkAnim[i].skeletonDataAsset = wavesSkeletons[worldMapIndex];
			wavesSkAnim[i].Reset();
			wavesSkAnim[i].timeScale = UnityEngine.Random.Range(0.8f, 1f);
		}
	}

	/// <summary>
	/// Index 9 wraps to 0. Index k in 0..8 loads enemy set k+2 and index 9 loads set 1, so index 3
	/// loads set 5.
	/// </summary>
	public void IncrementWorldMap()
	{
		if (worldMapIndex < MAX_MAP_SPRITES - 1)
		{
			worldMapIndex++;
		}
		else
		{
			worldMapIndex = 0;
		}

		switch (worldMapIndex)
		{
			case 0:
				al.LoadWorldEnemies(2);
				break;
			case 1:
				al.LoadWorldEnemies(3);
				break;
			case 2:
				al.LoadWorldEnemies(4);
				break;
			case 3:
				al.LoadWorldEnemies(5);
				break;
			case 4:
				al.LoadWorldEnemies(6);
				break;
			case 5:
				al.LoadWorldEnemies(7);
				break;
			case 6:
				al.LoadWorldEnemies(8);
				break;
			case 7:
				al.LoadWorldEnemies(9);
				break;
			case 8:
				al.LoadWorldEnemies(10);
				break;
			case 9:
				al.LoadWorldEnemies(1);
				break;
			default:
				al.LoadWorldEnemies(1);
				break;
		}
	}

	/// <summary>
	/// Write-only; CalculateFameToGive and CalculateStoreFame read the stored value.
	/// </summary>
	public static float FameProbabilityArtifactEffect
	{
		set
		{
			fameProbabilityArtifactEffect = value;
		}
	}
	
	public static float FameQuantityArtifactEffect
	{
		set
		{
			fameQuantityArtifactEffect = value;
		}
	}
	
	/// <summary>
	/// Read only by Reset to set the starting level.
	/// </summary>
	public static int InitialLevelArtifactEffect
	{
		set
		{
			initialLevelArtifactEffect = value;
		}
	}

	/// <summary>
	/// Each set is computed from the base of 10, so bonuses don't stack: 5 gives 15. The counter
	/// text is refreshed in the same way AddSubLevel does it.
	/// </summary>
	public static int MaxSubLevelArtifactEffect
	{
		set
		{
			maxSubLevel = initialMaxSubLevel + value;
			if (worldLevel % 5 == 0)
			{
				if (subLevelText == null)
				{
					subLevelText = worldSubLevelTextComponent;
				}

				subLevelText.text = string.Empty; 
			}
			else
			{
				if (subLevelText == null)
				{
					subLevelText = worldSubLevelTextComponent;
				}
				subLevelText.text = (worldSubLevel - 1) + " / " + maxSubLevel;
			}
		}
	}
}
