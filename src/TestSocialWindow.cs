/*
 * Runs a friends window through the PlayFab client API. The toggle button opens or closes the
 * Container child. Opening first uploads the highest zone as a player statistic, and on success
 * fetches the friend leaderboard for that statistic and rebuilds it as rows under the scroll
 * view's Content. Successful add and remove requests also refresh the leaderboard. Every request
 * is skipped silently when the client is not logged in, and each one that shows the shared
 * BuyConfirmation loading overlay hides it again in both its success and failure callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

using PlayFab;
using PlayFab.ClientModels;

public class TestSocialWindow : MonoBehaviour
{
    public GameObject friendsScrollView;

    /// <summary>
    /// Holds the friends-list count, or the leaderboard row count minus one.
    /// </summary>
    int friendsNumber;

    public Button addFriendButton;
    public Button removeFriendButton;
    public Button refreshFriendlistButton;

    public InputField idInputField;

    public Button showWindowButton;

    /// <summary>
    /// Tracks the Container state locally and starts false, whatever Container's active state in
    /// the scene is.
    /// </summary>
    bool isWindowShowing;

    GameObject content;

    // Use this for initialization
    void Start ()
    {
        showWindowButton.onClick.AddListener
        (
            delegate { ShowSocialWindow(); }
        );

        isWindowShowing = false;

        addFriendButton.onClick.AddListener
        (
            delegate { AddFriend(); }
        );

        refreshFriendlistButton.onClick.AddListener
        (
            delegate { GetFriendsLeaderboard(); }
        );

        content = friendsScrollView.transform.Find("Viewport/Content").gameObject;
    }

    void ShowSocialWindow()
    {
        if (isWindowShowing)
        {
            gameObject.transform.Find("Container").gameObject.SetActive(false);
        }
        else
        {
            // The upload runs on every open, and the leaderboard refresh chains off its success,
            // so a failed upload leaves the old rows in place.
            UpdateHighScore();
            gameObject.transform.Find("Container").gameObject.SetActive(true);
        }

        isWindowShowing = !isWindowShowing;
    }

    #region (+) Add Friend
    void AddFriend()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            var request = new AddFriendRequest
            {
                FriendPlayFabId = idInputField.text
            };

            // Either callback closes the loading overlay; only success triggers a leaderboard
            // refresh.
            PlayFabClientAPI.AddFriend(request, OnFriendAddSuccess, OnFriendAddFail);
        }
    }

    void OnFriendAddSuccess(AddFriendResult result)
    {
        BuyConfirmation.ShowLoading(false);
        GetFriendsLeaderboard();
    }

    void OnFriendAddFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }
    #endregion

    #region (-) Remove Friend
    void RemoveFriend(string _friendID)
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            var request = new RemoveFriendRequest
            {
                FriendPlayFabId = _friendID
            };

            PlayFabClientAPI.RemoveFriend(request, OnFriendRemoveSuccess, OnFriendRemoveFail);
        }
    }

    void OnFriendRemoveSuccess(RemoveFriendResult result)
    {
        BuyConfirmation.ShowLoading(false);
        GetFriendsLeaderboard();
    }

    void OnFriendRemoveFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }
    #endregion

    void RefreshFriendList()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            var request = new GetFriendsListRequest
            {
                IncludeFacebookFriends = false
            };

            PlayFabClientAPI.GetFriendsList(request, OnGetFriendListSuccess, OnGetFriendListFail);
        }
    }

    void OnGetFriendListSuccess(GetFriendsListResult result)
    {
        friendsNumber = result.Friends.Count;

        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every old row is removed.
        for (int i = 0; i < content.transform.childCount; i++)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }

        float height = 0.0f;

        for (int i = 0; i < result.Friends.Count; i++)
        {
            // The prefab is loaded from Resources on every iteration, and SetParent keeps each
            // row's world position.
            GameObject friendPrefabRef = Resources.Load("Prefabs/Social/Friend") as GameObject;
            GameObject friendPref = Instantiate(friendPrefabRef);
            friendPref.transform.SetParent(content.transform);

            friendPref.transform.Find("Name").GetComponent<Text>().text = result.Friends[i].FriendPlayFabId;

            // Update dynamic content window size
            height += friendPref.transform.Find("Background").GetComponent<RectTransform>().sizeDelta.y;

            Button removeButton = friendPref.transform.Find("RemoveButton").GetComponent<Button>();
            // Copying i gives each closure its own index; capturing the loop variable directly
            // would give every button the final value of i.
            int index = i;
            removeButton.onClick.AddListener
            (
                delegate { RemoveFriend(result.Friends[index].FriendPlayFabId); }
            );
        }

        // Content height becomes the sum of the row background heights, so 4 rows of 80 give 320.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, height);
        BuyConfirmation.ShowLoading(false);
    }

    void OnGetFriendListFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    void UpdateHighScore()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            var request = new UpdatePlayerStatisticsRequest
            {
                Statistics = new List<StatisticUpdate>()
            };

            // The statistic name must match INT_KEYS[2], which GetFriendsLeaderboard queries, so
            // the uploaded zone, cast to int, appears on the leaderboard.
            StatisticUpdate stat = new StatisticUpdate
            {
                StatisticName = Global.GlobalConstants.INT_KEYS[2],
                Value = (int) LevelController.highestZone
            };

            request.Statistics.Add(stat);

            PlayFabClientAPI.UpdatePlayerStatistics(request, OnUserStatisticsUpdateSuccess, OnUserStatisticsUpdateFail);
        }
    }

    void OnUserStatisticsUpdateSuccess(UpdatePlayerStatisticsResult result)
    {
        BuyConfirmation.ShowLoading(false);
        GetFriendsLeaderboard();
    }

    void OnUserStatisticsUpdateFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    void OnUserDataSaveSuccess(UpdateUserDataResult result)
    {
        BuyConfirmation.ShowLoading(false);
        GetFriendsLeaderboard();
    }

    void OnUserDataSaveFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Unlike the other requests, this one does not show the loading overlay, yet its success
    /// callback still hides it.
    /// </summary>
    void GetFriendsLeaderboard()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            // Returns up to 100 entries, including Facebook friends and excluding Steam friends,
            // ranked by the same statistic that UpdateHighScore uploads.
            var request = new GetFriendLeaderboardRequest
            {
                IncludeFacebookFriends = true,
                IncludeSteamFriends = false,
                MaxResultsCount = 100,
                StatisticName = Global.GlobalConstants.INT_KEYS[2]
            };

            PlayFabClientAPI.GetFriendLeaderboard(request, OnFriendLeaderboardGetSuccess, OnFriendLeaderboardGetFail);
        }
    }

    void OnFriendLeaderboardGetSuccess(GetLeaderboardResult result)
    {
        // One less than the row count; every row, including the player's own, is still rendered
        // below.
        friendsNumber = result.Leaderboard.Count - 1;

        for (int i = 0; i < content.transform.childCount; i++)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }

        float height = 0.0f;

        for (int i = 0; i < result.Leaderboard.Count; i++)
        {
            GameObject friendPrefabRef = Resources.Load("Prefabs/Social/Friend") as GameObject;
            GameObject friendPref = Instantiate(friendPrefabRef);
            friendPref.transform.SetParent(content.transform);

            friendPref.transform.Find("Name").GetComponent<Text>().text = result.Leaderboard[i].PlayFabId;
            friendPref.transform.Find("Value").GetComponent<Text>().text = result.Leaderboard[i].StatValue.ToString();
            friendPref.transform.Find("Position").GetComponent<Text>().text = result.Leaderboard[i].Position.ToString();

            // Update dynamic content window size
            height += friendPref.transform.Find("Background").GetComponent<RectTransform>().sizeDelta.y;

            Button removeButton = friendPref.transform.Find("RemoveButton").GetComponent<Button>();
            int index = i;
            // The player's own entry gets no remove button.
            removeButton.gameObject.SetActive(result.Leaderboard[index].PlayFabId != Global.GlobalVariables.UserID);
            removeButton.onClick.AddListener
            (
                delegate { RemoveFriend(result.Leaderboard[index].PlayFabId); }
            );
        }

        content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, height);
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// On failure the existing rows stay as they were.
    /// </summary>
    void OnFriendLeaderboardGetFail(PlayFabError error)
    {

    }
}
