// Stand-ins for smaller third-party and native names: the Reporter log viewer, the Vungle ads SDK, the
// FastPool pooling asset and the native Google sign-in wrapper; plus namespaces that are only imported.
using System;
using System.Collections.Generic;
using UnityEngine;

// In-game log viewer; nothing is drawn.
public class Reporter : MonoBehaviour
{
    public void OnGUIDraw() { }
    public void doShow() { }
}

// Vungle ads: an ad is available while the device is online; a played ad finishes its video a couple of frames later.
public static class Vungle
{
    static bool initialized;
    public static void init(string androidAppId, string iosAppId, string windowsAppId) { initialized = true; }
    public static event Action<AdFinishedEventArgs> onAdFinishedEvent;
    public static bool isAdvertAvailable() => initialized && StandIn.Device.Online;
    public static void playAd(bool incentivized, string user, int orientation)
    {
        bool shown = isAdvertAvailable();
        StandIn.Frames.Later(() => onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = shown }), 2);
    }
}
public class AdFinishedEventArgs : EventArgs { public bool IsCompletedView { get; set; } }

// A pool per prefab: FastDestroy deactivates the object and keeps it; FastInstantiate hands it back reactivated.
public class FastPool
{
    readonly GameObject prefab;
    readonly List<GameObject> free = new List<GameObject>();

    internal FastPool(GameObject prefab) { this.prefab = prefab; }

    GameObject Take(Transform parent)
    {
        while (free.Count > 0)
        {
            GameObject go = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
            if (go == null) continue;
            if (go.transform.parent != parent) go.transform.SetParent(parent);
            return go;
        }
        return null;
    }

    public GameObject FastInstantiate(Transform parent)
    {
        GameObject go = Take(parent);
        if (go != null) { go.SetActive(true); return go; }
        go = UnityEngine.Object.Instantiate(prefab);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    public GameObject FastInstantiate(Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject go = Take(parent);
        if (go != null)
        {
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.SetActive(true);
            return go;
        }
        go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    public void FastDestroy(GameObject sceneObject)
    {
        sceneObject.SetActive(false);
        if (!free.Contains(sceneObject)) free.Add(sceneObject);
    }
}
public static class FastPoolManager
{
    static readonly Dictionary<GameObject, FastPool> pools = new Dictionary<GameObject, FastPool>();

    public static FastPool GetPool(GameObject prefab, bool createIfNotExists)
    {
        if (pools.TryGetValue(prefab, out FastPool pool) || !createIfNotExists) return pool;
        return pools[prefab] = new FastPool(prefab);
    }

    // Objects are made on demand: no warm-up instances.
    public static FastPool CreatePool(GameObject prefab, bool warmOnLoad, int preloadCount, int capacity) => GetPool(prefab, true);
}

namespace BackEnd
{
    // Native Google sign-in. No Google account is on this device, so GetToken never answers.
    public class GooglePlusWrapper : MonoBehaviour
    {
        string objectName, callbackName;
        public void Init() { }
        public void SetUnityObjectName(string gameObjectName) { objectName = gameObjectName; }
        public void SetTokenRecievedCallback(string methodName) { callbackName = methodName; }
        public void GetToken() { }
    }
}

// Namespaces referenced only by `using` directives (nothing inside is used):
namespace Prime31 { internal sealed class NamespaceAnchor { } }
namespace Common { internal sealed class NamespaceAnchor { } }
