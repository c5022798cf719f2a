/*
 * Small shared helpers: a text lookup lazily loaded from a JSON table in Resources, MD5 hex
 * hashing, a file read, IPv6 host rewriting for URLs, and log wrappers that both print helpers
 * pass through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using MiniJSON;
using UnityEngine;

namespace War.Base
{
    // Texts by key from Resources/i18n.json ({"key": "text"}).
    public static class I18NManager
    {
        static Dictionary<string, object> table;

        public static string GetText(string key)
        {
            // The table loads on the first call and is then kept; a missing or non-object file
            // gives an empty table, so later calls do not load it again.
            if (table == null)
            {
                TextAsset asset = Resources.Load<TextAsset>("i18n");
                table = (asset != null ? Json.Deserialize(asset.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
            }
            // An absent key returns the key itself, so GetText("ok") gives "ok" when the table has
            // no entry for it.
            return table.TryGetValue(key, out object text) ? Convert.ToString(text) : key;
        }
    }

    public static class AlgorithmUtils
    {
        public static string HashMD5(byte[] data)
        {
            // Each byte becomes two lowercase hex digits, so the 16-byte digest gives a
            // 32-character string.
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }

    public static class FileEd
    {
        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }

    public static class IP
    {
        // On an IPv6-only network the host answers with IPv6 addresses alone: use the first of them.
        public static string Url2IPv6(string url)
        {
            try
            {
                var uri = new Uri(url);
                // File URLs, and hosts already written as IP addresses, come back unchanged
                // without a DNS lookup.
                if (uri.IsFile || IPAddress.TryParse(uri.Host, out _))
                    return url;
                IPAddress[] addresses = Dns.GetHostAddresses(uri.Host);
                // If the lookup returns nothing, or any IPv4 address, the network can still reach
                // the host by name, so the URL is kept.
                if (addresses.Length == 0 || addresses.Any(a => a.AddressFamily != AddressFamily.InterNetworkV6))
                    return url;
                // An IPv6 literal must be bracketed in a URI host; UriBuilder keeps the scheme,
                // port and path.
                return new UriBuilder(uri) { Host = "[" + addresses[0] + "]" }.Uri.ToString();
            }
            catch (Exception)
            {
                // A malformed URL or a failed lookup falls back to the original URL.
                return url;
            }
        }
    }

    public static class LogHelpBase
    {
        public static void LogMessage(object message)
        {
            Debug.Log(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            // With no arguments the format is logged as it stands, so braces in plain messages do
            // not reach string.Format.
            Debug.LogError(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public static class StringEx
    {
        public static void print(params object[] args)
        {
            // The arguments are joined with single spaces and the ends trimmed.
            LogHelpBase.LogMessage(string.Join(" ", args).Trim());
        }
    }

    public static class ObjEx
    {
        public static void Print(params object[] args)
        {
            LogHelpBase.LogMessage(string.Join(" ", args).Trim());
        }
    }
}
