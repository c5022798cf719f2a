using System;
using UnityEngine;
using Utils;

namespace WELVOBEX
{
	public class Q1SDK
	{
        public class JsonInfo
        {
            public int CHANNEL_ID;
            public bool ENABLE_Q1_DEBUG_MODE;
        }

		private static bool init = false;
		private static bool debug = false;

		/// <summary>
		/// Initialization happens lazily on first access without a lock. It calls Resources.Load
		/// and creates a GameObject, so the first access belongs on Unity's main thread. A setup
		/// step that throws leaves no instance, so the next access starts again.
		/// </summary>
		public static IQ1SDK Instance {
			get {
                if (instance == null)
                {
                    U3D.Threading.Dispatcher.Initialize();
                    instance = new Q1SDK_Android();
                    if (instance != null)
                    {
                        try
                        {
                            instance.SetDebug(debug);
                            // Config, helper and analytics setup run only when Init returns true.
                            // The instance is returned either way unless a step throws.
                            init = instance.Init();
                            if (init)
                            {
                                // A missing game_config asset throws here and is caught below, so
                                // the later steps are skipped until a later access retries.
                                string data = Resources.Load<TextAsset>("game_config").text;
                                JsonInfo json_info = JsonUtility.FromJson<JsonInfo>(data);
                                debug = json_info.ENABLE_Q1_DEBUG_MODE;
                                instance.SetDebug(debug);

                                Q1Helper.CreateObject();

                                // ThinkingData starts only for these two channel ids. The debug
                                // flag chooses which app id is used.
                                if (json_info.CHANNEL_ID == 2118002 || json_info.CHANNEL_ID == 2118003) {
                                    string appid = "YOUR_DEBUG_APP_ID";
                                    if (!debug) {
                                        appid = "YOUR_RELEASE_APP_ID";
                                    }
                                    instance.InitThinkingDate(appid, "http://analytics.example");
                                }

                                string user_format = "\"first_pid\":{0},\"first_pid_name\":\"{1}\",\"first_radid\":\"{2}\",\"first_rsid\":\"{3}\"";
                                // With CHANNEL_ID 2118002 this yields
                                // {"first_pid":2118002,"first_pid_name":"","first_radid":"…","first_rsid":"…"}.
                                string user = "{" + string.Format(user_format, json_info.CHANNEL_ID, string.Empty, instance.GetRadid(), instance.GetRsid()) + "}";
                                instance.UserSetOnce(user);
                            }
                            else
                            {
                                Debug.LogWarning("Q1SDK initialization failed");
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.Log("WELVOBEX Init Exception: " + e.Message);
                            instance = null;
                        }
                    }
                }

				return instance;
			}
		}

		public static bool IsEnable()
		{
			return true;
		}

        private static IQ1SDK instance = null;
    }
}
