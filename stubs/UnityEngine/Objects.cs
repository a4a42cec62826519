// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform, MonoBehaviour)
// and the plain engine components and assets. The frame loop behind it is StandIn.Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;
        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) { objName = value; }
        internal Object Shallow() => (Object)MemberwiseClone();

        static bool Gone(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool ga = Gone(a), gb = Gone(b); return ga || gb ? ga && gb : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type).ToArray();
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, null, default);
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, live;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        internal override string GetName() => go?.name;
        internal override void SetName(string value) { if (go != null) go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled { get { return on; } set { if (on == value) return; on = value; Engine.EnabledChanged(this); } }
    }

    // Unity messages (Awake, Start, Update, ...) are never declared here: they are found by reflection.
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, routine); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, Math.Max(repeatRate, 1e-4f)); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, asset, keep;
        public string tag { get; set; } = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.Created(this);
        }
        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { Engine.SetActive(this, value); }

        internal void Attach(Component c) { c.go = this; comps.Add(c); if (!asset && c is MonoBehaviour m) Engine.behaviours.Add(m); }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) || type.Namespace == "UnityEngine.UI" || type == typeof(Canvas))
            {
                if (!(transform is RectTransform)) UseRect();
                if (typeof(Transform).IsAssignableFrom(type)) return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Added(c);
            return c;
        }
        // Puts a RectTransform in place of the plain Transform, keeping its place and values.
        internal void UseRect()
        {
            Transform old = transform;
            var r = new RectTransform { go = this, localPosition = old.localPosition, localScale = old.localScale, rot = old.rot, par = old.par };
            r.kids.AddRange(old.kids);
            foreach (var k in r.kids) k.par = r;
            if (old.par != null) old.par.kids[old.par.kids.IndexOf(old)] = r;
            comps[0] = r;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T GetComponentInParent<T>()
        {
            // Unlike Unity, which returns only components on active GameObjects here, this stub
            // checks every parent whether it is active or not.
            for (Transform t = transform; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public static GameObject Find(string name) => Engine.Find(name);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.FindWithTag(tag);
    }

    public class Transform : Component
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Quaternion rot = Quaternion.identity;
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        // World values: the parent's position plus the local one (no parent rotation or scale).
        public Vector3 position { get { return par == null ? localPosition : par.position + localPosition; } set { localPosition = par == null ? value : value - par.position; } }
        public Quaternion rotation { get { return rot; } set { rot = value; } }
        public Vector3 eulerAngles { get { return rot.ToEuler(); } set { rot = Quaternion.Euler(value); } }
        public Vector3 forward => Quaternion.Apply(rot, new Vector3(0, 0, 1));
        public Transform parent => par;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (var k in t.kids) if (k.go.name == part) { next = k; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public void SetParent(Transform parent) { Engine.SetParent(this, parent, true); }
        public void SetAsLastSibling() { if (par != null) { par.kids.Remove(this); par.kids.Add(this); } }
        public void SetAsFirstSibling() { if (par != null) { par.kids.Remove(this); par.kids.Insert(0, this); } }
        public void Rotate(Vector3 eulers) { rot = Quaternion.Mul(rot, Quaternion.Euler(eulers)); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
    }
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// The rect is always centred and takes sizeDelta as its size. Unity gives that only for a
        /// centre pivot with anchors that meet at one point, and this stub has no pivot or anchors
        /// at all.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int kind, stepped = -1;   // kind: 0 next frame, 1 scaled seconds, 2 end of frame, 3 an instruction
        internal double until;
        internal YieldInstruction wait;
        internal override bool Waiting => !done;
    }
    public class YieldInstruction
    {
        // For instructions a coroutine waits on (Coroutine, AsyncOperation, tween completion): true while not finished.
        internal virtual bool Waiting => false;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        internal int frames;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal override bool Waiting => !isDone;
    }

    public class ScriptableObject : Object { }
    public class TextAsset : Object { internal string content; public string text => content; }
    public sealed class Sprite : Object
    {
        /// <summary>
        /// Every sprite here has empty bounds and no vertices, triangles or UVs, where Unity gives
        /// the sprite's real mesh and bounds.
        /// </summary>
        public Bounds bounds => default;
        public Vector2[] vertices => Array.Empty<Vector2>();
        public ushort[] triangles => Array.Empty<ushort>();
        public Vector2[] uv => Array.Empty<Vector2>();
    }
    public class Texture : Object { }
    public class Material : Object { public Texture mainTexture { get; set; } public Color color { get; set; } = Color.white; }
    public sealed class AudioClip : Object { }
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        /// <summary>
        /// isPlaying turns true whenever a clip is set and never turns false again, since nothing
        /// plays; in Unity it goes false when the clip ends. PlayOneShot does nothing here.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip clip) { }
    }
    public sealed class Animation : Behaviour
    {
        public bool playAutomatically { get; set; } = true;
        /// <summary>
        /// Play always answers true and plays nothing, whereas Unity returns false when there is no
        /// clip to play.
        /// </summary>
        public bool Play() { return true; }
        public void Stop() { }
    }
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera any = null;
                // With no camera tagged MainCamera this falls back to the first camera found,
                // where Unity returns null. It also ignores whether a camera is enabled.
                foreach (Camera c in Engine.FindAll(typeof(Camera))) { if (c.go.tag == "MainCamera") return c; any = any ?? c; }
                return any;
            }
        }
        public float orthographicSize { get; set; } = 5;
        // Screen and world coordinates are the same here.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }
    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material material => mat ?? (mat = new Material { name = go?.name });
    }
    public sealed class SpriteRenderer : Renderer { public Sprite sprite { get; set; } }
    public class Collider2D : Behaviour { }
    public sealed class CircleCollider2D : Collider2D { }
    public sealed class Canvas : Behaviour { public int sortingOrder { get; set; } }
}
