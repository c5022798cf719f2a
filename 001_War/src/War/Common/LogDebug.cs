/*
 * Two logging helpers: an extension that compares a Unity Object with null through Unity's own ==
 * operator, so a destroyed object also counts as null, and a log handler whose signature fits
 * Application.logMessageReceived. Each message becomes a line prefixed with its LogType.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace War.Common
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this Object obj)
        {
            return obj == null;
        }
    }

    // Keeps the last MAX_CACHED_COUNT log lines and, with EnableLogFile, appends each to persistentDataPath/log.txt.
    public class LogDebug
    {
        public static readonly LogDebug Instance = new LogDebug();
        public bool EnableLogFile;
        public int MAX_CACHED_COUNT = 1000;
        public readonly Queue<string> lines = new Queue<string>();

        public void HandleLog(string condition, string stackTrace, LogType type)
        {
            string line = "[" + type + "] " + condition;
            // One lock covers both the queue trim and the file append, so lines from several
            // threads are neither lost from the queue nor interleaved in the file.
            lock (lines)
            {
                lines.Enqueue(line);
                while (lines.Count > MAX_CACHED_COUNT)
                    lines.Dequeue();
                if (!EnableLogFile)
                    return;
                // A failed write is dropped, so the log handler never throws.
                try
                {
                    File.AppendAllText(Path.Combine(Application.persistentDataPath, "log.txt"), line + "\n");
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
