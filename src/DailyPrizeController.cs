/*
 * Decides which daily reward, in a cycle of five, the player may claim, using server time rather
 * than the device clock. After PlayFab login it requests title data that holds each day's prize
 * type, and it separately waits for a server time from cloud script. Update runs the check once
 * both have arrived. The check compares that time with the last claim stored in ObscuredPrefs. It
 * then unlocks the next day, restarts the cycle after a missed day or after day 5, or shows
 * nothing within 24 hours. Claiming fires an event that every DailyPrize slot receives, then
 * records the day and the time.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class DailyPrizeController : MonoBehaviour {

    public delegate void OnClaimPrize (int day);
    public static event OnClaimPrize onClaimPrize;

    int lastReward;
    int availableReward;

    /// <summary>
    /// Filled by InstantiateDailyRewardScreen. Slot i holds day i + 1.
    /// </summary>
    DailyPrize[] daily_prizes = new DailyPrize[5];

    DateTime timer;
    DateTime lastRewardTime;

    /// <summary>
    /// Boat position for each day, indexed by availableReward - 1.
    /// </summary>
    public UnityEngine.Vector3[] boat_positions = new Vector3[5];

    #region Playfab Attributes

    GetTitleDataResult serverResults;

    #endregion

    /// <summary>
    /// Makes Update run the check only once. Later checks come from ClaimPrize calling CheckRewards
    /// directly.
    /// </summary>
    bool rewardsChecked = false;

    private bool serverTimeRetrieved;
    private bool serverDataRetrieved;

    GameObject boat;

    #region Const

    // for the proper ISO 8601 format used, see https://en.wikipedia.org/wiki/ISO_8601
    private const string FMT = "O";

    #endregion

    void Start ()
    {
        UseCloudScript.onDataRetrieved -= onServerTimerRetrieved;
        UseCloudScript.onDataRetrieved += onServerTimerRetrieved;

        UseCloudScript.onDataFailed -= onServerTimerFailed;
        UseCloudScript.onDataFailed += onServerTimerFailed;

        LoginController.onPlayfabLogin -= OnPlayfabLogin;
        LoginController.onPlayfabLogin += OnPlayfabLogin;
    }
	
	void Update ()
    {
        // Both results are needed: the time for the day count, and the title data for building the
        // prize slots.
        if (!rewardsChecked && serverDataRetrieved && serverTimeRetrieved)
        {
            CheckRewards();

            // Stamps the days before the available one. For example, with day 3 available, slots 0
            // and 1 are marked, 0.5 s apart.
            for (int i = 0; i < (this.availableReward - 1); i++)
            {
                daily_prizes[i].SetAsCollected(i);
            }
        }
    }

    void OnPlayfabLogin()
    {
        GetServerData();
    }

    void onServerTimerRetrieved()
    {
        // Only the first successful time is kept, because the handler unsubscribes right after.
        timer = UseCloudScript.ReturnDate();
        serverTimeRetrieved = true;

        UseCloudScript.onDataRetrieved -= onServerTimerRetrieved;
    }

    void onServerTimerFailed()
    {
        UseCloudScript.onDataFailed -= onServerTimerFailed;
    }

    void GetServerData()
    {
        // Keys set to null asks for all title data, which includes the day1 to day5 entries read
        // later.
        var request = new GetTitleDataRequest
        {
            Keys = null
        };

        PlayFabClientAPI.GetTitleData(request, OnDataSucceed, OnDataFailed);
    }

    void OnDataSucceed(GetTitleDataResult result)
    {
        serverResults = result;
        serverDataRetrieved = true;
    }

    void OnDataFailed(PlayFabError error)
    {
    }


    public void CheckRewards ()
    {
        // Empty until the first claim, which the final else branch treats as a first run.
        string str_lastReward = ObscuredPrefs.GetString(GlobalConstants.LAST_REWARD_TIME);
        lastReward = ObscuredPrefs.GetInt(GlobalConstants.LAST_REWARD);
        
        rewardsChecked = true;

        if (!string.IsNullOrEmpty(str_lastReward))
        {
            // Parses the round-trip "O" string that ClaimPrize writes, so the two formats must
            // stay identical.
            lastRewardTime = DateTime.ParseExact(str_lastReward, FMT, CultureInfo.InvariantCulture);

            TimeSpan diff = timer - lastRewardTime;

            // Whole days since the last claim, ignoring direction. For example, 30 h and 47 h both
            // give 1, and 50 h gives 2.
            int days = (int)(Math.Abs(diff.TotalHours) / 24);

            if (days < 1) //Less than a day, nothing gets done
            {
                availableReward = 0;
            }
            else if (days >= 1 && days < 2) //More than a day and less than two, if is not the 5th day, make next reward available.
            {
                if (lastReward == 5) //If last reward was 5th, make 1st available
                {
                    availableReward = 1;
                    lastReward = 0;
                    ResetAllPrizes();
                }
                else //Make next reward available
                {
                    availableReward = lastReward + 1;

                    // This branch builds the screen itself. The restart branches build it through
                    // ResetAllPrizes.
                    InstantiateDailyRewardScreen();
                }
            }
            else if (days >= 2) //2 or more, reset at day 1
            {
                availableReward = 1;
                lastReward = 0;
                ResetAllPrizes();
            }
        }
        else //If it returns an empty string, means that we don't have any date
        {
            availableReward = 1;

            //Pop up day 1 window!
                InstantiateDailyRewardScreen();

        }
    }
    
    /// <summary>
    /// The event goes out before the slot is marked claimed. With availableReward at 3, only the
    /// day-3 slot acts on it.
    /// </summary>
    public void ClaimPrize ()
    {
        //If there is an available prize that hasn't been claimed yet
        if(availableReward > 0 && !daily_prizes[availableReward - 1].isClaimed)
        {
            if(onClaimPrize != null)
                onClaimPrize(availableReward);

            daily_prizes[availableReward - 1].isClaimed = true;

            ObscuredPrefs.SetInt(GlobalConstants.LAST_REWARD, availableReward);

            // Saves the server time, not the device clock, as the new reference point.
            ObscuredPrefs.SetString(GlobalConstants.LAST_REWARD_TIME, timer.ToString(FMT));

        }
        
        // Checking again right after saving gives 0 days, so availableReward becomes 0 and a
        // second claim is refused.
        CheckRewards();
    }

    public void Reset()
    {
        ObscuredPrefs.DeleteKey(GlobalConstants.LAST_REWARD);
        ObscuredPrefs.DeleteKey(GlobalConstants.LAST_REWARD_TIME);
    }

    /// <summary>
    /// Builds the screen first so daily_prizes holds fresh slots, then resets each slot, which sets
    /// both boost multipliers back to 1.
    /// </summary>
    void ResetAllPrizes()
    {
        InstantiateDailyRewardScreen();

        for(int i=0; i < 5; i++)
        {
            daily_prizes[i].ResetPrize();
        }
    }

    void InstantiateDailyRewardScreen()
    {
        GameObject resource = Resources.Load("Prefabs/UI/DailyRewards") as GameObject;
        GameObject screen = Instantiate(resource);

        // The screen sits at x 5000 while its slots are set up, then moves back to x 0.
        screen.transform.position = new Vector3(5000f, screen.transform.position.y, screen.transform.position.z);

        for (int i = 0; i < 5; i++)
        {
            daily_prizes[i] = screen.transform.Find("Prize_Groups/Day_" + (i + 1)).GetComponent<DailyPrize>();
            // Reads the title data keys "day1" to "day5". A missing key or a value that is not a
            // number throws.
            daily_prizes[i].Init(int.Parse(serverResults.Data["day" + (i + 1)]));
        }

        screen.transform.position = new Vector3(0f, screen.transform.position.y, screen.transform.position.z);

        boat = screen.transform.Find("Boat").gameObject;

        // Every path that reaches here has availableReward of at least 1.
        boat.transform.localPosition = boat_positions[availableReward - 1];
    }

    private void OnDestroy ()
    {
        UseCloudScript.onDataRetrieved -= onServerTimerRetrieved;
        UseCloudScript.onDataFailed -= onServerTimerFailed;

        LoginController.onPlayfabLogin -= OnPlayfabLogin;
    }
}
