/*
 * Drives the AssetsUpdator component end to end against a real local HTTP server. Each test writes
 * update.json and file lists into streaming assets, the persistent folder and the CDN, builds the
 * start-up scene, then steps the engine loop until a condition holds. Every updater callback is
 * recorded in said as a short string, so the order of status, error, progress and completion
 * events can be compared exactly. Log messages from any thread are collected in logs. The updater
 * keeps its configuration and hooks in static fields, so the constructor resets all of them before
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using U3D.Threading;
using UnityEngine;
using War;
using War.Base;
using Xunit;

namespace Tests.Updater
{
    public class AssetsUpdatorTests : IClassFixture<Cdn>, IDisposable
    {
        /// <summary>
        /// Prefix of every recorded call on the current activity, followed by the method and
        /// argument, as in Activity + "reboot()".
        /// </summary>
        const string Activity = "[Android] com.unity3d.player.UnityPlayer.currentActivity.";
        readonly Cdn cdn;
        readonly string sa, pd;
        /// <summary>
        /// said holds each updater callback as text, in arrival order. logs is filled by OnLog,
        /// possibly off the main thread, so it is only touched under its own lock.
        /// </summary>
        readonly List<string> said = new List<string>(), logs = new List<string>();
        /// <summary>
        /// Set by Scene so tests can call methods on the live component, such as CallInstall.
        /// </summary>
        AssetsUpdator updator;

        public AssetsUpdatorTests(Cdn cdn)
        {
            this.cdn = cdn;
            // Reset runs first so the persistent folder and engine state are fresh. The streaming
            // assets path it sets is then replaced with a unique folder under the CDN's temporary
            // tree, which the fixture deletes on disposal.
            TestHost.Reset();
            // One Cdn instance serves every test in the class, so its web root is emptied here to
            // keep one test's files from answering another test's requests.
            cdn.Clear();
            sa = Application.streamingAssetsPath = Path.Combine(cdn.Tmp, "sa" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sa);
            // The trailing slash lets tests build persistent paths by plain concatenation, as in
            // pd + "files.txt".
            pd = Application.persistentDataPath + "/";
            Application.version = "1.0.0";
            // These statics outlive a test instance. Clearing them stops configuration, tracking
            // hooks, recorded Android calls and server lists from leaking between tests.
            AssetsUpdator.UpdateConfig = null;
            AssetBundleManager.trackEvent = AssetLoader.trackEvent = null;
            AndroidJavaObject.calls.Clear();
            ServerInfo.Instance.Clear();
            AssetsUpdator.local_config.Clear();
            // Each hook appends a short tag so assertions can compare the exact sequence of
            // events, such as "status LoadingLocalVersionInfo" followed by "completed".
            AssetsUpdator.OnCompleted = () => said.Add("completed");
            AssetsUpdator.OnError = (code, message) => said.Add("error " + code);
            AssetsUpdator.OnStatusChanged = s => said.Add("status " + s);
            AssetsUpdator.OnProgress = (n, total) => said.Add($"progress {n}/{total}");
            AssetsUpdator.OnDownload = (n, total) => said.Add($"download {n}/{total}");
            AssetsUpdator.StartDownloadApk = v => said.Add("apk " + v);
            AssetsUpdator.IsUpdateDll = yes => said.Add("dll " + yes);
            Dispatcher.Initialize();
            Application.logMessageReceivedThreaded += OnLog;
        }

        public void Dispose()
        {
            // Without this, the handler of a finished test instance would keep receiving messages
            // from later tests.
            Application.logMessageReceivedThreaded -= OnLog;
            EngineLoop.Reset();
        }

        void OnLog(string text, string stack, LogType type) { lock (logs) logs.Add(text); }

        bool Logged(Func<string, bool> line) { lock (logs) return logs.Any(line); }

        /// <summary>
        /// Lets JSON be written in C# literals with single quotes. Every ' becomes ", so no value
        /// may contain an apostrophe.
        /// </summary>
        static string J(string text) => text.Replace('\'', '"');

        // {"list": {name: [hash, 1]}} from "name:hash name:hash".
        static string Files(string spec) =>
            "{'list':{" + string.Join(",", spec.Split(' ').Select(p => p.Split(':')).Select(p => $"'{p[0]}':['{p[1]}',1]")) + "}}";

        string Update(int version, string at, int files, string extra) =>
            $"{{'version':{version},'update_url':'{cdn.Url(at)}','update_urls':['{cdn.Url(at)}'],'files_url':'{cdn.Url($"resource/{files}/files.txt")}'{extra}}}";

        // Streaming assets: update.json (version 1, files list 1) and files.txt.
        void Streaming(string extra = "")
        {
            // Both texts go through J because Files and Update use single quotes. Cdn.Put does the
            // same swap by itself.
            File.WriteAllText(Path.Combine(sa, "update.json"), J(Update(1, "update.json", 1, extra)));
            File.WriteAllText(Path.Combine(sa, "files.txt"), J(Files("a:1 b:1")));
        }

        // The CDN's update.json and its files list.
        void Remote(int version, string extra = "", int files = 2, string at = "update.json")
        {
            cdn.Put(at, Update(version, at, files, extra));
            // The remote list differs from the streaming one (a:1 b:1) in b's hash and adds c, so
            // a start-up has files of three kinds to sort.
            cdn.Put($"resource/{files}/files.txt", Files("a:1 b:2 c:1"));
        }

        // The start-up scene: the install prompt (ConfirmRoot's second child), ConnectTest, the updater.
        GameObject Scene()
        {
            // Both children start inactive, so a test sees the install prompt appear only when the
            // updater activates the second one.
            var confirm = new GameObject("ConfirmRoot");
            for (int i = 0; i < 2; i++)
            {
                var child = new GameObject("c" + i);
                child.transform.SetParent(confirm.transform, false);
                child.SetActive(false);
            }
            new GameObject("ConnectTest").AddComponent<ConnectTest>();
            updator = new GameObject("AssetsUpdator").AddComponent<AssetsUpdator>();
            return confirm.transform.GetChild(1).gameObject;
        }

        /// <summary>
        /// Steps the engine loop until done holds, for at most frames frames. Tests assert the
        /// returned bool.
        /// </summary>
        static bool Run(Func<bool> done, int frames = 2000) => EngineLoop.RunUntil(done, frames, 0.05f, 2);

        static byte[] Bytes(int n)
        {
            var bytes = new byte[n];
            // Seeding with n makes the bytes repeatable: the same size always gives the same data,
            // and different sizes give different data.
            new System.Random(n).NextBytes(bytes);
            return bytes;
        }

        static string Md5(byte[] data, int from, int count)
        {
            // Returns the hash of count bytes starting at from, as lowercase hex without dashes.
            // This is the form written into the md5 map of update.json.
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data, from, count)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// nameText holds entry names and texts in pairs, so Zip("b.txt", "B3") gives one entry. An
        /// odd count throws at nameText[i + 1].
        /// </summary>
        static byte[] Zip(params string[] nameText)
        {
            var data = new MemoryStream();
            using (var zip = new ZipOutputStream(data))
                for (int i = 0; i < nameText.Length; i += 2)
                {
                    zip.PutNextEntry(new ZipEntry(nameText[i]));
                    byte[] bytes = Encoding.UTF8.GetBytes(nameText[i + 1]);
                    zip.Write(bytes, 0, bytes.Length);
                }
            // Read after the using block, so disposing the zip stream has already written the
            // central directory. MemoryStream.ToArray still works once the stream is closed.
            return data.ToArray();
        }

        /// <summary>
        /// Worked case: streaming lists a:1 b:1, remote lists a:1 b:2 c:1, and the persistent list
        /// has b:2. So a matches the packaged copy, b matches the persistent one, and c must be
        /// downloaded. The remote list is then cached as localfiles.txt, and its URL is saved under
        /// filesVer.
        /// </summary>
        [Fact]
        public void StartUpSortsTheFilesByTheirListsAndCompletes()
        {
            Streaming();
            Remote(1);
            File.WriteAllText(pd + "files.txt", J(Files("b:2")));
            Scene();
            Assert.True(Run(() => AssetsUpdator.IsReady));
            Assert.Equal(new[] { "status LoadingLocalVersionInfo", "completed" }, said);
            Assert.Equal(new[] { "b" }, AssetBundleManager.persistentFiles);
            Assert.Equal(new[] { "a" }, AssetBundleManager.streamingFiles);
            Assert.Equal(new[] { "c" }, AssetBundleManager.downloadFiles);
            Assert.Equal(J(Files("a:1 b:2 c:1")), File.ReadAllText(pd + "localfiles.txt"));
            Assert.Equal(cdn.Url("resource/2/files.txt"), PlayerPrefs.GetString("filesVer"));
        }

        /// <summary>
        /// There is no Streaming call, so streaming assets hold no update.json. Waiting for the
        /// error twice shows the updater retries instead of stopping.
        /// </summary>
        [Fact]
        public void MissingStreamingUpdateJsonRaisesErrorAndRetries()
        {
            Scene();
            Assert.True(Run(() => said.Count(s => s == "error ELoadStreamAssetsVersion") == 2, 200));
            Assert.False(AssetsUpdator.IsReady);
        }

        // Every round of asking for update.json fails (about 20 s): Load ends, Start retries and completes once it answers.
        [Fact]
        public void UnansweredUpdateJsonEndsTheLoadAndStartRetries()
        {
            Streaming();
            Scene();
            // Nothing is on the CDN yet, so only the log of a retry can be awaited. The frame cap
            // is high because each round takes a long time.
            Assert.True(Run(() => { lock (logs) return logs.Count(l => l.EndsWith("Updator:StartCheckLoad")) == 2; }, 30000));
            // Serving update.json now lets the next round succeed.
            Remote(1);
            Assert.True(Run(() => AssetsUpdator.IsReady));
        }

        /// <summary>
        /// Sets reviewing_version 5 in both update.json files and points reviewing_server_info_url
        /// at servers.json. A null servers argument leaves that file absent.
        /// </summary>
        void Reviewing(string servers)
        {
            Streaming(",'reviewing_version':5");
            Remote(1, $",'reviewing_version':5,'reviewing_server_info_url':'{cdn.Url("servers.json")}'");
            if (servers != null)
                cdn.Put("servers.json", servers);
            Scene();
        }

        // Without a ConnectTest object in the scene the test is skipped and the update completes.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReviewingBuildReadsTheServerListRunsTheConnectTestAndCompletes(bool connectTestInScene)
        {
            // Both connect-test addresses are CDN URLs that answer, so each check can log that it
            // was answered.
            string ip = cdn.Url("update.json"), domain = cdn.Url("resource/2/files.txt");
            Reviewing("{'server_list':[{'server_id':7,'server_name':'S7','is_new':true,'is_repaired':true,'region_id':2,"
                + $"'tcp_ip_port':['127.0.0.1:1'],'udp_ip_port':['127.0.0.1:2']}}],'connect_test':[{{'ip':['{ip}'],'domain':['{domain}']}}]}}");
            if (!connectTestInScene)
                UnityEngine.Object.DestroyImmediate(GameObject.Find("ConnectTest"));
            // With ConnectTest present, the wait also needs both "answered" log lines, so
            // completion alone does not end the run before the checks finish.
            Assert.True(Run(() => AssetsUpdator.IsReady && (!connectTestInScene || Logged(l => l.StartsWith("ConnectTest " + ip + " answered"))
                && Logged(l => l.StartsWith("ConnectTest " + domain + " answered")))));
            Assert.Equal(new[] { "status LoadingLocalVersionInfo", "status UpdateServerInfo", "completed" }, said);
            Assert.True(AssetsUpdator.s_IsReviewing);
            ServerAddress tcp = ServerInfo.Instance.tcp.Values.Single(), udp = ServerInfo.Instance.udp.Values.Single();
            // The server entry maps onto ServerAddress as follows: server_id to id, server_name to
            // name, is_new to isNew, is_repaired to repaired, region_id to region, and tcp_ip_port
            // to ipPorts. The UDP address is checked only for its id and udp_ip_port.
            Assert.Equal((7, "S7", true, true, 2, "127.0.0.1:1"), (tcp.id, tcp.name, tcp.isNew, tcp.repaired, tcp.region, tcp.ipPorts.Single()));
            Assert.Equal((7, "127.0.0.1:2"), (udp.id, udp.ipPorts.Single()));
        }

        [Theory]
        [InlineData("{'server_list':[]}")]
        [InlineData(null)]
        public void ReviewingBuildWithAnEmptyOrMissingServerListRaisesEUpdateServerInfo(string servers)
        {
            // Covers both an empty server_list and a missing servers.json.
            Reviewing(servers);
            Assert.True(Run(() => said.Contains("error EUpdateServerInfo"), 500));
            Assert.False(AssetsUpdator.IsReady);
        }

        [Fact]
        public void NewerApkIsDownloadedWholeAndHandedToTheActivityToInstall()
        {
            // 7 << 20 is 7 MiB.
            byte[] apk = Bytes(7 << 20);
            cdn.Put("apk/2118002/war_2.0.0.apk", apk);
            Streaming();
            // The URL carries $CHANNEL_ID while the file sits under apk/2118002. The byte
            // comparison below passes only if the download reached that file.
            Remote(1, $",'downdload_url':'{cdn.Url("apk/$CHANNEL_ID/war_2.0.0.apk")}'");
            // The dlls folder is created so the test can check that taking the APK path deletes
            // it.
            Directory.CreateDirectory(pd + "dlls");
            GameObject install = Scene();
            Assert.True(Run(() => install.activeSelf));
            Assert.True(apk.SequenceEqual(File.ReadAllBytes(pd + "war_2.0.0.apk")));
            Assert.False(Directory.Exists(pd + "dlls"));
            // The APK hook must be the second event recorded.
            Assert.Equal("apk 2.0.0", said[1]);
            Assert.Contains(said, s => s.StartsWith("download "));
            // Installing is a separate step: the activity call is recorded only after CallInstall,
            // and the update never reports ready.
            updator.CallInstall();
            Assert.Contains(Activity + "installApk(" + pd + "war_2.0.0.apk)", AndroidJavaObject.calls);
            Assert.False(AssetsUpdator.IsReady);
        }

        [Fact]
        public void NewerApkIsDownloadedInMd5CheckedPartsAndJoined()
        {
            byte[] apk = Bytes(7 << 20);
            cdn.Put("war_2.0.0.apk", apk);
            Streaming();
            // The md5 map splits the 7 MiB file into part 00, the first 6 MiB, and part 01, the
            // last 1 MiB. Each hash covers exactly that range.
            Remote(1, $",'downdload_url':'{cdn.Url("war_2.0.0.apk")}','md5':{{'00':'{Md5(apk, 0, 6 << 20)}','01':'{Md5(apk, 6 << 20, 1 << 20)}'}}");
            GameObject install = Scene();
            Assert.True(Run(() => install.activeSelf));
            Assert.True(apk.SequenceEqual(File.ReadAllBytes(pd + "war_2.0.0.apk")));
            // Only the joined APK may remain. A part file such as war_2.0.0.apk00 would also match
            // *.apk*.
            Assert.Equal(new[] { pd + "war_2.0.0.apk" }, Directory.GetFiles(pd, "*.apk*"));
            var progress = said.Where(s => s.StartsWith("download ")).Select(s => int.Parse(s.Split(' ', '/')[1])).ToList();
            Assert.NotEmpty(progress);
            // Download percentages must never go down and must end at or below 100.
            Assert.True(progress.SequenceEqual(progress.OrderBy(p => p)) && progress.Last() <= 100);
        }

        [Fact]
        public void PatchesAreDownloadedUnpackedAndListedThenTheAppReboots()
        {
            // This entry name climbs out to a sibling of the persistent folder. The test checks
            // that unpacking does not write the file there.
            string outside = "../" + Path.GetFileName(pd.TrimEnd('/')) + "-outside.txt";
            Streaming();
            // The local version is 1 and the remote is 3, so the test expects the patches for
            // versions 2 and 3 to be fetched, with $version in patch_url standing for each
            // version.
            Remote(3, $",'patch_url':'{cdn.Url("patch/$version/patch.json")}'");
            cdn.Put("patch/2/a.zip", Zip("x/a.txt", "A2", outside, "bad"));
            cdn.Put("patch/3/b.zip", Zip("b.txt", "B3"));
            // Each patch.json lists one file with hash h{v}, a total_size and the zip to fetch.
            // The listed hashes must end up in the persistent files.txt.
            foreach (var (v, file, zip, size) in new[] { (2, "x/a.txt", "a", 100), (3, "b.txt", "b", 200) })
                cdn.Put($"patch/{v}/patch.json", $"{{'list':{{'{file}':['h{v}',2]}},'total_size':{size},'patch_list':['{cdn.Url($"patch/{v}/{zip}.zip")}']}}");
            Scene();
            Assert.True(Run(() => AssetsUpdator.IsReady));
            Assert.Equal("A2", File.ReadAllText(pd + "x/a.txt"));
            Assert.Equal("B3", File.ReadAllText(pd + "b.txt"));
            Assert.False(File.Exists(pd + outside));
            hashCheck files = hashCheck.Parse(File.ReadAllText(pd + "files.txt"));
            Assert.Equal(new[] { "h2", "h3" }, new[] { files.list["x/a.txt"][0], files.list["b.txt"][0] });
            // Keeps every non-status, non-progress event, plus the final 200/200 progress and the
            // WaitingForExtraction status. Progress totals follow each patch's total_size: 0/100
            // during version 2 and 200/200 at the end of version 3.
            Assert.Equal(new[] { "dll True", "apk 2/a", "apk 3/b", "progress 200/200", "status WaitingForExtraction", "completed" },
                said.Where(s => !s.StartsWith("status") && !s.StartsWith("progress") || s.EndsWith("200/200") || s.EndsWith("Extraction")));
            Assert.Contains("progress 0/100", said);
            // After patching, the app shows a toast and then reboots. These must be the only two
            // calls on the activity.
            Assert.Equal(new[] { Activity + "toastMessage(The update is installed. The game restarts now.)", Activity + "reboot()" },
                AndroidJavaObject.calls.Where(c => c.StartsWith(Activity)));
        }

        [Fact]
        public void DownloadHelpersSaveTheFileAndReportZeroOrOne()
        {
            byte[] data = Bytes(5000);
            cdn.Put("f.apk", data);
            var host = new GameObject("host").AddComponent<ConnectTest>();
            var results = new List<string>();
            // The callback's first value is 0 when the file was saved and 1 when the URL has no
            // file.
            AssetsUpdator.DownloadApk_Async(host, cdn.Url("f.apk"), null, (r, i) => results.Add("whole " + r), pd + "w.apk");
            AssetsUpdator.DownloadApk_Async(host, cdn.Url("none.apk"), null, (r, i) => results.Add("missing " + r), pd + "m.apk");
            Assert.True(Run(() => results.Count == 2, 200));
            // Both downloads run at once and may finish in either order, so the results are sorted
            // before comparing.
            Assert.Equal(new[] { "missing 1", "whole 0" }, results.OrderBy(r => r));
            Assert.Equal(data, File.ReadAllBytes(pd + "w.apk"));
            // A failed download leaves no file behind.
            Assert.False(File.Exists(pd + "m.apk"));
        }

        [Fact]
        public void GetFileVerReadsTheListVersionAndPrintDnsLogsTheHostAddresses()
        {
            // The test expects the number in the resource/{n}/files.txt path segment.
            Assert.Equal(123, AssetsUpdator.GetFileVer("http://127.0.0.1/resource/123/files.txt"));
            AssetsUpdator.PrintDns("http://localhost/x");
            // Resolution is awaited through the log, and localhost must resolve to 127.0.0.1.
            Assert.True(Run(() => Logged(l => l.StartsWith("dns:") && l.EndsWith("|127.0.0.1")), 200));
        }

        [Fact]
        public void PersistentUpdateJsonNewerThanTheStreamingOneGivesTheVersionAndUpdateUrls()
        {
            Streaming();
            // The CDN serves update.json only at new/update.json. So the update completes only if
            // the URLs in the persistent update.json (version 3) are used instead of those in the
            // streaming one (version 1).
            Remote(3, at: "new/update.json");
            File.WriteAllText(pd + "update.json", J(Update(3, "new/update.json", 2, "")));
            Scene();
            Assert.True(Run(() => AssetsUpdator.IsReady, 1000));
            Assert.DoesNotContain("dll True", said);
        }

        [Fact]
        public void InnerFilesOfAWholePackageStandForTheRemoteListOfTheSameVersion()
        {
            Streaming(",'wholepackage':'true'");
            Remote(1, ",'use_inner_files':'true'", files: 1);
            // The remote files list is deleted, so completion shows that the streaming list stood
            // in for it. In that case no localfiles.txt is written.
            File.Delete(Path.Combine(cdn.Www, "resource/1/files.txt"));
            Scene();
            Assert.True(Run(() => AssetsUpdator.IsReady, 1000));
            Assert.True(Logged(l => l.EndsWith("Updator:remote hashStreamingAssets")));
            Assert.False(Logged(l => l.EndsWith("Updator:SkipRemoteHash")));
            Assert.Same(AssetBundleManager.hashStreamingAssets, AssetBundleManager.hashRemote);
            Assert.Equal(new[] { "a", "b" }, AssetBundleManager.streamingFiles.OrderBy(f => f));
            Assert.False(File.Exists(pd + "localfiles.txt"));
        }

        [Fact]
        public void CachedLocalfilesStandsForTheRemoteListOfTheSavedUrl()
        {
            Streaming();
            Remote(1);
            // With the remote list gone, completion relies on localfiles.txt, which is cached for
            // the URL saved under filesVer. Its d:1 entry is in neither the streaming nor the
            // persistent list, so d alone is downloaded.
            File.Delete(Path.Combine(cdn.Www, "resource/2/files.txt"));
            PlayerPrefs.SetString("filesVer", cdn.Url("resource/2/files.txt"));
            File.WriteAllText(pd + "localfiles.txt", J(Files("a:1 d:1")));
            Scene();
            Assert.True(Run(() => AssetsUpdator.IsReady, 1000));
            Assert.Equal(new[] { "d" }, AssetBundleManager.downloadFiles);
        }

        [Fact]
        public void PartWithAWrongMd5IsFetchedAgain()
        {
            // bad is served first, so the part's hash misses the expected one. The same URL then
            // serves good.
            byte[] good = Bytes(4000), bad = Bytes(4001);
            cdn.Put("p.apk", bad);
            int result = -1;
            AssetsUpdator.DownloadApk_Md5_Async(new GameObject().AddComponent<ConnectTest>(), cdn.Url("p.apk"), null, (r, i) => result = r, pd + "p.apk", "00", Md5(good, 0, 4000), 0, true);
            Assert.True(Run(() => Logged(l => l.EndsWith(" != " + Md5(good, 0, 4000))), 200));
            // A mismatched part must not be kept under the part name, which is the file name plus
            // the part key.
            Assert.False(File.Exists(pd + "p.apk00"));
            cdn.Put("p.apk", good);
            // The retry needs no further call; it succeeds once the CDN serves the right bytes.
            Assert.True(Run(() => result == 0, 300));
            Assert.Equal(good, File.ReadAllBytes(pd + "p.apk00"));
        }
    }
}
