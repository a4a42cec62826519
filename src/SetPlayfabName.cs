using UnityEngine;

/// <summary>
/// The screen where the player picks a display name. When it goes away the social screen reloads
/// its lists, so the new name shows.
/// </summary>
public class SetPlayfabName : MonoBehaviour
{
    public delegate void ScreenDismissed();
    public static event ScreenDismissed OnScreenDismissed;

    void OnDestroy()
    {
        if (OnScreenDismissed != null)
            OnScreenDismissed();
    }
}
