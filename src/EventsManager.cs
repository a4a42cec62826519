using UnityEngine;
using Global;

/// <summary>
/// Timed events of the main game: every few minutes the event chest comes out. The tutorial launches
/// the first one at once.
/// </summary>
public class EventsManager : MonoBehaviour
{
    const float EVENT_INTERVAL = 300f;

    /// <summary>
    /// Called when the saved data is loaded: starts the regular events.
    /// </summary>
    public static void Load()
    {
        if (GlobalVariables.eventsManagerGO != null)
        {
            GlobalVariables.eventsManagerGO.CancelInvoke("LaunchEvent");
            GlobalVariables.eventsManagerGO.InvokeRepeating("LaunchEvent", EVENT_INTERVAL, EVENT_INTERVAL);
        }
    }

    void LaunchEvent()
    {
        // No event while the wheel is played.
        if (Wheel.isPlayingWheel)
            return;

        GameObject eventChest = GameObject.Find("EventChest");
        if (eventChest != null)
            eventChest.GetComponent<ChestEvent>().ShowChest();
    }
}
