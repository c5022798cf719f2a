// Stand-in for Unity's Playables API (the host engine is not rebuilt): playables are nodes holding a
// behaviour, a local time and a duration; ScriptPlayable copies its template as Unity's serializer
// would; PlayableDirector builds its asset's graph on Play and advances it once per frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public interface IPropertyCollector { }

    public partial struct FrameData
    {
        public enum EvaluationType { Evaluate, Playback }
        public EvaluationType evaluationType { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
    }

    public abstract partial class PlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    // One node of a graph: its behaviour, local time and duration.
    internal sealed partial class PlayableNode
    {
        internal PlayableBehaviour behaviour;
        internal double time, duration = double.PositiveInfinity;
        internal Playable AsPlayable() => new Playable { node = this };
    }

    // A handle on the nodes created for one play of a director.
    public partial struct PlayableGraph
    {
        internal List<PlayableNode> nodes;
    }

    public partial struct Playable
    {
        internal PlayableNode node;
        public double GetTime() => node.time;
        public double GetDuration() => node.duration;
    }

    public partial struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Make(graph, new T());

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
            => Make(graph, template == null ? new T() : (T)SerializedCopy.Copy(template, typeof(T), 0));

        static ScriptPlayable<T> Make(PlayableGraph graph, T behaviour)
        {
            var n = new PlayableNode { behaviour = behaviour };
            graph.nodes?.Add(n);
            return new ScriptPlayable<T> { node = n };
        }

        public T GetBehaviour() => (T)node?.behaviour;

        public static implicit operator Playable(ScriptPlayable<T> p) => new Playable { node = p.node };
    }

    // Copies an object as Unity's serializer would: a new instance (field initialisers run), then each
    // serialized field (public or [SerializeField], not [NonSerialized] or readonly, of a serializable
    // type): Object references kept, [Serializable] classes/structs copied deeply, nulls (AnimationCurve,
    // string, class) replaced by empty values. Arrays and lists are not copied.
    internal static partial class SerializedCopy
    {
        internal static object Copy(object src, Type t, int depth)
        {
            if (t == typeof(string)) return src ?? "";
            if (t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.Assembly == typeof(Object).Assembly)
                return src;
            if (t == typeof(AnimationCurve)) return src == null ? new AnimationCurve() : new AnimationCurve(((AnimationCurve)src).keys);
            if (depth > 10) return null;
            var o = Activator.CreateInstance(t);
            if (src == null) return o;
            for (var ty = t; ty != null && ty != typeof(object); ty = ty.BaseType)
                foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        f.SetValue(o, Copy(f.GetValue(src), f.FieldType, depth + 1));
            return o;
        }

        static bool Serializable(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(AnimationCurve)
                || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.Assembly == typeof(Object).Assembly
                || t.IsSerializable && !t.IsAbstract && !t.IsArray && !t.IsGenericType && t != typeof(object) && !typeof(Delegate).IsAssignableFrom(t);
        }
    }

    public partial struct PlayableBinding
    {
        public Object sourceObject { get; internal set; }
    }

    public abstract partial class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        // Unity leaves it open; the stand-in gives a clip of an asset that does not say 1 s.
        public virtual double duration => 1;
    }

    public partial class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        PlayableGraph graph;
        Playable root;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0;

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;

        public Object GetGenericBinding(Object key) => bindings.TryGetValue(key, out var v) ? v : null;

        // Builds the graph (every behaviour gets OnGraphStart; an exception there leaves no graph) and
        // evaluates the current time at once; a playing graph is left as it is.
        public void Play()
        {
            if (graph.nodes != null || playableAsset == null) return;
            var g = new PlayableGraph { nodes = new List<PlayableNode>() };
            root = playableAsset.CreatePlayable(g, gameObject);
            for (int i = 0; i < g.nodes.Count; i++) g.nodes[i].behaviour.OnGraphStart(g.nodes[i].AsPlayable());
            graph = g;
            state = PlayState.Playing;
            Evaluate(0);
        }

        // Drops the graph: every behaviour gets OnGraphStop, the state is Paused and time returns to 0.
        public void Stop()
        {
            var nodes = graph.nodes;
            if (nodes == null) return;
            graph = default;
            state = PlayState.Paused;
            time = 0;
            foreach (var n in nodes) n.behaviour.OnGraphStop(n.AsPlayable());
        }

        // The root gets the director as its player data (a timeline reads its bindings there).
        void Evaluate(float dt)
        {
            if (root.node == null) return;
            root.node.time = time;
            root.node.behaviour.ProcessFrame(root, new FrameData { evaluationType = FrameData.EvaluationType.Playback, deltaTime = dt, weight = 1 }, this);
        }

        internal override void EngineFrame()
        {
            if (state != PlayState.Playing || graph.nodes == null) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
            else Evaluate(Time.deltaTime);
        }
    }
}
