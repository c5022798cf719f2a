using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace War.Base
{
    public class CCallbackResponse
    {
        public string text;
        public string url;
    }

    // Asks a set of URLs on a worker thread, round after round (at most timeout rounds) until the callback sets
    // finish; the callback gets this object, on that thread, after each answer kept in Cache. Once the rounds
    // run out, finish is set too, so a caller waiting on it stops.
    public class RockHttp
    {
        public int timeout;
        public Action<object> callback;
        public Dictionary<string, CCallbackResponse> Cache = new Dictionary<string, CCallbackResponse>();
        public volatile bool finish;
        string name;
        string[] urls = new string[0];

        public void SetUrls(string name, string[] urls)
        {
            this.name = name;
            this.urls = urls;
        }

        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = "RockHttp " + name }.Start();
        }

        void Run()
        {
            for (int round = 0; round < timeout && !finish; round++)
            {
                if (round > 0)
                    Thread.Sleep(1000);
                for (int k = 0; k < urls.Length; k++)
                {
                    // Start from the host AssetBundleManager.DNS_IND chooses.
                    string url = urls[(AssetBundleManager.DNS_IND + k) % urls.Length];
                    string text;
                    try
                    {
                        WebRequest request = WebRequest.Create(url);
                        request.Timeout = AssetBundleManager.GetTimeout(round) * 1000;
                        using (WebResponse response = request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            text = reader.ReadToEnd();
                    }
                    catch (Exception e)
                    {
                        LogHelpBase.LogError("RockHttp " + name + " " + url + ": " + e.Message);
                        continue;
                    }
                    Cache[url] = new CCallbackResponse { text = text, url = url };
                    callback?.Invoke(this);
                    if (finish)
                        return;
                }
            }
            finish = true;
        }
    }
}
