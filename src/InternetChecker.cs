/*
 * Keeps the latest network reachability report in a static flag that any class can query,
 * optionally showing a no-connection popup. Awake attaches the handler before Start initialises
 * connectivity checking, and OnInternetInitializedEvent fires at most once.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;


public class InternetChecker : MonoBehaviour
{
    [Header ("Configuration")]
    public GameObject popUp;
    private static GameObject popUpGO;

    private static bool isInternetActive = false;
    private bool isAlreadyInitialized;

    public delegate void InternetInitializedEvent ();
    public static event InternetInitializedEvent OnInternetInitializedEvent;
    void Awake ()
    {
        NetworkConnectivity.NetworkConnectivityChangedEvent += SetInternetAviability;
    }



    // Use this for initialization
    void Start ()
    {
        NPBinding.NetworkConnectivity.Initialise ();
        popUpGO = popUp;
    }

    void SetInternetAviability (bool status)
    {
        isInternetActive = status;

        // NOTIFY FIRST ANSWER FROM THIS CLASS
        if (OnInternetInitializedEvent != null && !isAlreadyInitialized) {
            // Raised once, on the first report that has a listener; later changes only update the state.
            isAlreadyInitialized = true;
            OnInternetInitializedEvent();
        }
    }

    void OnDestroy ()
    {
        NetworkConnectivity.NetworkConnectivityChangedEvent -= SetInternetAviability;
    }


    /// <summary>
    /// Returns the last reported state, false before any report; while offline with showPopUp set,
    /// each call instantiates another popup.
    /// </summary>
    public static bool IsConnected (bool showPopUp = false)
    {

        if (showPopUp && !isInternetActive) {
            Instantiate (popUpGO);
        }
        return isInternetActive;
    }

    public static void ForceShowPopup ()
    {
        Instantiate (popUpGO);
    }
}
