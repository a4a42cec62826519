/*
 * Builds a prompt that asks the player to rate the game. It finds its three buttons and two text
 * objects by child path, shows one text according to LM.selectedLanguage, and logs a GameAnalytics
 * design event when it appears. Each button logs its own event, stores a rating state in
 * ObscuredPrefs and destroys the screen; the rate button also opens a store URL first.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using GameAnalyticsSDK;

public class RatingScreen : MonoBehaviour
{
    private Button rateButton;
    private Button noButton;
    private Button neverButton;
    private GameObject rateText_ESP;
    private GameObject rateText_ENG;

    // Use this for initialization
    void Start()
    {
        CreateRatingScreen();
    }

    /// <summary>
    /// Public and called from Start; each call adds another listener to every button.
    /// </summary>
    public void CreateRatingScreen()
    {
        rateButton = gameObject.transform.Find("Screen/ButtonGroup/RateButton").GetComponent<Button>();
        noButton = gameObject.transform.Find("Screen/ButtonGroup/NoButton").GetComponent<Button>();
        neverButton = gameObject.transform.Find("Screen/ButtonGroup/NeverButton").GetComponent<Button>();
        rateText_ESP = gameObject.transform.Find("Screen/esp_text").gameObject;
        rateText_ENG = gameObject.transform.Find("Screen/eng_text").gameObject;

        // A value of 0 shows rateText_ESP; any other value shows rateText_ENG.
        if (LM.selectedLanguage == 0)
        {
            rateText_ENG.SetActive(false);
            rateText_ESP.SetActive(true);
        }
        else
        {
            rateText_ESP.SetActive(false);
            rateText_ENG.SetActive(true);
        }

        GameAnalytics.NewDesignEvent("RatingScreen:ScreenAppear");


        // Botón de aceptar
        rateButton.onClick.AddListener(() =>
        {
            GameAnalytics.NewDesignEvent("RatingScreen:VoteYes");
            // The choice is stored as the int value of the RATINGS member under RATING_STATE.
            ObscuredPrefs.SetInt(GlobalConstants.RATING_STATE, (int)GlobalConstants.RATINGS.ALREADYRATED);
            Application.OpenURL("market://details?id=com.torlalor.pirates");
            DestroyScreen();
        }
        );

        // Botón de no aceptar
        noButton.onClick.AddListener(() =>
        {
            GameAnalytics.NewDesignEvent("RatingScreen:VoteNo");
            ObscuredPrefs.SetInt(GlobalConstants.RATING_STATE, (int)GlobalConstants.RATINGS.NOTYET);
            DestroyScreen();
        }
        );

        // Botón no mostrar la pantalla
        neverButton.onClick.AddListener(() =>
        {
            GameAnalytics.NewDesignEvent("RatingScreen:VoteNever");
            ObscuredPrefs.SetInt(GlobalConstants.RATING_STATE, (int)GlobalConstants.RATINGS.NORATE);
            DestroyScreen();
        }
        );
    }

    /// <summary>
    /// Removes the screen object, then asks Unity to unload assets that are no longer referenced.
    /// </summary>
    private void DestroyScreen()
    {
        Destroy(this.gameObject);
        Resources.UnloadUnusedAssets();
    }
}
