// Stand-in for the Unity engine's UI (UnityEngine.UI, Events, EventSystems): components keep their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        internal float fadeAlpha = 1;
        internal Color fadeColor = Color.white;
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        // Nothing is drawn: the fade lands on its target at once.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { fadeAlpha = alpha; }
        /// <summary>
        /// useAlpha is ignored and the whole colour, alpha included, is stored; in Unity, useAlpha
        /// false leaves the alpha out of the fade.
        /// </summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { fadeColor = targetColor; }
    }
    public class Text : Graphic { public string text { get; set; } = ""; }
    public class Image : Graphic
    {
        /// <summary>
        /// Only Simple exists in this stub; Unity's Image.Type also has Sliced, Tiled and Filled.
        /// </summary>
        public enum Type { Simple }
        public Type type { get; set; }
        public Sprite sprite { get; set; }
        /// <summary>
        /// Read-only here and always the sprite; in Unity it can be set, and then it is shown in
        /// place of sprite.
        /// </summary>
        public Sprite overrideSprite => sprite;
        public float fillAmount { get; set; } = 1;
    }
    public class Selectable : MonoBehaviour { public bool interactable { get; set; } = true; public SpriteState spriteState { get; set; } }
    public struct SpriteState { public Sprite pressedSprite { get; set; } public Sprite disabledSprite { get; set; } }
    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public class ButtonClickedEvent : Events.UnityEvent { }
    }
    public class ScrollRect : MonoBehaviour { public bool vertical { get; set; } = true; }
    public class InputField : Selectable { public string text { get; set; } = ""; }
    public class Slider : Selectable
    {
        float v, min, max = 1;
        public float value { get { return v; } set { v = Math.Clamp(value, min, Math.Max(min, max)); } }
        public float minValue { get { return min; } set { min = value; this.value = v; } }
        public float maxValue { get { return max; } set { max = value; this.value = v; } }
    }
    public class Outline : MonoBehaviour { public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f); }
    public class GridLayoutGroup : MonoBehaviour { public Vector2 cellSize { get; set; } = new Vector2(100, 100); }
    // PolygonImage (the game's own file) derives from this.
    public abstract class BaseMeshEffect : MonoBehaviour { public abstract void ModifyMesh(VertexHelper vh); }
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public int currentVertCount => verts.Count;
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices) { this.verts.AddRange(verts); this.indices.AddRange(indices); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    // Listeners added while the host builds a scene or prefab count as wired in the inspector: they survive
    // RemoveAllListeners and are copied by Instantiate; the others are added from code.
    public class UnityEvent
    {
        readonly List<UnityAction> wired = new List<UnityAction>(), added = new List<UnityAction>();
        public void AddListener(UnityAction call) { (StandIn.Engine.Wiring ? wired : added).Add(call); }
        public void RemoveListener(UnityAction call) { added.Remove(call); }
        public void RemoveAllListeners() { added.Clear(); }
        public void Invoke()
        {
            foreach (var call in wired.ToArray()) call();
            foreach (var call in added.ToArray()) call();
        }
        internal UnityEvent Copy(Dictionary<object, object> map)
        {
            var e = (UnityEvent)Activator.CreateInstance(GetType(), true);
            foreach (var call in wired)
                e.wired.Add(call.Target != null && map.TryGetValue(call.Target, out object to) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), to, call.Method) : call);
            return e;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// One instance is made here and it is never null; in Unity this is the scene's active
        /// EventSystem, and it is null when none is enabled.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        // True only while the host clicks a UI button (StandIn.Engine.Click).
        public bool IsPointerOverGameObject() => StandIn.Engine.pointerOver;
        public bool IsPointerOverGameObject(int pointerId) => StandIn.Engine.pointerOver;
    }
}
