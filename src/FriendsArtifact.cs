using UnityEngine;
using Global;

/// <summary>
/// The friendship flag: its level is the number of friends. Each level adds crew DPS, gold and
/// gems from gem chests.
/// </summary>
public class FriendsArtifact : MonoBehaviour, IData
{
    const int MAX_FRIENDS = 20;
    // Quarter steps keep the whole-number percentages the social screen shows exact.
    const float DPS_PER_LEVEL = 0.25f;
    const float GOLD_PER_LEVEL = 0.25f;

    private static int level;

    void Start()
    {
        DataManager.DataObjects.Add(this);
    }

    public static int Level
    {
        get { return level; }
        set { level = System.Math.Max(0, System.Math.Min(value, MAX_FRIENDS)); }
    }

    /// <summary>
    /// Crew DPS multiplier, e.g. 1.75 with three friends.
    /// </summary>
    public static float ExtraDps { get { return DpsAt(level); } }

    /// <summary>
    /// Gold multiplier, e.g. 1.75 with three friends.
    /// </summary>
    public static float ExtraGold { get { return GoldAt(level); } }

    /// <summary>
    /// Gems added to each gem chest.
    /// </summary>
    public static int GemsToGive { get { return GemsAt(level); } }

    public static int CalculateMaxFriends()
    {
        return MAX_FRIENDS;
    }

    public static int GetGemsRange(int _level)
    {
        return GemsAt(System.Math.Max(0, System.Math.Min(_level, MAX_FRIENDS)));
    }

    public static float NextDps()
    {
        return DpsAt(Mathf.Min(level + 1, MAX_FRIENDS));
    }

    public static float NextGold()
    {
        return GoldAt(Mathf.Min(level + 1, MAX_FRIENDS));
    }

    static float DpsAt(int _level) { return 1 + _level * DPS_PER_LEVEL; }
    static float GoldAt(int _level) { return 1 + _level * GOLD_PER_LEVEL; }
    // One extra gem for every two friends.
    static int GemsAt(int _level) { return _level / 2; }

    public void LoadData()
    {
        Level = PlayerPrefs.GetInt(GlobalConstants.FRIEND_ARTIFACT_LEVEL);
    }

    public void SaveData()
    {
        PlayerPrefs.SetInt(GlobalConstants.FRIEND_ARTIFACT_LEVEL, level);
    }
}
