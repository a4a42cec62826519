/*
 * Keeps a loading overlay at z 120 with all audio muted until DataManager reports all data loaded.
 * Two seconds later it restores the saved mute settings and destroys itself.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    void Start()
    {
        transform.position = new Vector3(0f, 0f, 120f);
        DataManager.OnAllDataLoaded += DelaySceneActivation;

        AudioManager.instance.MuteAllSounds(true);
        AudioManager.instance.MuteMusic(true);
    }

    void DelaySceneActivation()
    {
        DataManager.OnAllDataLoaded -= DelaySceneActivation;
        Invoke("ActivateScene", 2f);
    }

    void ActivateScene()
    {
        AudioManager.instance.MuteAllSounds(Global.GlobalVariables.isFXMuted);
        AudioManager.instance.MuteMusic(Global.GlobalVariables.isMusicMuted);
        Destroy(gameObject);
    }
}
