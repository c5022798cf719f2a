using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace War.Base
{
    // All: the event's own properties plus the ones every event carries; Only: the event's own properties.
    public enum JsonModule
    {
        All,
        Only,
    }

    public static class AssetLoader
    {
        public static Action<string, string> trackEvent;
    }

    public static class AssetBundleManager
    {
        public const string UPDATE_CONFIG = "update.json";
        public static bool s_IsEnableHttpsocket2Rewww;
        public static bool s_IsReviewing;
        // Index of the host in use among URL_LENGTH hosts (0 for players in China, 1 elsewhere).
        public static int DNS_IND;
        public static int URL_LENGTH = 2;
        public static string serverUpdateJson;
        public static hashCheck hashRemote;
        public static hashCheck hashStreamingAssets;
        public static hashCheck hashPersistent;
        // Results of InitHashCachingCheck: file names by where the current copy is.
        public static HashSet<string> persistentFiles = new HashSet<string>();
        public static HashSet<string> streamingFiles = new HashSet<string>();
        public static HashSet<string> downloadFiles = new HashSet<string>();

        public static Action<string, string> trackEvent;

        public static void NEXT_DNS()
        {
            DNS_IND = (DNS_IND + 1) % Math.Max(1, URL_LENGTH);
        }

        // Seconds a request may take on try i (from 0): 5, 7, 9, ...
        public static int GetTimeout(int i)
        {
            return 5 + 2 * i;
        }

        public static void TrackEvent(string ev, Dictionary<string, object> dic, JsonModule jsonModule)
        {
            var properties = dic != null ? new Dictionary<string, object>(dic) : new Dictionary<string, object>();
            if (jsonModule == JsonModule.All)
            {
                properties["app_version"] = Application.version;
                properties["platform"] = Application.platform.ToString();
                properties["reviewing"] = s_IsReviewing;
            }
            trackEvent?.Invoke(ev, Json.Serialize(properties));
        }

        // A file is current in persistent storage when its hash there matches the remote one, else in
        // streaming assets when that hash matches, else it is still to be downloaded.
        public static void InitHashCachingCheck()
        {
            persistentFiles.Clear();
            streamingFiles.Clear();
            downloadFiles.Clear();
            hashCheck wanted = hashRemote ?? hashStreamingAssets;
            if (wanted == null)
                return;
            foreach (var kv in wanted.list)
            {
                if (hashPersistent != null && hashPersistent.CheckSame(kv.Key, kv.Value))
                    persistentFiles.Add(kv.Key);
                else if (hashStreamingAssets != null && hashStreamingAssets.CheckSame(kv.Key, kv.Value))
                    streamingFiles.Add(kv.Key);
                else
                    downloadFiles.Add(kv.Key);
            }
        }
    }
}
