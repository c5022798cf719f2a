// Stand-in for Unity's Component, Behaviour and MonoBehaviour with coroutines and yield instructions
// (the host engine is not rebuilt): magic methods found by reflection, coroutines stepped once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        // Called once per frame (after coroutines) while the object is active and, for a Behaviour, enabled.
        internal virtual void EngineFrame() { }
        internal virtual void Activate(bool on) { }

        internal virtual void Kill(bool wasActive, bool top)
        {
            destroyed = true;
            go.comps.Remove(this);
            EngineLoop.live.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (go.activeInHierarchy) Toggle(value); }
        }
        internal virtual void Toggle(bool on) { }
    }

    public partial class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<string, MethodInfo> magic = new Dictionary<string, MethodInfo>();
        [NonSerialized] internal bool awoken, started, startQueued;

        internal object Call(string method)
        {
            var key = GetType().AssemblyQualifiedName + ":" + method;
            MethodInfo m;
            lock (magic)
                if (!magic.TryGetValue(key, out m))
                {
                    for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    magic[key] = m;
                }
            if (m == null) return null;
            try { return m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal override void Activate(bool on)
        {
            if (on && !awoken) { awoken = true; Call("Awake"); }
            if (!on) StopAllCoroutines();
            if (this && enabled) Toggle(on);
        }

        internal override void Toggle(bool on)
        {
            if (!awoken) return;
            if (on)
            {
                Call("OnEnable");
                if (!started && !startQueued) { startQueued = true; EngineLoop.starts.Add(this); }
            }
            else Call("OnDisable");
        }

        internal override void Kill(bool wasActive, bool top)
        {
            if (destroyed) return;
            if (wasActive && enabled && awoken) Call("OnDisable");
            StopAllCoroutines();
            if (awoken) Call("OnDestroy");
            base.Kill(wasActive, top);
        }

        internal void RunStart()
        {
            startQueued = false;
            if (started || !this || !isActiveAndEnabled) return;
            started = true;
            if (Call("Start") is IEnumerator e) StartCoroutine(e);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in EngineLoop.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true; }
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal bool Ready()
        {
            if (frame >= Time.frameCount) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        // Runs the innermost routine until it yields something to wait on; a nested IEnumerator runs as a child.
        internal void Step()
        {
            frame = Time.frameCount;
            while (!done)
            {
                bool moved;
                try { moved = stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!moved) { stack.Pop(); done = stack.Count == 0; continue; }
                wait = stack.Peek().Current;
                if (wait is IEnumerator child) { stack.Push(child); continue; }
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract partial class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public partial class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// A plain AsyncOperation in this stub reports isDone as true from the start; in Unity it
        /// stays false until the operation it tracks has finished.
        /// </summary>
        public virtual bool isDone => true;
    }
}
