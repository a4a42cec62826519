/*
 * Shows obtained fame followed by queued fame as "(+n)", and listens from Awake until OnDestroy,
 * so it keeps updating while disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class FameText : MonoBehaviour
{
    private Text fameText;

    // Use this for initialization
    void Awake ()
    {
        fameText = gameObject.GetComponent<Text>();
        GameController.OnFameUpdated += UpdateText;
    }
    
    private void UpdateText(long obtainedFame, long queuedFame)
    {
        fameText.text = Utils.ParseNumber(obtainedFame) + " (+" + Utils.ParseNumber(queuedFame) + ")";
    }

    private void OnDestroy()
    {
        GameController.OnFameUpdated -= UpdateText;
    }
}
