/*
 * Keeps the store button hidden until StoreController raises OnCatalogConstructed, then shows it
 * and sends a virtual-currency event to BackEndManager.
 */
using UnityEngine;

public class ButtonStoreControl : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        gameObject.SetActive(false);
        StoreController.OnCatalogConstructed += EnableButton;
    }

    void EnableButton()
    {
        // Unsubscribing first makes the button react to the catalog only once.
        StoreController.OnCatalogConstructed -= EnableButton;
        gameObject.SetActive(true);
        BackEndManager.SendEventVirtualCurrencyModified();
    }

    private void OnDestroy()
    {
        StoreController.OnCatalogConstructed -= EnableButton;
    }

    private void OnDisable()
    {
        StoreController.OnCatalogConstructed -= EnableButton;
    }
}
