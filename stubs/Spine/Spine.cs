// Stand-in for the Spine runtime (Spine, Spine.Unity): animation state per track with timed events on the
// frame loop; skeleton data are blank placeholders and nothing is drawn. Every animation lasts Duration.
global using Spine.Unity;   // reaches only this assembly; src's project file has its own

using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class AnimationState
    {
        public const float Duration = 0.5f;   // length of every animation (one cycle of a looping one)

        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public event StartEndDelegate Start;
        public event CompleteDelegate Complete;
        public float TimeScale { get; set; } = 1;

        internal readonly Spine.Unity.SkeletonAnimation owner;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();
        static readonly List<AnimationState> running = new List<AnimationState>();

        internal AnimationState(Spine.Unity.SkeletonAnimation owner) { this.owner = owner; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var e = new TrackEntry(animationName, loop, 0f);
            tracks[trackIndex] = e;
            Run();
            return e;
        }

        // Queued after the last entry of the track: it starts delay seconds after that entry started
        // (delay <= 0: when that entry's first cycle ends, plus delay). On an empty track it starts after delay.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            if (!tracks.TryGetValue(trackIndex, out TrackEntry last))
                return SetAnimation(trackIndex, animationName, loop).Delayed(delay);
            while (last.next != null) last = last.next;
            last.next = new TrackEntry(animationName, loop, delay > 0 ? delay : Duration + delay);
            return last.next;
        }

        public void ClearTracks() { tracks.Clear(); }

        public TrackEntry GetCurrent(int trackIndex) => tracks.TryGetValue(trackIndex, out TrackEntry e) ? e : null;

        internal void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }

        void Run()
        {
            if (!running.Contains(this)) running.Add(this);
            StandIn.Frames.Tick -= UpdateAll;
            StandIn.Frames.Tick += UpdateAll;
        }

        static void UpdateAll()
        {
            foreach (var s in running.ToArray())
            {
                var o = s.owner;
                if (o == null || o.state != s || s.tracks.Count == 0) { running.Remove(s); continue; }
                if (o.valid && o.enabled && o.gameObject.activeInHierarchy)
                    s.Update(Time.deltaTime * s.TimeScale * o.timeScale);
            }
        }

        void Update(float dt)
        {
            foreach (int i in new List<int>(tracks.Keys))
            {
                if (!tracks.TryGetValue(i, out TrackEntry e)) continue;
                if (e.fresh) { e.fresh = false; continue; }   // set this frame: its time runs from the next frame
                e.time += dt;
                if (!e.started)
                {
                    if (e.time < 0) continue;
                    e.started = true;
                    Start?.Invoke(this, i);
                    if (GetCurrent(i) != e) continue;
                }
                while ((e.loop || e.loops == 0) && e.time >= (e.loops + 1) * Duration)
                {
                    e.loops++;
                    Complete?.Invoke(this, i, e.loops);
                    if (GetCurrent(i) != e) break;
                }
                if (GetCurrent(i) != e) continue;
                if (e.next != null && e.time >= e.next.after)
                {
                    e.next.time = e.time - e.next.after;
                    e.next.fresh = false;
                    tracks[i] = e.next;
                }
                else if (e.next == null && !e.loop && e.loops > 0) tracks.Remove(i);
            }
        }
    }

    public class TrackEntry
    {
        internal readonly string name;
        internal readonly bool loop;
        internal readonly float after;   // start, in seconds after the previous entry started
        internal float time;
        internal int loops;
        internal bool started, fresh = true;
        internal TrackEntry next;

        internal TrackEntry(string name, bool loop, float after) { this.name = name; this.loop = loop; this.after = after; }
        internal TrackEntry Delayed(float delay) { time = -System.Math.Max(0f, delay); return this; }
    }

    public class Skeleton
    {
        readonly Dictionary<string, string> attachments = new Dictionary<string, string>();
        public float A { get; set; } = 1;
        public void SetToSetupPose() { attachments.Clear(); }
        public void SetAttachment(string slotName, string attachmentName) { attachments[slotName] = attachmentName; }
    }
}

namespace Spine.Unity
{
    // Blank placeholder data; a UnityEngine.Object the Resources stand-in can create.
    public class SkeletonDataAsset : ScriptableObject { public float scale = 1; public AtlasAsset[] atlasAssets = { new AtlasAsset() }; }
    public class AtlasAsset : ScriptableObject { public Material[] materials = { new Material() }; }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool valid;
        public Spine.Skeleton skeleton;
        public Spine.AnimationState state;
        public float timeScale = 1;
        public bool loop;   // inspector: whether AnimationName loops
        string animationName;

        public SkeletonAnimation() { Reset(); }

        // Setting it plays that animation on track 0 (empty clears the track); reading gives track 0's animation.
        public string AnimationName
        {
            get { var e = state.GetCurrent(0); return e == null ? null : e.name; }
            set
            {
                animationName = value;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else if (AnimationName != value) state.SetAnimation(0, value, loop);
            }
        }

        // Rebuilds the skeleton and a new animation state (handlers on the old state stay with it).
        public void Reset()
        {
            skeleton = new Spine.Skeleton();
            state = new Spine.AnimationState(this);
            valid = true;
            if (!string.IsNullOrEmpty(animationName)) state.SetAnimation(0, animationName, loop);
        }
    }
    [System.AttributeUsage(System.AttributeTargets.Field)] public class SpineAnimation : System.Attribute { }
}
