/// <summary>
/// Something that keeps its state in the prefs. DataManager calls LoadData once at boot, in the
/// order of its sorted list, and SaveData on every save.
/// </summary>
public interface IData
{
    void LoadData();
    void SaveData();
}
