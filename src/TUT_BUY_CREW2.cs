/*
 * Raises tutorialBuyCrew2 with TUT_BUY_CREW2 when this object's collider is clicked, if anything
 * is subscribed.
 */
using UnityEngine;

public class TUT_BUY_CREW2 : MonoBehaviour 
{
	public delegate void TutorialBuyCrew2(TutorialManager.TUTORIAL_TYPES index);
	public static event TutorialBuyCrew2 tutorialBuyCrew2;
	
	void OnMouseDown ()
	{
		if(tutorialBuyCrew2 != null)
		{
			tutorialBuyCrew2(TutorialManager.TUTORIAL_TYPES.TUT_BUY_CREW2);
		}
	}
}
