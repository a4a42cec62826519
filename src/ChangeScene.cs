/*
 * Keeps one button holder alive across scene loads, and clicking its first child's button switches
 * between build index 0 and build index 1.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class ChangeScene : MonoBehaviour
{
	// Use this for initialization
	void Awake ()
    {
        DontDestroyOnLoad(this);

        // The count includes this object, so a count above one means an earlier copy survived a
        // load, and this new copy destroys itself.
        if (FindObjectsOfType(GetType()).Length > 1)
        {
            Destroy(gameObject);
        }

        transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => OnChangeScene());
    }

    void OnChangeScene()
    {
        if(SceneManager.GetActiveScene().buildIndex == 0)
        {
            // Score, level and a zeroed boss id are written to prefs and saved before scene 0 is
            // left, so the other scene can read them.
            ObscuredPrefs.SetDouble(Global.GlobalConstants.S_DPT, GameController.dpt);
            ObscuredPrefs.SetInt(Global.GlobalConstants.S_LEVEL, LevelController.worldLevel);
            ObscuredPrefs.SetInt(Global.GlobalConstants.S_BOSS_ID, 0);
            DataManager.SaveLocalPrefs();
            SceneManager.LoadSceneAsync(1);
        }
        else
        {
            // The flag is set before loading scene 0, and the Reporter object must exist in this
            // scene or Find returns null here.
            BackEndManager.comingFromDifferentScene = true;
            GameObject.Find("Reporter").GetComponent<Reporter>().doShow();
            SceneManager.LoadSceneAsync(0);
        }	
    }
}
