using UnityEngine;
using DG.Tweening;

/// <summary>
/// Coins dropped by enemies and the wheel. Each coin falls a little, then flies to the money
/// counter, where its value is added to the player's gold.
/// </summary>
public class CoinManager : MonoBehaviour
{
    public GameObject coinPrefab;

    const float DROP_TIME = 0.5f;
    const float FLY_DELAY = 0.3f;
    const float FLY_TIME = 0.5f;

    /// <summary>
    /// source is what dropped the coin ("enemy" or "wheel"); the coin object is named after it.
    /// </summary>
    public void CreateCoin(double value, Vector3 position, string source)
    {
        GameObject coin = Instantiate(coinPrefab, position, Quaternion.identity);
        coin.name = "Coin " + source;

        Vector3 dropPosition = position + new Vector3(Random.Range(-40f, 40f), -60f, 0f);
        Vector3 moneyPosition = GameController.money_text.transform.position;

        Sequence coinMove = DOTween.Sequence();
        coinMove.Append(coin.transform.DOMove(dropPosition, DROP_TIME).SetEase(Ease.OutBounce));
        coinMove.Append(coin.transform.DOMove(moneyPosition, FLY_TIME).SetDelay(FLY_DELAY).SetEase(Ease.InQuint));
        coinMove.OnComplete(() => {
            GameController.AddMoney(value);
            AudioManager.instance.StartCoroutine(AudioManager.instance.RandomizeSfx(AudioManager.instance.s_pickUp));
            Destroy(coin);
        });
    }
}
