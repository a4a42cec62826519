/*
 * On Awake, looks up fixed scene paths with GameObject.Find and stores the components in static
 * fields, so other scripts reach them without searching.
 */
using UnityEngine;

public class GlobalReferences : MonoBehaviour {
    public static SkeletonAnimation lvlUpFX;
    public static AssetLoader assetLoader;
    public static Captain captain;
    public static GameObject parent;
    public static CrewManager crewManager;
    public static GameController gameController;

    void Awake() {
        // Find returns null for a missing or inactive path, making GetComponent throw.
        lvlUpFX = GameObject.Find("Game/Barco/Crew/LevelUpEffect").GetComponent<SkeletonAnimation>();
        assetLoader = GameObject.Find("Controllers/AssetLoader").GetComponent<AssetLoader>();
        captain = GameObject.Find("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Captain").GetComponent<Captain>();
        parent = GameObject.Find("Game/Barco/Crew").gameObject;
        crewManager = GameObject.Find("GameController").GetComponent<CrewManager>();
        gameController = GameObject.Find("GameController").gameObject.GetComponent<GameController>();
    }
}
