// Stand-in for Unity's UnityEngine.Object and ScriptableObject (the host engine is not rebuilt): identity
// where a destroyed object equals null, deferred and immediate Destroy, Instantiate as a hierarchy copy
// with references inside the copy remapped, and FindObjectOfType over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public partial class Object
    {
        static int lastId;
        [NonSerialized] readonly int id = Interlocked.Increment(ref lastId);
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objName = value; }
        }

        public override int GetHashCode() => id;
        public override bool Equals(object o) => (o == null || o is Object) && this == (Object)o;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0) { if (obj) EngineLoop.pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g) g.Kill(g.activeInHierarchy, true);
            else if (obj is Component c && !(c is Transform)) c.Kill(c.go.activeInHierarchy, true);
        }

        // Nothing is unloaded here; a missing target is refused.
        public static void DontDestroyOnLoad(Object target) { if (!target) throw new ArgumentNullException(nameof(target)); }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>
        /// Only objects in EngineLoop.live are searched, and each one is read through its go field,
        /// so GameObjects and ScriptableObjects never come back here, unlike Unity, which finds any
        /// loaded object of the type.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.live.Where(c => c && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled)).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        // Parented copies keep the original's local values (Unity's instantiateInWorldSpace false).
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject can be copied: passing a component or a ScriptableObject throws
            // InvalidCastException here, unlike Unity, which clones a component's whole GameObject
            // and returns the matching component, and which copies ScriptableObjects too.
            var srcGo = (GameObject)(Object)original;
            var map = new Dictionary<object, object>(RefEq.Instance);
            var copy = Shell(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray()) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy) copy.Propagate(true);
            return (T)(Object)copy;
        }

        // New GameObjects (inactive until the fields are in) with components of the same types, no magic yet.
        static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { activeSelfRaw = false, layer = src.layer };
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.comps) if (!(c is Transform) && c) map[c] = g.AddRaw(c.GetType());
            foreach (Transform child in src.transform) Shell(child.go, map).transform.SetParent(g.transform, false);
            g.activeSelfRaw = src.activeSelfRaw;
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        // Objects of the copied hierarchy map to their copies; lists, arrays, dictionaries and [Serializable]
        // classes/structs are copied deeply; anything else is shared.
        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Object && !map.ContainsKey(v)) return v;
            if (map.TryGetValue(v, out var done)) return done;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = r;
                for (int i = 0; i < a.Length; i++) r.SetValue(Remap(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && t.IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(t);
                map[v] = r;
                foreach (var x in l) r.Add(Remap(x, map));
                return r;
            }
            if (v is IDictionary d && t.IsGenericType)
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                map[v] = r;
                foreach (DictionaryEntry e in d) r[Remap(e.Key, map)] = Remap(e.Value, map);
                return r;
            }
            if (!t.IsValueType && !t.IsSerializable || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            var o = t.IsValueType ? v : FormatterServices(t);
            if (!t.IsValueType) map[v] = o;
            CopyFields(v, o, map);
            return o;
        }

        static object FormatterServices(Type t) => System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);

        sealed class RefEq : IEqualityComparer<object>
        {
            internal static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
    }
}
