using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Global;

/// <summary>
/// The wanted poster of the fought boss, shown with a stamp over it once the boss is beaten.
/// </summary>
public class S_FinalWantedPoster : MonoBehaviour
{
	public Image posterImage;
	public Text nameText;
	public Text rewardText;
	public GameObject cross;

	/// <summary>
	/// Fills the poster for the boss of this fight and hides it until ShowPoster.
	/// </summary>
	public void SetupPoster ()
	{
		S_Controller controller = GameObject.Find ("Game").GetComponent<S_Controller> ();
		Sprite sprite;
		if (controller.posterDictionary.TryGetValue ("poster_" + controller.BossID, out sprite)) {
			posterImage.sprite = sprite;
		}
		nameText.text = LM.GetText (GlobalConstants.T_SHICHIBUKAI_NAMES, controller.BossID) + " " + LM.GetText (GlobalConstants.T_SHICHIBUKAI_SURNAMES, controller.BossID);
		rewardText.text = GlobalVariables.bossEventPointsReward.ToString ();
		cross.SetActive (false);
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// The poster pops in, then the stamp lands on it.
	/// </summary>
	public void ShowPoster ()
	{
		transform.DOScale (1f, 0.5f).SetEase (Ease.OutBack);
		cross.SetActive (true);
		cross.transform.localScale = Vector3.zero;
		cross.transform.DOScale (2f, 0.01f).SetDelay (0.8f);
		cross.transform.DOScale (1f, 0.1f).SetDelay (0.81f);
	}
}
