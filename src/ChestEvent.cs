using UnityEngine;
using GameAnalyticsSDK;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// The event chest. EventsManager makes it appear for a while; tapping it offers a video that opens
/// it for gold (five times coinVideoValue) or for gems (rndGems plus the friendship flag's gems).
/// </summary>
public class ChestEvent : MonoBehaviour
{
    public enum CHEST_TYPE { GOLD, GEMS }

    public delegate void ChestPickedUp();
    public static event ChestPickedUp OnChestPickedUp;

    // The chest shown while the event runs.
    public GameObject chest;
    public float visibleTime = 15f;

    public double coinVideoValue;
    public int rndGems;

    private CHEST_TYPE type;
    private bool isVisible;
    private bool isWaitingVideo;

    void Start()
    {
        chest.SetActive(false);
        VideoAdsManager.onVideoCompleted += OpenChest;
        VideoAdsManager.onPopupCancel += LeaveChest;
    }

    /// <summary>
    /// Shows a new chest with a gold or gem reward, unless one is already out.
    /// </summary>
    public void ShowChest()
    {
        if (isVisible)
            return;

        type = Random.Range(0, 2) == 0 ? CHEST_TYPE.GOLD : CHEST_TYPE.GEMS;
        // Worth the coins of ten enemies of the current level.
        coinVideoValue = Global.GlobalMethods.GetHighestEnemyCoinValue() * 10;
        rndGems = Random.Range(1, 4);

        // An older offer whose video never came is dropped.
        isWaitingVideo = false;
        isVisible = true;
        chest.SetActive(true);
        Invoke("HideChest", visibleTime);
    }

    void HideChest()
    {
        isVisible = false;
        chest.SetActive(false);
    }

    void OnMouseDown()
    {
        if (!isVisible)
            return;

        CancelInvoke("HideChest");
        HideChest();
        isWaitingVideo = true;

        if (OnChestPickedUp != null)
            OnChestPickedUp();

        GameAnalytics.NewDesignEvent("Statistics:Chest:PickedUp");
        VideoAdsManager.ShowChestPopup(type);
    }

    void LeaveChest()
    {
        isWaitingVideo = false;
    }

    /// <summary>
    /// The video was watched: the reward of the chest that was tapped.
    /// </summary>
    void OpenChest()
    {
        if (!isWaitingVideo)
            return;
        isWaitingVideo = false;

        if (type == CHEST_TYPE.GOLD)
        {
            GameController.AddMoney(coinVideoValue * 5d, true);
            RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 3);
            AudioManager.instance.PlaySFXWheel(AudioManager.SFXWheel.Coins);
        }
        else if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);
            RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, rndGems + FriendsArtifact.GemsToGive);
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest()
            {
                VirtualCurrency = StoreController.VC,
                Amount = rndGems + FriendsArtifact.GemsToGive
            }, OnGemsAdded, OnGemsAddFailed);
        }
    }

    void OnGemsAdded(ModifyUserVirtualCurrencyResult result)
    {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, StoreController.VC, result.BalanceChange, "chest", "eventchest");
        BackEndManager.SendEventVirtualCurrencyModified();
        BuyConfirmation.ShowLoading(false);
    }

    void OnGemsAddFailed(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    void OnDestroy()
    {
        VideoAdsManager.onVideoCompleted -= OpenChest;
        VideoAdsManager.onPopupCancel -= LeaveChest;
    }
}
