/*
 * Controls one day's slot on the daily rewards screen. Init turns a numeric type from server data
 * into a prize kind, shows the matching icon and text, and subscribes to the controller's claim
 * event. When that event fires with this slot's day, the slot plays its collected animation and
 * grants its reward. Gold and the two boosts are applied locally through GameController. Gems go
 * through a PlayFab currency request. A treasure is queued once the treasure canvas has finished
 * loading. ResetPrize sets the boost multipliers back to 1 when the cycle restarts.
 */
using Global;
using GameAnalyticsSDK;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Prime31;
using PlayFab;
using PlayFab.ClientModels;

public class DailyPrize : MonoBehaviour
{
    enum PRIZE_TYPE
    {
        Gold,
        GoldBoost,
        Gems,
        DPSBoost,
        Treasure
    }

    /// <summary>
    /// Public, so it is set per slot. It must match the 1-based day that the controller sends with
    /// the claim event.
    /// </summary>
    public int day;

    PRIZE_TYPE prize_type;

    double quantity;
    Text body_text;
    GameObject collectedImage;    

    bool claimed = false;

    bool available = false;

    TreasuresManager treasureManager;

    public bool isClaimed { get { return claimed; } set { claimed = value; } }

    public void Init(int playfab_data)
    {
        body_text = transform.Find("InfoText").GetComponent<Text>();
        collectedImage = transform.Find("Prize/p_collected").gameObject;

        // Removing before adding keeps a single handler when Init runs again.
        DailyPrizeController.onClaimPrize -= GrantPrize;
        DailyPrizeController.onClaimPrize += GrantPrize;

        // The server integer is cast directly, so 0 is Gold, 1 is GoldBoost and so on up to 4 for
        // Treasure. Any other value matches no case and leaves the slot without an icon or text.
        prize_type = (PRIZE_TYPE)playfab_data;

        switch (prize_type)
        {
            case PRIZE_TYPE.Gold:
                // Gold scales with the highest enemy coin value. For example, 40 coins gives 2000.
                quantity = GlobalMethods.GetHighestEnemyCoinValue() * 50;
                transform.Find("Prize/p_coins").gameObject.SetActive(true);
                body_text.text = (Utils.ParseNumber(quantity)) + " " + LM.GetText(GlobalConstants.T_DAILY_REWARDS, 0);
                break;
            case PRIZE_TYPE.GoldBoost:
                // The multiplier 1.2 matches the +20 shown and the value that GrantGoldBoost sets.
                quantity = 1.2;
                transform.Find("Prize/p_gold_boost").gameObject.SetActive(true);
                body_text.text = "+20" + LM.GetText(GlobalConstants.T_DAILY_REWARDS, 1);
                break;
            case PRIZE_TYPE.Gems:
                quantity = 50;
                transform.Find("Prize/p_gem").gameObject.SetActive(true);
                body_text.text = Utils.ParseNumber(quantity) + " " + LM.GetText(GlobalConstants.T_DAILY_REWARDS, 2);
                break;
            case PRIZE_TYPE.DPSBoost:
                quantity = 1.25f;
                transform.Find("Prize/p_dps_boost").gameObject.SetActive(true);
                body_text.text = "+25" + LM.GetText(GlobalConstants.T_DAILY_REWARDS, 3);
                break;
            case PRIZE_TYPE.Treasure:
                // Quantity is not used for treasures. The kind of treasure is chosen in
                // ProcessTreasures.
                quantity = 0;
                transform.Find("Prize/p_treasure").gameObject.SetActive(true);
                body_text.text = LM.GetText(GlobalConstants.T_DAILY_REWARDS, 4);
                break;
            default:
                break;
        }
    }

    void GrantPrize(int _day)
    {
        // Every slot receives the event, and only the slot whose day matches reacts.
        if(this.day == _day)
        {
            // An index of -1.8 gives delays of 0.5 * -1.8 + 1 = 0.1 s and 0.2 s, so the stamp
            // appears almost at once.
            SetAsCollected(-1.8f);

            switch (prize_type)
            {
                case PRIZE_TYPE.Gold:
                    GrantMoney();
                    break;
                case PRIZE_TYPE.GoldBoost:
                    GrantGoldBoost();
                    break;
                case PRIZE_TYPE.Gems:
                    GrantGems();
                    break;
                case PRIZE_TYPE.DPSBoost:
                    GrantDPSBoost();
                    break;
                case PRIZE_TYPE.Treasure:
                    GrantTreasure();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Only the boost prizes hold lasting state. Resetting sets their multipliers back to 1, and
    /// the other types only clear the claimed flag.
    /// </summary>
    public void ResetPrize()
    {
        claimed = false;

        switch (prize_type)
        {
            case PRIZE_TYPE.Gold:
                break;
            case PRIZE_TYPE.GoldBoost:
                GameController.GoldDailyBonus = 1;
                break;
            case PRIZE_TYPE.Gems:
                break;
            case PRIZE_TYPE.DPSBoost:
                GameController.DPSDailyBonus = 1;
                break;
            case PRIZE_TYPE.Treasure:
                break;
            default:
                break;
        }
    }

    void GrantMoney()
    {
        GameController.AddMoney(quantity, false, false);
        RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 5);
    }

    void GrantGems()
    {
        // When offline or logged out, nothing happens: no gems are added and no loading indicator
        // is shown.
        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            BuyConfirmation.ShowLoading(true);

            var request = new AddUserVirtualCurrencyRequest
            {
                VirtualCurrency = StoreController.VC,
                Amount = (int)quantity,
            };

            PlayFabClientAPI.AddUserVirtualCurrency(request, OnVirtualCurrencySuccesful, OnVirtualCurrencyFailed);
        }
    }

    void OnVirtualCurrencySuccesful(ModifyUserVirtualCurrencyResult result)
    {
        BuyConfirmation.ShowLoading(false);

        // Tells BackEndManager listeners to refetch the balances, so the displayed currency
        // updates.
        BackEndManager.SendEventVirtualCurrencyModified();

        // The effect and the analytics event both use the BalanceChange reported by the server,
        // not the local quantity.
        RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.GEMS, result.BalanceChange);

        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, StoreController.VC, result.BalanceChange, "daily", "dailyreward");
    }

    void OnVirtualCurrencyFailed(PlayFabError error)
    {
        BuyConfirmation.ShowLoading(false);
    }

    void GrantGoldBoost()
    {
        GameController.GoldDailyBonus = 1.2f;
    }

    void GrantDPSBoost()
    {
        GameController.DPSDailyBonus = 1.25f;
    }

    void GrantTreasure()
    {
        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
        TreasuresManager.OnFinishLoadingEvent += ProcessTreasures;

        // Subscribes first, then opens the treasure canvas after 3.6 s. SetUpdate(true) makes the
        // DOTween delay ignore Time.timeScale.
        DOVirtual.DelayedCall(3.6f, GlobalVariables.InstantiateTreasureCanvas).SetUpdate(true);
    }

    void ProcessTreasures()
    {
        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;

        // The integer Range(0, 2) yields 0 or 1, giving an even chance of a rare or a magical
        // treasure.
        int randomIndex = UnityEngine.Random.Range(0, 2);

        if (randomIndex == 0)
        {
            TreasuresManager.AddBuyTreasureToQueue(GlobalMethods.TREASURE_TYPE.RARE);
        }
        else
        {
            TreasuresManager.AddBuyTreasureToQueue(GlobalMethods.TREASURE_TYPE.MAGICAL);
        }

        TreasuresManager.CheckTreasuresInQueue(false);
    }

    /// <summary>
    /// Scales the stamp from 0 to 4 almost instantly, then shrinks it to 1 over 0.1 s. _index
    /// staggers slots 0.5 s apart; for example, index 2 pops at 2.0 s and shrinks from 2.1 s.
    /// </summary>
    public void SetAsCollected(float _index)
    {
        collectedImage.SetActive(true);
        collectedImage.transform.localScale = new Vector3(0f, 0f, 0f);
        collectedImage.transform.DOScale(4f, 0.01f).SetEase(Ease.Linear).SetDelay(0.5f * _index + 1);
        collectedImage.transform.DOScale(1, 0.1f).SetEase(Ease.Linear).SetDelay(0.5f * _index + 1.1f);
    }

    /// <summary>
    /// Removes this slot from the static claim event so a destroyed screen is not called.
    /// </summary>
    void OnDestroy()
    {
        DailyPrizeController.onClaimPrize -= GrantPrize;
    }
}
