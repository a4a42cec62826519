/*
 * A popup that sells one artifact for fame, either for half its paid price or, through a confirmed
 * virtual-currency store purchase, for the full price. Init must run first to set the id, price
 * and sprite; Start wires the buttons. Both sale paths disable the buttons, play the same tween
 * sequence, add fame, raise OnArtifactSold with the artifact id and destroy the popup. The gem
 * path runs SellGemsFame, then StartPurchase once BuyConfirmation confirms, then waits for
 * StoreController to report success or failure. A cancel or a failure re-enables both buttons and
 * shakes the gem button.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PlayFab;

public class SellArtifact : MonoBehaviour 
{
    public delegate void ArtifactSoldEvent(int id);
    public static event ArtifactSoldEvent OnArtifactSold;

	public Button sellNormalButton;
	public Button sellGemsButton;
    public Button closePopUpButton;
    public Text normalFameText;
    public Text gemsFameText;
    public Image artifactImage;
    public GameObject fameImage;
    public Image arrowImage;

    long paidPrice;
    int id;

	void Start()
	{
		sellNormalButton.onClick.AddListener(SellNormalFame);
		sellGemsButton.onClick.AddListener(SellGemsFame);
        // Closing destroys the popup without a sale, so no fame is added and no event is raised.
        closePopUpButton.onClick.AddListener(() => { Destroy(gameObject); });

        // SellGemsFame checks the catalog again, because the gem button can still be re-enabled
        // later.
        if (!StoreController.isCatalogLoaded)
        {
            sellGemsButton.interactable = false;
        }
    }

    public void Init(int artifactID, long artifactPrice, Sprite artifactSprite)
    {
        id = artifactID;
        paidPrice = artifactPrice;
        // Integer division rounds down, so a price of 7 shows 3 fame for the normal sale.
        normalFameText.text = Utils.ParseNumber(artifactPrice / 2);
        gemsFameText.text = Utils.ParseNumber(artifactPrice);
        artifactImage.sprite = artifactSprite;
    }

	void SellNormalFame()
	{
		sellNormalButton.interactable = false;
		sellGemsButton.interactable = false;

        Sequence sequence = DOTween.Sequence();

        sequence.Append(arrowImage.DOFade(0, 0.1f));
        sequence.Append(artifactImage.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack).OnComplete(() => 
        {
            artifactImage.DOFade(0, 0.1f);
        }));
        sequence.Join(fameImage.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack));
        sequence.Append(fameImage.transform.DOScale(1.6f, 0.1f));
        // SetDelay holds the shrink of the second child for one second. OnComplete is chained on
        // the sequence, so it runs after every step has finished.
        sequence.Append(transform.GetChild(1).transform.DOScale(0, 0.2f).SetDelay(1)).OnComplete(() => 
        {
            // The fame added matches the halved figure shown by Init.
            GameController.AddObtainedFame(paidPrice / 2);
            if (OnArtifactSold != null)
                OnArtifactSold.Invoke(id);

            Destroy(gameObject);
        });  
	}

	void SellGemsFame()
	{
        if (InternetChecker.IsConnected(true) && StoreController.isCatalogLoaded)
        {
            sellNormalButton.interactable= false;
		    sellGemsButton.interactable = false;

            // Removing each handler before adding it keeps at most one subscription on these
            // static events when the button is pressed again after a cancel.
            BuyConfirmation.confirmBuy -= StartPurchase;
            BuyConfirmation.confirmBuy += StartPurchase;
            BuyConfirmation.cancelBuyEvent -= OnSellArtifactFailed;
		    BuyConfirmation.cancelBuyEvent += OnSellArtifactFailed;
		    BuyConfirmation.ShowScreen(true, 0);   
        }
        else
        {
            // The shake is the only feedback when there is no connection or the catalog is
            // missing.
            sellGemsButton.transform.DOShakePosition(0.5f, 2, 10);
        }
	}

    void StartPurchase(int i)
    {
        // If the item, the connection or the PlayFab login is missing, the buttons are re-enabled
        // so the player can retry or choose the normal sale.
        if (StoreController.sellArtifactItem != null && InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            StoreController.OnSuccessfulVirtualPurchase -= OnSellArtifactSuccessful;
		    StoreController.OnSuccessfulVirtualPurchase += OnSellArtifactSuccessful;
            StoreController.OnFailedVirtualPurchase -= OnSellArtifactFailed;
		    StoreController.OnFailedVirtualPurchase += OnSellArtifactFailed;
            // The price is read from the item's VirtualCurrencyPrices under the currency code
            // StoreController.VC and cast to int.
            StoreController.StartVirtualPurchase(StoreController.sellArtifactItem.ItemId, (int)(StoreController.sellArtifactItem.VirtualCurrencyPrices[StoreController.VC]), StoreController.sellArtifactItem.ItemClass, StoreController.sellArtifactItem.CatalogVersion, StoreController.VC);
        }
        else
        {
            sellNormalButton.interactable = true;
            sellGemsButton.interactable = true;
            sellGemsButton.transform.DOShakePosition(0.5f, 2, 10);
        }
    }

    /// <summary>
    /// The int parameter is also named id, so the completion callback must use this.id to report
    /// the artifact.
    /// </summary>
    void OnSellArtifactSuccessful(string itemID, int id = 0)
	{
		
        // Handlers are removed first so that later store purchases do not replay this sale.
        StoreController.OnSuccessfulVirtualPurchase -= OnSellArtifactSuccessful;
        StoreController.OnFailedVirtualPurchase -= OnSellArtifactFailed;


        Sequence sequence = DOTween.Sequence();

        sequence.Append(arrowImage.DOFade(0, 0.1f));
        sequence.Append(artifactImage.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            artifactImage.DOFade(0, 0.1f);
        }));
        sequence.Join(fameImage.transform.DOLocalMoveX(0, 0.5f).SetEase(Ease.InBack));
        sequence.Append(fameImage.transform.DOScale(1.6f, 0.1f));
        sequence.Append(transform.GetChild(1).transform.DOScale(0, 0.2f).SetDelay(1)).OnComplete(() =>
        {
            GameController.AddObtainedFame(paidPrice);
           	
			if(OnArtifactSold != null)
				OnArtifactSold.Invoke(this.id);
			Destroy(gameObject);
        });  
    }

    /// <summary>
    /// A parameterless method that serves both as the confirmation cancel handler and as the store
    /// failure handler.
    /// </summary>
    void OnSellArtifactFailed()
    {
        StoreController.OnSuccessfulVirtualPurchase -= OnSellArtifactSuccessful;
        StoreController.OnFailedVirtualPurchase -= OnSellArtifactFailed;

        sellNormalButton.interactable = true;
        sellGemsButton.interactable = true;
        sellGemsButton.transform.DOShakePosition(0.6f, 4, 10);
    }
}
