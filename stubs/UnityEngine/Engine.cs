// Stand-in for the Unity engine: the player loop (scenes, prefabs, messages, coroutines, Invoke, destroys)
// and the host's way to drive it (frames and a player's input).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static readonly List<GameObject> objects = new List<GameObject>();          // scene objects, in creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();  // scene scripts, in add order
        static readonly List<Component> toAwake = new List<Component>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Call> calls = new List<Call>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
        static int loading, building, loadIndex = -1;
        static AsyncOperation loadOp;

        class Call { public MonoBehaviour who; public string name; public double at; public float rate; public bool gone; }

        // Listeners added while a scene or prefab is being built count as wired in the inspector.
        internal static bool Wiring => loading > 0 || building > 0;
        internal static bool pointerOver;

        // ---- scenes and prefabs ----
        public static void RegisterScene(int buildIndex, Action build) { scenes[buildIndex] = build; }
        public static int SceneIndex { get; private set; }

        public static void LoadScene(int buildIndex)
        {
            if (!scenes.TryGetValue(buildIndex, out Action build)) throw new ArgumentException("No scene registered with build index " + buildIndex);
            foreach (var go in objects.ToArray()) if (go.transform.parent == null && !go.keep) DestroyNow(go);
            Purge();
            SceneIndex = buildIndex;
            Time.level = 0;
            loading++;
            try { build(); } finally { loading--; }
            var list = toAwake.ToArray();
            toAwake.Clear();
            foreach (var c in list) if (!c.destroyed && c.go.activeInHierarchy) Wake(c);
        }

        public static GameObject Prefab(string path, Func<GameObject> build)
        {
            building++;
            GameObject root;
            try { root = build(); } finally { building--; }
            prefabs[path] = root;
            return root;
        }

        internal static void RequestLoad(int index, AsyncOperation op) { loadIndex = index; loadOp = op; }

        // ---- frames ----
        public static void Step()
        {
            // Every frame advances by exactly 1/targetFrameRate seconds, or 1/40 when no rate is
            // set, so the unscaled step is 0.025 s; Unity instead measures the real time each
            // frame took.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 40;
            Time.udt = 1f / fps;
            Time.dt = Time.udt * Time.timeScale;
            Time.t += Time.dt; Time.ut += Time.udt; Time.level += Time.dt; Time.frames++;
            Input.Next();

            for (int i = 0; i < toStart.Count; i++)
            {
                var m = toStart[i];
                if (m.destroyed) { toStart.RemoveAt(i--); continue; }
                if (!m.enabled || !m.go.activeInHierarchy) continue;
                toStart.RemoveAt(i--);
                m.started = true;
                Send(m, "Start");
            }
            Each("Update");
            foreach (var co in routines.ToArray())
            {
                if (co.done || co.stepped == Time.frames || co.kind == 2) continue;
                if (co.kind == 0 || (co.kind == 1 && Time.t >= co.until - 1e-6) || (co.kind == 3 && (co.wait == null || !co.wait.Waiting))) Advance(co);
            }
            Each("LateUpdate");
            foreach (var c in calls.ToArray())
            {
                for (int n = 0; !c.gone && n < 1000 && Time.t >= c.at - 1e-6; n++)
                {
                    if (c.who.destroyed) { c.gone = true; break; }
                    if (c.rate > 0) c.at += c.rate; else c.gone = true;
                    MethodInfo m = Method(c.who.GetType(), c.name, null);
                    if (m == null) { Console.Error.WriteLine("Trying to Invoke method: " + c.who.GetType().Name + "." + c.name + " couldn't be called."); c.gone = true; }
                    else Run(c.who, m, null);
                }
            }
            calls.RemoveAll(c => c.gone);
            Frames.Run();
            foreach (var co in routines.ToArray()) if (!co.done && co.kind == 2) Advance(co);
            routines.RemoveAll(co => co.done);
            DestroyQueued();
            PlayerPrefs.Flush();
            if (loadIndex >= 0)
            {
                var op = loadOp;
                // Progress moves in fixed steps rather than with real loading: 0.3, then 0.6, then
                // 0.9, and the scene loads on the third frame. Holding at 0.9 while
                // allowSceneActivation is false matches Unity.
                if (op != null && ++op.frames < 3) op.progress = op.frames * 0.3f;
                else if (op != null && !op.allowSceneActivation) op.progress = 0.9f;
                else
                {
                    int index = loadIndex;
                    loadIndex = -1; loadOp = null;
                    LoadScene(index);
                    if (op != null) { op.progress = 1; op.isDone = true; }
                    DestroyQueued();
                }
            }
        }

        static void DestroyQueued()
        {
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            Purge();
        }

        public static void Run(float seconds)
        {
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 40;
            int n = (int)Math.Ceiling(seconds * fps - 1e-3);
            for (int i = 0; i < n; i++) Step();
        }

        static void Each(string message)
        {
            foreach (var m in behaviours.ToArray())
            {
                if (m.destroyed || !m.started || !m.enabled || !m.go.activeInHierarchy) continue;
                MethodInfo mi = Method(m.GetType(), message, null);
                if (mi != null) Run(m, mi, null);
            }
        }

        // ---- player input ----
        public static bool Click(Button button)
        {
            if (button == null || !button.go.activeInHierarchy || !button.enabled || !button.interactable) return false;
            pointerOver = true;
            try { button.onClick.Invoke(); }
            catch (Exception e) { Report(button, e); }
            finally { pointerOver = false; }
            return true;
        }
        public static void Tap(Vector3 screenPosition)
        {
            int i = Input.FreePointer();
            Input.At(i).Press(screenPosition, TouchPhase.Began, default);
            Input.At(i + 1).Release(screenPosition);
        }
        public static void MouseDown(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return;
            // Both messages arrive in one call on the same frame. OnMouseUpAsButton, which Unity
            // also sends on a release over the same collider, is never sent.
            SendAll(target, "OnMouseDown", null, null);
            SendAll(target, "OnMouseUp", null, null);
        }
        // pressed: the collider under the finger, which gets OnMouseDown on the first frame and OnMouseUp on release.
        public static void Drag(Vector2 deltaPerFrame, int frames, GameObject pressed = null)
        {
            int i = Input.FreePointer();
            Vector3 p = pressed != null ? pressed.transform.position : Input.mousePosition;
            for (int f = 0; f < frames; f++) { p = p + (Vector3)deltaPerFrame; Input.At(i + f).Press(p, TouchPhase.Moved, deltaPerFrame); }
            Input.At(i + frames).Release(p);
            if (pressed == null) return;
            Frames.Later(() => { if (pressed.activeInHierarchy) SendAll(pressed, "OnMouseDown", null, null); }, i + 1);
            Frames.Later(() => { if (pressed.activeInHierarchy) SendAll(pressed, "OnMouseUp", null, null); }, i + frames + 1);
        }
        public static void KeyDown(KeyCode key) { Input.At(0).keys.Add(key); }
        public static void Trigger(GameObject target, GameObject other)
        {
            if (target == null || !target.activeInHierarchy) return;
            // Only the target's scripts get OnTriggerEnter2D, while Unity also sends the message
            // to the scripts on the other collider's object.
            SendAll(target, "OnTriggerEnter2D", typeof(Collider2D), other.GetComponent<Collider2D>());
        }
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", typeof(bool), paused); PlayerPrefs.Flush(); }
        public static void Quit() { Broadcast("OnApplicationQuit", null, null); PlayerPrefs.Flush(); }

        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); toAwake.Clear(); toStart.Clear(); routines.Clear(); calls.Clear(); toDestroy.Clear();
            scenes.Clear(); prefabs.Clear();
            loading = building = 0; loadIndex = -1; loadOp = null; SceneIndex = 0; pointerOver = false;
            Time.t = Time.ut = Time.level = 0; Time.dt = Time.udt = 0; Time.frames = 0; Time.timeScale = 1;
            Application.targetFrameRate = 40;
            Input.Clear();
            Frames.Clear();
            PlayerPrefs.Unload();
            Resources.Clear();
        }

        // ---- messages ----
        internal static MethodInfo Method(Type type, string name, Type arg)
        {
            var key = (type, name, arg);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            Type[] args = arg == null ? Type.EmptyTypes : new[] { arg };
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }
        static void Run(Component c, MethodInfo m, object arg)
        {
            try
            {
                object r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (Exception e) { Report(c, e); }
        }
        static void Report(Object where, Exception e) { Console.Error.WriteLine("Exception in " + where + ": " + e); }
        internal static void Send(Component c, string message, Type argType = null, object arg = null)
        {
            MethodInfo m = Method(c.GetType(), message, argType);
            if (m != null) Run(c, m, arg);
        }
        static void SendAll(GameObject go, string message, Type argType, object arg)
        {
            foreach (var c in go.comps.ToArray()) if (!c.destroyed && c is MonoBehaviour) Send(c, message, argType, arg);
        }
        static void Broadcast(string message, Type argType, object arg)
        {
            foreach (var m in behaviours.ToArray()) if (!m.destroyed && m.go.activeInHierarchy) Send(m, message, argType, arg);
        }

        // ---- object life ----
        internal static void Created(GameObject go)
        {
            go.asset = building > 0;
            if (!go.asset) objects.Add(go);
        }
        internal static void Added(Component c)
        {
            if (c.go.asset) return;
            if (loading > 0) toAwake.Add(c);
            else if (c.go.activeInHierarchy) Wake(c);
        }
        static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                if (loading > 0) return;
                c.awoken = true;
                if (c is MonoBehaviour m) toStart.Add(m);
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.live && !c.destroyed && c.go.activeInHierarchy) { c.live = true; Send(c, "OnEnable"); }
        }
        static void Sleep(Component c)
        {
            if (c.live) { c.live = false; Send(c, "OnDisable"); }
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || b.go.asset || !b.awoken || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }
        static void Tree(GameObject go, List<GameObject> into, bool all)
        {
            into.Add(go);
            foreach (var k in go.transform.kids) if (all || k.go.self) Tree(k.go, into, all);
        }
        // Sends the activation messages after go's activeInHierarchy changed to 'now'.
        static void Changed(GameObject go, bool now)
        {
            if (go.asset || go.destroyed) return;
            var tree = new List<GameObject>();
            Tree(go, tree, false);
            foreach (var g in tree)
                foreach (var c in g.comps.ToArray())
                {
                    if (now) { if (g.activeInHierarchy) Wake(c); }
                    else { Sleep(c); if (c is MonoBehaviour m) StopCoroutines(m, null); }
                }
        }
        internal static void SetActive(GameObject go, bool value)
        {
            if (go.self == value) return;
            bool before = go.activeInHierarchy;
            go.self = value;
            if (go.activeInHierarchy != before) Changed(go, !before);
        }
        internal static void SetParent(Transform t, Transform parent, bool keepWorld)
        {
            bool before = t.go.activeInHierarchy;
            Vector3 world = t.position;
            t.par?.kids.Remove(t);
            t.par = parent;
            parent?.kids.Add(t);
            if (keepWorld) t.position = world;
            if (t.go.activeInHierarchy != before) Changed(t.go, !before);
        }

        internal static void Destroy(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed || toDestroy.Contains(o)) return;
            toDestroy.Add(o);
        }
        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var tree = new List<GameObject>();
                Tree(go, tree, true);
                foreach (var g in tree) foreach (var c in g.comps.ToArray()) End(c);
                foreach (var g in tree) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
                go.transform.par?.kids.Remove(go.transform);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here, while Unity refuses it and logs
                // an error.
                if (c is Transform) return;
                End(c);
                c.destroyed = true;
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }
        static void End(Component c)
        {
            if (c.destroyed) return;
            Sleep(c);
            if (c is MonoBehaviour m) { StopCoroutines(m, null); CancelInvoke(m, null); }
            if (c.awoken) Send(c, "OnDestroy");
        }
        static void Purge()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(m => m.destroyed);
        }

        // ---- lookups ----
        internal static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (var go in objects)
                    if (go.transform.parent == null && !go.destroyed && go.name == parts[0])
                    {
                        var found = Walk(go.transform, parts, 1);
                        if (found != null) return found;
                    }
                return null;
            }
            foreach (var go in objects) if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        static GameObject Walk(Transform t, string[] parts, int i)
        {
            if (i == parts.Length) return t.go.activeInHierarchy ? t.go : null;
            foreach (var k in t.kids)
                if (k.go.name == parts[i]) { var found = Walk(k, parts, i + 1); if (found != null) return found; }
            return null;
        }
        internal static GameObject FindWithTag(string tag)
        {
            foreach (var go in objects) if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        internal static List<Object> FindAll(Type type)
        {
            var list = new List<Object>();
            foreach (var go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.comps) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion rotation)
        {
            GameObject from = original as GameObject ?? (original as Component)?.gameObject;
            if (from == null)
            {
                Object copy = original.Shallow();
                copy.destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Copy(from, map);
            root.name = from.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) Fields(c, pair.Value, map);
            if (parent != null) SetParent(root.transform, parent, false);
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation; }
            if (!root.asset)
            {
                var tree = new List<GameObject>();
                Tree(root, tree, true);
                foreach (var g in tree)
                    foreach (var c in g.comps.ToArray())
                    {
                        if (loading > 0) toAwake.Add(c);
                        else if (g.activeInHierarchy) Wake(c);
                    }
            }
            return (Object)map[original];
        }
        static GameObject Copy(GameObject from, Dictionary<object, object> map)
        {
            var go = new GameObject(from.name) { self = from.self, tag = from.tag };
            map[from] = go;
            // Apart from local position, scale and rotation, only sizeDelta is copied from a
            // RectTransform, while Unity's Instantiate also keeps its anchors and pivot.
            if (from.transform is RectTransform r) { go.UseRect(); ((RectTransform)go.transform).sizeDelta = r.sizeDelta; }
            Transform t = go.transform;
            t.localPosition = from.transform.localPosition; t.localScale = from.transform.localScale; t.rot = from.transform.rot;
            map[from.transform] = t;
            foreach (var c in from.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var k in from.transform.kids)
            {
                GameObject child = Copy(k.go, map);
                child.transform.par = t;
                t.kids.Add(child.transform);
            }
            return go;
        }
        // Copies the instance fields declared below Component (not MonoBehaviour's), pointing references into the copied hierarchy.
        // Of the game's own classes only the serialized (public) fields are copied; the rest keep their fresh values.
        static void Fields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                bool game = t.Assembly != typeof(Engine).Assembly;
                // Non-public fields of the game's classes are never copied, even those marked
                // SerializeField, which Unity's Instantiate does copy.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((!game || (f.IsPublic && !f.IsNotSerialized)) && Value(f.GetValue(from), map, out object v)) f.SetValue(to, v);
            }
        }
        // The copy of one field value; false where the copy keeps its own fresh value (delegates, dictionaries, ...).
        static bool Value(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out object m)) result = m; return true; }
            if (v is UnityEngine.Events.UnityEvent ev) { result = ev.Copy(map); return true; }
            Type type = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) if (Value(a.GetValue(i), map, out object e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) copy.Add(Value(item, map, out object e) ? e : null);
                result = copy;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && !(v is IEnumerable))
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                Fields(v, copy, map);
                result = copy;
                return true;
            }
            return false;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            routines.Add(co);
            Advance(co);
            return co;
        }
        static void Advance(Coroutine co)
        {
            co.stepped = Time.frames;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(co.owner, e); more = false; }
            if (!more || co.done) { co.done = true; return; }
            object y = co.routine.Current;
            co.kind = 0; co.wait = null;
            if (y is WaitForSeconds w) { co.kind = 1; co.until = Time.t + w.seconds; }
            else if (y is WaitForEndOfFrame) co.kind = 2;
            else if (y is IEnumerator e) { co.kind = 3; co.wait = StartCoroutine(co.owner, e); }
            else if (y is YieldInstruction yi) { co.kind = 3; co.wait = yi; }
        }
        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in routines) if (co.owner == (object)owner && (routine == null || co.routine == routine)) co.done = true;
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour who, string name, float time, float rate)
        {
            calls.Add(new Call { who = who, name = name, at = Time.t + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour who, string name)
        {
            foreach (var c in calls) if (c.who == (object)who && (name == null || c.name == name)) c.gone = true;
        }
    }
}
