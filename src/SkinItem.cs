using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One ship skin. The name is its store item id and its save key: ObscuredPrefs[name] is 1 once
/// bought.
/// </summary>
public class SkinItem
{
    public delegate void OnDPTArtifactUpdate();
    public static event OnDPTArtifactUpdate OnDPTArtifactUpdated;

    public SkinsManager.SKINS_ID id;
    public string name;
    public bool wasBought;

    public SkinItem(SkinsManager.SKINS_ID _id, string _name)
    {
        id = _id;
        name = _name;
        wasBought = ObscuredPrefs.GetInt(name) == 1;
    }

    /// <summary>
    /// Keeps the bought skin and tells the captain to refresh its tap damage.
    /// </summary>
    public void ActivatePremiumSkin()
    {
        wasBought = true;
        ObscuredPrefs.SetInt(name, 1);

        if (OnDPTArtifactUpdated != null)
            OnDPTArtifactUpdated();
    }
}
