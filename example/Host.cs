// The host's part of the example: sets the paths a Unity player would give the scripts.
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Host
{
    public static string RepoRoot { get; private set; }

    public static void Init(string persistentDir = null, [CallerFilePath] string source = "")
    {
        RepoRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), ".."));
        Application.isPlaying = true;
        Application.dataPath = Path.Combine(RepoRoot, "001_War");
        Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
        Application.persistentDataPath = Path.GetFullPath(persistentDir ?? Path.Combine(RepoRoot, "example", "persistent"));
        Directory.CreateDirectory(Application.persistentDataPath);
    }
}
