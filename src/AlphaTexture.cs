using UnityEngine;

public class AlphaTexture : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        // Accessing .material creates a per-renderer copy, so only this object is tinted to half
        // alpha.
        GetComponent<Renderer>().material.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	}
}
