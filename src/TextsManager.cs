/*
 * Shows floating damage numbers from a FastPool of text objects. Start loads the DamageText
 * prefab, gets its pool and creates poolSize clones parked off-screen. InstantiateText takes a
 * clone, styles it by hit type, sends it upward with a tween and starts SetAlphaToText, which
 * fades the clone and hands it back to the pool after about 1.1 s.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;

public class TextsManager : MonoBehaviour
{
    public enum TYPE { NORMAL_HIT, BLOCK_HIT, WEAK_SPOT_HIT};
    const int poolSize = 50;

    private GameObject textPrefab;
    private GameObject parentCanvas;
    private FastPool fastPool;
    public Sprite clockSprite;

    /// <summary>
    /// Holds the clones made by CreateObjects, so that DestroyObjects can return the same objects
    /// to the pool.
    /// </summary>
    private GameObject[] textClones = new GameObject[poolSize];
    /// <summary>
    /// Cached so that each damage number does not allocate new wait objects.
    /// </summary>
    private WaitForSeconds shortWait = new WaitForSeconds(0.1f);
    private WaitForSeconds fadeWait = new WaitForSeconds(1f);

    private void Start()
    {
        parentCanvas = gameObject.transform.Find("TextCanvas").gameObject;
        textPrefab = Resources.Load("Prefabs/Shichibukai/DamageText") as GameObject;
        fastPool = FastPoolManager.GetPool(textPrefab, true);
        CreateObjects();
    }

    public void InstantiateText(double damage, Vector3 _position, TYPE _type)
    {
        GameObject clone = fastPool.FastInstantiate(parentCanvas.transform);
        Text text = clone.GetComponent<Text>();
        Outline outline = clone.GetComponent<Outline>();
        Image icon = clone.transform.Find("IconImage").GetComponent<Image>();
        Color iconColor = icon.color;

        text.text = Utils.ParseNumber(damage);
        text.transform.localPosition = _position;

        // A zero-length cross-fade restores full alpha at once, because a reused clone was left
        // faded to 0 by SetAlphaToText.
        text.CrossFadeAlpha(1, 0, false);
        icon.CrossFadeAlpha(1, 0, false);

        // Raycasts are turned off so the numbers never block taps on the UI beneath them.
        icon.raycastTarget = false;
        text.raycastTarget = false;
        switch(_type)
        {
            case TYPE.NORMAL_HIT:
                text.color = Color.white;
                outline.effectColor = Color.black;
                iconColor.a = 0;
                icon.color = iconColor;
                break;
            case TYPE.BLOCK_HIT:
                text.color = Color.white;
                outline.effectColor = Color.blue;
                iconColor.a = 1;
                icon.color = iconColor;
                icon.sprite = clockSprite;
                break;
            case TYPE.WEAK_SPOT_HIT:
                text.color = Color.white;
                outline.effectColor = Color.red;
                iconColor.a = 0;
                icon.color = iconColor;
                break;
            default:
                text.color = Color.white;
                outline.effectColor = Color.black;
                iconColor.a = 0;
                icon.color = iconColor;
                break;
        }

        // For a hit at (300, 50), the number drifts to a random x between 200 and 400 and up to y
        // 250 over 1 s.
        float randomXPos = Random.Range(_position.x - 100, _position.x + 100);
        clone.transform.DOLocalMove(new Vector3(randomXPos, _position.y + 200), 1).SetEase(Ease.OutCubic);

        StartCoroutine(SetAlphaToText(text, icon));
    }

    /// <summary>
    /// Starts the 1 s fade after 0.1 s, then moves the object to x -2000 at once. The upward tween
    /// started in InstantiateText is not stopped here. Once faded, the clone goes back to the pool.
    /// </summary>
    IEnumerator SetAlphaToText(Text text, Image img)
    {
        yield return shortWait;

        text.CrossFadeAlpha(0, 1, false);
        img.CrossFadeAlpha(0, 1, false);

        text.gameObject.transform.localPosition = new Vector3(-2000, 0, 0);

        yield return fadeWait;
        fastPool.FastDestroy(text.gameObject);
    }

    public void CreateObjects()
    {
        for (int i = 0; i < poolSize; i++)
        {
            textClones[i] = fastPool.FastInstantiate(parentCanvas.transform);
            // Parked at x -2000 in world space until used.
            textClones[i].transform.position = new Vector3(-2000, 0, 0);
        }
    }

    public void DestroyObjects()
    {
        for (int i = 0; i < poolSize; i++)
        {
            // Returns each pre-created clone to the pool, fetching the pool again from
            // FastPoolManager with the same prefab.
            FastPoolManager.GetPool(textPrefab, true).FastDestroy(textClones[i]);
        }
    }
}
