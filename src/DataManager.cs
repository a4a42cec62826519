/*
 * Keeps the game's saved state in PlayerPrefs and ObscuredPrefs and mirrors it to PlayFab user
 * data. Components registered in the static DataObjects list load and save themselves;
 * StartService orders that list with SortData, loads every object and subscribes to CloudSync's
 * upload and download events. An upload first saves locally, then copies every known key into one
 * UpdateUserData request. A download wipes both local stores, writes back the returned keys, then
 * sorts and reloads all objects, and both paths report through static events that CloudSync
 * listens to. OnApplicationPause and ExitGameManually save the time and prefs, and a resume can
 * grant the gold reward.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using PlayFab;
using PlayFab.ClientModels;

public class DataManager : MonoBehaviour 
{
    [Header("Be careful!")]
    public bool deleteAllPlayerPrefs;

    //HERE will be store the List of Objects which implement the IData interface
    public static List<IData> DataObjects;
    /// <summary>
    /// Objects whose Reset is called by ResetObjects, in the order that SortResetObjects sets on
    /// each call.
    /// </summary>
    public static List<IReseteable> ReseteableObjects;

    private static bool isComingFromPause;
    private bool hasServiceStarted;
    /// <summary>
    /// Set by LoadData; OnApplicationPause and ExitGameManually save nothing until it is true.
    /// </summary>
    public static bool hasLoaded;

    /// <summary>
    /// Cleared by CloudSync before a login and set back to true by OnApplicationPause, so exactly
    /// that one resume skips CalculateGoldReward.
    /// </summary>
    public static bool shouldShowGoldScreen = true;

    public delegate void OnAllDataLoad();
    public static event OnAllDataLoad OnAllDataLoaded;

    public delegate void OnDataUploadSuccededEvent();
    public static event OnDataUploadSuccededEvent OnDataUploadSucceded;

    public delegate void OnDataUploadFailedEvent();
    public static event OnDataUploadFailedEvent OnDataUploadFailed;

    public delegate void OnDataDownloadSuccededEvent();
    public static event OnDataDownloadSuccededEvent OnDataDownloadSucceded;

    public delegate void OnDataDownloadFailedEvent();
    public static event OnDataDownloadFailedEvent OnDataDownloadFailed;

    void Awake()
    {
        // The static lists are recreated here, so anything added to DataObjects or
        // ReseteableObjects before this Awake is dropped, and a second DataManager would also drop
        // the first one's registrations.
        DataObjects = new List<IData>();
        ReseteableObjects = new List<IReseteable>();
        isComingFromPause = false;
        hasServiceStarted = false;
        hasLoaded = false;
        shouldShowGoldScreen = true; 

        if (deleteAllPlayerPrefs)
        {
            ObscuredPrefs.DeleteAll();
            PlayerPrefs.DeleteAll();
        }
    }

    /// <summary>
    /// SortData must run before LoadData so the listed objects load in the order it sets, and
    /// LoadData then sets hasLoaded and raises OnAllDataLoaded. Calling this twice subscribes the
    /// cloud handlers twice, so one click would send two requests.
    /// </summary>
    public void StartService()
    {
        CloudSync.OnUploadToCloudEvent += UpdateCloudPrefs;
        CloudSync.OnDownloadFromCloudEvent += LoadCloudPrefs;
        SortData();
        LoadData();
        hasServiceStarted = true;
    }

    private void UpdateCloudPrefs()
    {
        // Writes every object's current state to prefs first, so the upload carries the running
        // game and not the last save.
        SaveLocalPrefs();

        // Each key is looked up in PlayerPrefs first and ObscuredPrefs second, so a key present in
        // both sends the plain value, and a key in neither is left out. All values are sent as
        // strings, with ints and longs converted by ToString. Dictionary.Add throws if the same
        // key name turns up in two of the lists below.
        UpdateUserDataRequest request = new UpdateUserDataRequest();
        request.Data = new Dictionary<string, string>();

        //Save Strings
        int total_strings_keys_ = Global.GlobalConstants.STRING_KEYS.Length;
        for (int i = 0; i < total_strings_keys_; i++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.STRING_KEYS[i]))
                request.Data.Add(Global.GlobalConstants.STRING_KEYS[i], PlayerPrefs.GetString(Global.GlobalConstants.STRING_KEYS[i]));
            else if (ObscuredPrefs.HasKey(Global.GlobalConstants.STRING_KEYS[i]))
                request.Data.Add(Global.GlobalConstants.STRING_KEYS[i], ObscuredPrefs.GetString(Global.GlobalConstants.STRING_KEYS[i]));
        }


        //Save Ints
        int total_int_keys_ = Global.GlobalConstants.INT_KEYS.Length;
        for (int j = 0; j < total_int_keys_; j++)
        {
            if (PlayerPrefs.HasKey(Global.GlobalConstants.INT_KEYS[j]))
                request.Data.Add(Global.GlobalConstants.INT_KEYS[j], PlayerPrefs.GetInt(Global.GlobalConstants.INT_KEYS[j]).ToString());
            else if (ObscuredPrefs.HasKey(Global.GlobalConstants.INT_KEYS[j]))
                request.Data.Add(Global.GlobalConstants.INT_KEYS[j], ObscuredPrefs.GetInt(Global.GlobalConstants.INT_KEYS[j]).ToString());
        }

        //Save Longs
        int total_long_keys_ = Global.GlobalConstants.LONG_KEYS.Length;
        // Longs are read only from ObscuredPrefs, matching the restore, which writes them only
        // there.
        for (int y = 0; y < total_long_keys_; y++)
        {
            if (ObscuredPrefs.HasKey(Global.GlobalConstants.LONG_KEYS[y]))
                request.Data.Add(Global.GlobalConstants.LONG_KEYS[y], ObscuredPrefs.GetLong(Global.GlobalConstants.LONG_KEYS[y]).ToString());
        }


        //Save Crew Members
        int crewMembersLength = CrewManager.MAX_CREW_MEMBERS;
        // Crew keys are CREW followed by an index from 0 to MAX_CREW_MEMBERS - 1; for example,
        // CREW + 2 holds the third member.
        for(int i = 0; i < crewMembersLength; i++)
        {
            string key__ = Global.GlobalConstants.CREW + i;
            if (PlayerPrefs.HasKey(key__))
                request.Data.Add(key__, PlayerPrefs.GetInt(key__).ToString());
            else if (ObscuredPrefs.HasKey(key__))
                request.Data.Add(key__, ObscuredPrefs.GetInt(key__).ToString());
        }

        //Save Artifacts
        for (int k = 0; k < ArtifactsManager.NUM_TOTAL_ARTIFACTS; k++)
        {
            string artifacKey = Global.GlobalConstants.ART_ID + k;
            if (PlayerPrefs.HasKey(artifacKey))
                request.Data.Add(artifacKey, PlayerPrefs.GetString(artifacKey));
            else if (ObscuredPrefs.HasKey(artifacKey))
                request.Data.Add(artifacKey, ObscuredPrefs.GetString(artifacKey));
        }

        //Save Inventory
        int total = InventoryManager.allTreasures.Count;
        // The bound comes from the live treasure list, so saved treasure keys at an index at or
        // past allTreasures.Count are not uploaded.
        for (int i = 0; i < total; i++)
        {
            string treasureKey = Global.GlobalConstants.TRS_ID + i;
            if (PlayerPrefs.HasKey(treasureKey))
                request.Data.Add(treasureKey, PlayerPrefs.GetString(treasureKey));
            else if (ObscuredPrefs.HasKey(treasureKey))
                request.Data.Add(treasureKey, ObscuredPrefs.GetString(treasureKey));
        }

        //Save Tutorial Values
        int tutorial_status_length = Global.GlobalVariables.GetTutorialStatusLength();
        for (int i = 0; i < tutorial_status_length; i++)
        {
            string key_ = Global.GlobalConstants.TUTORIAL_STATUS_ + i;
            if (PlayerPrefs.HasKey(key_))
                request.Data.Add(key_, PlayerPrefs.GetInt(key_).ToString());
            else if (ObscuredPrefs.HasKey(key_))
                request.Data.Add(key_, ObscuredPrefs.GetInt(key_).ToString());
        }   

        //Skins And lvl
        int skinsCount = Global.GlobalVariables.skinsDictionary.Count;
        string skinsLvlKey = "lvl";
        // Starts at 0, as the restore loop does. Skin levels use the skin name plus "lvl", e.g. a
        // skin named X is stored under X and Xlvl.
        for (int i = 0; i < skinsCount; i++)
        {
            // The cast assumes skinsDictionary has an entry for every SKINS_ID from 0 to Count -
            // 1.
            string skinName_ = Global.GlobalVariables.skinsDictionary[(SkinsManager.SKINS_ID)i].name;
            if (ObscuredPrefs.HasKey(skinName_))
            {
                request.Data.Add(skinName_, ObscuredPrefs.GetInt(skinName_).ToString());
            }
            var res = skinName_ + skinsLvlKey;
            if (ObscuredPrefs.HasKey(res))
            {
                request.Data.Add(res, ObscuredPrefs.GetInt(res).ToString());
            }
        }

        // The final null is the custom data argument; the two callbacks turn PlayFab's answer into
        // this class's upload events.
        PlayFabClientAPI.UpdateUserData(request, OnUserUpdateData, OnUpdateCloudPrefsError, null);
    }

    private void OnUpdateCloudPrefsError(PlayFabError error)
    {
        // The PlayFab error details are not passed on, so CloudSync only learns that the upload
        // failed.
        if (OnDataUploadFailed != null)
            OnDataUploadFailed();
    }

    private  void OnUserUpdateData(UpdateUserDataResult result)
    {
        if (OnDataUploadSucceded != null)
            OnDataUploadSucceded();
    }

    private void LoadCloudPrefs()
    {
        // Needs the PlayFab id in GlobalVariables.UserID; without it no request is sent and the
        // download fails at once.
        if (!string.IsNullOrEmpty(Global.GlobalVariables.UserID))
        {
            var request = new GetUserDataRequest() { PlayFabId = Global.GlobalVariables.UserID };
            PlayFabClientAPI.GetUserData(request, OnLoadedCloudPrefs, OnLoadCloudPrefsError, null);
        }
        else
        {
            if (OnDataDownloadFailed != null)
                OnDataDownloadFailed();
        }
    }

    private void OnLoadCloudPrefsError(PlayFabError error)
    {
        if (OnDataDownloadFailed != null)
            OnDataDownloadFailed();
    }

    private void OnLoadedCloudPrefs(GetUserDataResult result)
    {
        // An empty result counts as a failure and leaves local prefs untouched. Otherwise both
        // stores are wiped first, so any local key missing from the download is gone afterwards.
        // Strings and ints go to PlayerPrefs, and longs and skins go to ObscuredPrefs, whichever
        // store they were read from on upload.
        if (result.Data.Count > 0)
        {
            PlayerPrefs.DeleteAll();
            ObscuredPrefs.DeleteAll();

            //Save Strings
            int total_strings_keys_ = Global.GlobalConstants.STRING_KEYS.Length;
            int total_int_keys_ = Global.GlobalConstants.INT_KEYS.Length;
            int total_long_keys_ = Global.GlobalConstants.LONG_KEYS.Length;
            int total_bool_keys_ = Global.GlobalConstants.BOOL_KEYS.Length;

            for (int i = 0; i < total_strings_keys_; i++)
            {
                string key_ = Global.GlobalConstants.STRING_KEYS[i];
                if (result.Data.ContainsKey(key_))
                {
                    PlayerPrefs.SetString(key_, result.Data[key_].Value);
                }
            }

            for (int j = 0; j < total_int_keys_; j++)
            {
                string key_ = Global.GlobalConstants.INT_KEYS[j];
                if (result.Data.ContainsKey(key_))
                {
                    int intValue = 0;
                    // A value that fails int.TryParse is skipped, leaving that key unset after the
                    // wipe.
                    if (int.TryParse(result.Data[key_].Value, out intValue))
                    {
                        PlayerPrefs.SetInt(key_, intValue);
                    }
                }
            }

            for (int y = 0; y < total_long_keys_; y++)
            {
                string key_ = Global.GlobalConstants.LONG_KEYS[y];
                if (result.Data.ContainsKey(key_))
                {
                    long longValue = 0;
                    if (long.TryParse(result.Data[key_].Value, out longValue))
                    {
                        ObscuredPrefs.SetLong(key_, longValue);
                    }
                }
            }

            //Save Crew Num
            int crewMembersLength = CrewManager.MAX_CREW_MEMBERS;
            for (int i = 0; i < crewMembersLength; i++)
            {
                string key_ = Global.GlobalConstants.CREW + i;
                if (result.Data.ContainsKey(key_))
                {
                    int intValue = 0;
                    if (int.TryParse(result.Data[key_].Value, out intValue))
                    {
                        PlayerPrefs.SetInt(key_, intValue);
                        // Each restored crew slot is pushed into its live object at once, so
                        // GameController.crewMembers needs an entry at every index a restored crew
                        // key uses.
                        GameController.crewMembers[i].GetComponent<Tripulation>().FakeLoad();
                    }
                }

            }

            //Save Artifacts
            int totalArtifacts = 0;
            // Artifacts are read as an unbroken run from index 0, and the first missing key stores
            // the count and stops the loop. With keys 0, 1 and 2 present, i = 3 misses and
            // NUM_ARTIFACTS becomes 3. If every index below NUM_TOTAL_ARTIFACTS is present, the
            // loop ends without writing NUM_ARTIFACTS.
            for (int i = 0; i < ArtifactsManager.NUM_TOTAL_ARTIFACTS; i++)
            {
                string key_ = Global.GlobalConstants.ART_ID + i;
                if (result.Data.ContainsKey(key_))
                {
                    PlayerPrefs.SetString(key_, result.Data[key_].Value);
                    totalArtifacts++;
                }
                else
                {
                    PlayerPrefs.SetInt(Global.GlobalConstants.NUM_ARTIFACTS, totalArtifacts);
                    break;
                }
            }


            //Save inventory
            int totalTreasures = 0;
            // Treasures use the same unbroken-run scan, capped at 500 indices; when all 500 keys
            // are present, the loop ends without writing NUM_TREASURES.
            int maximumTreasuresInInventory = 500;
            for (int i = 0; i < maximumTreasuresInInventory; i++)
            {
                string key_ = Global.GlobalConstants.TRS_ID + i;
                if (result.Data.ContainsKey(key_))
                {
                    PlayerPrefs.SetString(key_, result.Data[key_].Value);
                    totalTreasures++;
                }
                else
                {
                    PlayerPrefs.SetInt(Global.GlobalConstants.NUM_TREASURES, totalTreasures);
                    break;
                }
            }

            //Save tutorial
            int tutorial_status_length = Global.GlobalVariables.GetTutorialStatusLength();
            // Each step is stored as 0 or 1. A value of "1" marks it completed and "0" leaves it
            // incomplete. Any other value, an empty value or a missing key falls back to 0 for
            // indices 9 to 12 and to completed for every other index. For example, a missing key
            // at index 3 stores 1 and calls SetTutorialAsCompleted(3, true), while a missing key
            // at index 10 stores 0.
            for (int i = 0; i < tutorial_status_length; i++)
            {
                string key_ = Global.GlobalConstants.TUTORIAL_STATUS_ + i;

                if (result.Data.ContainsKey(key_))
                {
                    string val = result.Data[key_].Value;
                    if (!string.IsNullOrEmpty(val))
                    {
                        if (val == "1")
                        {
                            PlayerPrefs.SetInt(key_, 1);
                            Global.GlobalVariables.SetTutorialAsCompleted(i, true);
                        }
                        else if (val == "0")
                        {
                            PlayerPrefs.SetInt(key_, 0);
                        }
                        else if (i == 9
                            || i == 10
                            || i == 11
                            || i == 12)
                        {
                            PlayerPrefs.SetInt(key_, 0);
                        }
                        else
                        {
                            PlayerPrefs.SetInt(key_, 1);
                            Global.GlobalVariables.SetTutorialAsCompleted(i, true);
                        }
                    }
                    else
                    {
                        if (i == 9
                            || i == 10
                            || i == 11
                            || i == 12)
                        {
                            PlayerPrefs.SetInt(key_, 0);
                        }
                        else
                        {
                            PlayerPrefs.SetInt(key_, 1);
                            Global.GlobalVariables.SetTutorialAsCompleted(i, true);
                        }
                    }
                }
                else
                {
                    if (i == 9
                        || i == 10
                        || i == 11
                        || i == 12)
                    {
                        PlayerPrefs.SetInt(key_, 0);
                    }
                    else
                    {
                        PlayerPrefs.SetInt(key_, 1);
                        Global.GlobalVariables.SetTutorialAsCompleted(i, true);
                    }
                }
            }

            // Set after every non-empty restore, whatever the individual step values were.
            Global.GlobalVariables.forceNoTutorialStatic = true;

            //Skins And lvl
            int skinsCount = Global.GlobalVariables.skinsDictionary.Count;
            string skinsLvlKey = "lvl";
            for (int i = 0; i < skinsCount; i++)
            {
                string skinName_ = Global.GlobalVariables.skinsDictionary[(SkinsManager.SKINS_ID)i].name;
                if (result.Data.ContainsKey(skinName_))
                {
                    // Unlike the TryParse calls above, int.Parse throws FormatException on a
                    // non-numeric value, ending the restore before SortData, LoadData and the
                    // success event.
                    ObscuredPrefs.SetInt(skinName_, int.Parse(result.Data[skinName_].Value));
                }
                var res = skinName_ + skinsLvlKey;
                if (result.Data.ContainsKey(res))
                {
                    ObscuredPrefs.SetInt(res, int.Parse(result.Data[res].Value));
                }
            }

            // Re-sorting and reloading makes every registered object read the restored prefs;
            // LoadData also raises OnAllDataLoaded again.
            SortData();
            LoadData();

            if (OnDataDownloadSucceded != null)
                OnDataDownloadSucceded();
        }
        else
        {
            if (OnDataDownloadFailed != null)
                OnDataDownloadFailed();
        }
    }


    //Sort de Done, so we can load the prefs in the correct order (needed in some Data Managers)
    private void SortData()
    {
        // Objects are matched by Unity's component ToString, which gives the game object name
        // followed by the type in parentheses, so an object with any other name or type stays
        // where it is. GameController and InventoryManager move to the front, and LevelController,
        // FriendsArtifact and MissionManager move to the back. For example, [A, GameController, B]
        // becomes [GameController, A, B] at i = 1; A now sits at index 1, and the later checks in
        // that pass look at it.
        int totalObjs_ = DataObjects.Count;
        for (int i = 0; i < totalObjs_; i++)
        {
            if (DataObjects[i].ToString() == "GameController (GameController)")
            {
                IData holder_ = DataObjects[i];
                DataObjects.Remove(holder_);
                DataObjects.Insert(0, holder_);
            }

            // Whichever of GameController and InventoryManager is moved last is inserted at index
            // 0, so it ends up ahead of the other.
            if (DataObjects[i].ToString() == "InventoryCanvas (InventoryManager)")
            {
                IData holder_ = DataObjects[i];
                DataObjects.Remove(holder_);
                DataObjects.Insert(0, holder_);
            }

            // A holder moved to the end is not met again, and the one that took its index is
            // checked from the top.
            if (DataObjects[i].ToString() == "GameController (LevelController)")
            {
                IData holder_ = DataObjects[i];
                DataObjects.Remove(holder_);
                DataObjects.Add(holder_);
                totalObjs_--;
                i--;
                continue;
            }

            if (DataObjects[i].ToString() == "FriendsArtifact (FriendsArtifact)")
            {
                IData holder_ = DataObjects[i];
                DataObjects.Remove(holder_);
                DataObjects.Add(holder_);
                totalObjs_--;
                i--;
                continue;
            }

            if (DataObjects[i].ToString() == "MissionsManager (MissionManager)")
            {
                IData holder_ = DataObjects[i];
                DataObjects.Remove(holder_);
                DataObjects.Add(holder_);
                totalObjs_--;
                i--;
            }
        }
    }

    public static void LoadData()
    {
        // Loads in list order, so the order holds only after SortData has run; hasLoaded is set
        // and the event raised even when the list is empty.
        int totalObjs_ = DataObjects.Count;
        for (int i = 0; i < totalObjs_; i++)
        {
            DataObjects[i].LoadData();
        }
        hasLoaded = true;
        if (OnAllDataLoaded != null)
            OnAllDataLoaded();
    }

    public static void SaveLocalPrefs()
    {

        // Static, so pausing, manual exit and the upload path all share it.
        // LAST_SESSION_WAS_ONLINE is 1 only when PlayFab is logged in and the internet check
        // passes.
        bool isCloudEnable = PlayFabClientAPI.IsClientLoggedIn();
        if (isCloudEnable && InternetChecker.IsConnected(false))
        {
            PlayerPrefs.SetInt(Global.GlobalConstants.LAST_SESSION_WAS_ONLINE, 1);
        }
        else
        {
            PlayerPrefs.SetInt(Global.GlobalConstants.LAST_SESSION_WAS_ONLINE, 0);
        }

        int totalObjs_ = DataObjects.Count;
        for (int i = 0; i < totalObjs_; i++)
        {
            DataObjects[i].SaveData();
        }
        // Flushes PlayerPrefs to disk once, after every object has saved.
        PlayerPrefs.Save();
    }

    private static void SortResetObjects()
    {
        // GameController moves to the front and Captain to the back, matched by the same ToString
        // names as SortData; lowering the count keeps the moved Captain from being checked again.
        int totalObjs_ = ReseteableObjects.Count;
        for (int i = 0; i < totalObjs_; i++)
        {
            if (ReseteableObjects[i].ToString() == "GameController (GameController)")
            {
                var holder = ReseteableObjects[i];
                ReseteableObjects.Remove(holder);
                ReseteableObjects.Insert(0, holder);
            }
            if (ReseteableObjects[i].ToString() == "Captain (Captain)")
            {
                var holder = ReseteableObjects[i];
                ReseteableObjects.Remove(holder);
                ReseteableObjects.Add(holder);
                totalObjs_--;
                i--;
            }
        }
    }

    public static void ResetObjects()
    {
        // Sorts on every call, then resets each object once in that order.
        SortResetObjects();
        int totalObjs_ = ReseteableObjects.Count;
        for (int i = 0; i < totalObjs_; i++)
        {
            ReseteableObjects[i].Reset();
        }
    }


    void OnApplicationPause(bool isPaused)
    {
        // Pausing after the first load records the current time and saves. Resuming after the load
        // grants the gold reward unless a login cleared shouldShowGoldScreen, in which case that
        // resume only sets the flag again. Before the first load, a pause saves nothing and a
        // resume only sets the flag to true.
        if (isPaused && hasLoaded)
        {
            isComingFromPause = true;
            Global.GlobalMethods.SaveCurrentTime(Global.GlobalMethods.GetCurrentTime());
            SaveLocalPrefs();
        }
        else if (hasLoaded && shouldShowGoldScreen)
        {
            GameController.CalculateGoldReward();
        }
        else
        {
            shouldShowGoldScreen = true;
        }
    }

    /// <summary>
    /// Method to do stuff before exiting the game manually. 
    /// </summary>
    public static void ExitGameManually()
    {
        // Does the same saving as a pause, and nothing before the first load; it does not quit the
        // application itself.
        if (hasLoaded)
        {
            isComingFromPause = true;
            Global.GlobalMethods.SaveCurrentTime(Global.GlobalMethods.GetCurrentTime());
            SaveLocalPrefs();
        }
    }

    void OnDestroy()
    {
        // After this method runs, DataObjects and ReseteableObjects stay null until the next
        // Awake, so a static call such as LoadData or SaveLocalPrefs in between would throw
        // NullReferenceException.
        CloudSync.OnUploadToCloudEvent -= UpdateCloudPrefs;
        CloudSync.OnDownloadFromCloudEvent -= LoadCloudPrefs; 

        //Properly remove all the content of the observers Lists
        int total_observers_ = DataObjects.Count;
        for (int i = total_observers_ - 1; i >= 0; i--)
            DataObjects.RemoveAt(i);
        DataObjects = null;

        int total_reseteables_ = ReseteableObjects.Count;
        for (int i = total_reseteables_ - 1; i >= 0; i--)
            ReseteableObjects.RemoveAt(i);
        ReseteableObjects = null;
    }

}
