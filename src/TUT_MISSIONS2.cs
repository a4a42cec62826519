/*
 * Raises tutorialMissions2 with TUT_MISSIONS2 when this object's collider is clicked, if anything
 * is subscribed.
 */
using UnityEngine;

public class TUT_MISSIONS2 : MonoBehaviour 
{
	public delegate void TutorialMissions2(TutorialManager.TUTORIAL_TYPES index);
	public static event TutorialMissions2 tutorialMissions2;
	
	void OnMouseDown ()
	{
		if(tutorialMissions2 != null)
		{
			tutorialMissions2(TutorialManager.TUTORIAL_TYPES.TUT_MISSIONS2);
		}
	}
}
