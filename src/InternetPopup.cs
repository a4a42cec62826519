/*
 * Sets up a one-button popup: moves it to z = 100, fills its Screen/InfoText label from
 * LM.GetText(GlobalConstants.T_POPUP, 3), and destroys the whole popup when the middle button is
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;

public class InternetPopup : MonoBehaviour {
    public Button okMiddleButton;
    public Text infoText;

    void Start()
    {

        gameObject.transform.position = new Vector3(0, 0, 100);

        gameObject.transform.Find("Screen").Find("InfoText").GetComponent<Text>().text = LM.GetText(GlobalConstants.T_POPUP, 3);

        okMiddleButton.onClick.AddListener(
            () => {              
                Destroy(gameObject);
            }
        );

    }
}
