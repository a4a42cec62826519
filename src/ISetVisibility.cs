/// <summary>
/// A screen that covers the game while visible. Setting SetVisibility raises OnVisibilityChanged,
/// so the objects drawn below it can hide themselves.
/// </summary>
public interface ISetVisibility
{
    event System.EventHandler<VisibilityArgs> OnVisibilityChanged;
    bool SetVisibility { get; set; }
    void UnsuscribeFromAllDelegates();
}
