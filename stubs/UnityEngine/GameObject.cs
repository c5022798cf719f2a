// Stand-in for Unity's GameObject (the host engine is not rebuilt): a registry of live objects, components
// found by assignability, activation that drives Awake/OnEnable/OnDisable, and Find by hierarchy path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        internal bool activeSelfRaw = true;
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddRaw(typeof(Transform));
            all.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool activeSelf => activeSelfRaw;
        public bool activeInHierarchy => !destroyed && activeSelfRaw && (transform.parent == null || transform.parent.go.activeInHierarchy);

        internal Component AddRaw(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            comps.Add(c);
            EngineLoop.live.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type t)
        {
            var c = AddRaw(t);
            if (activeInHierarchy) c.Activate(true);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(r, includeInactive);
            return r.ToArray();
        }

        void Collect<T>(List<T> r, bool inactive)
        {
            r.AddRange(comps.OfType<T>());
            foreach (Transform c in transform) if (inactive || c.go.activeSelfRaw) c.go.Collect(r, inactive);
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfRaw) return;
            bool was = activeInHierarchy;
            activeSelfRaw = value;
            if (was != activeInHierarchy) Propagate(value);
        }

        // Runs the magic of this object and its active descendants as they enter or leave the active tree.
        internal void Propagate(bool on)
        {
            foreach (var c in comps.ToArray()) if (c) c.Activate(on);
            foreach (Transform t in transform) if (t.go.activeSelfRaw) t.go.Propagate(on);
        }

        // Destroys this object's components (OnDisable if it was active, OnDestroy) and its children.
        internal void Kill(bool wasActive, bool top)
        {
            if (destroyed) return;
            if (top) transform.SetParent(null, false);
            foreach (var c in comps.ToArray()) if (!(c is Transform)) c.Kill(wasActive, false);
            foreach (Transform t in transform) t.go.Kill(wasActive && t.go.activeSelfRaw, false);
            destroyed = transform.destroyed = true;
            EngineLoop.live.Remove(transform);
            all.Remove(this);
        }

        // A path with '/' is followed from a root (a leading '/' allowed); a bare name matches any active object.
        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') < 0) return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in all.Where(g => g.transform.parent == null && g.name == parts[0]).ToArray())
            {
                var t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
    }
}
