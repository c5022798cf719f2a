// The asset updater as the start-up scene runs it: the scene objects AssetsUpdator looks up, the updater itself,
// and the update CDN (nginx on loopback, started here over stubs/cdn/www unless something already listens).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using War;
using War.Base;

public static class UpdateExample
{
    /// <summary>
    /// Loopback port for the CDN. StartCdn reuses any server that already answers here and
    /// otherwise starts nginx on it with this number filled into the config.
    /// </summary>
    const int CdnPort = 18790;

    // update [streamingAssetsDir] [persistentDir]; an empty argument keeps the default folder.
    public static int Run(string[] args)
    {
        // Host.Init has to come before the streaming-assets override, because Init sets
        // streamingAssetsPath itself and would overwrite a value assigned earlier. Its argument
        // chooses persistentDataPath: the second command-line argument when it is given and not
        // empty, else the default folder.
        Host.Init(args.Length > 1 && args[1] != "" ? args[1] : null);
        if (args.Length > 0 && args[0] != "")
            Application.streamingAssetsPath = Path.GetFullPath(args[0]);
        Console.WriteLine("streaming assets: " + Application.streamingAssetsPath);
        Console.WriteLine("persistent data:  " + Application.persistentDataPath);
        // StartCdn gives null when the port already answered, so the finally block only stops an
        // nginx that this run started. It waits for that process to exit before Run returns.
        Process cdn = StartCdn(Path.Combine(Host.RepoRoot, "stubs", "cdn"));
        try
        {
            return Play();
        }
        finally
        {
            if (cdn != null)
            {
                cdn.Kill();
                cdn.WaitForExit();
            }
        }
    }

    static int Play()
    {
        // The start-up scene: splash image, install prompt (second child), connect test.
        Transform parent = null;
        // Each new object becomes the child of the previous one, giving
        // StartupCanvas/Bg/Model/UILoginBg/imgLoginBg. After the loop, parent is imgLoginBg, and
        // that is where the splash RawImage goes.
        foreach (string name in new[] { "StartupCanvas", "Bg", "Model", "UILoginBg", "imgLoginBg" })
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            parent = go.transform;
        }
        RawImage splash = parent.gameObject.AddComponent<RawImage>();
        var confirm = new GameObject("ConfirmRoot");
        foreach (string name in new[] { "Tip", "Install" })
        {
            var child = new GameObject(name);
            child.transform.SetParent(confirm.transform, false);
            child.SetActive(false);
        }
        new GameObject("ConnectTest").AddComponent<ConnectTest>();

        var errors = new Dictionary<AssetsUpdator.ErrCode, int>();
        bool errorRepeated = false;
        AssetsUpdator.OnStatusChanged = s => Say("status " + s);
        AssetsUpdator.OnProgress = (current, total) => Say("OnProgress " + current + "/" + total);
        AssetsUpdator.OnDownload = (current, total) => Say("OnDownload " + current + "/" + total);
        AssetsUpdator.StartDownloadApk = version => Say("StartDownloadApk " + version);
        AssetsUpdator.IsUpdateDll = yes => Say("IsUpdateDll " + yes);
        AssetsUpdator.OnCompleted = () => Say("OnCompleted");
        // The handler keeps a count for each error code. n is the count from before this report,
        // so errorRepeated turns true on the second report of any one code, for example a code
        // reported twice even with others between.
        AssetsUpdator.OnError = (code, message) =>
        {
            Say("OnError " + code + " " + message);
            errors.TryGetValue(code, out int n);
            errors[code] = n + 1;
            errorRepeated |= n > 0;
        };

        var updator = new GameObject("AssetsUpdator").AddComponent<AssetsUpdator>();
        GameObject install = confirm.transform.GetChild(1).gameObject;
        // Ends when ready, at the install prompt, when an error repeats, or 300 frames after an error with nothing since.
        Func<bool> stalled = () => errors.Count > 0 && Time.frameCount - lastSaid > 300;
        // stalled measures frames since lastSaid, which every Say updates. Any status, progress or
        // error message therefore restarts the 300-frame wait, and the wait only applies once at
        // least one error has been recorded.
        EngineLoop.RunUntil(() => AssetsUpdator.IsReady || errorRepeated || install.activeSelf || stalled(), 6000, 1f / 30, 5);

        bool ok = AssetsUpdator.IsReady;
        // Reaching the install prompt counts as success: the install call is made, and the extra
        // frames below let its effects reach the report.
        if (install.activeSelf)
        {
            Say("install prompt shown; pressing it");
            updator.CallInstall();
            ok = true;
        }
        else if (!ok)
            Say(errorRepeated ? "stopped: an error repeated" : stalled() ? "stopped: nothing since the error" : "stopped: not ready in time");
        EngineLoop.RunFrames(30, 1f / 30);

        Say("ready " + AssetsUpdator.IsReady + ", reviewing " + AssetsUpdator.s_IsReviewing);
        Say("splash texture " + (splash.texture != null ? splash.texture.width + "x" + splash.texture.height : "none"));
        Say("SDK calls:");
        foreach (string call in AndroidJavaObject.calls)
            Say("  " + call);
        Say("ServerInfo (tcp):");
        foreach (var s in ServerInfo.Instance.tcp.Values)
            Say("  " + s.id + " " + s.name + " new=" + s.isNew + " repaired=" + s.repaired + " region=" + s.region + " " + string.Join(",", s.ipPorts));
        foreach (var s in ServerInfo.Instance.udp.Values)
            Say("  udp " + s.id + " " + string.Join(",", s.ipPorts));
        Say("files current in persistent storage: " + string.Join(", ", AssetBundleManager.persistentFiles));
        Say("files current in streaming assets:   " + string.Join(", ", AssetBundleManager.streamingFiles));
        Say("files to download:                   " + string.Join(", ", AssetBundleManager.downloadFiles));
        EngineLoop.Reset();
        Say("persistent storage:");
        string root = Application.persistentDataPath;
        // Files are sorted by full path and shown relative to the persistent root.
        // Substring(root.Length + 1) drops the root and the separator after it; Host.Init passes
        // the root through GetFullPath, so it carries no trailing separator.
        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f))
            Say("  " + file.Substring(root.Length + 1) + " (" + new FileInfo(file).Length + " bytes)");
        // The exit code is 0 when the updater is ready or reached the install prompt, and 1
        // otherwise. Program uses 2 for a usage error.
        return ok ? 0 : 1;
    }

    /// <summary>
    /// Frame number of the latest Say; stalled reads it to measure silence.
    /// </summary>
    static int lastSaid;

    static void Say(string text)
    {
        lastSaid = Time.frameCount;
        Console.WriteLine("[update] " + text);
    }

    static bool Listening(int port)
    {
        try
        {
            using (var client = new TcpClient())
            {
                client.Connect("127.0.0.1", port);
                return true;
            }
        }
        catch (SocketException)
        {
            return false;
        }
    }

    // nginx over stubs/cdn/www with stubs/cdn/nginx.conf filled in; null when the port already answers.
    static Process StartCdn(string cdnDir)
    {
        if (Listening(CdnPort))
            return null;
        // The folder name carries the process id, so each run gets its own filled-in config and
        // error log. The placeholders @PORT@, @ROOT@ and @TMP@ in the template are replaced before
        // nginx reads it.
        string tmp = Path.Combine(Path.GetTempPath(), "war-cdn-" + Process.GetCurrentProcess().Id);
        Directory.CreateDirectory(tmp);
        string conf = File.ReadAllText(Path.Combine(cdnDir, "nginx.conf"))
            .Replace("@PORT@", CdnPort.ToString()).Replace("@ROOT@", Path.Combine(cdnDir, "www")).Replace("@TMP@", tmp);
        File.WriteAllText(Path.Combine(tmp, "nginx.conf"), conf);
        var nginx = Process.Start(new ProcessStartInfo("nginx", "-p " + tmp + " -e " + Path.Combine(tmp, "error.log") + " -c " + Path.Combine(tmp, "nginx.conf")) { UseShellExecute = false });
        // Waits up to 50 × 100 ms = 5 s for the port to answer. The process is returned even if it
        // never answers, and no error is raised here.
        for (int i = 0; i < 50 && !Listening(CdnPort); i++)
            System.Threading.Thread.Sleep(100);
        Say("CDN: nginx on 127.0.0.1:" + CdnPort + " over " + Path.Combine(cdnDir, "www"));
        return nginx;
    }
}
