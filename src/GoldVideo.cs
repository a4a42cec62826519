using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;

/// <summary>
/// The gold video: watching it doubles the gold of enemies for a while, and the video button comes
/// back only after a wait. The time of the last video is kept in ObscuredPrefs.
/// </summary>
public class GoldVideo : MonoBehaviour
{
    const float VIDEO_WAIT = 30 * 60;
    const float BONUS_TIME = 5 * 60;
    const float BONUS = 2f;

    void Start()
    {
        VideoAdsManager.onGoldVideoCompleted += GiveBonus;
        // Waits a frame so GameController has set its base multipliers first.
        Invoke("CheckBonus", 0);
        InvokeRepeating("UpdateVideoButton", 0, 1);
    }

    /// <summary>
    /// Seconds until the gold video can be watched again; 0 or less when it can be now.
    /// </summary>
    public static float GetTimeLeftToEnableVideo()
    {
        return VIDEO_WAIT - SecondsSinceLastVideo();
    }

    static float SecondsSinceLastVideo()
    {
        if (!ObscuredPrefs.HasKey(GlobalConstants.SECONDS_SINCE_GOLD_VIDEO))
            return float.MaxValue;

        DateTime last = GlobalMethods.ConvertKeyToDateTime(ObscuredPrefs.GetString(GlobalConstants.SECONDS_SINCE_GOLD_VIDEO));
        return (float)GlobalMethods.CalculateTimeDifference(GlobalMethods.GetCurrentTime(), last).TotalSeconds;
    }

    void GiveBonus()
    {
        ObscuredPrefs.SetString(GlobalConstants.SECONDS_SINCE_GOLD_VIDEO, GlobalMethods.GetCurrentTime().ToBinary().ToString());
        CheckBonus();
        UpdateVideoButton();
    }

    /// <summary>
    /// The bonus runs for BONUS_TIME after the last video, across restarts too.
    /// </summary>
    void CheckBonus()
    {
        float left = BONUS_TIME - SecondsSinceLastVideo();
        CancelInvoke("EndBonus");
        if (left > 0)
        {
            GameController.GoldVideoBonus = BONUS;
            Invoke("EndBonus", left);
        }
    }

    void EndBonus()
    {
        GameController.GoldVideoBonus = 1f;
    }

    void UpdateVideoButton()
    {
        if (GlobalVariables.videoButtonGO != null)
            GlobalVariables.videoButtonGO.SetActive(GetTimeLeftToEnableVideo() <= 0);
    }

    void OnDestroy()
    {
        VideoAdsManager.onGoldVideoCompleted -= GiveBonus;
    }
}
