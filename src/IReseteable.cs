/// <summary>
/// Something that goes back to its starting state on a prestige reset (DataManager.ResetObjects).
/// </summary>
public interface IReseteable
{
    void Reset();
}
