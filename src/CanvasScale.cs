/*
 * Sets the RectTransform's width to the main camera's visible world width and keeps its height,
 * once at Start and whenever ResizeToScreen is called.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class CanvasScale : MonoBehaviour
{
    private RectTransform rectTransform;

	// Use this for initialization
	void Start ()
    {
        rectTransform = GetComponent<RectTransform>();
        ResizeToScreen();
	}

    public void ResizeToScreen()
    {
        float y = rectTransform.sizeDelta.y;
        float orthographicSize = Camera.main.orthographicSize * 2f;
        // Width equals view height times aspect ratio; orthographic size 5 on a 1920x1080 screen
        // gives 10 / 1080 * 1920 ≈ 17.78.
        float x = orthographicSize / Screen.height * Screen.width;
        rectTransform.sizeDelta = new Vector2(x, y);
    }
}
