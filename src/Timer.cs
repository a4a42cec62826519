/*
 * After a one-second delay, adds one second each second to a DateTime that starts at its default
 * midnight value, and writes the time to the child named "Text".
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Timer : MonoBehaviour
{
	private DateTime timer;
	private Text timerText;

	// Use this for initialization
	void Start ()
    {
		timerText = transform.Find("Text").GetComponent<Text>();

		InvokeRepeating("AddSecond", 1, 1);
	}
	
	void AddSecond ()
    {
		timer = timer.AddSeconds(1);
		UpdateText();
	}

	void UpdateText () {
		// The fields are not zero-padded, so 1 hour 5 minutes 9 seconds shows as 1:5:9.
		timerText.text = timer.Hour + ":"
			+ timer.Minute +  ":"
			+ timer.Second;
	}
}
