/*
 * Writes event points from BackEndManager.OnEventPointsUpdate into this object's Text through
 * Utils.ParseNumber, and listens only while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventPointsText : MonoBehaviour
{
    private Text vcText;

	// Use this for initialization
	void Start ()
    {
        vcText = gameObject.GetComponent<Text>();
	}
	
	private void UpdateText(int vc)
    {
        if (vcText != null)
        {
            vcText.text = Utils.ParseNumber(vc);
        }

        else
        {
            // OnEnable runs before Start, so an event that arrives before Start also lands here
            // and drops the subscription until the object is enabled again.
            BackEndManager.OnEventPointsUpdate -= UpdateText;
        }
    }

    private void OnEnable()
    {
        BackEndManager.OnEventPointsUpdate += UpdateText;
    }

    private void OnDisable()
    {
        BackEndManager.OnEventPointsUpdate -= UpdateText;
    }
}
