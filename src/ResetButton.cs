using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameAnalyticsSDK;

/// <summary>
/// Prestige: after a confirmation the run starts again from level 1 and the fame gathered from
/// bosses is kept. Without fame to gain the button only shakes.
/// </summary>
public class ResetButton : MonoBehaviour
{
    public delegate void TutorialReset(TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialReset tutorialReset;

    public static int numResets;

    private Button resetButton;

    // Offered after a reset: a video that starts the new run with the gold video's bonus.
    public Button videoButton;

    void Start()
    {
        resetButton = GetComponent<Button>();
        resetButton.onClick.AddListener(OnResetClicked);

        if (videoButton != null)
        {
            videoButton.onClick.AddListener(VideoAdsManager.RestartVideoButtonClicked);
            videoButton.gameObject.SetActive(false);
            VideoAdsManager.onGoldVideoCompleted += HideVideoButton;
        }
    }

    void OnResetClicked()
    {
        if (GameController.GetQueuedFame() > 0)
        {
            BuyConfirmation.confirmBuy -= DoReset;
            BuyConfirmation.confirmBuy += DoReset;
            BuyConfirmation.ShowScreen(true, 0);
        }
        else
        {
            resetButton.transform.DOShakeScale(0.6f, 0.5f, 10, 90, true);
        }
    }

    void DoReset(int id = 0)
    {
        BuyConfirmation.confirmBuy -= DoReset;

        numResets++;
        GameAnalytics.NewDesignEvent("Statistics:Reset:Done");

        DataManager.ResetObjects();
        DataManager.SaveLocalPrefs();

        if (tutorialReset != null)
            tutorialReset(TutorialManager.TUTORIAL_TYPES.TUT_FIRST_RESET);

        if (videoButton != null)
            videoButton.gameObject.SetActive(true);
    }

    void HideVideoButton()
    {
        videoButton.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        BuyConfirmation.confirmBuy -= DoReset;
        VideoAdsManager.onGoldVideoCompleted -= HideVideoButton;
    }
}
