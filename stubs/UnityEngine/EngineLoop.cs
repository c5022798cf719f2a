// Stand-in for the Unity player loop (the host engine is not rebuilt; a hook for the example and tests):
// Step runs one frame - Start, Update, coroutines, Component.EngineFrame, deferred Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

        static bool Runs(Component c) => c && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        public static void Step(float dt = 1f / 30)
        {
            // Time advances by the dt passed in (a thirtieth of a second by default), not by
            // measured real time as in Unity.
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            var s = starts.ToArray();
            starts.Clear();
            foreach (var mb in s) mb.RunStart();
            foreach (var mb in live.OfType<MonoBehaviour>().ToArray()) if (mb.started && Runs(mb)) mb.Call("Update");
            // Coroutines of an inactive owner are skipped but kept, so they resume once it is
            // active again; Unity instead stops them when the GameObject is deactivated.
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.owner && c.owner.go.activeInHierarchy && c.Ready()) c.Step();
            coroutines.RemoveAll(c => c.done || !c.owner);
            foreach (var c in live.ToArray())
                if (Runs(c))
                    try { c.EngineFrame(); } catch (Exception e) { Debug.LogException(e); }
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToArray();
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) Object.DestroyImmediate(p.Key);
        }

        public static void RunFrames(int n, float dt = 1f / 30) { for (int i = 0; i < n; i++) Step(dt); }

        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float dt = 1f / 30, int sleepMs = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step(dt);
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
            return done();
        }

        // Destroys every object at once and starts the engine afresh (time 0, empty queues and caches).
        public static void Reset()
        {
            foreach (var g in GameObject.all.Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(g);
            GameObject.all.Clear();
            live.Clear();
            starts.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            PlayerPrefs.cache = null;
            Resources.registry.Clear();
        }
    }
}
