/*
 * Runs the rewarded-video flow: an offer popup (gold or chest), then an ad from Unity Ads with
 * Vungle as fallback, then a static event chosen by videoID. All state is static (videoID,
 * stringID, chestType, popUp, showOptions), so one flow at a time shares these values. Each popup
 * is opened with GlobalVariables.InstantiatePopUp and configured by a handler on
 * PopUp.OnFinishedLoading that unsubscribes itself. Ad results from either network arrive in
 * ShowUnityAdResult or ShowVungleAdResult, which call GiveReward on a completed view or show a
 * no-video popup otherwise. A failed or skipped Unity ad first tries Vungle before that popup.
 */
using UnityEngine;
using GameAnalyticsSDK;
using UnityEngine.UI;
using UnityEngine.Events;
using Global;

using UnityEngine.Advertisements;

public class VideoAdsManager : MonoBehaviour
{
    public delegate void OnVideoCompleted();
    public delegate void OnGoldVideoCompleted();
    public delegate void OnWheelVideoCompleted();
    public delegate void OnDoubleGoldVideoCompleted();
    public delegate void OnPopupCancel();
    public delegate void OnGoldPopupCancel();
    public delegate void TutorialVideo1(TutorialManager.TUTORIAL_TYPES index);

    /// <summary>
    /// These events are static, so a handler stays attached until its owner removes it; every raise
    /// is null-checked because there may be no subscriber.
    /// </summary>
    public static event OnVideoCompleted onVideoCompleted;
    public static event OnGoldVideoCompleted onGoldVideoCompleted;
    public static event OnWheelVideoCompleted onWheelVideoCompleted;
    public static event OnDoubleGoldVideoCompleted onDoubleGoldVideoCompleted;
    public static event OnPopupCancel onPopupCancel;
    public static event OnGoldPopupCancel onGoldPopupCancel;
    public static event TutorialVideo1 tutorialVideo1;

    public bool ErasePlayerPrefs = false;
    public GameObject buttonPrefab;

    //static - video type
    private static int stringID = -1;
    /// <summary>
    /// Picks the event GiveReward raises: 0 onVideoCompleted, 1 onGoldVideoCompleted, 2
    /// onWheelVideoCompleted, 3 onDoubleGoldVideoCompleted; any other value raises nothing. It is
    /// public so callers can set it before ShowVideoAd.
    /// </summary>
    public static int videoID = -1;
    private static ChestEvent.CHEST_TYPE chestType;

    /// <summary>
    /// Created in Start; it carries ShowUnityAdResult as the callback for every Unity Ads show.
    /// </summary>
    private static ShowOptions showOptions;

    private static PopUp popUp;

    void Awake()
    {
        Vungle.init("YOUR_VUNGLE_ANDROID_APP_ID", "YOUR_VUNGLE_IOS_APP_ID", "");
        // Vungle results reach this instance method, unlike the static Unity Ads callback.
        Vungle.onAdFinishedEvent += ShowVungleAdResult;
    }

    // Use this for initialization
    void Start()
    {
        buttonPrefab.GetComponent<Button>().onClick.AddListener(() => VideoButtonClicked());
        showOptions = new ShowOptions();
        showOptions.resultCallback = ShowUnityAdResult;
    }

    void VideoButtonClicked()
    {
        GameAnalytics.NewDesignEvent("Statistics:GoldVideo:ButtonClicked");
        // The button is disabled and re-enabled within this same call; the popup itself is
        // configured later, when OnFinishedLoading fires.
        buttonPrefab.GetComponent<Button>().interactable = false;
        if (InternetChecker.IsConnected(true))
        {
            if (tutorialVideo1 != null)
            {
                // The tutorial hears about the click before the gold popup opens.
                tutorialVideo1.Invoke(TutorialManager.TUTORIAL_TYPES.TUT_VIDEO2);
            }
            ShowGoldPopup();
        }
        buttonPrefab.GetComponent<Button>().interactable = true;
    }

    public static void WheelVideoButtonClicked()
    {
        GameAnalytics.NewDesignEvent("Statistics:Statistics:WheelVideoYes");
        // The wheel skips the offer popup and requests an ad at once; a completed view raises
        // onWheelVideoCompleted.
        videoID = 2;
        ShowVideoAd();
    }

    #region Restart Video Button
    public static void RestartVideoButtonClicked()
    {
        GameAnalytics.NewDesignEvent("Statistics:Statistics:RestartVideoYes");
        // Restart uses videoID 1, the same as gold, so a completed restart video raises
        // onGoldVideoCompleted.
        videoID = 1;
        ShowVideoAd();
    }
    #endregion

    #region CHEST VIDEO
    public static void ShowChestPopup(ChestEvent.CHEST_TYPE type)
    {
        chestType = type;
        // Removing before adding keeps at most one subscription if this runs again before the
        // popup finishes loading.
        PopUp.OnFinishedLoading -= SetChestPopUpInfo;
        PopUp.OnFinishedLoading += SetChestPopUpInfo; // Cuando termine, ejecutar la función para configurar
        GlobalVariables.InstantiatePopUp(); //Abrir el popup, este debe lanzar el evento on finished

    }

    private static void SetChestPopUpInfo()
    {
        // Unsubscribing first means later popups, such as the no-video one, are not set up as
        // chest popups.
        PopUp.OnFinishedLoading -= SetChestPopUpInfo;
        popUp = GlobalVariables.popUpGO.GetComponent<PopUp>();
        popUp.okLeftButton.onClick.RemoveAllListeners();
        // The left OK button closes the popup and plays the ad; the middle button only closes it;
        // cancel raises the cancel event chosen by videoID.
        popUp.okLeftButton.onClick.AddListener(() => { DestroyPopUp(true); });

        popUp.okMiddleButton.onClick.RemoveAllListeners();
        popUp.okMiddleButton.onClick.AddListener(() => { DestroyPopUp(false); });

        popUp.cancelButton.onClick.RemoveAllListeners();
        popUp.cancelButton.onClick.AddListener(() => { UserHasCanceled(); });

        popUp.singleButton = false;
        popUp.infoID = 5;
        stringID = 8;
        // With videoID 0, a completed ad raises onVideoCompleted and cancelling raises
        // onPopupCancel.
        videoID = 0;
        popUp.UpdatePopUpInfo();

        popUp.SetChestPopup(chestType);
    }

    #endregion

    #region GOLD VIDEO
    public static void ShowGoldPopup()
    {
        PopUp.OnFinishedLoading -= SetGoldPopUpInfo;
        PopUp.OnFinishedLoading += SetGoldPopUpInfo; // Cuando termine, ejecutar la función para configurar
        GlobalVariables.InstantiatePopUp(); //Abrir el popup, este debe lanzar el evento on finished
    }
    static void SetGoldPopUpInfo()
    {
        PopUp.OnFinishedLoading -= SetGoldPopUpInfo;
        popUp = GlobalVariables.popUpGO.GetComponent<PopUp>();
        popUp.okLeftButton.onClick.RemoveAllListeners();
        popUp.okLeftButton.onClick.AddListener(() => { DestroyPopUp(true); });

        popUp.okMiddleButton.onClick.RemoveAllListeners();
        popUp.okMiddleButton.onClick.AddListener(() => { DestroyPopUp(false); });

        popUp.cancelButton.onClick.RemoveAllListeners();
        popUp.cancelButton.onClick.AddListener(() => { UserHasCanceled(); });

        popUp.singleButton = false;
        popUp.infoID = 4;
        stringID = -1;
        // With videoID 1, completion raises onGoldVideoCompleted and cancelling raises
        // onGoldPopupCancel.
        videoID = 1;
        popUp.UpdatePopUpInfo();

        popUp.SetGoldPopup();
    }
    #endregion

    static void DestroyPopUp(bool showVideoAd = false)
    {
        // The null check lets this run when no popup is open, which the ad-failure paths rely on.
        if (GlobalVariables.popUpGO != null)
        {
            Destroy(GlobalVariables.popUpGO);
            GlobalVariables.popUpGO = null;
        }
        if (showVideoAd)
            ShowVideoAd();
    }

    public static void ShowVideoAd()
    {
        // This flag is cleared before any network is tried, so it stays false even when no ad is
        // available.
        DataManager.shouldShowGoldScreen = false;
        //UNITY ADS
        if (Advertisement.IsReady("rewardedVideo"))
        {
            // Unity Ads takes priority; Vungle is tried only when the "rewardedVideo" placement is
            // not ready.
            Advertisement.Show("rewardedVideo", showOptions);
        }

        //VUNGLE ADS -------
        else if (Vungle.isAdvertAvailable())
        {
            Vungle.playAd(true, "", 5);
        }

        else
        {
            //No hay ná que mostrar, poner un panel a mostrar o una ventana que no te deje ver el vídeo
            GameAnalytics.NewDesignEvent("Ads:UnityAds:NotShowed");
            PopUp.OnFinishedLoading -= SetNoVideoPopUpInfo;
            PopUp.OnFinishedLoading += SetNoVideoPopUpInfo; // Cuando termine, ejecutar la función para configurar
            GlobalVariables.InstantiatePopUp(); //Abrir el popup, este debe lanzar el evento on finished
        }
    }

    #region NO VIDEO AD
    static void SetNoVideoPopUpInfo()
    {
        PopUp.OnFinishedLoading -= SetNoVideoPopUpInfo;
        popUp = GlobalVariables.popUpGO.GetComponent<PopUp>();

        // Single-button mode: only the middle button is wired, and it just closes the popup.
        popUp.singleButton = true;
        popUp.okMiddleButton.onClick.RemoveAllListeners();
        popUp.okMiddleButton.onClick.AddListener(() => { DestroyPopUp(false); });

        popUp.SetNoVideoPopup();
        popUp.UpdatePopUpInfo();
    }
    #endregion

    #region UNITY ADS VIDEO

    static void ShowUnityAdResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                GiveReward();
                break;

            // Covers both skipped and failed views; videoID is left as it was, so a completed
            // Vungle fallback still rewards the same event.
            default:
                //No se ha visualizado hasta el final o ha fallado.
                if (Vungle.isAdvertAvailable())
                {
                    Vungle.playAd(true, "", 5);
                }
                else
                {
                    //No hay ná que mostrar, poner un panel a mostrar o una ventana que no te deje ver el vídeo
                    GameAnalytics.NewDesignEvent("Ads:UnityAds:NotShowed");
                    // Closes any popup still open before the no-video popup is created.
                    DestroyPopUp(false);
                    PopUp.OnFinishedLoading -= SetNoVideoPopUpInfo;
                    PopUp.OnFinishedLoading += SetNoVideoPopUpInfo; // Cuando termine, ejecutar la función para configurar
                    GlobalVariables.InstantiatePopUp(); //Abrir el popup, este debe lanzar el evento on finished
                }
                break;
        }
    }
    #endregion

    #region VUNGLE VIDEO

    void ShowVungleAdResult(AdFinishedEventArgs args)
    {
        // A completed Vungle view rewards through the same videoID switch as Unity Ads.
        if (args.IsCompletedView)
        {
            GiveReward();
        }
        else
        {
            GameAnalytics.NewDesignEvent("Ads:VungleAds:NotShowed");
            DestroyPopUp(false);
            PopUp.OnFinishedLoading -= SetNoVideoPopUpInfo;
            PopUp.OnFinishedLoading += SetNoVideoPopUpInfo; // Cuando termine, ejecutar la función para configurar
            GlobalVariables.InstantiatePopUp(); //Abrir el popup, este debe lanzar el evento on finished
        }
    }
    #endregion

    #region GIVE REWARD
    /// <summary>
    /// videoID is not cleared here, so it keeps its value until another path sets it.
    /// </summary>
    static void GiveReward()
    {
        if (videoID == 0)
        {
            if (onVideoCompleted != null)
                onVideoCompleted();
        }

        else if (videoID == 1)
        {
            if (onGoldVideoCompleted != null)
                onGoldVideoCompleted();
        }

        else if (videoID == 2)
        {
            if (onWheelVideoCompleted != null)
                onWheelVideoCompleted();
        }

        else if (videoID == 3)
        {
            if (onDoubleGoldVideoCompleted != null)
                onDoubleGoldVideoCompleted();
        }
    }
    #endregion

    #region GIVE REWARD POPUP INFO
    static void SetGiveRewardPopUpInfo()
    {
        PopUp.OnFinishedLoading -= SetGiveRewardPopUpInfo;
        popUp = GlobalVariables.popUpGO.GetComponent<PopUp>();

        popUp.singleButton = true;

        // For example, after the gold flow stringID is -1, so this popup shows infoID 6 and
        // videoID becomes 1 for the optional replay.
        if (stringID == -1)
        {
            popUp.infoID = 6;
            videoID = 1;
        }
        else
        {
            popUp.infoID = stringID;
        }

        popUp.okLeftButton.onClick.RemoveAllListeners();
        popUp.okLeftButton.onClick.AddListener(() => { DestroyPopUp(true); });

        popUp.okMiddleButton.onClick.RemoveAllListeners();
        popUp.okMiddleButton.onClick.AddListener(() => { DestroyPopUp(false); });

        popUp.cancelButton.onClick.RemoveAllListeners();
        popUp.cancelButton.onClick.AddListener(() => { UserHasCanceled(); });

        popUp.UpdatePopUpInfo();

        popUp.ShowInfo2Text(false);
        popUp.ShowGems(false);
        popUp.ShowGold(false);

        // Both IDs are cleared after the buttons are wired; the left button's ShowVideoAd reads
        // videoID only when clicked.
        videoID = -1;
        stringID = -1;
    }
    #endregion

    /// <summary>
    /// Se ha cancelado la vista del popup de oferta, o no se ha querido ver el vídeo.
    /// </summary>
    static void UserHasCanceled()
    {
        // Only videoID 0 and 1 have cancel events; the wheel value 2 just closes the popup.
        if (videoID == 0)
        {
            if (onPopupCancel != null)
                onPopupCancel();
        }
        else if (videoID == 1)
        {
            if (onGoldPopupCancel != null)
                onGoldPopupCancel();
        }

        videoID = -1;
        DestroyPopUp(false);
    }


    void OnDestroy()
    {
        // Removes every static setup handler, so a popup that finishes loading after this object
        // is destroyed does not run them.
        PopUp.OnFinishedLoading -= SetGiveRewardPopUpInfo;
        PopUp.OnFinishedLoading -= SetNoVideoPopUpInfo;
        PopUp.OnFinishedLoading -= SetGoldPopUpInfo;
        PopUp.OnFinishedLoading -= SetChestPopUpInfo;
    }
}
