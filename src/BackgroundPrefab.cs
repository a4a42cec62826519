using UnityEngine;

/// <summary>
/// The background prefab of a world, named by its WorldPreset.
/// </summary>
public class BackgroundPrefab : MonoBehaviour
{
}
