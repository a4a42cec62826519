/*
 * Shows or hides a panel by moving it between a fixed on-screen point and a point far past the
 * right screen edge. Showing a panel flagged isMissionCanvas raises the TUT_MISSIONS2 tutorial
 * event.
 */
using UnityEngine;

public class MoveMissionMenu : MonoBehaviour {
	
	private bool isVisible;
	
	private Vector3 inside;
	
	private Vector3 outside;

    public delegate void TutorialMissions2(TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialMissions2 tutorialMissions2;

    public bool isMissionCanvas;

    public void Start ()
    {
        inside = new Vector3 (-2.55f, 94, -2.55f);
        // Off-screen x is the screen width plus five panel widths; e.g. 1080 + 5 × 200 = 2080.
        outside = new Vector3 (Screen.width + GetComponent<RectTransform> ().rect.width * 5, 94, 0);
    }

    public bool SetVisible
    {
        get
        { 
            return isVisible;
        }
		
        set
        { 
            isVisible = value;
            if (isVisible)
            {
                transform.position = inside;

                // Fires on every show, not just the first, and only when a listener is attached.
                if(tutorialMissions2 != null && isMissionCanvas)
                    tutorialMissions2(TutorialManager.TUTORIAL_TYPES.TUT_MISSIONS2);
            }
            else
                transform.position = outside;
        }
    }
}
