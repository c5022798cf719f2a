// Stand-in for U3D.Threading.Dispatcher (a Unity threading plug-in): actions queued from any thread run on the
// game thread in the Update of a GameObject's Dispatcher; a new one is made once the old is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace U3D.Threading
{
    public partial class Dispatcher : MonoBehaviour
    {
        public static Dispatcher instance;
        readonly List<Action> queue = new List<Action>();

        public static void Initialize()
        {
            if (instance != null) return;
            var go = new GameObject("[Dispatcher]");
            instance = go.AddComponent<Dispatcher>();
        }

        public void ToMainThread(Action action)
        {
            lock (queue) queue.Add(action);
        }

        void Update()
        {
            Action[] batch;
            lock (queue) { batch = queue.ToArray(); queue.Clear(); }
            foreach (var action in batch)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
