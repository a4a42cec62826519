/*
 * Shows the player's friends as a ranked list backed by PlayFab. Opening the screen, the refresh
 * button and a successful add first upload the player's highest zone as a statistic. After that
 * upload succeeds, it requests the friend leaderboard and the friends list in parallel. Each
 * response stores its data, sets a flag and calls OnListPopulated, which rebuilds the rows once
 * both flags are set. The friend count also sets the friends artifact level, which refreshes the
 * artifact texts and the game's crew and DPS values. Removal goes through a shared confirmation
 * popup whose buttons are rebound for each row clicked.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using GameAnalyticsSDK;
using Global;

public class SocialScreen : MonoBehaviour
{
    #region Global
    
    GameObject friendsScrollView;
    
    /// <summary>
    /// Friend count from the most recent friends-list response. AddFriend compares it with the
    /// allowed maximum, and it becomes the artifact level.
    /// </summary>
    int friendsCounter;
    
    Button exitButton;

    Button addFriendButton;
    
    Button refreshFriendlistButton;

    Button yesButton;
    
    Button noButton;

    Image removeFriendBackground;
    
    GameObject removeFriendPopup;
    
    GameObject removeContainer;

    Text friendToRemoveText;

    public Sprite bgPurple;

    public Sprite bgBlue;

    public Sprite bgGreen;

    public Sprite crownGold;

    public Sprite crownSilver;

    public Sprite crownBronze;

    /// <summary>
    /// Its text is sent as the PlayFab ID of the friend to add.
    /// </summary>
    public InputField idInputField;
    
    bool isWindowShowing;
    
    #endregion
    
    /// <summary>
    /// Looks up every widget by its path in the hierarchy, so renaming or moving a child in the
    /// prefab breaks these lookups. The remove confirmation starts inactive and is only shown when
    /// a row's remove button is clicked.
    /// </summary>
    private void Awake()
    {
        addFriendButton = gameObject.transform.Find("Container/ManageFriends/AddFriendButton").GetComponent<Button>();
        friendsScrollView = gameObject.transform.Find("Container/Friendlist/Scroll View").gameObject;
        content = friendsScrollView.transform.Find("Viewport/Content").gameObject;
        refreshFriendlistButton = gameObject.transform.Find("Container/Friendlist/RefreshFriendlistButton").GetComponent<Button>();
        exitButton = gameObject.transform.Find("Container/ExitButton").GetComponent<Button>();
        
        aName = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/NameText").GetComponent<Text>();
        aLevel = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/LevelText").GetComponent<Text>();
        aValue1 = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/Value1Text").GetComponent<Text>();
        aValue2 = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/Value2Text").GetComponent<Text>();
        aValue3 = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/Value3Text").GetComponent<Text>();
        aUpgrade = gameObject.transform.Find("Container/ArtifactContainer/DescriptionBackground/UpgradeText").GetComponent<Text>();

        friendsCountText = gameObject.transform.Find("Container/ManageFriends/FriendsCounter/FriendsCounterText").GetComponent<Text>();
        
        crewManager = GameObject.Find("Controllers/GameController").GetComponent<CrewManager>();
        
        removeContainer = gameObject.transform.Find("Container/ManageFriends/RemoveFriendConfirmation").gameObject;
        yesButton = removeContainer.transform.Find("Popup/YesButton").GetComponent<Button>();
        noButton = removeContainer.transform.Find("Popup/NoButton").GetComponent<Button>();
        removeFriendBackground = removeContainer.transform.Find("Background").GetComponent<Image>();
        removeFriendPopup = removeContainer.transform.Find("Popup").gameObject;
        friendToRemoveText = removeContainer.transform.Find("Popup/NameText").GetComponent<Text>();
        removeContainer.SetActive(false);
        
        showInfoButton = gameObject.transform.Find("Container/ManageFriends/FriendsCounter/InfoButton").GetComponent<Button>();
        infoPopup = GetComponent<SocialPopup>();
    }

    void Start()
    {
        // The loading overlay is hidden only by OnListPopulated or by a failure handler.
        BuyConfirmation.ShowLoading(true);
        
        if (friendsList == null)
        {
            friendsList = new List<FriendInfo>();
        }

        if (leaderboardList == null)
        {
            leaderboardList = new List<PlayerLeaderboardEntry>();
        }

        if (idDictionary == null)
        {
            idDictionary = new Dictionary<string, int>();
        }

        // Clearing both flags makes OnListPopulated wait for a fresh leaderboard response and a
        // fresh friends-list response before building rows.
        friendlistPopulated = false;
        leaderboardlistPopulated = false;
        
        contentHeight = 0;
        
        addFriendButton.onClick.AddListener(delegate {
            AddFriend();
        });
        
        refreshFriendlistButton.onClick.AddListener(delegate {
            UpdateHighScore();
        });
        
        exitButton.onClick.AddListener(delegate {
            // OnScreenDismissed is reached through the type name, so it is a static event. It
            // would keep calling UpdateHighScore on this destroyed screen unless it is
            // unsubscribed here.
            SetPlayfabName.OnScreenDismissed -= UpdateHighScore;
            Destroy(gameObject);
            Resources.UnloadUnusedAssets();
        });
        
        showInfoButton.onClick.AddListener(delegate {
            ShowArtifactInfo();
        });
        
        SetPlayfabName.OnScreenDismissed += UpdateHighScore;
        UpdateHighScore();
    }

    /// <summary>
    /// Does nothing when the client is not logged in. When the friend cap from FriendsArtifact is
    /// already reached, it shows a localized notice instead of sending the request.
    /// </summary>
    private void AddFriend()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            if (friendsCounter < FriendsArtifact.CalculateMaxFriends())
            {
                BuyConfirmation.ShowLoading(true);
        
                PlayFabClientAPI.AddFriend(new AddFriendRequest
                {
                    FriendPlayFabId = idInputField.text
                }, OnFriendAddSuccess, OnFriendAddFail);
            }
            else
            {
                infoPopup.StartCoroutine(infoPopup.ShowPopup(true, LM.GetText(GlobalConstants.T_SOCIAL_SCREEN, 7)));
            }
        }
    }

    private void OnFriendAddSuccess(AddFriendResult result)
    {
        // Re-runs the whole refresh chain so the new friend appears and the counter and artifact
        // level update. That chain also hides the loading overlay.
        UpdateHighScore();
        
        GameAnalytics.NewDesignEvent("Events:Friends:FriendAdded");
    }

    private void OnFriendAddFail(PlayFabError error)
    {
        string _errorString;
        
        // Turns an invalid or unknown ID and an existing friendship into localized messages. Any
        // other error shows PlayFab's own message.
        if (error.Error == PlayFabErrorCode.InvalidParams || error.Error == PlayFabErrorCode.AccountNotFound)
        {
            _errorString = LM.GetText(GlobalConstants.T_SOCIAL_SCREEN, 16);
        }
        else if (error.Error == PlayFabErrorCode.UsersAlreadyFriends)
        {
            _errorString = LM.GetText(GlobalConstants.T_SOCIAL_SCREEN, 17);
        }
        else
        {
            _errorString = error.ErrorMessage;
        }
        
        infoPopup.StartCoroutine(infoPopup.ShowPopup(true, _errorString));
        
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// The Yes and No buttons are shared by all rows. Their old listeners are removed first,
    /// because otherwise one Yes click would also remove every friend whose row was clicked
    /// earlier.
    /// </summary>
    private void OnClickRemoveFriend(string _friendID, string _friendName)
    {
        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
        
        friendToRemoveText.text = _friendName;
        
        yesButton.onClick.AddListener(delegate {
            RemoveFriend(_friendID);
        });
        
        noButton.onClick.AddListener(delegate {
            StartCoroutine(ShowConfirmationScreen(false));
        });
        
        StartCoroutine(ShowConfirmationScreen(true));
    }

    /// <summary>
    /// Each zero-duration tween first snaps the value to its starting state, and the next tween
    /// animates from there.
    /// </summary>
    private IEnumerator ShowConfirmationScreen(bool _flag)
    {
        if (_flag)
        {
            removeContainer.SetActive(true);
            
            removeFriendBackground.DOFade(0f, 0);
            removeFriendBackground.DOFade(0.3f, 0.5f);
        
            removeFriendPopup.transform.DOScale(0, 0);
            removeFriendPopup.transform.DOScale(1, 1).SetEase(Ease.OutElastic);
            
            yield return new WaitForSeconds(0f);
        }
        else
        {
            removeFriendBackground.DOFade(0.3f, 0);
            removeFriendBackground.DOFade(0f, 0.5f);
        
            removeFriendPopup.transform.DOScale(1, 0);
            removeFriendPopup.transform.DOScale(0, 1).SetEase(Ease.OutBounce);
            
            // Waits as long as the background fade, then deactivates the container. The one-second
            // scale tween is cut off at that point.
            yield return new WaitForSeconds(0.5f);
            
            removeContainer.SetActive(false);
        }
    }

    /// <summary>
    /// The confirmation popup stays open during the request, and either result handler closes it.
    /// </summary>
    private void RemoveFriend(string _friendID)
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
        
            PlayFabClientAPI.RemoveFriend(new RemoveFriendRequest
            {
                FriendPlayFabId = _friendID
            }, OnFriendRemoveSuccess, OnFriendRemoveFail);
        }
    }

    private void OnFriendRemoveSuccess(RemoveFriendResult result)
    {
        StartCoroutine(ShowConfirmationScreen(false));
        
        UpdateHighScore();
        
        GameAnalytics.NewDesignEvent("Events:Friends:FriendRemoved");
    }

    private void OnFriendRemoveFail(PlayFabError error)
    {
        infoPopup.StartCoroutine(infoPopup.ShowPopup(true, error.ErrorMessage));
        StartCoroutine(ShowConfirmationScreen(false));
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Does not show the loading overlay itself. The statistic name INT_KEYS[2] matches the one
    /// GetFriendsLeaderboard queries, so the leaderboard ranks by the value just sent. The cast to
    /// int drops any fractional part of highestZone.
    /// </summary>
    private void UpdateHighScore()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            var request = new UpdatePlayerStatisticsRequest();
            
            request.Statistics = new List<StatisticUpdate>();
            var stat1 = new StatisticUpdate();
            stat1.StatisticName = GlobalConstants.INT_KEYS[2];
            stat1.Value = (int) LevelController.highestZone;
            request.Statistics.Add(stat1);
            
            PlayFabClientAPI.UpdatePlayerStatistics(request, OnUserStatisticsUpdateSuccess, OnUserStatisticsUpdateFail);
        }
    }

    private void OnUserStatisticsUpdateSuccess(UpdatePlayerStatisticsResult result)
    {
        // The two requests run at the same time and may finish in either order. The populated
        // flags make the rebuild wait for both.
        GetFriendsLeaderboard();
        GetFriendList();
    }

    private void OnUserStatisticsUpdateFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    private void GetFriendList()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            
            PlayFabClientAPI.GetFriendsList(new GetFriendsListRequest
            {
                IncludeFacebookFriends = false
            }, OnGetFriendListSuccess, OnGetFriendListFail);
        }
    }

    /// <summary>
    /// Example: 3 friends with a maximum of 10 makes the counter read "3/10".
    /// </summary>
    private void OnGetFriendListSuccess(GetFriendsListResult result)
    {
        friendsCounter = result.Friends.Count;
        
        friendsCountText.text = friendsCounter.ToString() + "/" + FriendsArtifact.CalculateMaxFriends().ToString();

        friendsList.Clear();
        
        for (int i = 0; i < result.Friends.Count; i++)
        {
            friendsList.Add(result.Friends[i]);
        }

        friendlistPopulated = true;

        // The artifact level is set before the rows are built, so the texts and bonuses reflect
        // the new count.
        SetArtifactLevel();

        OnListPopulated();
    }

    private void OnGetFriendListFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    private void GetFriendsLeaderboard()
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            // Returns at most 100 entries, including the player's own entry, which
            // AddFriendsFromLeaderboard shows in green.
            PlayFabClientAPI.GetFriendLeaderboard(new GetFriendLeaderboardRequest
            {
                IncludeFacebookFriends = false,
                IncludeSteamFriends = false,
                MaxResultsCount = 100,
                StatisticName = GlobalConstants.INT_KEYS[2]
            }, OnFriendLeaderboardGetSuccess, OnFriendLeaderboardGetFail);
        }
    }

    private void OnFriendLeaderboardGetSuccess(GetLeaderboardResult result)
    {
        leaderboardList.Clear();
        
        for (int i = 0; i < result.Leaderboard.Count; i++)
        {
            leaderboardList.Add(result.Leaderboard[i]);
        }

        leaderboardlistPopulated = true;
        
        OnListPopulated();
    }

    private void OnFriendLeaderboardGetFail(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// The flags are never cleared after the first load. On later refreshes, whichever response
    /// arrives first rebuilds the list using the other list's previous contents, and the second
    /// arrival rebuilds it again.
    /// </summary>
    private void OnListPopulated()
    {
        if (friendlistPopulated && leaderboardlistPopulated)
        {
            // The height and the ID set are reset here, because both row builders add to them.
            contentHeight = 0;
            
            idDictionary.Clear();
            
            ClearScrollviewContent();
            
            // Leaderboard rows go first, in ranked order. The friends list then adds only the
            // friends not already shown.
            AddFriendsFromLeaderboard();
            
            AddFriendsFromFriendlist();

            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Iterates from the end so that the child indices being read stay valid. Destroy takes effect
    /// at the end of the frame, so the old rows remain children until then.
    /// </summary>
    private void ClearScrollviewContent()
    {
        for (int i = content.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }
    }

    private void AddFriendsFromLeaderboard()
    {
        for (int i = 0; i < leaderboardList.Count; i++)
        {
            // Dictionary.Add throws if the same PlayFabId appears twice in the leaderboard.
            idDictionary.Add(leaderboardList[i].PlayFabId, 0);

            var _friend = Resources.Load<GameObject>("Prefabs/Social/Friend");
            
            var _spawnedFriend =  Instantiate(_friend);

            _spawnedFriend.transform.SetParent(content.transform);
            
            _spawnedFriend.transform.Find("Texts/UserName").GetComponent<Text>().text = leaderboardList[i].DisplayName;
            _spawnedFriend.transform.Find("Texts/UserID").GetComponent<Text>().text = leaderboardList[i].PlayFabId;
            _spawnedFriend.transform.Find("Texts/Value").GetComponent<Text>().text = leaderboardList[i].StatValue.ToString();
            // PlayFab positions are zero-based, so position 0 is shown as rank 1.
            _spawnedFriend.transform.Find("Texts/Position").GetComponent<Text>().text = (leaderboardList[i].Position + 1).ToString();
            
            var _spawnedCrown = _spawnedFriend.transform.Find("CrownImage").gameObject;
            _spawnedCrown.SetActive(false);

            // Only the top three positions (0, 1 and 2) get a gold, silver or bronze crown. All
            // other crowns stay hidden.
            if (leaderboardList[i].Position == 0)
            {
                _spawnedCrown.GetComponent<Image>().sprite = crownGold;
                _spawnedCrown.SetActive(true);
            }

            if (leaderboardList[i].Position == 1)
            {
                _spawnedCrown.GetComponent<Image>().sprite = crownSilver;
                _spawnedCrown.SetActive(true);
            }
            
            if (leaderboardList[i].Position == 2)
            {
                _spawnedCrown.GetComponent<Image>().sprite = crownBronze;
                _spawnedCrown.SetActive(true);
            }

            // Odd indices get blue and even indices get purple, so the rows alternate starting
            // with purple.
            if (i % 2 != 0)
            {
                _spawnedFriend.transform.Find("Background").GetComponent<Image>().sprite = bgBlue;
            }
            else
            {
                _spawnedFriend.transform.Find("Background").GetComponent<Image>().sprite = bgPurple;
            }
            
            var _removeButton = _spawnedFriend.transform.Find("RemoveButton").GetComponent<Button>();
            // The player's own row is shown in green and has no remove button.
            if (leaderboardList[i].PlayFabId == GlobalVariables.UserID)
            {
                _spawnedFriend.transform.Find("Background").GetComponent<Image>().sprite = bgGreen;
                _spawnedFriend.transform.Find("Texts/ValueHelper").GetComponent<Text>().color = new Color32(107, 199, 52, 255);
                _removeButton.gameObject.SetActive(false);
            }
            else
            {
                // The loop variable is shared by every iteration. Without this copy, each listener
                // would see the final i, which equals Count and is out of range. The list entry
                // itself is read when the button is clicked.
                var id = i;
                _removeButton.onClick.AddListener(delegate {
                    OnClickRemoveFriend(leaderboardList[id].PlayFabId, leaderboardList[id].DisplayName);
                });
            }

            // Example: three rows with 100-unit backgrounds give a content height of 300. This
            // lets the scroll view scroll over all rows.
            contentHeight += _spawnedFriend.transform.Find("Background").GetComponent<RectTransform>().sizeDelta.y;
        }

        content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, contentHeight);
    }

    private void AddFriendsFromFriendlist()
    {
        for (int i = 0; i < friendsList.Count; i++)
        {
            // Adds friends that have no leaderboard entry, using idDictionary as a set of shown
            // IDs. Its values are always 0.
            if (!idDictionary.ContainsKey(friendsList[i].FriendPlayFabId))
            {
                idDictionary.Add(friendsList[i].FriendPlayFabId, 0);

                var _friend = Resources.Load<GameObject>("Prefabs/Social/Friend");
            
                var _spawnedFriend =  Instantiate(_friend);

                _spawnedFriend.transform.SetParent(content.transform);

                // A friend without a title display name gets a localized placeholder name.
                if (friendsList[i].TitleDisplayName == string.Empty || friendsList[i].TitleDisplayName == null)
                {
                    _spawnedFriend.transform.Find("Texts/UserName").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_CREWMEMBER_NAMES, 25);
                }
                else
                {
                    _spawnedFriend.transform.Find("Texts/UserName").GetComponent<Text>().text = friendsList[i].TitleDisplayName;
                }
                
                _spawnedFriend.transform.Find("Texts/UserID").GetComponent<Text>().text = friendsList[i].FriendPlayFabId;
                // Friends without a leaderboard entry get a fixed value of "1" and an unknown
                // position "?".
                _spawnedFriend.transform.Find("Texts/Value").GetComponent<Text>().text = "1";
                _spawnedFriend.transform.Find("Texts/Position").GetComponent<Text>().text = "?";

                // The count already includes the leaderboard rows, so the alternation continues
                // from there. Example: after 3 leaderboard rows, the first friends-only row makes
                // the count 4 and turns blue. Odd counts keep the prefab's default background.
                if (idDictionary.Count % 2 == 0)
                {
                    _spawnedFriend.transform.Find("Background").GetComponent<Image>().sprite = bgBlue;
                }
                
                // Adds onto the total from the leaderboard rows, so the final height covers both
                // sets of rows.
                contentHeight += _spawnedFriend.transform.Find("Background").GetComponent<RectTransform>().sizeDelta.y;
                
                var _removeButton = _spawnedFriend.transform.Find("RemoveButton").GetComponent<Button>();
                var id = i;
                _removeButton.onClick.AddListener(delegate {
                    // Passes the raw TitleDisplayName, not the placeholder shown in the row, so
                    // the confirmation can show an empty name.
                    OnClickRemoveFriend(friendsList[id].FriendPlayFabId, friendsList[id].TitleDisplayName);
                });
            }
        }
        
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, contentHeight);
    }

    /// <summary>
    /// The friend count is the artifact level. Crew values and DPS are recalculated afterwards so
    /// the artifact bonuses take effect.
    /// </summary>
    private void SetArtifactLevel()
    {
        FriendsArtifact.Level = friendsCounter;
        
        SetArtifactTexts();

        GameController.UpdateCrewValues();
        GameController.UpdateDPS();
    }

    #region FriendsArtifactUI
    /// <summary>
    /// Artifact description labels, assigned in Awake and filled by SetArtifactTexts.
    /// </summary>
    Text aName;
    Text aLevel;
    Text aValue1;
    Text aValue2;
    Text aValue3;
    Text aUpgrade;

    Text friendsCountText;
    
    CrewManager crewManager;
    SocialPopup infoPopup;

    /// <summary>
    /// The scroll view's Content object. contentHeight is the running sum of row heights that sets
    /// its size.
    /// </summary>
    GameObject content;
    float contentHeight;

    List<FriendInfo> friendsList;
    List<PlayerLeaderboardEntry> leaderboardList;

    /// <summary>
    /// Used as a set of PlayFab IDs that already have a row, to prevent duplicates between the two
    /// lists.
    /// </summary>
    Dictionary<string, int> idDictionary;
    
    /// <summary>
    /// Each flag is set by its list's success handler. OnListPopulated builds rows only when both
    /// are true.
    /// </summary>
    bool friendlistPopulated;
    bool leaderboardlistPopulated;
    
    Button showInfoButton;
    
    private void SetArtifactTexts()
    {
        aName.text = LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 0);
        
        string lvl = LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 1) + ": " + FriendsArtifact.Level;
        string value1 = "+" + FriendsArtifact.GetGemsRange(FriendsArtifact.Level) + " " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 2);
        // ExtraDps and ExtraGold are treated as multipliers. Example: 1.25 becomes "+25%". The int
        // cast truncates, so 1.256 shows 25.
        string value2 = "+" + (int)((FriendsArtifact.ExtraDps - 1) * 100) + "% " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 3);
        string value3 = "+" + (int)((FriendsArtifact.ExtraGold - 1) * 100) + "% " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 4);
        // Previews the next level: the gem range for Level + 1 and the NextDps and NextGold
        // multipliers. These are formatted with F0, which rounds, so 1.256 shows 26 here and 25 in
        // the current-value lines.
        string upgr = LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 5) + " +" + FriendsArtifact.GetGemsRange(FriendsArtifact.Level + 1) + " " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 6) + " +" + ((FriendsArtifact.NextDps() - 1) * 100).ToString("F0") + "% " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 3) + " +" + ((FriendsArtifact.NextGold() - 1) * 100).ToString("F0") + "% " + LM.GetText(GlobalConstants.T_FRIENDS_ARTIFACT, 4);
        
        // Each label animates to its new text over one second, with scrambled characters.
        aLevel.DOText(lvl, 1, true, ScrambleMode.All);
        aValue1.DOText(value1, 1, true, ScrambleMode.All);
        aValue2.DOText(value2, 1, true, ScrambleMode.All);
        aValue3.DOText(value3, 1, true, ScrambleMode.All);
        aUpgrade.DOText(upgr, 1, true, ScrambleMode.All);
    }

    /// <summary>
    /// Shows localized info text in the same popup that shows the error messages.
    /// </summary>
    private void ShowArtifactInfo()
    {
        infoPopup.StartCoroutine(infoPopup.ShowPopup(true, LM.GetText(GlobalConstants.T_SOCIAL_SCREEN, 9)));
    }
    #endregion
}
