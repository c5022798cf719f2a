// Stand-in for Unity's built-in components and assets (the host engine is not rebuilt): Animator, AudioSource,
// AudioClip, renderers, Mesh, Material, Shader, MaterialPropertyBlock, ParticleSystem, AnimationClip and
// textures. They keep the state the scripts set and read back; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // SetTrigger/ResetTrigger leave a readable record: the triggers set now and a log of "set:X"/"reset:X".
    public partial class Animator : Behaviour
    {
        [NonSerialized] public HashSet<string> setTriggers = new HashSet<string>();
        [NonSerialized] public List<string> triggerLog = new List<string>();
        public float speed { get; set; } = 1;
        public void SetTrigger(string name) { setTriggers.Add(name); triggerLog.Add("set:" + name); }
        public void ResetTrigger(string name) { setTriggers.Remove(name); triggerLog.Add("reset:" + name); }
        public void Rebind() { setTriggers.Clear(); triggerLog.Clear(); }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop is called; in Unity it turns false by itself when a
        /// non-looping clip finishes.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public partial class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>
        /// Only the name and the length are kept, with no sample data. The length is samples over
        /// frequency, so 44100 samples at 22050 Hz give 2 s.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public partial class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] Material[] own;
        Dictionary<string, object> block = new Dictionary<string, object>();
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        // Once the renderer's own copies exist they stand in the shared slots, as in Unity.
        public Material[] sharedMaterials { get => (Material[])(own ?? shared).Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); own = null; } }
        public Material[] materials
        {
            get => (Material[])(own ?? (own = shared.Select(m => m ? new Material(m) : null).ToArray())).Clone();
            set => sharedMaterials = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.Clear(); foreach (var p in block) dest.values[p.Key] = p.Value; }
        public void SetPropertyBlock(MaterialPropertyBlock src) => block = new Dictionary<string, object>(src.values);
    }

    public partial class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        /// <summary>
        /// Unity's MeshFilter.mesh hands out the filter's own copy of the shared mesh. Here mesh
        /// and sharedMesh are one field, so changing either one changes the mesh every user of it
        /// sees.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            var b = new Bounds(verts.FirstOrDefault(), Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public partial class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// Unity's Shader.Find gives null for a shader it does not know. This stub never gives
        /// null: it creates and caches a Shader for any new name, and returns that same object for
        /// later calls with the name.
        /// </summary>
        public static Shader Find(string name) { lock (found) return found.TryGetValue(name, out var s) ? s : found[name] = new Shader { name = name }; }
    }

    // Named properties: a property exists once it is set; ints are kept as floats, as in Unity.
    public partial class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; shader = source.shader; props = new Dictionary<string, object>(source.props); }
        public bool HasProperty(string name) => props.ContainsKey(name);
        public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetInt(string name, int value) => props[name] = (float)value;
    }

    public sealed partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
    }

    // Only the clock of a system is kept: time moves while playing (looping or stopping at duration),
    // Simulate moves it and leaves the system paused; with no particles kept, Clear has nothing to do.
    public partial class ParticleSystem : Component
    {
        float duration = 5;
        bool loop = true;
        [NonSerialized] bool paused;
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public MainModule main => new MainModule(this);

        public partial struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
        }

        IEnumerable<ParticleSystem> All(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in All(withChildren))
                if (!p.isPlaying) { if (!p.paused) p.time = 0; p.isPlaying = true; p.paused = false; }
        }

        public void Stop(bool withChildren = true) { foreach (var p in All(withChildren)) p.isPlaying = p.paused = false; }
        public void Clear(bool withChildren = true) { }

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var p in All(withChildren))
            {
                if (restart) p.time = 0;
                p.Advance(t);
                p.isPlaying = false;
                p.paused = true;
            }
        }

        void Advance(float dt)
        {
            time += dt;
            if (time < duration) return;
            if (loop && duration > 0) time %= duration;
            else { time = duration; isPlaying = false; }
        }

        /// <summary>
        /// In this stub a system's clock moves only in this engine frame hook, by Time.deltaTime,
        /// and only while isPlaying is true.
        /// </summary>
        internal override void EngineFrame() { if (isPlaying) Advance(Time.deltaTime); }
    }

    // Transform curves only: localPosition and localScale, on the target (""); a destroyed target throws, as in Unity.
    public partial class AnimationClip : Object
    {
        readonly List<KeyValuePair<string, KeyValuePair<string, AnimationCurve>>> curves = new List<KeyValuePair<string, KeyValuePair<string, AnimationCurve>>>();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.Key == relativePath && c.Value.Key == propertyName);
            if (curve != null) curves.Add(new KeyValuePair<string, KeyValuePair<string, AnimationCurve>>(relativePath, new KeyValuePair<string, AnimationCurve>(propertyName, curve)));
        }

        public void SampleAnimation(GameObject go, float time)
        {
            if (!go) throw new NullReferenceException("SampleAnimation on a destroyed GameObject");
            var t = go.transform;
            Vector3 p = t.localPosition, s = t.localScale;
            foreach (var c in curves.Where(c => c.Key == ""))
            {
                string prop = c.Value.Key.ToLowerInvariant();
                int dot = prop.LastIndexOf('.');
                float v = c.Value.Value.Evaluate(time);
                string what = prop.Substring(0, Math.Max(dot, 0));
                char axis = prop[dot + 1];
                if (what == "localposition") Put(ref p, axis, v);
                else if (what == "localscale") Put(ref s, axis, v);
            }
            t.localPosition = p;
            t.localScale = s;
        }

        static void Put(ref Vector3 v, char axis, float value)
        {
            if (axis == 'x') v.x = value; else if (axis == 'y') v.y = value; else if (axis == 'z') v.z = value;
        }
    }
}
