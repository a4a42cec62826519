/*
 * Raises tutorialShop2 with TUT_SHOP2 when this object's collider is clicked, if anything is
 * subscribed.
 */
using UnityEngine;

public class TUT_SHOP2 : MonoBehaviour 
{
	public delegate void TutorialShop2(TutorialManager.TUTORIAL_TYPES index);
	public static event TutorialShop2 tutorialShop2;
	
	void OnMouseDown ()
	{
		if(tutorialShop2 != null)
		{
			tutorialShop2(TutorialManager.TUTORIAL_TYPES.TUT_SHOP2);
		}
	}
}
