/*
 * Editor-created asset pairing a text id with an image sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShichibukaiBackstory", menuName = "One Piece Clicker/ShichibukaiBackstory Art")]
public class ShichibukaiBackstory : ScriptableObject {

    public string id;
    public Sprite image;

}
