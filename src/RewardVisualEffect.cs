/*
 * Shows reward pieces flying from a point above the screen to a counter. Start fills static pools
 * with gem, cargo box and coin copies and caches the target positions. The static StartEffect uses
 * the first quantity pieces of one pool: it snaps them to origin at full scale in opaque white,
 * then tweens each one's scale and position with a staggered delay and fades it out once the move
 * ends. Start must run before StartEffect is called.
 */
using UnityEngine;
using DG.Tweening;

public class RewardVisualEffect : MonoBehaviour
{
	public enum TYPE
	{
		GEMS,
		BOXES,
        COINS
	}

    [Header("Prefabs")]
	public GameObject gemInstance;
	public GameObject cargoBoxInstance;
    public GameObject coinInstance;
    public Transform gemsCounterTransform;

    [Header("Esta en: Menu/UI/Bottom/Skills/")]
	public Transform skillCanvasTransform;
	public Transform coinCounterTransform;
	/// <summary>
	/// The pool sizes cap how many pieces one call can show: 3 gems, 4 boxes and 3 coins.
	/// </summary>
	static GameObject[] gemsArray = new GameObject[3];
	static GameObject[] cargoBoxArray = new GameObject[4];
	static GameObject[] coinsArray = new GameObject[3];
	static GameObject thisGO;

	static TYPE type;
	static Vector3 destination;
	static Vector3 origin;
	static Vector3 gemsCounterPosition;
	static Vector3 warehousePosition;
    static Vector3 coinCounterPosition;

    /// <summary>
    /// Each piece is set back to these scales before a run, because the previous run tweened it
    /// smaller.
    /// </summary>
    static Vector3 boxOriginalScale = new Vector3(2f, 2f, 2f);
	static Vector3 gemOriginalScale = new Vector3(1f, 1f, 1f);
	static Vector3 coinOriginalScale = new Vector3(3f, 3f, 3f);

    static int quantity;

	static Color gemAlpha_0;
	static Color gemAlpha_1;

	static Color boxAlpha_0;
	static Color boxAlpha_1;

	static bool hasEffectFinished = true;
	static WaitForSeconds resetWait = new WaitForSeconds(3.9f);

	// Use this for initialization
	void Start ()
    {
        // Every piece starts from origin. destination is replaced with the chosen counter's
        // position on each call.
        origin = new Vector3 (0f, 60f, 0f);
        destination = new Vector3 (0f, 0f, 0f);
		thisGO = gameObject;

		// The target positions are read once here, so later moves of these transforms are not
		// followed.
		gemsCounterPosition = gemsCounterTransform.position;
		warehousePosition = skillCanvasTransform.position;
        coinCounterPosition = coinCounterTransform.position;

        for (int i = 0; i < gemsArray.Length; i++)
        {
			gemsArray [i] = Instantiate (gemInstance);
		}

        for (int i = 0; i < cargoBoxArray.Length; i++)
        {
			cargoBoxArray [i] = Instantiate (cargoBoxInstance);
		}

        for (int i = 0; i < coinsArray.Length; i++)
        {
            coinsArray[i] = Instantiate(coinInstance);
        }
    }

    public static void StartEffect(TYPE _type, int _quantity)
    {
        // scaleDelay is recomputed for each piece below, so this starting value is never used for
        // a tween.
        float transitionTime = 0.8f;
        float scaleDelay = 0.6f;
        
        quantity = _quantity;
        type = _type;
        switch (type)
        {
            case (TYPE.GEMS):

                // Clamps the request to the pool, so 5 gems become 3. Zero or a negative number
                // runs no loop, but destination is still set.
                if (quantity > gemsArray.Length)
                {
                    quantity = gemsArray.Length;
                }

                for (int j = 0; j < quantity; j++)
                {
                    gemsArray[j].transform.localScale = gemOriginalScale;
                    gemsArray[j].transform.position = origin;
                    // DOColor with a duration of 0 sets opaque white at once, undoing the fade
                    // from the previous run.
                    gemsArray[j].GetComponent<SpriteRenderer>().material.DOColor(Color.white, 0);
                }

                destination = gemsCounterPosition;

                for (int g = 0; g < quantity; g++)
                {
                    // The delay staggers the pieces: gems 0, 1 and 2 start at 1.0, 1.1 and 1.2
                    // seconds.
                    scaleDelay = 1 + (float)g / 10;

                    gemsArray[g].transform.DOScale(0.2f, transitionTime).SetDelay(scaleDelay);

                    // Only x and y are copied from the target, so every piece lands at z = 0.
                    gemsArray[g].transform.DOMove(new Vector3(destination.x, destination.y), transitionTime).SetDelay(scaleDelay);

                    // The fade waits for the move to finish. Gem 1 starts fading at 0.8 + 1.1 =
                    // 1.9 seconds and is invisible at 2.7 seconds.
                    gemsArray[g].GetComponent<SpriteRenderer>().material.DOFade(0f, transitionTime).SetDelay(transitionTime + scaleDelay);
                }

                break;

            case (TYPE.BOXES):

                if (quantity > cargoBoxArray.Length)
                {
                    quantity = cargoBoxArray.Length;
                }

                for (int j = 0; j < quantity; j++)
                {
                    cargoBoxArray[j].transform.localScale = boxOriginalScale;
                    cargoBoxArray[j].transform.position = origin;
                    cargoBoxArray[j].GetComponent<SpriteRenderer>().material.DOColor(Color.white, 0);
                }

                destination = warehousePosition;

                for (int g = 0; g < quantity; g++)
                {
                    // Boxes get twice the gap: 1.0, 1.2, 1.4 and 1.6 seconds for the four pooled
                    // boxes.
                    scaleDelay = 1 + (float)g / 10 * 2;

                    // Boxes shrink from scale 2 to 1, while gems go from 1 to 0.2.
                    cargoBoxArray[g].transform.DOScale(1f, transitionTime).SetDelay(scaleDelay);

                    cargoBoxArray[g].transform.DOMove(new Vector3(destination.x, destination.y), transitionTime).SetDelay(scaleDelay);

                    cargoBoxArray[g].GetComponent<SpriteRenderer>().material.DOFade(0f, transitionTime).SetDelay(transitionTime + scaleDelay);
                }

				break;

			case(TYPE.COINS):

                if (quantity > coinsArray.Length)
                {
                    quantity = coinsArray.Length;
                }
                
                for (int j = 0; j < quantity; j++)
                {
                    coinsArray[j].transform.localScale = coinOriginalScale;
                    coinsArray[j].transform.position = origin;
                    coinsArray[j].GetComponent<SpriteRenderer>().material.DOColor(Color.white, 0);
                }

                destination = coinCounterPosition;

                for (int g = 0; g < quantity; g++)
                {
                    scaleDelay = 1 + (float)g / 10;

                    // Coins shrink from scale 3 to 0.5 on the same 0.1-second stagger as the gems.
                    coinsArray[g].transform.DOScale(0.5f, transitionTime).SetDelay(scaleDelay);

                    coinsArray[g].transform.DOMove(new Vector3(destination.x, destination.y), transitionTime).SetDelay(scaleDelay);

                    coinsArray[g].GetComponent<SpriteRenderer>().material.DOFade(0f, transitionTime).SetDelay(transitionTime + scaleDelay);
                }

                break;


            default:

                break;
        }
    }
}
