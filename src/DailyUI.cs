/*
 * Sets up the daily rewards popup. It shows the header for the selected language and wires the
 * collect button to claim the prize through the DailyPrizeController on the GameController object,
 * then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31;

public class DailyUI : MonoBehaviour {

    GameObject daily_text_ENG;
    GameObject daily_text_ESP;

    Button claim_button;

    DailyPrizeController dpController;

	void Start ()
    {
        dpController = GameObject.Find("Controllers/GameController").GetComponent<DailyPrizeController>();

        daily_text_ESP = transform.Find("Header_Texts/Daily_Bonus_ESP").gameObject;
        daily_text_ENG = transform.Find("Header_Texts/Daily_Bonus_ENG").gameObject;

        if(LM.selectedLanguage == LM.LANGUAGES.SPANISH)
        {
            daily_text_ENG.SetActive(false);
            daily_text_ESP.SetActive(true);
        }
        else
        {
            daily_text_ESP.SetActive(false);
            daily_text_ENG.SetActive(true);
        }

        claim_button = transform.Find("Collect_Button").GetComponent<Button>();

        claim_button.onClick.RemoveAllListeners();
        // Disabling the button stops a second click from claiming again. The popup destroys itself
        // 3.5 s after the click.
        claim_button.onClick.AddListener(delegate { 
            claim_button.interactable = false;
            dpController.ClaimPrize();
            Invoke("DestroyDailyUI", 3.5f);
        });
    }

    void DestroyDailyUI()
    {
        Destroy(this.gameObject);
        // Frees assets that are no longer referenced once the popup is gone.
        Resources.UnloadUnusedAssets();
    }
}
