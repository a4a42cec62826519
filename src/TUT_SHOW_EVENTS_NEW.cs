/*
 * On click, marks the events menu opened if its flag is 0, then hides the shared events "new"
 * button.
 */
using UnityEngine;

public class TUT_SHOW_EVENTS_NEW : MonoBehaviour {
	void OnMouseDown ()
	{
		if(Global.GlobalVariables.eventsMenuOpened == 0)
		{
			Global.GlobalVariables.eventsMenuOpened = 1;
		}
		Global.GlobalVariables.eventsNewButtonSTATIC.SetActive(false);
	}
}
