/*
 * Loads scene 1 in the background and shows a localized label with a percentage. It holds
 * activation until loading reaches 90 percent, then waits half a second, activates the scene and
 * unloads scene 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FakeLoadingScreen : MonoBehaviour
{
    public Text loadingText;
    string loacalizedText;

    public delegate void LevelLoadedEvent();
    public static event LevelLoadedEvent OnLevelLoadedEvent;

    void Start()
    {
        loacalizedText = LM.GetText("UI", 17);
        StartCoroutine(LoadMainSceneAsync());
    }

    IEnumerator LoadMainSceneAsync()
    {
        AsyncOperation async = Application.LoadLevelAsync(1);
        async.allowSceneActivation = false;

        // With allowSceneActivation false, progress stops at 0.9, so the loop ends there; a
        // progress of 0.45 shows as 45%.
        while (async.progress < 0.9f)
        {
            yield return null;
            loadingText.text = loacalizedText + " " + (int)(async.progress * 100) + "%";
        }

        yield return new WaitForSeconds(0.5f);

        async.allowSceneActivation = true;
        Application.UnloadLevel(0);
    }

    IEnumerator LoadMainScene()
    {
        yield return new WaitForEndOfFrame();

        Application.LoadLevel(1);
        Application.UnloadLevel(0);

        yield return null;
    }
}
