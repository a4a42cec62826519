/*
 * Hides the five daily prize stamps found under Prize_Groups/Day_1 to Day_5 at Start, then pops
 * each one up to double size and back to normal size, one after another.
 */
using UnityEngine;
using DG.Tweening;

public class AnimateStamp : MonoBehaviour
{
    GameObject[] stamps = new GameObject[5];

	// Use this for initialization
	void Start ()
    {
		for (int i = 0; i < 5; i++)
        {
            stamps[i] = gameObject.transform.Find("Prize_Groups/Day_" + (i + 1) + "/Prize/p_collected").gameObject;
            stamps[i].SetActive(true);
            stamps[i].transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
            // Stamp i jumps to scale 2 at 3.0 + 0.5i seconds and eases down to 1 starting at 3.1 +
            // 0.5i, so the third stamp (i = 2) pops at 4.0 s and settles by 4.2 s.
            stamps[i].transform.DOScale(2.0f, 0.01f).SetEase(Ease.Linear).SetDelay(0.5f * i + 3.0f);
            stamps[i].transform.DOScale(1.0f, 0.1f).SetEase(Ease.Linear).SetDelay(0.5f * i + 3.1f);
        }
	}
}
