/*
 * Shows the tavern tutorial overlay until the tavern has been visited. Awake finds the overlay and
 * its background button; Start shows the overlay while tavernOpened is 0; a click sets the flag to
 * 1 and hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;
using DG.Tweening;

public class TUT_TAVERN : MonoBehaviour
{
	GameObject tutorialGO;
	Button closeButton;
	
	void Awake()
	{
		// Both lookups use paths relative to this object, so the child "TavernTutorial" and its
		// "BackgroundButton" must exist before Start.
		tutorialGO = gameObject.transform.Find("TavernTutorial").gameObject;
		closeButton 		= gameObject.transform.Find("TavernTutorial/BackgroundButton").GetComponent<Button>();
	}
	
	void Start()
	{
		if(GlobalVariables.tavernOpened == 0)
		{
			tutorialGO.SetActive(true);
			
			closeButton.onClick.AddListener(() => {
				VisitTavern();
			});
		}
		else
		{
			tutorialGO.SetActive(false);
		}
	}
		
	void VisitTavern()
	{
		GlobalVariables.tavernOpened = 1;
		
		tutorialGO.SetActive(false);
	}
}
