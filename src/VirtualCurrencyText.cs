/*
 * Shows the number passed by BackEndManager's currency update on this object's Text, formatted by
 * Utils.ParseNumber, while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

public class VirtualCurrencyText : MonoBehaviour
{
    private Text vcText;

    void Start()
    {
        vcText = gameObject.GetComponent<Text>();
    }

    void UpdateText(int vc)
    {
        // When the object has no Text, the handler unsubscribes itself instead of updating.
        if (vcText != null)
            vcText.text = Utils.ParseNumber(vc);
        else
            BackEndManager.OnVirtualCurrencyUpdate -= UpdateText;
    }

    void OnEnable()
    {
        BackEndManager.OnVirtualCurrencyUpdate += UpdateText;
    }
    void OnDisable()
    {
        BackEndManager.OnVirtualCurrencyUpdate -= UpdateText;
    }
    /// <summary>
    /// Removing a handler that is no longer subscribed does nothing, so unsubscribing after
    /// OnDisable has already done so is harmless.
    /// </summary>
    private void OnDestroy()
    {
        BackEndManager.OnVirtualCurrencyUpdate -= UpdateText;
    }
}
