/*
 * Drives the start-up update of the app. It reads the bundled update config from StreamingAssets
 * and fetches the server update.json from several mirror URLs. It then either enters review mode
 * or builds the remote, bundled and persistent file-hash tables and hands them to
 * AssetBundleManager. When the server names a newer APK it downloads one, either whole or as 6 MB
 * MD5-checked parts; otherwise it downloads versioned patch zips, which a background thread
 * unpacks into the persistent folder before the Android activity is asked to reboot. Start runs
 * Load until UpdateConfig is set and then UpdateRes, reporting progress, status, errors and
 * completion through static delegates, and ms_IsReady, set at completion, also ends the unpack
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using MiniJSON;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;
using War.Base;
using System.Net;
using U3D.Threading;
using System.Text.RegularExpressions;
using War.Common;
using War.Script;

namespace War
{
    /// <summary>
    /// Most state is static so other code can subscribe to the callbacks and read the flags without
    /// a reference to the component; instance fields hold the progress of the current run.
    /// </summary>
    [XLua.ReflectionUse]
    public class AssetsUpdator : MonoBehaviour
    {
        /// <summary>
        /// Codes passed to OnError through RaiseError; in this class only ELoadStreamAssetsVersion,
        /// EUpdateServerInfo, ERequestPatchList and EDownloadPatch are raised.
        /// </summary>
        public enum ErrCode
        {
            ELoadStreamAssetsVersion = 0,
            ERequestRemoteAssetVersion,
            ERequestPatchList,
            EDownloadPatch,
            EReinstall,
            EUpdateServerInfo,
            EShowAppStoreUI,
        }

        /// <summary>
        /// Phase published through CurrStatus; Load sets LoadingLocalVersionInfo,
        /// HandlePatchsFromServer sets RequestingPatchInfo, DownloadingPatch and
        /// WaitingForExtraction, and UpdateServerInfo sets UpdateServerInfo.
        /// </summary>
        public enum Status
        {
            None = 0,
            LoadingLocalVersionInfo,
            RequestingRemoteVersionInfo,
            RequestingPatchInfo,
            DownloadingPatch,
            WaitingForExtraction,
            UpdateServerInfo,
        }

        /// <summary>
        /// Callers pass either a byte count against the patch total_size, or a percentage with
        /// total fixed at 100.
        /// </summary>
        public delegate void UpdateProgress(int current, int total);

        public delegate void ErrorCallback(ErrCode code, string message = null);

        public delegate void UpdateCompleteCallback();

        public delegate void StatusChangedCallback(Status curr);

        /// <summary>
        /// The setter fires OnStatusChanged on every assignment, even when the value is unchanged,
        /// so listeners can see the same status repeatedly, for example once per server-info retry.
        /// </summary>
        public static Status CurrStatus
        {
            get
            {
                return currStatus;
            }
            private set
            {
                currStatus = value;
                if (OnStatusChanged != null) OnStatusChanged(value);
            }
        }
        /// <summary>
        /// Size of the buffer used to copy each zip entry to disk, 2048 bytes.
        /// </summary>
        protected const int TRUNK_SIZE = 1024 * 2;
        /// <summary>
        /// With the do-while in HandlePatchsFromServer, a patch zip gets one first attempt plus
        /// three retries; the error is raised when retryTimes drops from 0 to -1 on the fourth
        /// failure.
        /// </summary>
        protected const int DOWNLOAD_RETRY_TIMES = 3;
        /// <summary>
        /// Pause between patch retries and between retries of the instance DownloadApk.
        /// </summary>
        protected const float DOWNLOAD_RETRY_INTERVAL = 3f;//seconds
        /// <summary>
        /// Runs StartUnpackToPersistent; it is created in UpdateRes only when a patch is needed and
        /// aborted in OnDestroy.
        /// </summary>
        protected Thread m_ThreadUnpack;

        private static Status currStatus;
        /// <summary>
        /// Patch download progress, reset to 0 before each attempt and set to full once all
        /// versions are done.
        /// </summary>
        public static UpdateProgress OnProgress;
        /// <summary>
        /// Receives the version string parsed from the APK file name before an APK download, and
        /// also "version/name" from each patch zip URL before that zip is fetched.
        /// </summary>
        public static System.Action<string> StartDownloadApk;
        /// <summary>
        /// APK download progress; in the split download it is the overall percentage across all
        /// parts.
        /// </summary>
        public static UpdateProgress OnDownload;
        /// <summary>
        /// Invoked with true when patch handling starts.
        /// </summary>
        public static System.Action<bool> IsUpdateDll;
        public static ErrorCallback OnError;
        public static UpdateCompleteCallback OnCompleted;

        public static StatusChangedCallback OnStatusChanged;
        /// <summary>
        /// Parsed server update.json, written from the RockHttp callback in Load; Start keeps
        /// calling Load until it is non-null, and PrepareHashCheck reads its mirror and files URLs.
        /// </summary>
        public static Dictionary<string, object> UpdateConfig;

        #region 资源下载
        /// <summary>
        /// Non-generic queue of ZipData shared between the main thread, which enqueues, and the
        /// unpack thread, which dequeues; every access holds SyncRoot, and Monitor.Pulse/Wait
        /// signal new items.
        /// </summary>
        protected Queue m_QueueToUnpack = new Queue();

        /// <summary>
        /// One downloaded zip held in memory, plus a callback that the unpack thread runs after
        /// writing all its entries.
        /// </summary>
        class ZipData
        {
            public byte[] Data;
            public System.Action callBack;
        }
        #endregion


        /// <summary>
        /// True only after OnUpdateCompleted; Awake and OnDestroy set it back to false.
        /// </summary>
        public static bool IsReady
        {
            get
            {
                return ms_IsReady;
            }
        }
        /// <summary>
        /// Set by UpdateApk once an APK download path has finished; when true UpdateRes stops
        /// before patches and never calls OnUpdateCompleted.
        /// </summary>
        [HideInInspector]
        public bool shouldInstallApk;
        /// <summary>
        /// Besides IsReady, this is the loop condition of the unpack thread, which stops taking new
        /// zips once it is true.
        /// </summary>
        private static bool ms_IsReady = false;
        /// <summary>
        /// Filled by Load with the bundled and remote files.txt version numbers and the
        /// wholepackage and use_inner_files flags; PrepareHashCheck compares these values by their
        /// ToString text, against "true" or against each other.
        /// </summary>
        public static Dictionary<string, object> local_config = new Dictionary<string, object>();
        public static bool s_IsReviewing = false;
        /// <summary>
        /// Static, so the profiler hooks in Awake are attached once per process even if the
        /// component is created again.
        /// </summary>
        static bool first = true;
        /// <summary>
        /// When true, a newer APK is detected but not downloaded, shouldInstallApk stays false and
        /// the update goes on to patches.
        /// </summary>
        public static bool enableLuaApk = false;
        /// <summary>
        /// Replaces $CHANNEL_ID in the APK download URL; read from game_config in Awake.
        /// </summary>
        private string ChannelStr = "0";
        /// <summary>
        /// Start time of the run; the asset_updator_end event reports the seconds elapsed since it.
        /// </summary>
        float startTime;
        /// <summary>
        /// Counts Load passes in Start; it is reported at completion and added as 1000 times its
        /// value to the server-info attempt number.
        /// </summary>
        float loopTimes;
        /// <summary>
        /// Bundled update config read from StreamingAssets; UpdateRes later compares its
        /// reviewing_version with the server's.
        /// </summary>
        Dictionary<string, object> assetsUpdateInfo;
        /// <summary>
        /// Highest version of the bundled and persistent configs; patches are fetched for every
        /// version above it up to the server version.
        /// </summary>
        long assetsVersion;
        /// <summary>
        /// Incremented on the main thread as each patch zip is queued, while unpackedZip is
        /// incremented in the unpack callback on the worker thread; WaitUntil compares the two.
        /// </summary>
        int totalZip;
        int unpackedZip;
        /// <summary>
        /// Counts failed whole-APK downloads across recursive calls of the instance DownloadApk and
        /// is never reset here, so all retries together are capped by MaxTry.
        /// </summary>
        int downloadTryTimes;

        static SystemLanguage[] CN_LANGS = new SystemLanguage[] { SystemLanguage.Chinese, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional };
        /// <summary>
        /// Starts the splash image load, then reads Resources/game_config. game_config must exist
        /// and hold CHANNEL_ID, or the cast or indexer throws. The optional flags keep their
        /// previous static values when absent. Awake also sets up logging and frame rate, and picks
        /// DNS index 0 for Chinese system languages and 1 otherwise; Start moves to the next index
        /// after each failed Load.
        /// </summary>
        void Awake()
        {
            //加载闪屏
            StartCoroutine(loadStreamingAssetsBg());
            //获取渠道
            TextAsset txtAsset = Resources.Load<TextAsset>("game_config");
            Dictionary<string, object> game_cfg = (Dictionary<string, object>)Json.Deserialize(txtAsset.text);

            ChannelStr = System.Convert.ToString(game_cfg["CHANNEL_ID"]);
            // ENABLE_LUA_APK may be any value Convert.ToBoolean accepts, such as a JSON bool or
            // the text "true".
            if (game_cfg.TryGetValue("ENABLE_LUA_APK", out object enableYes))
                enableLuaApk = System.Convert.ToBoolean(enableYes);

            Log("enbale lua apk:" + enableLuaApk);

            if (game_cfg.TryGetValue("ENABLE_HTTPSOCKET_2_REWWW", out object enable2ReWWW))
                AssetBundleManager.s_IsEnableHttpsocket2Rewww = System.Convert.ToBoolean(enable2ReWWW);
            Log("enbale httpsocket2ReWWW:" + AssetBundleManager.s_IsEnableHttpsocket2Rewww);


            // Cleared here so IsReady stays false while a new update run is in progress.
            ms_IsReady = false;
            // Seeds Unity's random generator with the current millisecond, a value from 0 to 999.
            UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
            // Removing before adding keeps exactly one subscription of the log handler when Awake
            // runs more than once.
            Application.logMessageReceivedThreaded -= LogDebug.Instance.HandleLog;
            Application.logMessageReceivedThreaded += LogDebug.Instance.HandleLog;
            LogDebug.Instance.EnableLogFile = true;

            LogDebug.Instance.MAX_CACHED_COUNT = 3000;
            // vSync is turned off so that the frame-rate target below takes effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 300;

            //update dns
            AssetBundleManager.DNS_IND = isCn() ? 0 : 1;

            Log(txtAsset.text);
            Log(Application.version);

            //profiler attach
            if (!first) return;
            // Reached only on the first Awake of the process; later instances return before this
            // point and keep the hooks already attached.
            Log("Unity Profiler Attach Begin");
            first = false;
            // Forwards the script layer's sample markers to the Unity Profiler, so each
            // OnBeginSample must be paired with an OnEndSample.
            Script.Utility.OnBeginSample += (str) =>
            {
                Profiler.BeginSample(str); 
            };
            Script.Utility.OnEndSample += () =>
            {
                Profiler.EndSample();
            };
            Log("Unity Profiler Attach End");
        }

        /// <summary>
        /// Each frame passes the current persistent hash table to AssetsSync.UpdateFileTxt;
        /// hashPersistent stays null until PrepareHashCheck runs, and the loop ends through
        /// StopAllCoroutines at the end of Start.
        /// </summary>
        IEnumerator CheckUpdateFileTxt()
        {
            while (true)
            {
                AssetsSync.Instance.UpdateFileTxt(hashPersistent);
                yield return null;
            }
        }
        /// <summary>
        /// Drives the whole run: reports start events when the SDK singleton exists, repeats Load
        /// with a 2-second pause and a DNS switch until UpdateConfig is set, then runs UpdateRes.
        /// There is no cap on Load passes.
        /// </summary>
        IEnumerator Start()
        {
            Debug.Log("AssetsUpdator Start");
            AssetBundleManager.trackEvent += TrackEventHandler;
            AssetLoader.trackEvent += TrackEventHandler;

            startTime = Time.realtimeSinceStartup;
            loopTimes = 0;
            if (WELVOBEX.Q1SDK.Instance != null)
            {
                StringBuilder str = new StringBuilder();

                // The stored role id is a float defaulting to -1 and is sent as a double in the
                // event payload.
                float role_id = PlayerPrefs.GetFloat("last_role_id", -1);
                TrackEvent("asset_updator_start", new Dictionary<string, object> { { "system_memory_size", SystemInfo.systemMemorySize }, { "last_role_id", (double)role_id } }, JsonModule.All);

                StartEvent("updateBegin", "ver=" + System.DateTime.Now);
                str.Remove(0, str.Length);
                // Builds a one-field JSON object by hand; with 4096 MB of memory the text is
                // {"system_memory_size":4096}.
                str.Append("{\"system_memory_size\":");
                str.Append(SystemInfo.systemMemorySize);
                str.Append("}");
                WELVOBEX.Q1SDK.Instance.SetSuperProperties(str.ToString());
            }

            StartCoroutine(CheckUpdateFileTxt());

            // UpdateConfig is static, so a value left from an earlier run skips Load entirely.
            while (UpdateConfig == null)
            {
                yield return Load();
                ++loopTimes;
                if (UpdateConfig == null)
                {
                    yield return new UnityEngine.WaitForSeconds(2f);
                    AssetBundleManager.NEXT_DNS();
                }
            }

            // UpdateRes may end early on an error or an APK download; either way the coroutines
            // are then stopped.
            yield return UpdateRes();
            Log("Starting update");
            // Stops CheckUpdateFileTxt, the splash loader and any other coroutine on this
            // component; the unpack thread is not affected.
            StopAllCoroutines();
        }

        /// <summary>
        /// Does nothing when the SDK singleton is absent.
        /// </summary>
        public static void StartEvent(string action, string msg)
        {
            if (WELVOBEX.Q1SDK.Instance != null)
                WELVOBEX.Q1SDK.Instance.StartEvent(action, msg);
        }

        /// <summary>
        /// Goes through AssetBundleManager, whose trackEvent Start routes to TrackEventHandler and
        /// so to the SDK.
        /// </summary>
        public static void TrackEvent(string ev, Dictionary<string, object> dic = null, JsonModule jsonModule = JsonModule.Only)
        {
            AssetBundleManager.TrackEvent(ev, dic, jsonModule);
        }

        /// <summary>
        /// True when the system language is Chinese, Simplified Chinese or Traditional Chinese.
        /// </summary>
        bool isCn()
        {
            SystemLanguage sl = Application.systemLanguage;
            foreach (var lang in CN_LANGS)
            {
                if (sl == lang) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the bundled update config, then prefers a persistent copy with a higher version,
        /// then requests update.json from every mirror through RockHttp. Success is signalled only
        /// by UpdateConfig becoming non-null; an error in the bundled read leaves it null so Start
        /// retries.
        /// </summary>
        IEnumerator Load()
        {
            string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
            string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);
            Log("Updator:StartCheckLoad");
            string urlTest = BaseLoader.GetStreamingAssetsPath() + AssetBundleManager.UPDATE_CONFIG;
            using (UnityEngine.WWW assetsUpdateWWW = new UnityEngine.WWW(urlTest))
            {
                CurrStatus = Status.LoadingLocalVersionInfo;
                yield return assetsUpdateWWW;
                // A failed bundled read reports ELoadStreamAssetsVersion and ends this pass with
                // UpdateConfig still null.
                if (assetsUpdateWWW.error != null)
                {
                    LogError("Load:" + assetsUpdateWWW.url + ",error:" + assetsUpdateWWW.error);
                    RaiseError(ErrCode.ELoadStreamAssetsVersion, assetsUpdateWWW.error);
                    yield break;
                }

                // The bundled config is decoded as ASCII, so any non-ASCII byte becomes '?'.
                assetsUpdateInfo = (Dictionary<string, object>)Json.Deserialize(System.Text.Encoding.ASCII.GetString(assetsUpdateWWW.bytes));
                local_config["GetStreamingAssetsPath_filesVer"] = GetFileVer(assetsUpdateInfo["files_url"].ToString());

                // wholepackage defaults to the text "false" when the key is missing.
                object bWholePackage = null;
                assetsUpdateInfo.TryGetValue("wholepackage", out bWholePackage);
                local_config["wholepackage"] = bWholePackage ?? "false";
            }
            Log("Updator:streaming_update_json");

            // Called without a version, so a $version placeholder here becomes "0".
            string serverConfigUrl = GetUrlByPlatform((string)assetsUpdateInfo["update_url"]);
            object tmp = null;
            List<object> serverConfigUrls = null;
            if (assetsUpdateInfo.TryGetValue("update_urls", out tmp))
                serverConfigUrls = (List<object>)tmp;
            // version must be a JSON integer, which MiniJSON returns as a long; a fractional value
            // would fail the cast.
            assetsVersion = (long)assetsUpdateInfo["version"];

            // A persistent update config written by an earlier update wins only when its version
            // is strictly higher. Its URLs then replace the bundled ones; if it has no
            // update_urls, the list becomes null and the single update_url is used.
            Dictionary<string, object> localUpdateInfo = ReadLocalUpdateInfo(basePersistentPath);
            if (localUpdateInfo != null)
            {
                long localVersion = (long)localUpdateInfo["version"];
                if (localVersion > assetsVersion)
                {
                    serverConfigUrl = GetUrlByPlatform((string)localUpdateInfo["update_url"]);
                    localUpdateInfo.TryGetValue("update_urls", out tmp);
                    serverConfigUrls = (List<object>)tmp;

                    assetsVersion = localVersion;
                }
            }

            Log("local update.json:" + Json.Serialize(localUpdateInfo ?? assetsUpdateInfo));
            Log("Updator:basePersistentPath_update_json");

            // Failing to create the persistent folder is only logged; later writes into it would
            // then fail.
            try
            {
                if (!Directory.Exists(basePersistentPath))
                    Directory.CreateDirectory(basePersistentPath);
            }
            catch (Exception exc)
            {
                LogHelpBase.LogError("" + exc);
            }



            Dictionary<string, object> serverUpdateInfo = null;

            // When update_urls exists, its entries are used as written and the single update_url
            // is ignored; otherwise the one platform-resolved URL is the only mirror.
            List<string> listUpdateJsonUrl = new List<string>();
            if (serverConfigUrls != null)
            {
                foreach (var eachUrl in serverConfigUrls)
                    listUpdateJsonUrl.Add(eachUrl.ToString());
            }
            else
            {
                listUpdateJsonUrl.Add(serverConfigUrl);
            }

            var urls = listUpdateJsonUrl.ToArray();

            // Runs when RockHttp has responses. It takes the first cached response that parses
            // into a dictionary, publishes it as UpdateConfig and records the remote files version
            // and use_inner_files, then sets rh.finish. Text that is not a JSON object either
            // parses to null or throws on the cast, and both cases move on to the next response.
            Action<object> cb = (object o) =>
            {
                RockHttp rh = o as RockHttp;
                Dictionary<string, CCallbackResponse> cache = rh.Cache;
                bool finish = false;

                foreach (string k in cache.Keys)
                {
                    CCallbackResponse res = cache[k];

                    string text = res.text;
                    StringEx.print(string.Empty, "json", text);
                    try
                    {
                        serverUpdateInfo = (Dictionary<string, object>)Json.Deserialize(text);
                    }
                    catch (Exception exc)
                    {
                        LogErrorFormat("update.json Read failed! error: [{0}]", exc.Message);
                        continue;
                    }

                    if (serverUpdateInfo == null)
                        continue;
                    UpdateConfig = serverUpdateInfo;


                    AssetBundleManager.serverUpdateJson = text;
                    // The tracking event is posted to the main thread through the Dispatcher.
                    Dispatcher.instance.ToMainThread(() =>
                    {
                        TrackEvent("update_config_finish", new Dictionary<string, object> { { "url", res.url } }, JsonModule.Only);
                    });

                    String files_url = serverUpdateInfo["files_url"].ToString();
                    local_config["remote_filesVer"] = GetFileVer(files_url);

                    // use_inner_files defaults to the text "false" when the server omits it.
                    object innerFiles = null;
                    serverUpdateInfo.TryGetValue("use_inner_files", out innerFiles);
                    local_config["use_inner_files"] = innerFiles ?? "false";

                    ObjEx.Print("", "files_ver", files_url);
                    finish = true;
                    break;
                }
                rh.finish = finish;
            };
            // MaxTry, 20, is passed as the RockHttp timeout.
            RockHttp http = new RockHttp() { timeout = MaxTry, callback = cb };
            http.SetUrls("update.json", urls);
            http.Start();

            // After this the coroutine yields each frame until UpdateConfig is set or http.finish
            // is true; Start then decides on a retry by checking UpdateConfig.
            TrackEvent("update_config_start", new Dictionary<string, object>(), JsonModule.Only);

            while (UpdateConfig == null && !http.finish) yield return null;
        }

        /// <summary>
        /// Takes the text between "/resource/" and the trailing "/files.txt" as the version:
        /// ".../resource/123/files.txt" gives 123. int.TryParse writes 0 to r when the text is not
        /// a number, so the -1 start value is not what a parse failure returns.
        /// </summary>
        public static int GetFileVer(string files_url)
        {
            string match = "/resource/";
            int idx_begin = files_url.IndexOf(match) + match.Length;
            int idx_end = files_url.Length - "/files.txt".Length;
            string sub = files_url.Substring(idx_begin, idx_end - idx_begin);
            int r = -1;

            int.TryParse(sub, out r);

            ObjEx.Print(string.Empty, "GetFileVer", files_url, r);

            return r;
        }

        /// <summary>
        /// Shares the mirror count with AssetBundleManager; UpdateServerInfo makes six times this
        /// many attempts.
        /// </summary>
        public static int URL_LENGTH
        {
            get { return AssetBundleManager.URL_LENGTH; }
            set { AssetBundleManager.URL_LENGTH = value; }
        }

        static int GetTimeout(int i)
        {
            return AssetBundleManager.GetTimeout(i);
        }
        /// <summary>
        /// Used as the RockHttp timeout and as the cap on whole-APK download retries.
        /// </summary>
        const int MaxTry = 20;
        /// <summary>
        /// Decides the path of the run. Review mode goes straight to server info and completion.
        /// Otherwise it builds the hash tables and checks for a newer APK. Patches are fetched only
        /// when the server version is above assetsVersion; else the update completes at once.
        /// </summary>
        IEnumerator UpdateRes()
        {
            Log("UpdateRes");

            string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
            string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);

            Dictionary<string, object> serverUpdateInfo = UpdateConfig;

            // A missing reviewing_version counts as -1. Review mode needs both sides equal and not
            // -1: remote 5 with bundled 5 enters it, while remote 5 with bundled missing (-1) does
            // not.
            long remoteReviewingVersion = -1;
            if (serverUpdateInfo.ContainsKey("reviewing_version"))
            {
                remoteReviewingVersion = (long)serverUpdateInfo["reviewing_version"];
            }

            long localReviewingVersion = -1;
            if (assetsUpdateInfo.ContainsKey("reviewing_version"))
            {
                localReviewingVersion = (long)assetsUpdateInfo["reviewing_version"];
            }

            if (localReviewingVersion == remoteReviewingVersion && remoteReviewingVersion != -1)
            {
                Log("***REVIEWING APP***");
                AssetsUpdator.s_IsReviewing = true;
                AssetBundleManager.s_IsReviewing = true;
                // Success requires the reviewing_server_info_url key and a valid ServerInfo after
                // loading it; otherwise EUpdateServerInfo is raised and the run stops without
                // completing.
                bool success = false;
                if (serverUpdateInfo.ContainsKey("reviewing_server_info_url"))
                {
                    string serverInfoUrl = (string)serverUpdateInfo["reviewing_server_info_url"];
                    yield return UpdateServerInfo(serverInfoUrl);
                    success = ServerInfo.Instance.IsValid();
                }

                if (!success)
                {
                    RaiseError(ErrCode.EUpdateServerInfo, "Failed to update server info");
                    yield break;
                }

                Log("update remote version res complete");
                yield return OnUpdateCompleted();
                yield break;
            }

            AssetsUpdator.s_IsReviewing = false;
            AssetBundleManager.s_IsReviewing = false;

            // files_url must be present in the server config; it is cast straight to string.
            yield return PrepareHashCheck((string)serverUpdateInfo["files_url"]);

            Log("Updator:PrepareHashCheck");

            yield return  UpdateApk(serverUpdateInfo, basePersistentPath);

            // After an APK download the run stops here, so OnUpdateCompleted is not called and
            // IsReady stays false while the user installs.
            if(shouldInstallApk) yield break;

            // The unpack thread starts with the persistent path before any download, so zips can
            // be queued as soon as they arrive; as a background thread it does not keep the
            // process alive. The version range passed to HandlePatchsFromServer excludes
            // assetsVersion and includes the server version.
            if ((long)serverUpdateInfo["version"] > assetsVersion)
            {
                (m_ThreadUnpack = new Thread(StartUnpackToPersistent) { IsBackground = true }).Start(basePersistentPath);
                yield return HandlePatchsFromServer((string)serverUpdateInfo["patch_url"], assetsVersion, (long)serverUpdateInfo["version"]);
                yield break;
            }
            yield return OnUpdateCompleted();
        }


        /// <summary>
        /// Checks the server's APK URL, under the key spelled downdload_url, against the app
        /// version. If it is newer and Lua APK handling is off, it downloads the APK either as
        /// MD5-checked 6 MB parts, when an md5 map is given, or in one piece. It then sets
        /// shouldInstallApk.
        /// </summary>
        IEnumerator UpdateApk(Dictionary<string, object> serverUpdateInfo, string basePersistentPath)
        {
            shouldInstallApk = false;

            if (serverUpdateInfo.TryGetValue("downdload_url", out object url))
            {
                // Group 1 is a version of digits and dots just before .apk or .ipa:
                // "game_1.2.3.apk" gives "1.2.3". At least one file-name character must come
                // before it.
                Match match = Regex.Match((string)url, @"[^/\\]+?(\d+[\d.]+)\.(apk|ipa)$");
                if (match.Success && Script.Utility.VersionIsHigher(match.Groups[1].Value, Application.version))
                {
                    if (!enableLuaApk)
                    {
                        // The persistent dlls folder is removed before a new APK is fetched.
                        if (Directory.Exists(Path.Combine(basePersistentPath, "dlls")))
                            Directory.Delete(Path.Combine(basePersistentPath, "dlls"), true);

                        StartDownloadApk?.Invoke(match.Groups[1].Value);

                        string channel_url = (string)url;
                        string complete_url = channel_url.Replace(@"$CHANNEL_ID", ChannelStr);

                        if (serverUpdateInfo.TryGetValue("md5", out object md5Obj))
                        {
                            // Keys are part suffixes and values their MD5 texts. The sorted key
                            // order sets each part's index and therefore its byte range, so keys
                            // must sort in part order, for example "00", "01", "02".
                            SortedDictionary<string, string> md5 = new SortedDictionary<string, string>();
                            foreach (KeyValuePair<string, object> kv_md5 in (Dictionary<string, object>)md5Obj)
                            {
                                md5.Add(kv_md5.Key, (string)kv_md5.Value);
                            }

                            // Matches the 6 MB part size in DownloadApk_md5; totalM is the total
                            // size in MB, used to scale progress.
                            int partSize = 6;
                            int totalM = md5.Count * partSize;
                            Match apkMatch = Regex.Match(complete_url, @"([^/\\]+\.apk)$");

                            int index = 0;
                            string[] files = Directory.GetFiles(basePersistentPath, "*.apk", SearchOption.TopDirectoryOnly);
                            foreach (var exist in files)
                            {
                                Log("delete exist apk " + exist);
                                File.Delete(exist);
                            }

                            foreach (var kv in md5)
                            {
                                // A part file already on disk is skipped and only counts toward
                                // the index, so an interrupted split download resumes with the
                                // missing parts.
                                files = Directory.GetFiles(basePersistentPath, "*.apk" + kv.Key, SearchOption.TopDirectoryOnly);
                                if (files.Length > 0)
                                {
                                    Log(kv.Key + " exist!!!");
                                    ++index;
                                    continue;
                                }
                                // Copies the index, because the closure runs during the download
                                // while index moves on afterwards.
                                int inner = index;
                                yield return DownloadApk_md5(complete_url, (val, total) =>
                                {
                                    // Overall percent from part position plus progress in the
                                    // current part: with 3 parts (totalM 18), part 1 at 50 of 100
                                    // gives (6 + 3) * 100 / 18 = 50.
                                    OnDownload?.Invoke((inner * partSize + val * partSize / total) * 100 / totalM, 100);
                                }, basePersistentPath + apkMatch.Value, kv.Key, kv.Value, index, md5.Count == index + 1);
                                index++;
                            }

                            // Joins the parts in sorted key order into the final APK. One buffer,
                            // sized to the first part, is reused, so each later part must be no
                            // longer than the first; this holds when every part but the open-ended
                            // last one is 6 MB.
                            using (FileStream fileStream = new FileStream(basePersistentPath + apkMatch.Value, FileMode.Create, FileAccess.Write))
                            {
                                byte[] bytes = null;
                                foreach (var kv in md5)
                                {
                                    using (FileStream fileStreamReader = new FileStream(basePersistentPath + apkMatch.Value + kv.Key, FileMode.Open, FileAccess.Read))
                                    {
                                        if (bytes == null)
                                            bytes = new byte[fileStreamReader.Length];
                                        fileStreamReader.Read(bytes, 0, (int)fileStreamReader.Length);
                                        fileStream.Write(bytes, 0, (int)fileStreamReader.Length);
                                    }
                                }
                            }

                            // Removes the part files after merging; the merged file ending in .apk
                            // is kept.
                            files = Directory.GetFiles(basePersistentPath, "*.apk??", SearchOption.TopDirectoryOnly);
                            foreach (var exist in files)
                            {
                                if (exist.EndsWith(".apk")) continue;
                                Log("delete exist apk-part " + exist);
                                File.Delete(exist);
                            }
                            // Remembered for CallInstall, and the install prompt is shown.
                            cachefullfileName = basePersistentPath + apkMatch.Value;
                            ShowGoToInstall(true);

                        }
                        else
                        {
                            // Without an md5 map the whole file is fetched by the instance
                            // DownloadApk, which retries and saves under the URL's file name.
                            yield return DownloadApk(complete_url, (val, total) =>
                            {
                                OnDownload?.Invoke(val, total);
                            });
                        }
                        shouldInstallApk = true;
                    }
                    // Leaves without the final log, whether or not a download happened.
                    yield break;
                }
            }
            Log("Updator:downdload_url");
        }

        public void ForceUpdateJumpAppStore()
        {
            LogWarning("Force update android");
        }

        /// <summary>
        /// Replaces $platform with the platform folder name and $version with the given number:
        /// "…/$platform/patch_$version.json" with version 7 becomes
        /// "…/&lt;platform&gt;/patch_7.json".
        /// </summary>
        protected string GetUrlByPlatform(string url, long version = 0)
        {
            string resultUrl = url.Replace("$platform", BaseLoader.GetPlatformFolderForAssetBundles());
            return resultUrl.Replace("$version", version.ToString());
        }

        /// <summary>
        /// Reconciles the three hash tables. A remote entry that the bundled table matches takes
        /// the bundled hash in the persistent table; if the persistent copy also matched the
        /// bundled hash, its file is deleted from the persistent folder. A persistent entry whose
        /// file is gone from disk is dropped. The result is written through AssetsSync.
        /// </summary>
        void CombineHashCheck(hashCheck remote, hashCheck persistent, hashCheck stream)
        {
            if (stream == null || remote == null) return;

            string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
            string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);
            AssetsSync.Instance.m_BaseDownloadingPath = basePersistentPath;
            List<string> diffs = new List<string>();

            foreach (var v in remote.list)
            {
                string file = v.Key;
                if (stream.list.ContainsKey(file) && stream.CheckSame(file, remote.list[file]))
                {
                    if (persistent.list.ContainsKey(file) && stream.CheckSame(file, persistent.list[file]))
                        diffs.Add(file);
                    persistent.Update(file, stream.list[file]);
                }
                else if (persistent.list.ContainsKey(file))
                {
                    string path = Path.Combine(basePersistentPath, file);
                    if (!File.Exists(path))
                    {
                        persistent.list.Remove(file);
                    }
                }
            }

            foreach (string file in diffs)
            {
                string path = Path.Combine(basePersistentPath, file);
                if (File.Exists(path))
                    File.Delete(path);
            }

            AssetsSync.Instance.UpdateFileTxt(persistent);
        }

        /// <summary>
        /// Hash tables for the remote, bundled and persistent file lists; each list maps a file
        /// name to a string array.
        /// </summary>
        hashCheck hashRemote = null;
        hashCheck hashStreamingAssets = null;
        hashCheck hashPersistent = null;

        /// <summary>
        /// Loads the bundled files.txt, then the remote files.txt (from a local cache keyed by URL,
        /// from mirrors, or the bundled table for an unchanged whole package), then the persistent
        /// files.txt. It publishes all three to AssetBundleManager, falling back to the bundled
        /// table when no remote one was obtained.
        /// </summary>
        IEnumerator PrepareHashCheck(string fileUrl)
        {
            hashRemote = null;
            hashStreamingAssets = null;
            hashPersistent = null;

            string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
            string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);
            AssetsSync.Instance.m_BaseDownloadingPath = basePersistentPath;

            // The zip counters are reset here, before any patch is queued.
            totalZip = 0;
            unpackedZip = 0;

            string currentPatchUrl = string.Empty;
            //load filetxt from streamAssets
            {
                // A failed read is only logged and leaves hashStreamingAssets null.
                currentPatchUrl = BaseLoader.GetStreamingAssetsPath() + "files.txt";
                Log("GetStreamingAssetsPath:" + currentPatchUrl);
                using (UnityEngine.WWW patchInfoWWW = new UnityEngine.WWW(currentPatchUrl))
                {
                    yield return patchInfoWWW;
                    if (patchInfoWWW.error != null)
                    {
                        LogFormat("Download fileUrl list {0} failed!", currentPatchUrl);
                    }
                    else
                    {
                        hashStreamingAssets = hashCheck.Parse(patchInfoWWW.text);
                        Log("GetStreamingAssetsPath finish:" + currentPatchUrl);
                    }
                }
                Log("Updator:hashStreamingAssets");
                // When inner files and the whole package are both "true" and the remote files
                // version equals the bundled one (say 120 and 120), the bundled table stands in as
                // the remote one and no download is needed.
                if (local_config["use_inner_files"].ToString() == "true" && local_config["wholepackage"].ToString() == "true" && 
                    local_config["remote_filesVer"].ToString() == local_config["GetStreamingAssetsPath_filesVer"].ToString())
                {
                    hashRemote = hashRemote ?? hashStreamingAssets;
                    Log("Updator:remote hashStreamingAssets");
                }
            }

            currentPatchUrl = fileUrl;
            if (!string.IsNullOrEmpty(fileUrl))
            {
                // Remote files are not fetched while s_IsReviewing is set.
                if (!s_IsReviewing)
                {
                    Log("PreFileTxt");
                    // The cached copy in localfiles.txt is reused only when the stored URL equals
                    // the current files_url; since the URL holds the files version, a new version
                    // forces a download.
                    string savedfilesVer = PlayerPrefs.GetString("filesVer", string.Empty);
                    StringBuilder str = new StringBuilder();
                    str.Append(basePersistentPath);
                    str.Append("localfiles.txt");
                    string localCacheRemoteUrl = str.ToString();
                    if (!string.IsNullOrEmpty(savedfilesVer) && currentPatchUrl == savedfilesVer)
                    {
                        Log("Updator:hashRemoteCache0");
                        string text = ReadLocalFile(localCacheRemoteUrl);
                        hashRemote = hashCheck.Parse(text);
                        Log("Updator:hashRemoteCache1");
                    }

                    if (hashRemote == null)
                    {
                        // Takes the first cached response that parses, saves its text to
                        // localfiles.txt and stores the URL in PlayerPrefs so the next run can
                        // read the cache, then marks RockHttp finished.
                        Action<object> cb = (object o) => {
                            RockHttp rh = o as RockHttp;
                            Dictionary<string, CCallbackResponse> cache = rh.Cache;
                            bool finish = false;

                            foreach (string k in cache.Keys)
                            {
                                CCallbackResponse res = cache[k];
                                string text = res.text;
                                hashRemote = hashCheck.Parse(text);

                                if (hashRemote == null)
                                {
                                    LogError("hashRemote parse error");
                                    continue;
                                }
                                File.WriteAllText(localCacheRemoteUrl, text);
                                PlayerPrefs.SetString("filesVer", currentPatchUrl);
                                TrackEvent("update_file_finish", new Dictionary<string, object> { { "url", res.url } }, JsonModule.Only);
                                finish = true;
                                break;
                            }

                            rh.finish = finish;
                        };
                        Log("www-" + currentPatchUrl);

                        // Builds one files URL per mirror host by swapping the host of files_url.
                        // With hosts B and C and files_url on host A, the same path is requested
                        // from B and from C; A is used only if it is in the list.
                        var containter = UpdateConfig;
                        object tmp = null;
                        containter.TryGetValue("update_urls", out tmp);
                        List<object> update_urls = (List<object>)tmp;
                        List<string> listHosts = new List<string>();
                        if (update_urls != null)
                        {
                            foreach (var eachUrl in update_urls)
                            {
                                listHosts.Add(new Uri(eachUrl.ToString()).Host);
                            }
                        }
                        else
                        {
                            containter.TryGetValue("update_url", out tmp);
                            if (tmp != null)
                                listHosts.Add(new Uri(tmp.ToString()).Host);
                        }

                        containter.TryGetValue("files_url", out tmp);
                        if(tmp==null)
                        {
                            LogError("files_url can not found");
                        }
                        string files_url = tmp.ToString();

                        string defHost = new Uri(files_url).Host;

                        RockHttp http = new RockHttp() { timeout = MaxTry, callback = cb };

                        List<string> urls = new List<string>();

                        foreach (var host in listHosts)
                        {
                            urls.Add(files_url.Replace(defHost, host));
                        }

                        http.SetUrls("files", urls.ToArray());
                        http.Start();

                        TrackEvent("update_file_start", new Dictionary<string, object>(), JsonModule.Only);

                        float startTime = UnityEngine.Time.realtimeSinceStartup;
                        // The wait ends when a remote table parses. With inner files and the whole
                        // package it gives up after 5 seconds and falls back to the bundled table;
                        // otherwise it waits until a response parses.
                        while (hashRemote == null)
                        {
                            //if patch fail here, give the second choicehashStreamingAssets
                            if (local_config["use_inner_files"].ToString() == "true" && local_config["wholepackage"].ToString() == "true" && 
                                (UnityEngine.Time.realtimeSinceStartup - startTime > 5f))
                                break;
                            yield return null;
                        }
                    }
                }
            }
            Log("Updator:hashRemote");
            //load filetxt from persistData
            {
                // A missing or unreadable persistent files.txt yields an empty table, so later
                // Update calls always have a table to write to; isDirty starts false.
                StringBuilder str = new StringBuilder();
                str.Append(basePersistentPath);
                str.Append("files.txt");
                currentPatchUrl = str.ToString();
                Log("basePersistentPath:" + currentPatchUrl);
                string persistentContent = ReadLocalFile(currentPatchUrl);
                if (!string.IsNullOrEmpty(persistentContent))
                {
                    hashPersistent = hashCheck.Parse(persistentContent);
                    Log("hashPersistent:finish");
                }
                else
                {
                    LogFormat("Download basePersistentPath filetxt {0} failed!", currentPatchUrl);
                }

                hashPersistent = hashPersistent ?? new hashCheck() { list = new Dictionary<string, string[]>() };
                hashPersistent.isDirty = false;
                Log("Updator:hashPersistent");
            }

            // The tables are assigned before InitHashCachingCheck runs.
            AssetBundleManager.hashRemote = hashRemote;
            AssetBundleManager.hashStreamingAssets = hashStreamingAssets;
            AssetBundleManager.hashPersistent = hashPersistent;
            AssetBundleManager.InitHashCachingCheck();

            // Without a remote table outside review mode, the bundled table is published as the
            // remote one and a SkipRemoteHash event is tracked.
            if (hashRemote == null && !s_IsReviewing)
            {
                hashRemote = hashStreamingAssets;
                AssetBundleManager.hashRemote = hashRemote;
                TrackEvent("SkipRemoteHash", new Dictionary<string, object>(), JsonModule.Only);
                Log("Updator:SkipRemoteHash");
            }
        }

        /// <summary>
        /// Fetches patch info for each version from maxVersion down to minVersion + 1, keeping a
        /// version only if its file list adds names not seen in newer ones. It then downloads and
        /// queues each kept version's zips in ascending order, waiting for extraction after each
        /// version. Finally it asks the Android activity to reboot. For min 10 and max 13 it
        /// requests 13, 12 and 11; 13 is always kept once fetched.
        /// </summary>
        protected IEnumerator HandlePatchsFromServer(string patchUrl, long minVersion, long maxVersion)
        {
            SortedDictionary<long, string> versionPatchJson = new SortedDictionary<long, string>();
            Dictionary<string, object> totalSet = null;

            if (IsUpdateDll != null)
                IsUpdateDll(true);
            int allPatchSize = 0;
            //get patch info from server 
            for (var i = maxVersion; i > minVersion; i--)
            {
                string currentPatchUrl = GetUrlByPlatform(patchUrl, i);

                using (UnityEngine.WWW patchInfoWWW = WWWFromServer(currentPatchUrl))
                {
                    CurrStatus = Status.RequestingPatchInfo;

                    yield return patchInfoWWW;
                    if (patchInfoWWW == null || patchInfoWWW.error != null )
                    {
                        // A failed info request reports ERequestPatchList and moves on to the next
                        // version, so that version's files are not downloaded.
                        RaiseError(ErrCode.ERequestPatchList, currentPatchUrl + (patchInfoWWW != null ? patchInfoWWW.error : string.Empty));
                        continue;
                    }

                    Dictionary<string, object> patchInfo = (Dictionary<string, object>)Json.Deserialize(patchInfoWWW.text);
                    Dictionary<string, object> dic = (Dictionary<string, object>)patchInfo["list"];
                    object total_size = patchInfo["total_size"];

                    #region 根据清单筛选需要下载的资源
                    // The first version fetched, the newest, is always kept and starts the set of
                    // seen file names.
                    if (totalSet == null)
                    {
                        totalSet = dic;
                        versionPatchJson.Add(i, patchInfoWWW.text);
                        allPatchSize += total_size != null ? System.Convert.ToInt32(total_size) : 0;
                    }
                    else
                    {
                        int oldCount = totalSet.Count;
                        foreach (var item in dic)
                            totalSet[item.Key] = item.Value;

                        // An older version is kept only if it adds at least one new file name; its
                        // total_size joins allPatchSize.
                        if (totalSet.Count > oldCount)
                        {
                            versionPatchJson.Add(i, patchInfoWWW.text);
                            allPatchSize += total_size != null ? System.Convert.ToInt32(total_size) : 0;
                        }
                    }
                    #endregion
                }
            }
            #region 从服务器拉取资源包
            // Holds the total_size of the version being downloaded; the final progress report uses
            // the last one.
            object patchSize = null;
            foreach (var kv in versionPatchJson)
            {
                Dictionary<string, object> patchInfo = (Dictionary<string, object>)Json.Deserialize(kv.Value);
                List<object> patchList = (List<object>)patchInfo["patch_list"];
                patchSize = patchInfo["total_size"];
                // The patch info also parses as a hash table; its entries are merged into
                // hashPersistent after each of this version's zips is unpacked.
                hashCheck hashCheck = hashCheck.Parse(kv.Value);

                Log(AssetsSync.ToJson(hashCheck));

                foreach (string url in patchList)
                {
                    // Sends the version directory and zip name: ".../13/patch_a.zip" gives
                    // "13/patch_a".
                    StartDownloadApk?.Invoke(Regex.Match(url, @"(\d+/[^/]*)\.zip$").Groups[1].Value);

                    CurrStatus = Status.DownloadingPatch;
                    int retryTimes = DOWNLOAD_RETRY_TIMES;
                    UnityEngine.WWW patchZip = null;

                    string realUrl = GetUrlByPlatform(url, kv.Key);

                    // The first pass only logs. Each later pass disposes the failed request,
                    // spends a retry, waits DOWNLOAD_RETRY_INTERVAL, and on running out raises
                    // EDownloadPatch and ends the coroutine.
                    do
                    {
                        if (patchZip != null)
                        {
                            patchZip.Dispose();
                            --retryTimes;
                            if (retryTimes < 0)
                            {
                                var message = string.Format("Retry download path from [{0}] failed", realUrl);
                                RaiseError(ErrCode.EDownloadPatch, message);
                                yield break;
                            }
                            else
                            {
                                LogFormat("Retry downloading patch from [{0}]", realUrl);
                                yield return new UnityEngine.WaitForSeconds(DOWNLOAD_RETRY_INTERVAL);
                            }
                        }
                        else
                        {
                            LogFormat("Downloading patch from [{0}]", realUrl);
                        }

                        if (OnProgress != null)
                        {
                            if (patchSize != null)
                                OnProgress(0, Convert.ToInt32(patchSize));
                            else
                                OnProgress(0, 100);
                        }

                        patchZip = WWWFromServer(realUrl);
                        // Polls every 0.1 s, reporting bytes against total_size when known, else a
                        // percentage of 100.
                        while (!patchZip.isDone && patchZip.error == null)
                        {
                            yield return new UnityEngine.WaitForSeconds(0.1f);
                            if (OnProgress != null && patchZip.progress > 0)
                            {
                                if (patchSize != null)
                                    OnProgress(patchZip.bytesDownloaded, Convert.ToInt32(patchSize));
                                else
                                    OnProgress((int)(patchZip.progress * 100), 100);
                            }
                        }
                    } while (!patchZip.isDone || patchZip.error != null);

                    LogFormat("Download url[{0}] success!", patchZip.url);
                    // Counted before queueing, so the WaitUntil below cannot pass before this zip
                    // is unpacked.
                    ++totalZip;

                    var hashC = hashCheck;
                    // The callback runs on the unpack thread: it writes this version's hashes into
                    // hashPersistent and then counts the zip as unpacked.
                    UnpackResToPersistentDataPath(patchZip.bytes, () =>
                    {
                        foreach (var v in hashC.list)
                            hashPersistent.Update(v.Key, v.Value);

                        ++unpackedZip;
                    });

                    // The bytes were already handed to the queue, so the request can be released
                    // here.
                    patchZip.Dispose();
                }

                // Blocks until every zip queued so far is unpacked, so each version is extracted
                // and recorded before the next version downloads.
                yield return new WaitUntil(() =>
                {
                    return unpackedZip >= totalZip;
                });
            }

            #endregion
            if (OnProgress != null)
            {
                if (patchSize != null)
                    OnProgress(Convert.ToInt32(patchSize), Convert.ToInt32(patchSize));
                else
                    OnProgress(100, 100);
            }

            // Usually already satisfied by the per-version waits above.
            CurrStatus = Status.WaitingForExtraction;
            //wait for extra
            yield return new WaitUntil(() => unpackedZip >= totalZip);
            Log("Updator:PatchZipFinish");
            Log(totalSet.Keys.ToString());
            //重启
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // Calls the activity's toastMessage with the localized reboot_app text, then its
            // reboot method; OnUpdateCompleted still runs afterwards.
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("toastMessage", I18NManager.GetText("reboot_app"));
            activity.Call("reboot");
            activity.Dispose();
            unityPlayer.Dispose();
            yield return OnUpdateCompleted();
        }

        /// <summary>
        /// Runs one MD5-checked part download as a coroutine on the given behaviour and reports
        /// through completeCallback.
        /// </summary>
        public static void DownloadApk_Md5_Async(MonoBehaviour coroutineBehaviour,
            string url, UpdateProgress downloadProgress, Action<int, int> completeCallback, string saveName, string suffix, string md5Value, int partIndex, bool isTail)
        {
            coroutineBehaviour.StartCoroutine(DownloadApk_Md5ByCoroutine(url, downloadProgress, completeCallback, saveName, suffix, md5Value, partIndex, isTail));
        }
        /// <summary>
        /// After the part download, reports 0 with the part index if saveName plus suffix exists on
        /// disk, else 1.
        /// </summary>
        public static IEnumerator DownloadApk_Md5ByCoroutine(string url, UpdateProgress downloadProgress, Action<int, int> completeCallback, string saveName, string suffix, string md5Value, int partIndex, bool isTail)
        {
            yield return DownloadApk_md5(url, downloadProgress, saveName, suffix, md5Value, partIndex, isTail);
            if (completeCallback != null)
            {
                string fullFileName = saveName + suffix;
                if (File.Exists(fullFileName))
                {
                    completeCallback(0, partIndex);
                }
                else
                {
                    completeCallback(1, partIndex);
                }
            }
        }
        /// <summary>
        /// Whole-file counterpart of DownloadApk_Md5_Async, using the static DownloadApk.
        /// </summary>
        public static void DownloadApk_Async(MonoBehaviour coroutineBehaviour,
            string url, UpdateProgress downloadProgress, Action<int, int> completeCallback, string saveName)
        {
            coroutineBehaviour.StartCoroutine(DownloadApk_ByCoroutine(url, downloadProgress, completeCallback, saveName));
        }
        /// <summary>
        /// Reports 0 if saveName exists after the download, else 1, always with part index 0.
        /// </summary>
        public static IEnumerator DownloadApk_ByCoroutine(string url, UpdateProgress downloadProgress, Action<int, int> completeCallback, string saveName)
        {
            yield return DownloadApk(url, downloadProgress, saveName);
            if (completeCallback != null)
            {
                string fullFileName = saveName;
                if (File.Exists(fullFileName))
                {
                    completeCallback(0, 0);
                }
                else
                    completeCallback(1, 0);
            }
        }

        /// <summary>
        /// Appends the whole of another file to the writer and returns the buffer for reuse. The
        /// buffer is reallocated only when missing or smaller than the file, so a null first call
        /// allocates and later smaller files reuse it.
        /// </summary>
        public static byte[] AppendFile(FileStream streamWriter, string appendFilePath, byte[] bytes)
        {
            using (FileStream fileStreamReader = new FileStream(appendFilePath, FileMode.Open, FileAccess.Read))
            {
                if (bytes == null || bytes.Length < fileStreamReader.Length)
                    bytes = new byte[fileStreamReader.Length];

                fileStreamReader.Read(bytes, 0, (int)fileStreamReader.Length);
                streamWriter.Write(bytes, 0, (int)fileStreamReader.Length);
            }

            return bytes;
        }


        /// <summary>
        /// Part size for split APK downloads: 6 × 1024 × 1024 bytes.
        /// </summary>
        private static int _6M = 6291456;
        /// <summary>
        /// Downloads one byte range of the APK and writes it to saveName plus suffix only when its
        /// MD5 matches. On a request error or a mismatch it waits, then calls itself for the same
        /// part with no counter, so it returns only after a matching part is written.
        /// </summary>
        protected static IEnumerator DownloadApk_md5(string url, UpdateProgress downloadProgress, string saveName, string suffix, string md5Value, int partIndex, bool isTail)
        {
            // Inclusive HTTP range: part 2 gives bytes=12582912-18874367, and for the tail the end
            // is removed, giving bytes=12582912-.
            string range = string.Format("bytes={0:D}-{1:D}", partIndex * _6M, (partIndex + 1) * _6M - 1);
            if (isTail)
            {
                range = Regex.Replace(range, @"-[0-9]+", "-");
            }
            Dictionary<string, string> dic = new Dictionary<string, string> { { "Range", range } };

            UnityEngine.WWW downloader = new UnityEngine.WWW(url, null, dic);
            while (!downloader.isDone && downloader.error == null)
            {
                yield return new UnityEngine.WaitForSeconds(0.1f);
                if (downloadProgress != null && downloader.progress > 0)
                {
                    downloadProgress((int)(downloader.progress * 100), 100);
                }
            }
            bool suc = true;
            if (downloader.error != null)
            {
                yield return new UnityEngine.WaitForSeconds(2f);
                LogError(url + downloader.error);
                suc = false;
            }

            // The hash texts are compared exactly, so the md5 values in the config must use the
            // same letter case as AlgorithmUtils.HashMD5.
            string downloadaMd5 = AlgorithmUtils.HashMD5(downloader.bytes);
            if (downloadaMd5 != md5Value)
            {
                yield return new WaitForSeconds(1.6f);
                Log(AlgorithmUtils.HashMD5(downloader.bytes) + " != " + md5Value);
                suc = false;
            }

            if (suc)
            {
                using (FileStream fileStream = new FileStream(saveName + suffix, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(downloader.bytes, 0, downloader.bytesDownloaded);
                }
                downloader.Dispose();
            }
            else
            {
                downloader.Dispose();
                yield return DownloadApk_md5(url, downloadProgress, saveName, suffix, md5Value, partIndex, isTail);
            }
        }

        /// <summary>
        /// Downloads the whole APK once without retries. On success it deletes every .apk in the
        /// persistent folder and then writes the bytes to saveName; on failure it only logs after 2
        /// s.
        /// </summary>
        public static IEnumerator DownloadApk(string url, UpdateProgress downloadProgress, string saveName)
        {
            UnityEngine.WWW downloader = new UnityEngine.WWW(url);
            while (!downloader.isDone && downloader.error == null)
            {
                yield return new UnityEngine.WaitForSeconds(0.1f);
                if (downloadProgress != null && downloader.progress > 0)
                {
                    downloadProgress((int)(downloader.progress * 100), 100);
                }
            }
            if (downloader.error != null)
            {
                yield return new UnityEngine.WaitForSeconds(2f);
                LogError(url + downloader.error);
            }

            if (downloader.error == null)
            {
                string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
                string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);
                string[] files = Directory.GetFiles(basePersistentPath, "*.apk", SearchOption.TopDirectoryOnly);
                foreach (var exist in files)
                {
                    Log("delete exist apk " + exist);
                    File.Delete(exist);
                }

                string fullFileName = saveName;
                Log("Save Apk: " + fullFileName);
                using (FileStream fileStream = new FileStream(fullFileName, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(downloader.bytes, 0, downloader.bytesDownloaded);
                }
                downloader.Dispose();
            }
            else
            {
                downloader.Dispose();
            }
        }


        /// <summary>
        /// Downloads the whole APK, retrying after a pause through recursion while downloadTryTimes
        /// stays within MaxTry. On success it replaces any .apk in the persistent folder with the
        /// file named after the URL, remembers it for CallInstall and shows the install prompt.
        /// </summary>
        protected IEnumerator DownloadApk(string url, UpdateProgress downloadProgress)
        {
            UnityEngine.WWW downloader = new UnityEngine.WWW(url);
            while (!downloader.isDone && downloader.error == null)
            {
                yield return new UnityEngine.WaitForSeconds(0.1f);
                if (downloadProgress != null && downloader.progress > 0)
                {
                    downloadProgress((int)(downloader.progress * 100), 100);
                }
            }

            if (downloader.error != null)
            {
                if (++this.downloadTryTimes <= MaxTry)
                {
                    yield return new UnityEngine.WaitForSeconds(DOWNLOAD_RETRY_INTERVAL);
                    LogError(url + downloader.error);

                    // The retry saves and shows the prompt itself; when it returns, this call
                    // still holds its own failed request and only disposes it.
                    yield return DownloadApk(url, downloadProgress);
                }
            }

            if (downloader.error == null)
            {
                Match match = Regex.Match(url, @"([^/\\]+\.apk)$");
                // A URL that does not end in an .apk file name is never saved.
                if (!match.Success) yield break;

                string basePersistentUrl = BaseLoader.GetBasePersistentUrl();
                string basePersistentPath = basePersistentUrl.Replace("file://", String.Empty);
                string[] files = Directory.GetFiles(basePersistentPath, "*.apk", SearchOption.TopDirectoryOnly);
                foreach (var exist in files)
                {
                    Log("delete exist apk " + exist);
                    File.Delete(exist);
                }

                string fullFileName = Path.Combine(basePersistentPath, match.Value);
                Log("Save Apk: " + fullFileName);
                using (FileStream fileStream = new FileStream(fullFileName, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(downloader.bytes, 0, downloader.bytesDownloaded);
                }
                cachefullfileName = fullFileName;
                ShowGoToInstall(true);
                downloader.Dispose();
            }
            else
            {
                downloader.Dispose();
            }
        }

        /// <summary>
        /// Looked up by the name ConfirmRoot on first use and then cached; child 1 of it is the
        /// install prompt.
        /// </summary>
        GameObject mConfirmUI;

        public void ShowGoToInstall(bool show = true)
        {
            mConfirmUI = mConfirmUI ?? GameObject.Find("ConfirmRoot");
            if (mConfirmUI)
            {
                // Needs at least two children under ConfirmRoot.
                mConfirmUI.transform.GetChild(1).gameObject.SetActive(show);
            }
        }
        /// <summary>
        /// Lets other code set the APK path that CallInstall will install.
        /// </summary>
        public void SetCachedFullFileName(string fullFileName)
        {
            this.cachefullfileName = fullFileName;
        }

        /// <summary>
        /// Returns false only for an empty path; otherwise it calls the static Java installApk on
        /// the current activity's class and returns true.
        /// </summary>
        public static bool InstallApk(string apkPath)
        {
            if (string.IsNullOrEmpty(apkPath)) return false;

            Debug.Log("install apk:" + apkPath);
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.CallStatic("installApk", apkPath);
            activity.Dispose();
            unityPlayer.Dispose();
            return true;
        }

        public void CallInstall()
        {
            // Installs the APK remembered by UpdateApk, DownloadApk or SetCachedFullFileName; with
            // none set nothing is installed.
            Log("CallInstall");
            //更新apk
            InstallApk(cachefullfileName);
        }

        /// <summary>
        /// Returns null when the persistent update config is missing, unreadable or not a JSON
        /// object. basePersistentPath is joined by plain concatenation here and for files.txt and
        /// localfiles.txt, so it must end with a separator.
        /// </summary>
        Dictionary<string, object> ReadLocalUpdateInfo(string basePersistentPath)
        {
            string fullPath = basePersistentPath + AssetBundleManager.UPDATE_CONFIG;
            if (!File.Exists(fullPath))
                return null;
            
            try
            {
                string text = FileEd.ReadAllText(fullPath);
                Dictionary<string, object> localUpdateInfo = (Dictionary<string, object>)Json.Deserialize(text);
                return localUpdateInfo;
            }
            catch (Exception exc)
            {
                LogErrorFormat("Read [{0}] failed! error: {1}", fullPath, exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the file text, or null when the file is missing or reading fails.
        /// </summary>
        string ReadLocalFile(string path)
        {
            if (!File.Exists(path))
                return null;
           
            try
            {
                string text = FileEd.ReadAllText(path);
                return text;
            }
            catch (Exception exc)
            {
                LogErrorFormat("Read [{0}] failed! error: {1}", path, exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds a GET request for the URL as converted by IP.Url2IPv6, with a timeout in seconds;
        /// the caller must send it.
        /// </summary>
        UnityWebRequest UWRFromServerPure(string path, int tiemout = 5)
        {
            string fileUrl = IP.Url2IPv6(path);
            UnityWebRequest uwr = UnityWebRequest.Get(fileUrl);
            uwr.timeout = tiemout;
            return uwr;
        }

        /// <summary>
        /// Starts a WWW request for the URL converted by IP.Url2IPv6, with no timeout.
        /// </summary>
        UnityEngine.WWW WWWFromServer(string path)
        {
            string fileUrl = IP.Url2IPv6(path);
            return new WWW(fileUrl);
        }

        string UrlStr(string path)
        {
            string fileUrl = IP.Url2IPv6(path);
            return fileUrl;
        }

        /// <summary>
        /// Producer side of the unpack queue: enqueues and pulses under the same lock, so a thread
        /// waiting in StartUnpackToPersistent wakes only after the item is visible.
        /// </summary>
        void UnpackResToPersistentDataPath(byte[] data, System.Action callBack)
        {
            ZipData zipData = new ZipData();
            zipData.Data = data;
            zipData.callBack = callBack;
            lock (m_QueueToUnpack.SyncRoot)
            {
                m_QueueToUnpack.Enqueue(zipData);
                Monitor.Pulse(m_QueueToUnpack.SyncRoot);
            }
        }

        /// <summary>
        /// Consumer loop on the background thread. It waits for a queued zip, extracts it outside
        /// the lock so downloads can keep queueing, and runs its callback. ms_IsReady is checked
        /// only before the next item is taken.
        /// </summary>
        void StartUnpackToPersistent(object param)
        {
            var persistentDataPath = param as string;
            while (!ms_IsReady)
            {
                ZipData zipData;
                lock (m_QueueToUnpack.SyncRoot)
                {
                    // A while loop rather than an if, so the thread waits again if it wakes while
                    // the queue is still empty.
                    while (m_QueueToUnpack.Count <= 0)
                    {
                        Monitor.Wait(m_QueueToUnpack.SyncRoot);
                    }
                    zipData = m_QueueToUnpack.Dequeue() as ZipData;
                }
                ZipInputStream zips = new ZipInputStream(new MemoryStream(zipData.Data));
                ZipEntry zipEntry;
                while ((zipEntry = zips.GetNextEntry()) != null)
                {
                    if (zipEntry.IsDirectory)
                        continue;

                    // An entry whose combined full path falls outside the persistent folder, such
                    // as one named "../x", is logged and skipped.
                    if (!IsInsideFolder(persistentDataPath, Path.Combine(persistentDataPath, zipEntry.Name)))
                    {
                        LogErrorFormat("Skip zip entry [{0}] outside of [{1}]", zipEntry.Name, persistentDataPath);
                        continue;
                    }

                    // Creates the entry's parent folders under the persistent path; top-level
                    // entries have an empty directory name and skip this.
                    var dirName = Path.GetDirectoryName(zipEntry.Name);
                    if (dirName.Length > 0)
                    {
                        dirName = Path.Combine(persistentDataPath, dirName);
                        if (!Directory.Exists(dirName))
                        {
                            Directory.CreateDirectory(dirName);
                        }
                    }
                    string fullFileName = Path.Combine(persistentDataPath, zipEntry.Name);
                    // FileMode.Create replaces any existing file, so patched files overwrite older
                    // copies.
                    using (FileStream streamWriter = new FileStream(fullFileName, FileMode.Create, FileAccess.Write))
                    {
                        int size = TRUNK_SIZE;

                        byte[] data = new byte[TRUNK_SIZE];
                        while (true)
                        {
                            // Copies the entry in 2 KB chunks until Read returns 0 at the end of
                            // the entry.
                            size = zips.Read(data, 0, TRUNK_SIZE);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                                break;
                        }
                    }
                }
                zips.Close();
                // Runs on this thread, not on the main thread.
                if (zipData.callBack != null)
                {
                    zipData.callBack();
                }
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath and requires the base to end with a separator, so
        /// "/data/app" does not accept "/data/app2/x". The comparison is ordinal and
        /// case-sensitive; an empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Aborts the unpack thread, which may be blocked waiting for the queue, and clears the
        /// ready flag.
        /// </summary>
        void OnDestroy()
        {
            if (m_ThreadUnpack != null)
            {
                m_ThreadUnpack.Abort();
                m_ThreadUnpack = null;
            }
            ms_IsReady = false;
        }

        void RaiseError(ErrCode code, string message = null)
        {
            if (OnError != null) OnError(code, message);
        }
        /// <summary>
        /// Path of the downloaded APK used by CallInstall.
        /// </summary>
        string cachefullfileName;
        /// <summary>
        /// Reports the elapsed time and Load count, fires OnCompleted and only then sets
        /// ms_IsReady, so completion handlers still see IsReady as false.
        /// </summary>
        IEnumerator OnUpdateCompleted()
        {
            Log("OnUpdateCompleted:");

            TrackEvent("asset_updator_end", new Dictionary<string, object>
            {
                { "consume", (Time.realtimeSinceStartup - startTime).ToString() },
                { "loop_times", loopTimes.ToString() },
            }, JsonModule.Only);
            StartEvent("updateEnd", "ver=" + System.DateTime.Now);

            if (OnCompleted != null) OnCompleted();
            Log("Updator:CompleteCallback");

            ms_IsReady = true;

            yield return null;
        }

        /// <summary>
        /// Calls UpdateServerInfo once a second until ServerInfo is valid, with no limit on
        /// attempts.
        /// </summary>
        IEnumerator WaitUpdateServerInfo(string url)
        {
            Debug.LogWarning("ServerInfo, wait end, start to load serverinfo");
            bool validServerInfo = ServerInfo.Instance.IsValid();
            while (!validServerInfo)
            {
                yield return UpdateServerInfo(url);

                validServerInfo = ServerInfo.Instance.IsValid();
                if (!validServerInfo)
                {
                    yield return new WaitForSeconds(1);
                }
            }

            Debug.LogWarning("ServerInfo, wait end, load serverinfo end");
        }

        /// <summary>
        /// Clears ServerInfo first, so a failed run leaves it empty. It requests the URL up to
        /// URL_LENGTH × 6 times (18 for 3 mirrors), with a per-attempt timeout from GetTimeout, and
        /// stops at the first attempt without an error. It then fills ServerInfo with TCP and UDP
        /// endpoints and may start a connection test.
        /// </summary>
        IEnumerator UpdateServerInfo(string url)
        {
            ServerInfo.Instance.Clear();
            if (string.IsNullOrEmpty(url))
            {
                LogError("UpdateServerInfo url is empty");
                yield break;
            }

            Dictionary<string, object> serverInfo = null;

            int tryCount = URL_LENGTH * 6;
            for (int i = 0; i < tryCount; i++)
            {
                CurrStatus = Status.UpdateServerInfo;
                using (UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Get(url))
                {
                    LogFormat("try get server_info remain:{0},url:{1}!", tryCount, url);

                    // The attempt number is offset by 1000 per Load pass: the first attempt after
                    // one pass is sent as 1000.
                    TrackEvent("update_server_start", new Dictionary<string, object> { { "url", url }, { "times", i + 1000 * loopTimes } }, JsonModule.Only);

                    request.timeout = GetTimeout(i);
                    yield return request.SendWebRequest();
                    // Any response without an error ends the retries, even if its text does not
                    // parse into a dictionary.
                    if (string.IsNullOrEmpty(request.error))
                    {
                        string text = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
                        serverInfo = (Dictionary<string, object>)Json.Deserialize(text);

                        LogFormat("Get server_info finish:{0},url:{1}!", tryCount, url);

                        Log("serverInfo:" + (serverInfo != null ? serverInfo.Count : 0));

                        TrackEvent("update_server_finish", new Dictionary<string, object> { { "url", url }, { "times", i + 1000 * loopTimes } }, JsonModule.Only);
                        break;
                    }
                    else
                    {
                        LogErrorFormat("Get server_info remain:{0},url:{1}!error:{2}", tryCount, url, request.error);
                    }
                }
            }

            // An unparsable response leaves ServerInfo empty and skips the rest.
            if (serverInfo == null)
            {
                LogErrorFormat("Failed to parse server info [{0}]!", url);
                yield break;
            }

            // Each server entry must have server_id, tcp_ip_port, server_name, is_new, region_id
            // and udp_ip_port; real_ip and is_repaired are optional. Entries in the address lists
            // must be strings, or the foreach casts throw.
            if (serverInfo.TryGetValue("server_list", out object serverListObj))
            {
                List<object> serverList = (List<object>)serverListObj;
                foreach (var v in serverList)
                {
                    Dictionary<string, object> each = v as Dictionary<string, object>;
                    int server_id = Convert.ToInt32(each["server_id"]);
                    List<object> tcpIpPort = (List<object>)each["tcp_ip_port"];
                    List<string> tcpIpPortStr = new List<string>();

                    foreach (string s in tcpIpPort)
                        tcpIpPortStr.Add(s);

                    List<object> tcpRealIpPort = new List<object>();

                    //这儿拿不到version
                    if (each.ContainsKey("real_ip"))
                    {
                        tcpRealIpPort = (List<object>)each["real_ip"];
                    }
                    else
                    {
                        tcpRealIpPort = (List<object>)each["tcp_ip_port"];
                    }

                    List<string> tcpRealIpPortStr = new List<string>();

                    foreach (string s in tcpRealIpPort)
                        tcpRealIpPortStr.Add(s);

                    // is_repaired defaults to false when absent; real_ip, if absent, falls back to
                    // the tcp_ip_port list.
                    bool bCheckRepaired = each.ContainsKey("is_repaired");
                    bool bRepaired = false;
                    if (bCheckRepaired)
                    {
                        bRepaired = (bool)each["is_repaired"];
                    }

                    //similar with tcp_ip_port
                    ServerInfo.Instance.AddTcpIpPort(tcpIpPortStr, tcpRealIpPortStr, server_id, (string)each["server_name"], (bool)each["is_new"], bRepaired,
                        System.Convert.ToInt32(each["region_id"]));

                    // The UDP addresses are collected into the same variable, now holding a new
                    // list.
                    List<object> udpIpPort = (List<object>)each["udp_ip_port"];
                    tcpIpPortStr = new List<string>();

                    foreach (string s in udpIpPort)
                        tcpIpPortStr.Add(s);

                    ServerInfo.Instance.AddUdpIpPort(tcpIpPortStr, server_id, (string)each["server_name"], (bool)each["is_new"], bRepaired,
                        System.Convert.ToInt32(each["region_id"]));
                }
            }

            // Collects ip and domain lists only from items that have both keys; just the first ip
            // and the first domain are passed to the connection test.
            if (serverInfo.TryGetValue("connect_test", out object tmp))
            {
                List<object> connect_test = (List<object>)tmp;
                List<string> iplist = new List<string>();
                List<string> wwwlist = new List<string>();
                foreach (var box in connect_test)
                {
                    Dictionary<string, object> connect_test_item = box as Dictionary<string, object>;
                    if (connect_test_item.ContainsKey("ip") && connect_test_item.ContainsKey("domain"))
                    {
                        List<object> ip_tmp = (List<object>)connect_test_item["ip"];
                        foreach (string s in ip_tmp)
                            iplist.Add(s);
                        List<object> domain_tmp = (List<object>)connect_test_item["domain"];
                        foreach (string s in domain_tmp)
                            wwwlist.Add(s);
                    }
                }
                if (iplist.Count > 0 && wwwlist.Count > 0)
                    StartConnectTest(iplist[0], wwwlist[0]);

            }
            Log("UpdateServerInfo-Finish");
        }

        /// <summary>
        /// Finds the root ConnectTest object, keeps it across scene loads and starts its request;
        /// each lookup is guarded by IsNull.
        /// </summary>
        void StartConnectTest(string url1, string url2)
        {
            GameObject go = GameObject.Find("/ConnectTest");
            if (!go.IsNull())
            {
                DontDestroyOnLoad(go);
                ConnectTest sr = go.GetComponent<ConnectTest>();
                if (!sr.IsNull())
                {
                    sr.SendRequest(url1, url2);
                }
            }
        }

        /// <summary>
        /// Forwards tracking events to the SDK singleton, doing nothing when it is absent.
        /// </summary>
        void TrackEventHandler(string eventName, string properties)
        {
            if (WELVOBEX.Q1SDK.Instance != null)
                WELVOBEX.Q1SDK.Instance.TrackEvent(eventName, properties);
        }
        /// <summary>
        /// Loads a splash image from StreamingAssets into the login background RawImage and enables
        /// it. The file name has no scheme, so it is always joined to the StreamingAssets path,
        /// which falls back to dataPath/StreamingAssets when empty.
        /// </summary>
        IEnumerator loadStreamingAssetsBg()
        {
            string prefFile = "updatehero1.png";
            string url = prefFile;
            if (url.IndexOf("://") == -1)
            {
                string idir = Application.streamingAssetsPath;

                if (idir == String.Empty)
                {
                    idir = Application.dataPath + "/StreamingAssets/";
                }

                url = Path.Combine(idir, prefFile);
            }
            Debug.Log("reporter: " + url);
            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                Texture2D advTexture = www.texture;
                GameObject rawImg = GameObject.Find("StartupCanvas/Bg/Model/UILoginBg/imgLoginBg");
                if (rawImg != null)
                {
                    RawImage m = rawImg.GetComponent<RawImage>();
                    if (m != null)
                    {
                        m.texture = advTexture;
                        m.enabled = true;
                    }
                }
            }
        }

        public static void PrintDns(string url)
        {
            try
            {
                int idx_begin = url.IndexOf("//");
                int idx_end = url.IndexOf("/", idx_begin + 2);
                string host = url.Substring(idx_begin + 2, idx_end - idx_begin - 2);
                Log(host);
                var result = Dns.BeginGetHostEntry(host, (ar) =>
                {
                    IPHostEntry ipHostEntry = Dns.EndGetHostEntry(ar);
                    Dispatcher.instance.ToMainThread(() =>
                    {
                        Log("dns:"+url+"|" + ipHostEntry.HostName);
                        foreach (var addr in ipHostEntry.AddressList)
                        {
                            Log("dns:" + ipHostEntry.HostName + "|" + addr);
                        }
                    });
                }, null);



            }
            catch (Exception exc)
            {
                LogError(exc.ToString());
            }

        }

        #region debug
        public static void Log(string content)
        {
            LogHelpBase.LogMessage(content);
        }


        public static void LogFormat(string format, params object[] args)
        {
            LogHelpBase.LogMessage(string.Format(format, args));
        }

        /// <summary>
        /// Warnings go to the normal message log, not a separate warning level.
        /// </summary>
        public static void LogWarning(object message)
        {
            LogHelpBase.LogMessage(message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogHelpBase.LogMessage(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            LogHelpBase.LogError(message);
        }

        /// <summary>
        /// The text is formatted here and then passed to LogHelpBase.LogErrorFormat as its format
        /// string.
        /// </summary>
        public static void LogErrorFormat(string format, params object[] args)
        {
            LogHelpBase.LogErrorFormat(string.Format(format, args));
        }
        #endregion
    }
}
