/// <summary>
/// The ship skins. The id order is the order of the skins in the store and in the saved data.
/// </summary>
public class SkinsManager
{
    public enum SKINS_ID { SUNNY_ID = 0, BLACKOYSTER_ID = 1, DRAKKAR_ID = 2, DUTCHMAN_ID = 3, RAMEN_ID = 4, HALLOWEEN_ID = 5, GOBLIN_ID = 6 }
}
