using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A henchman or the boss of the boss fight. Taps hit the first one still standing with the damage
/// per tap brought from the main scene. A fallen henchman adds time to the boss clock and the last
/// one of a round brings the next pause screen; the boss must fall before the clock runs out.
/// </summary>
public class S_Enemy : MonoBehaviour
{
	// The boss has the life of five henchmen; each henchman adds five seconds to the boss clock.
	const int BOSS_LIFE = 5;
	const float MINION_TIME = 5f;

	static readonly List<S_Enemy> standing = new List<S_Enemy> ();

	private S_Controller controller;
	private TimerController timer;
	private TextsManager texts;
	private bool isBoss;
	private bool isDead;
	private double hitpoints;

	void Start ()
	{
		GameObject game = GameObject.Find ("Game");
		controller = game.GetComponent<S_Controller> ();
		timer = game.GetComponent<TimerController> ();
		texts = game.GetComponent<TextsManager> ();
		// Only the boss comes in the third round.
		isBoss = controller.Round == 3;
		hitpoints = controller.CalculateHitpoints () * (isBoss ? BOSS_LIFE : 1);
		standing.Add (this);
	}

	void Update ()
	{
		if (isDead)
			return;

		if (isBoss && !timer.Pause && timer.Time <= 0) {
			// Out of time: the fight is lost.
			isDead = true;
			timer.Time = 0;
			timer.TextTimer.text = timer.Time.ToString ("F01");
			timer.Pause = true;
			controller.StartCoroutine (controller.ShowPauseScreen (true));
		} else if (standing [0] == this && controller.PlayerCanAttack && S_CaptainAnimation.WasTapped ()) {
			Hit (controller.TapDamage);
		}
	}

	void Hit (double damage)
	{
		hitpoints -= damage;
		texts.InstantiateText (damage, transform.position, TextsManager.TYPE.NORMAL_HIT);
		if (hitpoints > 0)
			return;

		isDead = true;
		standing.Remove (this);
		if (isBoss) {
			timer.Pause = true;
			controller.BossDefeated = true;
			controller.StartCoroutine (controller.ShowPauseScreen (true));
		} else {
			texts.InstantiateText (MINION_TIME, transform.position, TextsManager.TYPE.BLOCK_HIT);
			timer.StartCoroutine (timer.AddMinionTime (MINION_TIME));
			controller.MinionCount--;
			if (controller.MinionCount == 0) {
				controller.ClearMinionList ();
				controller.StartCoroutine (controller.ShowPauseScreen (true));
			}
		}
		Destroy (gameObject);
	}

	void OnDestroy ()
	{
		standing.Remove (this);
	}
}
