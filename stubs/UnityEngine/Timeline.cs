// Stand-in for Unity's Timeline package (the host engine is not rebuilt): a timeline of tracks whose
// clips are playable assets; its graph (one mixer per unmuted track, one playable per clip) plays
// each clip over its time range with the track's binding; AudioTrack plays its clips on the bound
// AudioSource; AnimationTrack only holds its binding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0, Blending = 16 }

    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }

    public partial class TrackColorAttribute : Attribute { public TrackColorAttribute(float r, float g, float b) { } }
    public partial class TrackClipTypeAttribute : Attribute { public TrackClipTypeAttribute(Type clipClass) { } }
    public partial class TrackBindingTypeAttribute : Attribute { public TrackBindingTypeAttribute(Type type) { } }

    public partial class TimelineClip
    {
        public double start, duration, timeScale = 1;
        public double end => start + duration;
        public Object asset;
    }

    public partial class TimelineAsset : PlayableAsset
    {
        readonly List<TrackAsset> tracks = new List<TrackAsset>();

        // The stand-in keeps every track in one list; the parent is not kept.
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var t = ScriptableObject.CreateInstance<T>();
            t.name = name;
            tracks.Add(t);
            return t;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        public IEnumerable<PlayableBinding> outputs => tracks.Select(t => new PlayableBinding { sourceObject = t });

        public override double duration => tracks.SelectMany(t => t.clips).Select(c => c.end).DefaultIfEmpty(0.0).Max();

        // For each unmuted track in order: its mixer, then one playable per clip; the root drives them.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var root = ScriptPlayable<TimelineRun>.Create(graph);
            var run = root.GetBehaviour();
            foreach (var track in tracks)
            {
                if (track.muted) continue;
                Playable m = track.CreateTrackMixer(graph, owner, track.clips.Count);
                if (m.node != null) { m.node.duration = duration; run.entries.Add(new TimelineRun.Entry { node = m.node, track = track }); }
                foreach (var c in track.clips)
                {
                    var a = c.asset as PlayableAsset;
                    if (a == null) continue;
                    Playable p = a.CreatePlayable(graph, owner);
                    if (p.node == null) continue;
                    p.node.duration = c.duration;
                    run.entries.Add(new TimelineRun.Entry { node = p.node, track = track, clip = c });
                }
            }
            root.node.duration = duration;
            return root;
        }
    }

    // The timeline's root behaviour: each evaluation pauses the clips that left their range, starts
    // those that entered it, then processes the playing clips and the mixers with the track binding.
    internal sealed partial class TimelineRun : PlayableBehaviour
    {
        internal sealed class Entry { internal PlayableNode node; internal TrackAsset track; internal TimelineClip clip; internal bool playing; }
        internal readonly List<Entry> entries = new List<Entry>();

        public override void ProcessFrame(Playable root, FrameData info, object playerData)
        {
            var director = (PlayableDirector)playerData;
            double t = root.GetTime();
            var clips = entries.Where(e => e.clip != null).ToList();
            foreach (var e in clips)
                if (e.playing && !(t >= e.clip.start && t < e.clip.end)) Pause(e, info.deltaTime);
            foreach (var e in clips)
                if (!e.playing && t >= e.clip.start && t < e.clip.end)
                {
                    e.playing = true;
                    e.node.time = (t - e.clip.start) * e.clip.timeScale;
                    e.node.behaviour.OnBehaviourPlay(e.node.AsPlayable(), info);
                }
            foreach (var e in entries)
                if (e.clip == null || e.playing)
                {
                    e.node.time = e.clip == null ? t : (t - e.clip.start) * e.clip.timeScale;
                    e.node.behaviour.ProcessFrame(e.node.AsPlayable(), info, director.GetGenericBinding(e.track));
                }
        }

        // The graph stops (end or Stop): the playing clips are paused first.
        public override void OnGraphStop(Playable root)
        {
            foreach (var e in entries) if (e.playing) Pause(e, Time.deltaTime);
        }

        // A playback pause always carries a non-zero delta time.
        static void Pause(Entry e, float dt)
        {
            e.playing = false;
            var info = new FrameData { evaluationType = FrameData.EvaluationType.Playback, deltaTime = dt != 0 ? dt : Time.fixedDeltaTime };
            e.node.behaviour.OnBehaviourPause(e.node.AsPlayable(), info);
        }
    }

    public partial class TrackAsset : PlayableAsset
    {
        internal readonly List<TimelineClip> clips = new List<TimelineClip>();

        public bool muted { get; set; }

        // Placed after the last clip; the duration is the asset's.
        public TimelineClip CreateClip<T>() where T : PlayableAsset, new() => AddClip(ScriptableObject.CreateInstance<T>());

        internal TimelineClip AddClip(PlayableAsset asset)
        {
            var c = new TimelineClip { start = clips.Count == 0 ? 0 : clips.Max(x => x.end), duration = asset.duration, asset = asset };
            clips.Add(c);
            return c;
        }

        public IEnumerable<TimelineClip> GetClips() => clips;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
            => ScriptPlayable<EmptyMixer>.Create(graph, inputCount);

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => default;
    }

    internal sealed partial class EmptyMixer : PlayableBehaviour { }

    public partial class AnimationTrack : TrackAsset { }

    public partial class AudioTrack : TrackAsset
    {
        public TimelineClip CreateClip(AudioClip clip)
        {
            var a = ScriptableObject.CreateInstance<AudioPlayableAsset>();
            a.clip = clip;
            return AddClip(a);
        }
    }

    public partial class AudioPlayableAsset : PlayableAsset
    {
        public AudioClip clip;

        public override double duration => clip != null ? clip.length : base.duration;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var p = ScriptPlayable<AudioClipPlayback>.Create(graph);
            p.GetBehaviour().clip = clip;
            return p;
        }
    }

    // Plays the clip on the bound AudioSource when the clip starts; stops it on pause or graph stop.
    internal sealed partial class AudioClipPlayback : PlayableBehaviour
    {
        internal AudioClip clip;
        AudioSource source;
        bool starting;

        public override void OnBehaviourPlay(Playable playable, FrameData info) => starting = true;

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (!starting) return;
            starting = false;
            source = playerData as AudioSource;
            if (source == null) return;
            source.clip = clip;
            source.Play();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info) => Halt();

        public override void OnGraphStop(Playable playable) => Halt();

        void Halt()
        {
            if (source != null) source.Stop();
            source = null;
        }
    }
}
