/*
 * Sets this object's Text once at Start to the result of LM.GetText for the inspector's stringID
 * and textID.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetText : MonoBehaviour
{
    public int textID;
    public string stringID;

	// Use this for initialization
	void Start ()
    {
        gameObject.GetComponent<Text>().text = LM.GetText(stringID, textID, null);
	}
}
