/*
 * Keeps one buy-confirmation popup and one loading overlay in static fields, so any code can show
 * or hide them without a reference to this component. Awake copies the inspector prefabs into
 * static fields, so an instance must have woken before ShowScreen or ShowLoading can instantiate
 * anything. ShowScreen stores an id and wires the Yes and No buttons. Yes raises confirmBuy with
 * that id and No raises cancelBuyEvent. Both then close the popup, and closing also detaches every
 * confirmBuy subscriber.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyConfirmation : MonoBehaviour
{
    public GameObject buyConfirmationPopUpPrefabReference;
    public GameObject loadingPrefabReference;

    static GameObject buyConfirmationPopUpPrefab;
    static GameObject loadingPrefab;

    static GameObject buyConfirmationPopUpGO;
    static GameObject loadingGO;

    /// <summary>
    /// Id passed to confirmBuy on Yes; every ShowScreen call overwrites it, including closing
    /// calls, which reset it to the default 0.
    /// </summary>
    static int id;

    #region Delegates
    public delegate void ConfirmBuy(int id = 0);
    public static event ConfirmBuy confirmBuy;

    public delegate void CancelBuy();
    public static event CancelBuy cancelBuyEvent;
    #endregion

	// Use this for initialization
	void Awake ()
    {
        id = 0;
        buyConfirmationPopUpPrefab = buyConfirmationPopUpPrefabReference;
        loadingPrefab = loadingPrefabReference;
    }

    public static void ShowScreen(bool flag, int _id = 0)
    {
        id = _id;

        // A show request while the popup already exists falls into the else branch, so it closes
        // the popup instead of opening a second one.
        if (flag && buyConfirmationPopUpGO == null)
        {
            buyConfirmationPopUpGO = Instantiate(buyConfirmationPopUpPrefab);
            buyConfirmationPopUpGO.transform.Find("Popup/YesButton").GetComponent<Button>().onClick.RemoveAllListeners();
            buyConfirmationPopUpGO.transform.Find("Popup/YesButton").GetComponent<Button>().onClick.AddListener(delegate{ ClickYes(); });

            buyConfirmationPopUpGO.transform.Find("Popup/NoButton").GetComponent<Button>().onClick.RemoveAllListeners();
            buyConfirmationPopUpGO.transform.Find("Popup/NoButton").GetComponent<Button>().onClick.AddListener(delegate { ClickNo(); });
        }

        else
        {
            if (buyConfirmationPopUpGO != null)
            {
                Destroy(buyConfirmationPopUpGO);
                buyConfirmationPopUpGO = null;
            }

            if (confirmBuy != null)
            {
                // Subscribers are removed one by one, so callers must subscribe to confirmBuy
                // again each time they open the popup; cancelBuyEvent keeps its subscribers.
                foreach (ConfirmBuy d in confirmBuy.GetInvocationList())
                {
                    confirmBuy -= d;
                }
            }
        }
    }

    static void ClickYes()
    {
        if (confirmBuy != null)
        {
            // Raised before ShowScreen(false), because that call resets id to 0 and removes every
            // confirmBuy handler.
            confirmBuy(id);
        }

        ShowScreen(false);
    }

    static void ClickNo()
    {
        if (cancelBuyEvent != null)
        {
            cancelBuyEvent();
        }

        ShowScreen(false);
    }

    public static void ShowLoading(bool flag)
    {
        // Repeated shows or hides do nothing, so at most one overlay exists; all callers share it,
        // and the first hide removes it for everyone.
        if (flag && loadingGO == null)
        {
            loadingGO = Instantiate(loadingPrefab);
        }
        else if (!flag && loadingGO != null)
        {
            Destroy(loadingGO);
            loadingGO = null;
        }
    }
}
