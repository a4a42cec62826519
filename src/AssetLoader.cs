/*
 * Loads Spine skeleton assets and sprites from Resources and hands them out for crew and enemy
 * spawning. Enemy assets sit in a fixed common array plus two world buffers, and useFirstArray
 * marks which buffer is read. LoadInitialEnemies runs once after the first OnLevelLoaded and fills
 * both buffers with the current and following world. Each LoadWorldEnemies call then flips the
 * flag, frees the textures of the buffer that went inactive and refills it with the requested
 * world. GetOrderedEnemy picks from the active buffer and the common pool according to
 * LevelController.worldLevel and GameController.MimicChance.
 */
using UnityEngine;

public class AssetLoader : MonoBehaviour
{
    /* const */
    [Header("1 Mimic, 21 Commons, 6 specific")]
    public const int MAX_COMMON_ENEMIES = 21;
    /// <summary>
    /// Sizes each world buffer: slot 0 is what GetOrderedEnemy returns on levels divisible by 10,
    /// and slots 1 to 5 form the random pool.
    /// </summary>
    public const int MAX_ENEMIES_PER_LEVEL = 6;

    private SkeletonDataAsset[] crewSkeletonsData;

    /// <summary>
    /// Slot 0 is returned as the mimic, and slots 1 to 20 form the random common pool; Start fills
    /// it from E_0_0 through E_0_20.
    /// </summary>
    private SkeletonDataAsset[] a_common = new SkeletonDataAsset[MAX_COMMON_ENEMIES];
    /// <summary>
    /// useFirstArray set selects a_WorldOne and cleared selects a_WorldTwo, while the other buffer
    /// holds the preloaded next world.
    /// </summary>
    private SkeletonDataAsset[] a_WorldOne = new SkeletonDataAsset[MAX_ENEMIES_PER_LEVEL];
    private SkeletonDataAsset[] a_WorldTwo = new SkeletonDataAsset[MAX_ENEMIES_PER_LEVEL];
	
	/// <summary>
	/// The atlas textures are kept so that materials can be pointed at them and so they can be
	/// unloaded explicitly later.
	/// </summary>
	private Texture t_WorldOne;
	private Texture t_WorldTwo;

    private float normalScale = 0.4f;
    /// <summary>
    /// Applied only to assets named E_9_0_SkeletonData; every other enemy gets normalScale.
    /// </summary>
    private float iceBossScale = 0.29f;

    public Sprite[] crewSkillsImages;

    [Header("Portraits, in order")]
    public Sprite[] portraitImages;
    private bool useFirstArray = true;

    private void Awake()
    {
        // GetCrewSkel indexes straight into this array, so callers pass positions within it.
        crewSkeletonsData = Resources.LoadAll<SkeletonDataAsset>("Atlas/AtlasTripulantes");

        // Unity ignores targetFrameRate while vSyncCount is non-zero, so vSync is turned off
        // first; the frame rate is then capped at 40.
        QualitySettings.vSyncCount = 0;

        Application.targetFrameRate = 40;
    }

    // Use this for initialization
    void Start()
    {
        // LoadInitialEnemies unsubscribes itself, so this subscription fires only on the first
        // level load.
        LevelController.OnLevelLoaded += LoadInitialEnemies;

        //Initialize DOTween
        DG.Tweening.DOTween.Init().SetCapacity(45, 15);

        for (int i = 0; i < a_common.Length; i++)
        {
            // If an asset is missing, the 'as' cast yields null and setting scale on the next line
            // throws.
            a_common[i] = Resources.Load("Atlas/Enemy/Common/E_0_" + i + "_SkeletonData") as SkeletonDataAsset;
            a_common[i].scale = normalScale;
        }
    }

    void SwitchArray()
    {
        useFirstArray = !useFirstArray;
    }

    public void LoadInitialEnemies()
    {
        LevelController.OnLevelLoaded -= LoadInitialEnemies;

        // Makes a_WorldOne active, matching the fill below: a_WorldOne gets the current world and
        // a_WorldTwo the following one.
        useFirstArray = true;

        // Example with worldMapIndex 0: the first loop reads folder 'World 1', atlas
        // 'atlas_world_0' and E_1_0 to E_1_5, and the second reads 'World 2', 'atlas_world_1' and
        // E_2_0 to E_2_5.
        if (LevelController.worldMapIndex < 9)
        {
			Material m = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 1) + "/atlas_world_" + (LevelController.worldMapIndex) + "_Material") as Material;
			t_WorldOne = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 1) + "/atlas_world_" + (LevelController.worldMapIndex)) as Texture;
			
            for (int i = 0; i < a_WorldOne.Length; i++)
            {
                a_WorldOne[i] = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 1) + "/E_" + (LevelController.worldMapIndex + 1) + "_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldOne[i].scale = (a_WorldOne[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
				
				// Every asset of the world shares material m, which is now pointed at the freshly
				// loaded atlas texture.
				m.mainTexture = t_WorldOne;
				a_WorldOne[i].atlasAssets[0].materials[0] = m;
            }
			
			Material n = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 2) + "/atlas_world_" + (LevelController.worldMapIndex + 1) + "_Material") as Material;
			t_WorldTwo = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 2) + "/atlas_world_" + (LevelController.worldMapIndex + 1)) as Texture;
			
            for (int i = 0; i < a_WorldTwo.Length; i++)
            {
                a_WorldTwo[i] = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 2) + "/E_" + (LevelController.worldMapIndex + 2) + "_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldTwo[i].scale = (a_WorldTwo[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
				
				n.mainTexture = t_WorldTwo;
				a_WorldTwo[i].atlasAssets[0].materials[0] = n;
            }
        }
        else
        {
            // From worldMapIndex 9 upward, the second buffer wraps to World 1, and no texture or
            // material is assigned here.
            for (int i = 0; i < a_WorldOne.Length; i++)
            {
                a_WorldOne[i] = Resources.Load("Atlas/Enemy/World " + (LevelController.worldMapIndex + 1) + "/E_" + (LevelController.worldMapIndex + 1) + "_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldOne[i].scale = (a_WorldOne[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
            }

            for (int i = 0; i < a_WorldTwo.Length; i++)
            {
                a_WorldTwo[i] = Resources.Load("Atlas/Enemy/World 1/E_1_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldTwo[i].scale = (a_WorldTwo[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
            }
        }
    }

    public void LoadWorldEnemies(int index)
    {
        // Flipping first makes the preloaded buffer active; the buffer that was active is then
        // unloaded and refilled below.
        SwitchArray();

        UnloadEnemiesArray();

        // Example with index 3: reads 'World 3/atlas_world_2' and E_3_0 to E_3_5, and writes the
        // texture into the material each asset already references.
        if (useFirstArray)
        {
			t_WorldTwo = Resources.Load("Atlas/Enemy/World " + index + "/atlas_world_" + (index - 1)) as Texture;
			
            for (int i = 0; i < a_WorldTwo.Length; i++)
            {
                a_WorldTwo[i] = Resources.Load("Atlas/Enemy/World " + index + "/E_" + index + "_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldTwo[i].scale = (a_WorldTwo[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
				a_WorldTwo[i].atlasAssets[0].materials[0].mainTexture = t_WorldTwo;
            }
        }
        else
        {
			t_WorldOne = Resources.Load("Atlas/Enemy/World " + index + "/atlas_world_" + (index - 1)) as Texture;
			
            for (int i = 0; i < a_WorldOne.Length; i++)
            {
                a_WorldOne[i] = Resources.Load("Atlas/Enemy/World " + index + "/E_" + index + "_" + i + "_SkeletonData") as SkeletonDataAsset;
                a_WorldOne[i].scale = (a_WorldOne[i].name == "E_9_0_SkeletonData" ? iceBossScale : normalScale);
				a_WorldOne[i].atlasAssets[0].materials[0].mainTexture = t_WorldOne;
            }
        }
    }

    void UnloadEnemiesArray()
    {
		// Unload current world textures
        if (useFirstArray)
		{
			// This runs after SwitchArray, so it frees the buffer that just went inactive, which
			// LoadWorldEnemies is about to overwrite.
			Resources.UnloadAsset(a_WorldTwo[0].atlasAssets[0].materials[0].mainTexture);
			Resources.UnloadAsset(t_WorldTwo);
		}
        else
		{
			Resources.UnloadAsset(a_WorldOne[0].atlasAssets[0].materials[0].mainTexture);
			Resources.UnloadAsset(t_WorldOne);
		}
		
		// Frees whatever the released textures and replaced skeleton assets left unreferenced,
		// then forces a managed collection.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
    }

    public void UnloadAllEnemies()
    {
		// Releases both buffers' atlas textures, but the skeleton references in the arrays stay in
		// place.
		Resources.UnloadAsset(t_WorldTwo);
		Resources.UnloadAsset(t_WorldOne);
		Resources.UnloadUnusedAssets();
		
		System.GC.Collect();
    }

    public SkeletonDataAsset GetRandomEnemy()
    {
        // Returns the same common slot 1 on every call.
        return a_common[1];
    }

    public SkeletonDataAsset GetOrderedEnemy()
    {
        // Example: worldLevel 10 or 20 gives slot 0 of the active buffer, and 5, 15 or 25 gives a
        // random slot from 1 to 5, since Random.Range excludes its int upper bound.
        if (LevelController.worldLevel % 10 == 0)
        {
            if (useFirstArray)
            {
                return a_WorldOne[0];
            }
            else
            {
                return a_WorldTwo[0];
            }
        }
        else if (LevelController.worldLevel % 5 == 0)
        {
            if (useFirstArray)
            {
                return a_WorldOne[Random.Range(1, a_WorldOne.Length)];
            }
            else
            {
                return a_WorldTwo[Random.Range(1, a_WorldTwo.Length)];
            }
        }


        // On other levels, a roll of 1 to 100 at or under MimicChance gives the mimic. Otherwise a
        // second roll splits 50/50 between world slots 1 to 5 and common slots 1 to 20; with
        // MimicChance 10 that is 10% mimic and 45% for each pool.
        int milChance = Random.Range(1, 101);

        if (milChance <= GameController.MimicChance)
        {
            return a_common[0];
        }
        else
        {
            int r = Random.Range(1, 101);

            if (r <= 50)
            {
                if (useFirstArray)
                {
                    return a_WorldOne[Random.Range(1, a_WorldOne.Length)];
                }
                else
                {
                    return a_WorldTwo[Random.Range(1, a_WorldTwo.Length)];
                }
            }
            else
            {
                return a_common[Random.Range(1, a_common.Length)];
            }
        }
    }

    public SkeletonDataAsset GetEnemyByName(string name)
    {
        // Only the active buffer is searched; when no name matches, the common slot 1 asset is
        // returned instead of null.
        if (useFirstArray)
        {
            for (int i = 0; i < a_WorldOne.Length; i++)
            {
                if (a_WorldOne[i].name == name)
                {
                    return a_WorldOne[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < a_WorldTwo.Length; i++)
            {
                if (a_WorldTwo[i].name == name)
                {
                    return a_WorldTwo[i];
                }
            }
        }

        return a_common[1];
    }

    public SkeletonDataAsset GetCrewSkel(int i)
    {
        // There is no bounds check, so i must lie within the loaded crew array.
        return crewSkeletonsData[i];
    }

    public Sprite GetPortrait(int _index)
    {
        return portraitImages[_index];
    }

    public Sprite GetSkillSprite(CrewSkills.SkillType _type)
    {
        Sprite s;

        // The cases map to fixed indices 0 to 7, so crewSkillsImages needs at least eight entries
        // in this order; SOCKET and any other type use the last entry.
        switch (_type)
        {
            case CrewSkills.SkillType.DPS:
                s = crewSkillsImages[0];
                break;

            case CrewSkills.SkillType.GDPS:
                s = crewSkillsImages[1];
                break;

            case CrewSkills.SkillType.GTAP:
                s = crewSkillsImages[2];
                break;

            case CrewSkills.SkillType.DPSTOTAP:
                s = crewSkillsImages[3];
                break;

            case CrewSkills.SkillType.GOLD:
                s = crewSkillsImages[4];
                break;

            case CrewSkills.SkillType.CHC:
                s = crewSkillsImages[5];
                break;

            case CrewSkills.SkillType.CHD:
                s = crewSkillsImages[6];
                break;

            case CrewSkills.SkillType.EVO:
                s = crewSkillsImages[7];
                break;

            case CrewSkills.SkillType.SOCKET:
                s = crewSkillsImages[crewSkillsImages.Length - 1];
                break;

            default:
                s = crewSkillsImages[crewSkillsImages.Length - 1];
                break;
        }

        return s;
    }
}
