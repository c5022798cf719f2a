/*
 * Parses a JSON file list mapping each file to an array of hashes, compares files by their first
 * hash, and records updates as dirty. AssetsSync writes a dirty list back as files.txt under the
 * download path, in the same shape Parse reads. Every method that reads or writes the list locks
 * on the dictionary itself, so one thread can check and update entries while another serializes
 * them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;

namespace War.Base
{
    // A file list (files.txt or a version's patch list): {"list": {file: [hash, ...]}}.
    public class hashCheck
    {
        public Dictionary<string, string[]> list;
        public bool isDirty;

        public static hashCheck Parse(string text)
        {
            try
            {
                // A missing or non-object "list" gives null here, which returns null below.
                var files = (Json.Deserialize(text) as Dictionary<string, object>)?["list"] as Dictionary<string, object>;
                // One entry that is not an array rejects the whole text.
                if (files == null || files.Values.Any(v => !(v is List<object>)))
                    return null;
                // Array items are turned into strings: {"list":{"a":["x",12]}} gives "a" mapped to
                // ["x","12"].
                return new hashCheck { list = files.ToDictionary(kv => kv.Key, kv => ((List<object>)kv.Value).Select(x => System.Convert.ToString(x)).ToArray()) };
            }
            catch
            {
                // Malformed JSON yields null, the same result as a list of the wrong shape.
                return null;
            }
        }

        public bool CheckSame(string file, string[] other)
        {
            // Only the first hashes are compared; an unknown file or an empty array on either side
            // counts as different.
            lock (list)
                return list.TryGetValue(file, out string[] mine) && mine.Length > 0 && other != null && other.Length > 0 && mine[0] == other[0];
        }

        public void Update(string file, string[] value)
        {
            lock (list)
            {
                list[file] = value;
                // Marks the list for UpdateFileTxt to write out.
                isDirty = true;
            }
        }
    }

    public class AssetsSync
    {
        public static readonly AssetsSync Instance = new AssetsSync();
        public string m_BaseDownloadingPath;

        public void UpdateFileTxt(hashCheck files)
        {
            // Nothing is written while the list is clean or the download path is unset.
            if (files == null || !files.isDirty || string.IsNullOrEmpty(m_BaseDownloadingPath))
                return;
            lock (files.list)
            {
                File.WriteAllText(Path.Combine(m_BaseDownloadingPath, "files.txt"), ToJson(files));
                // The flag is cleared inside the lock, so an Update made during the write is not
                // lost.
                files.isDirty = false;
            }
        }

        public static string ToJson(hashCheck files)
        {
            // A null list is written as the JSON literal null.
            if (files == null)
                return "null";
            lock (files.list)
                return Json.Serialize(new Dictionary<string, object> { { "list", files.list.ToDictionary(kv => kv.Key, kv => (object)kv.Value.ToList<object>()) } });
        }
    }
}
