using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message over the social screen, hidden again after a few seconds.
/// </summary>
public class SocialPopup : MonoBehaviour
{
    public GameObject popup;
    public Text messageText;

    private WaitForSeconds showWait = new WaitForSeconds(2.5f);

    public IEnumerator ShowPopup(bool show, string message)
    {
        messageText.text = message;
        popup.SetActive(show);

        if (show)
        {
            yield return showWait;
            // A newer message restarts the wait; only the latest one hides the popup.
            if (messageText.text == message)
                popup.SetActive(false);
        }
    }
}
