// The start: helpers that build scene objects and prefabs the way the engine's scene files would.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Build
    {
        /// The object at a '/' path, made with its missing parents (under root, or from the scene's roots).
        public static GameObject Obj(string path, GameObject root = null)
        {
            Transform parent = root == null ? null : root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform child = parent == null ? FindRoot(part) : parent.Find(part);
                if (child == null)
                {
                    var go = new GameObject(part);
                    if (parent != null) go.transform.SetParent(parent);
                    child = go.transform;
                }
                parent = child;
            }
            return parent.gameObject;
        }

        static Transform FindRoot(string name)
        {
            foreach (GameObject go in roots) if (go != null && go.name == name) return go.transform;
            var made = new GameObject(name);
            roots.Add(made);
            return made.transform;
        }

        static System.Collections.Generic.List<GameObject> roots = new System.Collections.Generic.List<GameObject>();

        /// Forgets the roots made so far (a new scene or prefab starts).
        public static void Begin() { roots.Clear(); }

        public static T Add<T>(string path, GameObject root = null) where T : Component
        {
            return Obj(path, root).AddComponent<T>();
        }

        /// Sets an inspector field (public or private) by name.
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
                PropertyInfo p = t.GetProperty(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (p != null && p.CanWrite) { p.SetValue(target, value); return; }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        /// Fills the public inspector references to plain engine objects (GameObject, Text, Image, Button...) that are
        /// still empty with blank placeholder children named after the field, as a scene file would hold them.
        public static void Fill(Component c)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(GameObject)) f.SetValue(c, Obj(f.Name, c.gameObject));
                    else if (ft == typeof(Transform) || ft == typeof(RectTransform)) f.SetValue(c, Obj(f.Name, c.gameObject).transform);
                    else if (ft.Namespace == "UnityEngine.UI" && typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                    {
                        GameObject holder = Obj(f.Name, c.gameObject);
                        Component existing = holder.GetComponent(ft);
                        f.SetValue(c, existing != null ? existing : holder.AddComponent(ft));
                    }
                }
            }
        }
    }
}
