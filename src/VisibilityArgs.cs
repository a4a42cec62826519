/*
 * Event data carrying a visibility flag and a Canvas.
 */
using UnityEngine;

public class VisibilityArgs : System.EventArgs {
    public bool isVisible;
    public Canvas canvas;

    public VisibilityArgs () {
    }
}
