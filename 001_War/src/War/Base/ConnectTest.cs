using System.Collections;
using UnityEngine;

namespace War.Base
{
    // Checks that the player reaches the game's hosts: asks both addresses and logs what came back.
    public class ConnectTest : MonoBehaviour
    {
        public void SendRequest(string url1, string url2)
        {
            StartCoroutine(Ask(url1));
            StartCoroutine(Ask(url2));
        }

        IEnumerator Ask(string url)
        {
            using (var www = new WWW(url))
            {
                yield return www;
                if (www.error != null)
                    LogHelpBase.LogError("ConnectTest " + url + " failed: " + www.error);
                else
                    LogHelpBase.LogMessage("ConnectTest " + url + " answered " + www.bytesDownloaded + " bytes");
            }
        }
    }
}
