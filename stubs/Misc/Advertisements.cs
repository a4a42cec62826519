// Stand-in for Unity Ads (UnityEngine.Advertisements): ads are ready while the device is online; a shown
// video finishes a couple of frames later.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady() => StandIn.Device.Online;
        public static bool IsReady(string placementId) => StandIn.Device.Online;
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            StandIn.Frames.Later(() => showOptions?.resultCallback?.Invoke(result), 2);
        }
    }
    public class ShowOptions { public Action<ShowResult> resultCallback { get; set; } }
    public enum ShowResult { Finished, Failed }
}
