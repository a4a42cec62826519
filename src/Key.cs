/*
 * Asset pairing a name with a sprite, created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Key", menuName = "One Piece Clicker/Key Art")]
public class Key : ScriptableObject {

	public new string name;
	public Sprite spr;

}
