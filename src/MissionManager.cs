/*
 * Keeps three mission slots, taken from the first three children of missionsContent, and stores
 * them in PlayerPrefs and ObscuredPrefs. Start builds the slots, can wipe the saved mission keys,
 * subscribes to Mission.OnMissionCompleted and adds itself to DataManager's lists. LoadData then
 * either restores the saved slots or rolls new ones and saves them. When a mission completes, only
 * its slot is rerolled, with the three current types passed in. A static counter, held between 0
 * and 3, drives the notification badge, and a separate path queues a fixed set of treasures once
 * the treasure canvas exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Global;
using CodeStage.AntiCheat.ObscuredTypes;

public class MissionManager : MonoBehaviour, IData, IReseteable {

	/// <summary>
	/// Static copy of the inspector value missionType, assigned in Start.
	/// </summary>
	public static MISSION_TYPE sMissionType = MISSION_TYPE.DAMAGE;
	public MISSION_TYPE missionType = MISSION_TYPE.DAMAGE;

	[Header("Prefabs")]
	public Transform missionCanvasContent;
	public GameObject missionButtonPrefab;
	public GameObject missionsContent;

	[Header("Reward Sprites")]
	public Sprite goldImage;
	public Sprite gemImage;
	public Sprite boxImage;

	[Header("Mission Settings")]
	public bool resetMissions;
	/// <summary>
	/// Copied into every slot; when true, LoadData ignores saved slots and CreateMissions rolls
	/// fresh ones.
	/// </summary>
	public bool forceMissionType;

	[Header("Mission Notifications")]
	public GameObject missionNotificationImage;
	public Text missionNotificationText;

	/// <summary>
	/// Badge count; static, zeroed in Start and then overwritten by LoadData.
	/// </summary>
	static int missionsCompleted = 0;

	List<Mission> activeMissions;
	/// <summary>
	/// Scratch list that CompleteMission fills with the three current types and clears again before
	/// returning.
	/// </summary>
	List<MISSION_TYPE> activeMissionsType;
	private int numActiveMissions = 0;

	/// <summary>
	/// Marker key whose presence in either store means slots were saved; SaveData writes it with
	/// its own name as the value.
	/// </summary>
	private const string K_ACTIVE_MISSIONS = "ACTIVE_MISSIONS";
	/// <summary>
	/// Per-slot keys: type, reward type and completed flag are ints in PlayerPrefs; reward
	/// quantity, completion value and completion goal are doubles in ObscuredPrefs.
	/// </summary>
	private const string MISSION_1_TYPE = "MISSION_1_TYPE";
	private const string MISSION_1_COMPLETION_VALUE = "MISSION_1_COMPLETION_VALUE";
	private const string MISSION_1_COMPLETION_GOAL = "MISSION_1_COMPLETION_GOAL";
	private const string MISSION_1_REWARD_QUANTITY = "MISSION_1_REWARD_QUANTITY";
	private const string MISSION_1_REWARD_TYPE = "MISSION_1_REWARD_TYPE";
	private const string MISSION_1_COMPLETED = "MISSION_1_COMPLETED";
	private const string MISSION_2_TYPE = "MISSION_2_TYPE";
	private const string MISSION_2_COMPLETION_VALUE = "MISSION_2_COMPLETION_VALUE";
	private const string MISSION_2_COMPLETION_GOAL = "MISSION_2_COMPLETION_GOAL";
	private const string MISSION_2_REWARD_QUANTITY = "MISSION_2_REWARD_QUANTITY";
	private const string MISSION_2_REWARD_TYPE = "MISSION_2_REWARD_TYPE";
	private const string MISSION_2_COMPLETED = "MISSION_2_COMPLETED";
	private const string MISSION_3_TYPE = "MISSION_3_TYPE";
	private const string MISSION_3_COMPLETION_VALUE = "MISSION_3_COMPLETION_VALUE";
	private const string MISSION_3_COMPLETION_GOAL = "MISSION_3_COMPLETION_GOAL";
	private const string MISSION_3_REWARD_QUANTITY = "MISSION_3_REWARD_QUANTITY";
	private const string MISSION_3_REWARD_TYPE = "MISSION_3_REWARD_TYPE";
	private const string MISSION_3_COMPLETED = "MISSION_3_COMPLETED";

	#region MONOBEHAVIOUR METHODS

	/// <summary>
	/// LoadData, SaveData and Reset all index the slot list built here, so they need Start to have
	/// run first.
	/// </summary>
	void Start() {


		missionsCompleted = 0;

		activeMissions = new List<Mission> ();
		activeMissionsType = new List<MISSION_TYPE> (); //used to non repeat missions

		// Needs missionsContent to have at least three children, each carrying a Mission
		// component; GetChild throws for a missing index.
		for (int i = 0; i < 3; i++)
		{
			activeMissions.Add (missionsContent.transform.GetChild (i).GetComponent <Mission> ());
			activeMissions [i].Init (missionCanvasContent, missionButtonPrefab, goldImage, gemImage, boxImage);
		}

		sMissionType = missionType;

		// PlayerPrefs is checked first, so the ObscuredPrefs keys are wiped only when PlayerPrefs
		// lacks the marker.
		if (resetMissions && PlayerPrefs.HasKey (K_ACTIVE_MISSIONS))
		{
			PlayerPrefs.DeleteKey (K_ACTIVE_MISSIONS);
			PlayerPrefs.DeleteKey (MISSION_1_TYPE);
			PlayerPrefs.DeleteKey (MISSION_1_COMPLETION_VALUE);
			PlayerPrefs.DeleteKey (MISSION_1_COMPLETION_GOAL);
			PlayerPrefs.DeleteKey (MISSION_2_TYPE);
			PlayerPrefs.DeleteKey (MISSION_2_COMPLETION_VALUE);
			PlayerPrefs.DeleteKey (MISSION_2_COMPLETION_GOAL);
			PlayerPrefs.DeleteKey (MISSION_3_TYPE);
			PlayerPrefs.DeleteKey (MISSION_3_COMPLETION_VALUE);
			PlayerPrefs.DeleteKey (MISSION_3_COMPLETION_GOAL);
		}
		else if (resetMissions && ObscuredPrefs.HasKey (K_ACTIVE_MISSIONS))
		{
			ObscuredPrefs.DeleteKey (K_ACTIVE_MISSIONS);
			ObscuredPrefs.DeleteKey (MISSION_1_TYPE);
			ObscuredPrefs.DeleteKey (MISSION_1_COMPLETION_VALUE);
			ObscuredPrefs.DeleteKey (MISSION_1_COMPLETION_GOAL);
			ObscuredPrefs.DeleteKey (MISSION_2_TYPE);
			ObscuredPrefs.DeleteKey (MISSION_2_COMPLETION_VALUE);
			ObscuredPrefs.DeleteKey (MISSION_2_COMPLETION_GOAL);
			ObscuredPrefs.DeleteKey (MISSION_3_TYPE);
			ObscuredPrefs.DeleteKey (MISSION_3_COMPLETION_VALUE);
			ObscuredPrefs.DeleteKey (MISSION_3_COMPLETION_GOAL);
		}

		// Paired with the removal in OnDestroy; the event hands over the finished Mission, which
		// is then rerolled in place.
		Mission.OnMissionCompleted += CompleteMission;

		// Registers this object as both an IData and an IReseteable with DataManager.
		DataManager.DataObjects.Add (this);
		DataManager.ReseteableObjects.Add (this);
	}

	#endregion
		
	#region MISSION METHODS
		
	/// <summary>
	/// Copies forceMissionType into each slot before rolling it, then saves all three slots at
	/// once.
	/// </summary>
	void CreateMissions()
	{
		for (int i = 0; i < 3; i++)
		{
			activeMissions [i].forceMissionType = forceMissionType;
			activeMissions [i].CreateRandomMission ();
		}
			
		SaveData ();
	}


	/// <summary>
	/// Rerolls only the finished slot, giving it the types of all three slots, the finished one
	/// included; the list is cleared afterwards so the next call starts empty. Nothing is saved
	/// here.
	/// </summary>
	void CompleteMission(Mission mission)
	{
		activeMissionsType.Add (activeMissions [0].missionType);
		activeMissionsType.Add (activeMissions [1].missionType);
		activeMissionsType.Add (activeMissions [2].missionType);

		mission.CreateRandomMission (activeMissionsType);
		activeMissionsType.Clear ();
	}
	#endregion
	#region TREASURE METHODS
	/// <summary>
	/// Treasures waiting for ProcessTreasures; rebuilt from scratch on each
	/// FakeCallToGenerateTreasures call.
	/// </summary>
	List<GlobalMethods.TREASURE_TYPE> treasureType = new List<GlobalMethods.TREASURE_TYPE>();

	/// <summary>
	/// Queues two RARE and one MAGICAL treasure. If the treasure canvas is missing, it creates it
	/// and waits for OnFinishLoadingEvent; if it already exists, the treasures are processed at
	/// once.
	/// </summary>
	public void FakeCallToGenerateTreasures() {
        treasureType.Clear();
        treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
        treasureType.Add(GlobalMethods.TREASURE_TYPE.MAGICAL);
		treasureType.Add(GlobalMethods.TREASURE_TYPE.RARE);
        if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO == null)
        {
            // Removing before adding keeps a single handler even if this runs twice before loading
            // finishes.
            TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
            TreasuresManager.OnFinishLoadingEvent += ProcessTreasures;
            GlobalVariables.InstantiateTreasureCanvas();
        }
        else if (treasureType.Count > 0 && GlobalVariables.treasureCanvasGO != null)
        {
            ProcessTreasures();
        }
    }
    private void ProcessTreasures()
    {
        // Unsubscribes itself so one canvas load triggers only one processing pass.
        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
        // Queues every entry in list order, then asks TreasuresManager to work through the queue.
        for (int i = 0; i < treasureType.Count; i++)
        {
            TreasuresManager.AddBuyTreasureToQueue(treasureType[i]);
        }
        TreasuresManager.CheckTreasuresInQueue();
    }

    #endregion

	#region SAVE & LOAD DATA

	/// <summary>
	/// Restores slots when either store has the marker and forceMissionType is off; otherwise it
	/// rolls new missions, which also saves them.
	/// </summary>
	public void LoadData()
	{
		if (PlayerPrefs.HasKey (K_ACTIVE_MISSIONS) && !forceMissionType)
			LoadActiveMissions ();
		else if (ObscuredPrefs.HasKey (K_ACTIVE_MISSIONS) && !forceMissionType)
			LoadActiveMissions ();
		else
			CreateMissions ();

		// The counter prefers PlayerPrefs and falls back to ObscuredPrefs when that key is absent.
		missionsCompleted = PlayerPrefs.HasKey (GlobalConstants.MISSIONS_COMPLETED) ? 
			PlayerPrefs.GetInt(GlobalConstants.MISSIONS_COMPLETED) :
			ObscuredPrefs.GetInt(GlobalConstants.MISSIONS_COMPLETED);
	}

	/// <summary>
	/// Types and reward types come from whichever store holds the marker, PlayerPrefs first.
	/// Quantities, progress and goals are always read from ObscuredPrefs and the completed flag
	/// from PlayerPrefs, matching where SaveData writes them.
	/// </summary>
	void LoadActiveMissions()
	{
		for (int i = 0; i < 3; i++)
		{
			activeMissions [i].forceMissionType = forceMissionType;
		}

		MISSION_TYPE mission1Type;
		Mission.REWARD_TYPE mission1Reward;

		MISSION_TYPE mission2Type;
		Mission.REWARD_TYPE mission2Reward;

		MISSION_TYPE mission3Type;
		Mission.REWARD_TYPE mission3Reward;


		if (PlayerPrefs.HasKey (K_ACTIVE_MISSIONS))
		{
			mission1Type = (MISSION_TYPE)PlayerPrefs.GetInt (MISSION_1_TYPE);
			mission1Reward = (Mission.REWARD_TYPE)PlayerPrefs.GetInt (MISSION_1_REWARD_TYPE);

			mission2Type = (MISSION_TYPE)PlayerPrefs.GetInt (MISSION_2_TYPE);
			mission2Reward = (Mission.REWARD_TYPE)PlayerPrefs.GetInt (MISSION_2_REWARD_TYPE);

			mission3Type = (MISSION_TYPE)PlayerPrefs.GetInt (MISSION_3_TYPE);
			mission3Reward = (Mission.REWARD_TYPE)PlayerPrefs.GetInt (MISSION_3_REWARD_TYPE);
		}
		else
		{
			mission1Type = (MISSION_TYPE)ObscuredPrefs.GetInt (MISSION_1_TYPE);
			mission1Reward = (Mission.REWARD_TYPE)ObscuredPrefs.GetInt (MISSION_1_REWARD_TYPE);

			mission2Type = (MISSION_TYPE)ObscuredPrefs.GetInt (MISSION_2_TYPE);
			mission2Reward = (Mission.REWARD_TYPE)ObscuredPrefs.GetInt (MISSION_2_REWARD_TYPE);

			mission3Type = (MISSION_TYPE)ObscuredPrefs.GetInt (MISSION_3_TYPE);
			mission3Reward = (Mission.REWARD_TYPE)ObscuredPrefs.GetInt (MISSION_3_REWARD_TYPE);	
		}

		// A type of 0 is NONE, which is also what PlayerPrefs.GetInt returns for a missing key, so
		// that slot gets a random mission instead; e.g. a stored 6 loads a KILL_ENEMIES mission.
		if (mission1Type != 0)
		{
			activeMissions [0].LoadMission (mission1Type,
											mission1Reward,
											ObscuredPrefs.GetDouble (MISSION_1_REWARD_QUANTITY),
											ObscuredPrefs.GetDouble (MISSION_1_COMPLETION_VALUE),
											ObscuredPrefs.GetDouble (MISSION_1_COMPLETION_GOAL), 
											PlayerPrefs.GetInt (MISSION_1_COMPLETED) != 0 ? true : false);
		}
		else
		{
			activeMissions [0].CreateRandomMission ();
		}

		if (mission2Type != 0)
		{
			activeMissions [1].LoadMission (mission2Type,
											mission2Reward,
											ObscuredPrefs.GetDouble (MISSION_2_REWARD_QUANTITY),
											ObscuredPrefs.GetDouble (MISSION_2_COMPLETION_VALUE),
											ObscuredPrefs.GetDouble (MISSION_2_COMPLETION_GOAL), 
											PlayerPrefs.GetInt (MISSION_2_COMPLETED) != 0 ? true : false);
		}
		else
		{
			activeMissions [1].CreateRandomMission ();
		}

		if (mission3Type != 0)
		{
			activeMissions [2].LoadMission (mission3Type,
											mission3Reward,
											ObscuredPrefs.GetDouble (MISSION_3_REWARD_QUANTITY),
											ObscuredPrefs.GetDouble (MISSION_3_COMPLETION_VALUE),
											ObscuredPrefs.GetDouble (MISSION_3_COMPLETION_GOAL), 
											PlayerPrefs.GetInt (MISSION_3_COMPLETED) != 0 ? true : false);
		}
		else
		{
			activeMissions [2].CreateRandomMission ();
		}
	}

	/// <summary>
	/// Writes nothing until Start has filled activeMissions. Slot index i uses the MISSION_(i+1)
	/// keys, and only indices 0 to 2 are written.
	/// </summary>
	public void SaveData()
	{
		if (activeMissions != null && activeMissions.Count > 0)
		{

			// The marker makes the next LoadData take the restore path.
			PlayerPrefs.SetString (K_ACTIVE_MISSIONS, K_ACTIVE_MISSIONS);

			for (int i = 0; i < activeMissions.Count; i++)
			{
				if (i == 0)
				{
					PlayerPrefs.SetInt (MISSION_1_TYPE, (int)activeMissions [0].missionType);
					PlayerPrefs.SetInt (MISSION_1_REWARD_TYPE, (int)activeMissions [0].rewardType);
					// The bool is stored as 1 or 0, and LoadActiveMissions reads any nonzero value
					// as completed.
					PlayerPrefs.SetInt (MISSION_1_COMPLETED, Convert.ToInt32(activeMissions [0].isMissionCompleted));
					ObscuredPrefs.SetDouble (MISSION_1_REWARD_QUANTITY, activeMissions [0].rewardQuantity);
					ObscuredPrefs.SetDouble (MISSION_1_COMPLETION_VALUE, activeMissions [0].completionValue);
					ObscuredPrefs.SetDouble (MISSION_1_COMPLETION_GOAL, activeMissions [0].completionGoal);
				}
				else if (i == 1)
				{
					PlayerPrefs.SetInt (MISSION_2_TYPE, (int)activeMissions [1].missionType);
					PlayerPrefs.SetInt (MISSION_2_REWARD_TYPE, (int)activeMissions [1].rewardType);
					PlayerPrefs.SetInt (MISSION_2_COMPLETED, Convert.ToInt32(activeMissions [1].isMissionCompleted));
					ObscuredPrefs.SetDouble (MISSION_2_REWARD_QUANTITY, activeMissions [1].rewardQuantity);
					ObscuredPrefs.SetDouble (MISSION_2_COMPLETION_VALUE, activeMissions [1].completionValue);
					ObscuredPrefs.SetDouble (MISSION_2_COMPLETION_GOAL, activeMissions [1].completionGoal);
				}
				else if (i == 2)
				{
					PlayerPrefs.SetInt (MISSION_3_TYPE, (int)activeMissions [2].missionType);
					PlayerPrefs.SetInt (MISSION_3_REWARD_TYPE, (int)activeMissions [2].rewardType);
					PlayerPrefs.SetInt (MISSION_3_COMPLETED, Convert.ToInt32(activeMissions [2].isMissionCompleted));
					ObscuredPrefs.SetDouble (MISSION_3_REWARD_QUANTITY, activeMissions [2].rewardQuantity);
					ObscuredPrefs.SetDouble (MISSION_3_COMPLETION_VALUE, activeMissions [2].completionValue);
					ObscuredPrefs.SetDouble (MISSION_3_COMPLETION_GOAL, activeMissions [2].completionGoal);
				}
			}
		}
	}

	#endregion

	#region MISSION NOTIFICATIONS
	/// <summary>
	/// Caps at 3, one per slot; at 3 the count stays 3, but the badge is still refreshed.
	/// </summary>
	public void AddMissionToCounter()
	{
		if (missionsCompleted < 3)
		{
			missionsCompleted ++;
		}

		UpdateNotifications ();
	}

	/// <summary>
	/// Decrements and clamps at 0, so a call at 0 leaves 0 and hides the badge.
	/// </summary>
	public void RemoveMissionToCounter()
	{
		missionsCompleted--;

		if (missionsCompleted >= 0)
		{
			UpdateNotifications ();
		}
		else
		{
			missionsCompleted = 0;
			UpdateNotifications ();
		}
	}

	/// <summary>
	/// Shows the badge image only for a nonzero count, but always writes the count text, "0"
	/// included.
	/// </summary>
	private void UpdateNotifications()
	{
		if (missionsCompleted != 0)
		{
			missionNotificationImage.gameObject.SetActive (true);
		}
		else
		{
			missionNotificationImage.gameObject.SetActive (false);
		}

		missionNotificationText.text = missionsCompleted.ToString ();
	}
	#endregion

	/// <summary>
	/// Calls CompleteWithoutReward on every slot; activeMissions must already have been built by
	/// Start.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < activeMissions.Count; i++)
		{
			activeMissions [i].CompleteWithoutReward ();
		}
	}

	/// <summary>
	/// Removes the handler so the static event no longer calls into a destroyed manager.
	/// </summary>
	void OnDestroy()
	{
		Mission.OnMissionCompleted -= CompleteMission;
	}

	/// <summary>
	/// SaveData stores these numbers and LoadActiveMissions casts them back, so changing a value
	/// misreads saved slots; NONE = 0 marks an empty slot.
	/// </summary>
	public enum MISSION_TYPE
	{
		NONE = 0,
		DAMAGE = 1,
		MAKE_MONEY = 2,
		ACCUMULATE_MONEY = 3,
		REACH_LEVEL = 4,
		KILL_BOSS = 5,
		KILL_ENEMIES = 6,
		OPEN_CHESTS = 7,
		LEVEL_UP = 8,
		GET_BOXES = 9,
		ROLL_ROULETTE = 10
	}

}
