/*
 * Raises tutorialArtifacts1 with TUT_ARTIFACTS1 when this object's collider is clicked; without
 * subscribers, nothing happens.
 */
using UnityEngine;

public class TUT_ARTIFACTS1 : MonoBehaviour {

	public delegate void TutorialArtifacts1(TutorialManager.TUTORIAL_TYPES index);
	public static event TutorialArtifacts1 tutorialArtifacts1;
	
	void OnMouseDown ()
	{
		if(tutorialArtifacts1 != null)
		{
			tutorialArtifacts1(TutorialManager.TUTORIAL_TYPES.TUT_ARTIFACTS1);
		}
	}

}
