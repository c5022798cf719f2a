// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass (the Android device and its Java side are not
// here): each call is logged as "[Android] <class>.<method>(<args>)" and recorded in AndroidJavaObject.calls;
// answers are plain (default, "" for a string), except "init" on a com.q1.sdk class, which answers true.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AndroidJavaObject : IDisposable
    {
        public static List<string> calls = new List<string>();
        readonly string className;

        protected AndroidJavaObject(string className) { this.className = className; }

        public void Call(string methodName, params object[] args) { Log(methodName, args); }

        public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Answer<T>(methodName); }

        public T GetStatic<T>(string fieldName)
        {
            Log("GetStatic", fieldName);
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + fieldName);
            return Answer<T>(fieldName);
        }

        public void Dispose() { }

        T Answer<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(bool) && name == "init" && className.StartsWith("com.q1.sdk.")) return (T)(object)true;
            return default(T);
        }

        void Log(string name, params object[] args)
        {
            string text = "[Android] " + className + "." + name + "(" + string.Join(", ",
                (args ?? new object[0]).Select(a => a == null ? "null" : a is bool b ? (b ? "true" : "false") : a.ToString())) + ")";
            lock (calls) calls.Add(text);
            Debug.Log(text);
        }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
