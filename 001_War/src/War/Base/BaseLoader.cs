using UnityEngine;

namespace War.Base
{
    public static class BaseLoader
    {
        public static string GetBasePersistentUrl()
        {
            return "file://" + Application.persistentDataPath.TrimEnd('/') + "/";
        }

        public static string GetStreamingAssetsPath()
        {
            return "file://" + Application.streamingAssetsPath.TrimEnd('/') + "/";
        }

        public static string GetPlatformFolderForAssetBundles()
        {
            // Any platform not listed here, the macOS editor among them, falls through to
            // "Android".
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor: return "Windows";
                default: return "Android";
            }
        }
    }
}
