/*
 * Starts the online services in a fixed chain. Once the internet check reports in, or at once
 * after a scene change, local data is loaded through DataManager. Login then runs through
 * LoginController. After a successful login the store is initialised and the player's currency
 * balances are fetched. Each step subscribes to the next component's event and unsubscribes when
 * that event fires, so rerunning the chain does not stack handlers. Balance refreshes are
 * broadcast through static events, and any code can request one through
 * SendEventVirtualCurrencyModified.
 */
using UnityEngine;
using PlayFab;
using PlayFab.MultiplayerModels;
using PlayFab.ClientModels;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Unity adds these components next to this one. DataManagerServiceInit also calls GetComponent for
/// DataManager, which is not listed here, so it must already be on the same object.
/// </summary>
[RequireComponent(typeof(LoginController))]
[RequireComponent(typeof(StoreController))]
[RequireComponent(typeof(NotificationsController))]
public class BackEndManager : MonoBehaviour {


    #region Delegates

    public delegate void CallLoginEvent();
    public delegate void VirtualCurrencyUpdate(int vc);
    public delegate void EventPointsUpdate(int vc);
    public delegate void OnVCModifiedEvent(string itemID, int id);


    #endregion

    #region Events

    public static event CallLoginEvent OnLoginEventCalled;

    public static event VirtualCurrencyUpdate OnVirtualCurrencyUpdate;

    public static event EventPointsUpdate OnEventPointsUpdate;

    public static event OnVCModifiedEvent OnVCModified;


    #endregion


    #region Variables

    bool forcedLogin;
    int initCount;

    StoreController storeController;
    NotificationsController notifController;

    [Header("General Settings")]
    public string playfabTitleID = string.Empty;

    LoginController loginController;

    DataManager dataManager;


    /// <summary>
    /// Static, so it keeps its value across scene loads. Start sets it to false each time this
    /// component starts.
    /// </summary>
    public static bool isDataLoaded = false;

    public static bool areNotificationsActive;

    /// <summary>
    /// When true, Start skips setting the title ID and waiting for the internet check, initialises
    /// at once and clears the flag.
    /// </summary>
    public static bool comingFromDifferentScene;


    #endregion


    #region General

    /* ############################################   GENERAL    ###########################################*/

    void Start()
    {

        isDataLoaded = false;

        areNotificationsActive = true;

        if (!comingFromDifferentScene)
        {
            // Sets the PlayFab title only when one is configured here and none is set yet, so an
            // existing title ID is never overwritten.
            if (!string.IsNullOrEmpty(playfabTitleID) && string.IsNullOrEmpty(PlayFabSettings.TitleId))
            {
                PlayFabSettings.TitleId = playfabTitleID;
            }

            InternetChecker.OnInternetInitializedEvent += InitServices;
        }
        else
        {
            comingFromDifferentScene = false;
            InitServices();
        }
    }

    void InitServices()
    {
        // Unsubscribing first means the internet event triggers this chain only once.
        InternetChecker.OnInternetInitializedEvent -= InitServices;

        // From here on, TryInGameLogin reruns login.
        OnLoginEventCalled += LoginServiceInit;
        DataManager.OnAllDataLoaded += StartLoginAfterDataLoaded;

        // Start has just set isDataLoaded to false, so on the paths shown data loading always
        // begins here. Login follows through the OnAllDataLoaded subscription above.
        if (!isDataLoaded)
            DataManagerServiceInit();
    }

    void StartLoginAfterDataLoaded()
    {
        DataManager.OnAllDataLoaded -= StartLoginAfterDataLoaded;

        isDataLoaded = true;

        LoginServiceInit();
    }

    public static void TryInGameLogin()
    {
        if (OnLoginEventCalled != null)
            OnLoginEventCalled();
    }


    #endregion


    #region Login

    /*#############################################   LOGIN    ###########################################*/

    void LoginServiceInit()
    {
        loginController = gameObject.GetComponent<LoginController>();

        // Removing before adding keeps exactly one handler when login is retried through
        // TryInGameLogin.
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginSuccess += OnLoginSuccess;

        LoginController.OnLoginFail -= OnLoginFailed;
        LoginController.OnLoginFail += OnLoginFailed;

        loginController.Init();
    }

    /// <summary>
    /// On failure both handlers are dropped, and a later LoginServiceInit adds them again.
    /// </summary>
    void OnLoginFailed(string message)
    {
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginFail -= OnLoginFailed;
    }

    void OnLoginSuccess(string sessionTicket)
    {
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginFail -= OnLoginFailed;

        // The store is set up only after a login succeeds.
        StoreServiceInit();
    }

    #endregion


    #region Currencies

    /*###########################################   CURRENCIES    #########################################*/

    public static void SendEventVirtualCurrencyModified()
    {
        // Passes an empty item ID and 0. UpdateUserVC ignores both and refetches the inventory.
        if (OnVCModified != null)
            OnVCModified(string.Empty, 0);
    }

    /// <summary>
    /// The parameters let this method subscribe to OnVCModified. When the client is not logged in,
    /// no request is sent.
    /// </summary>
    public void UpdateUserVC(string itemID = "", int id = 0)
    {
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            var request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(request, OnGetUserInventoryResult, OnGetUserInventoryError);
        }
    }

    void OnGetUserInventoryResult(GetUserInventoryResult result)
    {
        // Each balance is read from the inventory's VirtualCurrency dictionary by its
        // StoreController code.
        if (OnVirtualCurrencyUpdate != null)
            OnVirtualCurrencyUpdate(result.VirtualCurrency[StoreController.VC]);

        if (OnEventPointsUpdate != null)
            OnEventPointsUpdate(result.VirtualCurrency[StoreController.EP]);
    }

    void OnGetUserInventoryError(PlayFabError error)
    {

    }

    #endregion

    #region Store

    /*############################################   STORE    #############################################*/

    void StoreServiceInit()
    {
        UpdateUserVC();

        storeController = GetComponent<StoreController>();

        //External Events
        StoreController.OnSuccessfulVirtualPurchase -= UpdateUserVC;
        // Removing before adding keeps one handler if the store is initialised again.
        StoreController.OnSuccessfulVirtualPurchase += UpdateUserVC;

        OnVCModified -= UpdateUserVC;
        OnVCModified += UpdateUserVC;

        storeController.InitService();
    }


    #endregion


    #region Data

    /*#########################################   DATAMANAGER    ##########################################*/


    void DataManagerServiceInit()
    {
        dataManager = GetComponent<DataManager>();

        dataManager.StartService();
    }

    #endregion


    #region OnBuyEvent

    /*##################################### ON BUY EVENT    ######################################*/

    public void OnGoogleTokenReceived(string token)
    {
        // loginController is assigned only in LoginServiceInit, so that must have run before this
        // call. The token is set before the sign-on starts.
        loginController.GoogleToken = token;

        loginController.SignOnWithGoogle();       
    }

    #endregion


    /// <summary>
    /// Removes every static subscription, so events that outlive this object cannot call into it
    /// once it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        OnLoginEventCalled -= LoginServiceInit;

        DataManager.OnAllDataLoaded -= StartLoginAfterDataLoaded;

        StoreController.OnSuccessfulVirtualPurchase -= UpdateUserVC;
        OnVCModified -= UpdateUserVC;

        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginFail -= OnLoginFailed;

        InternetChecker.OnInternetInitializedEvent -= InitServices;
    }
}
