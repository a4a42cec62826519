/*
 * Editor-created asset tying a world name to its effect colors and background.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "World", menuName = "One Piece Clicker/World")]
public class WorldPreset : ScriptableObject {

	public string worldName;
	public SetFXColor fxColor;
	public BackgroundPrefab background;
}
