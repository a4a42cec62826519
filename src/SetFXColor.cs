/*
 * Editor-created asset holding three colors for an effect: start, middle and end.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SetFXColor", menuName = "One Piece Clicker/SetFXColor Art")]
public class SetFXColor : ScriptableObject {

    public Color32 initColor;
    public Color32 middleColor;
    public Color32 endColor;

}
