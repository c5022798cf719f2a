using UnityEngine;
using WELVOBEX;

namespace Utils
{
    /// <summary>
    /// Android side of the Q1 SDK: each call is forwarded to a static method of the SDK's Java class, and
    /// Init answers what the Java side answers.
    /// </summary>
    public class Q1SDK_Android : IQ1SDK
    {
        private readonly AndroidJavaClass j_Q1SDK = new AndroidJavaClass("com.q1.sdk.Q1SDK");

        public void SetDebug(bool debug)
        {
            j_Q1SDK.CallStatic("setDebug", debug);
        }

        public bool Init()
        {
            return j_Q1SDK.CallStatic<bool>("init");
        }

        public void InitThinkingDate(string appId, string url)
        {
            j_Q1SDK.CallStatic("initThinkingData", appId, url);
        }

        public string GetRadid()
        {
            return j_Q1SDK.CallStatic<string>("getRadid");
        }

        public string GetRsid()
        {
            return j_Q1SDK.CallStatic<string>("getRsid");
        }

        public void UserSetOnce(string json)
        {
            j_Q1SDK.CallStatic("userSetOnce", json);
        }

        public void SetSuperProperties(string json)
        {
            j_Q1SDK.CallStatic("setSuperProperties", json);
        }

        public void StartEvent(string action, string msg)
        {
            j_Q1SDK.CallStatic("startEvent", action, msg);
        }

        public void TrackEvent(string eventName, string json)
        {
            j_Q1SDK.CallStatic("trackEvent", eventName, json);
        }
    }
}
