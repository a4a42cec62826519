/*
 * Editor-created asset describing a skin: its icon, object, purchase and selection flags, and
 * price with currency flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Skin", menuName = "One Piece Clicker/Skin Art")]
public class Skin : ScriptableObject {

    public new string name;
    public Sprite iconSprt;
    public GameObject skinObject;
    public bool isBought;
    public bool isSelected;
    public bool isCostInGems;
    public int cost;

}
