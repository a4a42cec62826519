/*
 * Shows GameController's dps or dpt in the assigned Text, chosen by type, once at Start and then
 * every half second.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateDamage : MonoBehaviour
{
    public string type;
    public Text text;

	// Use this for initialization
	void Start ()
    {
        ActualizeText();
        InvokeRepeating("ActualizeText", 0.5f, 0.5f);
    }
	
	void ActualizeText()
    {
        // Any type other than exactly "DPS" or "DPT" leaves the text unchanged.
        if (type == "DPS")
        {
            text.text = Utils.ParseNumber(GameController.dps) + " DPS";
        }
        else if (type == "DPT")
        {
            text.text = Utils.ParseNumber(GameController.dpt) + " DPT";
        }
	}
}
