using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The captain of the boss fight. It is the main scene's captain animator; here each tap on the
/// field, while the player may attack, plays the next attack of the combo.
/// </summary>
public class S_CaptainAnimation : CaptainAnimation
{
	private S_Controller controller;

	void LateUpdate ()
	{
		if (controller == null) {
			controller = GameObject.Find ("Game").GetComponent<S_Controller> ();
		}

		if (controller.PlayerCanAttack && WasTapped ()) {
			AddTap ();
			ChangeAttackAnim ();
		}
	}

	/// <summary>
	/// A new touch (or, off mobile, a mouse press) that is not on a UI element.
	/// </summary>
	public static bool WasTapped ()
	{
		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.GetTouch (i);
				if (touch.phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject (touch.fingerId))
					return true;
			}
			return false;
		}
		return Input.GetMouseButtonDown (0) && !EventSystem.current.IsPointerOverGameObject ();
	}
}
