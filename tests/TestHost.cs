/*
 * Points the stubbed Unity Application paths at the repository's 001_War folder and a fresh
 * temporary persistent folder, and resets the engine loop, so each test starts from the same
 * state.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class TestHost
{
    /// <summary>
    /// The caller file path that Source returns is this file, so the parent of its folder is the
    /// repository root.
    /// </summary>
    public static string RepoRoot { get; } = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Source()), ".."));

    static string Source([CallerFilePath] string path = "") { return path; }

    public static void Reset()
    {
        EngineLoop.Reset();
        Application.isPlaying = true;
        Application.isEditor = false;
        Application.dataPath = Path.Combine(RepoRoot, "001_War");
        Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "war-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
    }
}
