/*
 * Runs the boss-selection tavern screen. It loads the wanted-poster sprites into a shared
 * dictionary and hides the poster list behind a loading indicator. When a PlayFab client is logged
 * in, it fetches title data and announces its arrival through OnPlayfabDataReceived. The posters
 * then report back through S_WantedPoster.OnPosterDataSet, and once NUMBER_BOSSES reports arrive
 * the list is shown. Picking a poster opens an enlarged copy with either a free fight button or,
 * for a beaten boss, a paid replay; the paid path checks and subtracts the PlayFab gem balance,
 * then takes the same Fight path, which saves the run settings and loads scene 1.
 */
using DG.Tweening;
using Global;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;

public class S_TavernController : MonoBehaviour, IData
{
    public delegate void PlayfabDataReceived();
    public static event PlayfabDataReceived OnPlayfabDataReceived;
    /// <summary>
    /// Used as the size of bossesStatus and as the number of poster reports PosterInitialized waits
    /// for, so it has to match the number of small posters in the list.
    /// </summary>
    public static int NUMBER_BOSSES = 3;

    /// <summary>
    /// Read once when the component is created; Start writes this value onto the gems button label,
    /// and SubtractVC both checks and subtracts it.
    /// </summary>
    private int gemsCost = Global.GlobalVariables.replayCost;
    private int bossID;

    private GameObject viewContent;
    private Button fightButton;
    private Button gemsButton;
    private Button backButton;
    private Button quitButton;
    private Text warningText;
    private S_WantedPoster bigWantedPoster;
    private GameObject gameSelectedScreen;
    private Vector3 smallPosterPosition;

    public int BossID { get { return bossID; } set { bossID = value; } }
    private GetTitleDataResult serverResults = null;
    private bool serverDataRetrieved;
    public bool ServerDataRetrieved { get { return serverDataRetrieved; } set { serverDataRetrieved = value; } }
    public GetTitleDataResult ServerResults { get { return serverResults; } set { serverResults = value; } }
    private static Sprite[] posterSprites;
    /// <summary>
    /// Keyed by sprite name; S_WantedPoster reads entries named "poster_" followed by a boss id, so
    /// a missing sprite makes that lookup throw.
    /// </summary>
    public static Dictionary<string, Sprite> posterDictionary;
    /// <summary>
    /// Counts OnPosterDataSet events and is never reset, so each tavern instance counts up only
    /// once.
    /// </summary>
    private int postersInitialized = 0;

    /// <summary>
    /// Static, so the statuses outlive this component and are shared with S_WantedPoster, which
    /// reads them through BossesStatus.
    /// </summary>
    public static int[] bossesStatus = new int[NUMBER_BOSSES]; //0-Locked, 1-Beaten, 2-Defeated
    public static int[] BossesStatus { get => bossesStatus; set => bossesStatus = value; }

    void Start()
    {
        DataManager.DataObjects.Add(this);

        BuyConfirmation.ShowLoading(true);
        // Each sprite name becomes a dictionary key, and Add throws if two sprites share a name.
        posterSprites = Resources.LoadAll<Sprite>("Atlas/Shichibukai/Tavern/Wanted/tavern");
        posterDictionary = new Dictionary<string, Sprite>();
        for(int i = 0;i < posterSprites.Length; i++){
            posterDictionary.Add(posterSprites[i].name, posterSprites[i]);
        }
        // Subscribed before viewContent is activated, since posters under an inactive object
        // cannot run Start and so cannot report yet.
        S_WantedPoster.OnPosterDataSet += PosterInitialized;

        // S_WantedPoster finds this controller with GameObject.Find("Tavern"), so the rename has
        // to happen before any poster looks it up.
        gameObject.name = "Tavern";
        viewContent = transform.Find("Scroll View/Viewport/Content").gameObject;
        // Kept inactive until server data arrives or is known to be unavailable, so the posters
        // set themselves up only after ServerDataRetrieved is final.
        viewContent.SetActive(false);

        gameSelectedScreen = transform.Find("BossSelectedScreen").gameObject;
        fightButton = transform.Find("BossSelectedScreen/ButtonFight").GetComponent<Button>();
        gemsButton = transform.Find("BossSelectedScreen/ButtonFightWithGems").GetComponent<Button>();
        backButton = transform.Find("BossSelectedScreen/ButtonBack").GetComponent<Button>();
        quitButton = transform.Find("Canvas/ButtonBack").GetComponent<Button>();
        bigWantedPoster = transform.Find("BossSelectedScreen/WantedPoster_Big").GetComponent<S_WantedPoster>();
        warningText = transform.Find("BossSelectedScreen/WarningText").GetComponent<Text>();

        quitButton.transform.parent.DOScale(1, 0);
        quitButton.transform.DOScale(1, 0);
        quitButton.transform.position = new Vector2(0, -544);
        gemsButton.gameObject.transform.Find("Text").GetComponent<Text>().text = gemsCost.ToString();

        fightButton.onClick.AddListener(Fight);
        gemsButton.onClick.AddListener(OnClickFightWithGems);
        backButton.onClick.AddListener(() => { StartCoroutine(BackToSelectionScreen()); });
        // Destroying the object runs OnDestroy, which unsubscribes and empties the shared sprite
        // dictionary.
        quitButton.onClick.AddListener(() =>
        {
            Destroy(gameObject);
            Resources.UnloadUnusedAssets();
        });
        gameSelectedScreen.SetActive(false);

        // Statuses are loaded before the posters can be activated, because SetupInteractability
        // reads them.
        LoadData();

        // Without a login there is no title data to wait for, so the list is shown at once and the
        // posters fall back to their built-in unlock levels.
        if (PlayFabClientAPI.IsClientLoggedIn())
            GetServerData();
        else
        {
            viewContent.SetActive(true);
            BuyConfirmation.ShowLoading(false);
        }
    }

    private void GetServerData()
    {
        PlayFabClientAPI.GetTitleData(
            new GetTitleDataRequest() { Keys = null },
            result => OnDataSucceed(result),
            error => OnDataFailed(error));
    }

    void OnDataSucceed(GetTitleDataResult result)
    {
        // The result and the flag are set before the event fires and before the content is
        // activated, so every poster that then runs SetupLevel parses its level from the server
        // data.
        serverResults = result;
        serverDataRetrieved = true;
        if (OnPlayfabDataReceived != null)
            OnPlayfabDataReceived();
        viewContent.SetActive(true);
        // The list is active but parked at x 3000 while its posters set up; PosterInitialized
        // brings it back to x 0.
        viewContent.transform.localPosition = new Vector3(3000, viewContent.transform.localPosition.y, viewContent.transform.localPosition.z);
    }

    void OnDataFailed(PlayFabError error)
    {
        // On failure ServerDataRetrieved stays false, so the posters use their default unlock
        // levels; the list is not moved off-screen on this path.
        viewContent.SetActive(true);
        BuyConfirmation.ShowLoading(false);
    }

    void PosterInitialized()
    {
        postersInitialized++;
        // Only the exact count triggers the reveal: with 3 bosses, the third report moves the list
        // to x 0 and hides the loading indicator, and later reports do nothing.
        if (postersInitialized == NUMBER_BOSSES)
        {
            viewContent.transform.localPosition = new Vector3(0, viewContent.transform.localPosition.y, viewContent.transform.localPosition.z);
            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Called by a small poster after it sets BossID. _posterPosition is that poster's world
    /// position, where the big poster starts its grow animation and to which BackToSelectionScreen
    /// returns it.
    /// </summary>
    public void ShowBossPoster(Vector3 _posterPosition)
    {
        gameSelectedScreen.SetActive(true);

        bigWantedPoster.SetupPoster(BossID);
        bigWantedPoster.MakePosterBig(_posterPosition, new Vector3(0, 160, 0));

        bigWantedPoster.transform.parent.Find("Background").GetComponent<Image>().DOFade(0.75f, 0.5f);
        smallPosterPosition = _posterPosition;

        // Status 0 or 2 brings in the free fight button, while status 1 (beaten) brings in the
        // warning text and the paid replay button instead; any other value shows no button.
        if (BossesStatus[BossID] == 0)
        {
            fightButton.transform.DOLocalMoveY(-415, 0.2f).SetEase(Ease.InOutCubic);
        }
        else if (BossesStatus[BossID] == 1)
        {
            warningText.transform.DOLocalMoveX(0, 0.2f).SetEase(Ease.InOutCubic);
            gemsButton.transform.DOLocalMoveY(-415, 0.2f).SetEase(Ease.InOutCubic);
        }
        else if(BossesStatus[BossID] == 2)
        {
            fightButton.transform.DOLocalMoveY(-415, 0.2f).SetEase(Ease.InOutCubic);
        }
    }

    IEnumerator BackToSelectionScreen()
    {
        // Reverses ShowBossPoster: the big poster shrinks back to the stored small-poster
        // position, and each shown button slides to the back button's height.
        bigWantedPoster.MakePosterSmall(bigWantedPoster.transform.localPosition, smallPosterPosition);
        bigWantedPoster.transform.parent.Find("Background").GetComponent<Image>().DOFade(0f, 0.5f);
        if (BossesStatus[BossID] == 0)
        {
            fightButton.transform.DOLocalMoveY(backButton.transform.localPosition.y, 0.2f).SetEase(Ease.InOutCubic);
        }
        else if (BossesStatus[BossID] == 1)
        {
            warningText.transform.DOLocalMoveX(-1000, 0.2f).SetEase(Ease.InOutCubic);
            gemsButton.transform.DOLocalMoveY(backButton.transform.localPosition.y, 0.2f).SetEase(Ease.InOutCubic);
        }
        else if (BossesStatus[BossID] == 2)
        {
            fightButton.transform.DOLocalMoveY(backButton.transform.localPosition.y, 0.2f).SetEase(Ease.InOutCubic);
        }
        // Matches the 0.5 s shrink and fade, so both finish before the selection screen is
        // deactivated.
        yield return new WaitForSeconds(0.5f);
        gameSelectedScreen.SetActive(false);
    }

    void Fight()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Events:Shichibukai:FightFree");
        BuyConfirmation.ShowLoading(true);
        // Disabled so that repeated taps cannot start the save and the scene load twice.
        fightButton.interactable = false;
        // GameController.dpt, the world level and the chosen boss are stored for the fight scene,
        // and saved before the load starts.
        ObscuredPrefs.SetDouble(GlobalConstants.S_DPT, GameController.dpt);
        ObscuredPrefs.SetInt(GlobalConstants.S_LEVEL, LevelController.worldLevel);
        ObscuredPrefs.SetInt(GlobalConstants.S_BOSS_ID, BossID);
        DataManager.SaveLocalPrefs();

        // Single mode replaces the current scene, so the tavern is unloaded with it.
        SceneManager.LoadSceneAsync(1, LoadSceneMode.Single);
    }

    void OnClickFightWithGems()
    {
        // Disabled while the request is in flight; each failure path below enables it again.
        gemsButton.interactable = false;
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest();
            request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams();
            request.InfoRequestParameters.GetUserVirtualCurrency = true;
            // Only the virtual currency balances are requested; SubtractVC decides from them
            // whether the replay can be paid.
            PlayFabClientAPI.GetPlayerCombinedInfo(request, result => SubtractVC(result), error => GetInfoFailed(error));
        }
        else
        {
            gemsButton.interactable = true;
            gemsButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
        }
    }

    void GetInfoFailed(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
        gemsButton.interactable = true;
        gemsButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
    }

    void SubtractVC(GetPlayerCombinedInfoResult result)
    {
        // The balance is read under StoreController.VC. For example, with a cost of 20 a balance
        // of 20 passes, while a balance of 19 takes the else branch and shakes the button.
        if (result.InfoResultPayload.UserVirtualCurrency[StoreController.VC] >= gemsCost)
        {
            // The loading indicator is hidden before the subtraction request; Fight shows it again
            // once the charge succeeds.
            BuyConfirmation.ShowLoading(false);
            PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest() { Amount = gemsCost, VirtualCurrency = StoreController.VC }, subtractResult => OnSubstractedVirtualCurrency(subtractResult), error => OnSubstractionFailed(error), null);
        }
        else
        {
            gemsButton.interactable = true;
            BuyConfirmation.ShowLoading(false);
            gemsButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
        }
    }

    void OnSubstractionFailed(PlayFabError error)
    {
        gemsButton.interactable = true;
        BuyConfirmation.ShowLoading(false);
    }

    /// <summary>
    /// Runs only after the server confirms the charge, so the fight starts only once the gems have
    /// been taken.
    /// </summary>
    void OnSubstractedVirtualCurrency(ModifyUserVirtualCurrencyResult result)
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Events:Shichibukai:FightWithGems");
        BackEndManager.SendEventVirtualCurrencyModified();
        Fight();
    }

    /// <summary>
    /// A status is copied from GlobalVariables.BossesStatus only when PlayerPrefs holds the key
    /// S_BOSS followed by the index. Otherwise the static array keeps its current value, which is 0
    /// (locked) for a fresh array.
    /// </summary>
    public void LoadData()
    {
        for (int i = 0; i < NUMBER_BOSSES; i++)
        {
            if (PlayerPrefs.HasKey(GlobalConstants.S_BOSS + i))
                bossesStatus[i] = GlobalVariables.BossesStatus[i];
        }
    }

    /// <summary>
    /// Writes each status under the same per-index keys that LoadData checks.
    /// </summary>
    public void SaveData()
    {
        for (int i = 0; i < NUMBER_BOSSES; i++)
        {
            PlayerPrefs.SetInt(GlobalConstants.S_BOSS + i, bossesStatus[i]);
        }
    }

    public void OnDestroy()
    {
        // The event is static, so without this removal it would keep calling into a destroyed
        // controller.
        S_WantedPoster.OnPosterDataSet -= PosterInitialized;
        posterDictionary.Clear();
        posterSprites = null;
    }
}
