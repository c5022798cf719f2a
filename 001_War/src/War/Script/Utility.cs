using System;

namespace War.Script
{
    public static class Utility
    {
        // The host's profiler hooks (AssetsUpdator attaches Unity's Profiler).
        public static Action<string> OnBeginSample;
        public static Action OnEndSample;

        // True when version a is above b, comparing the dotted numbers one by one ("1.10" > "1.9"; "1.2" == "1.2.0").
        public static bool VersionIsHigher(string a, string b)
        {
            string[] pa = a.Split('.'), pb = b.Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                long.TryParse(i < pa.Length ? pa[i] : "0", out long x);
                long.TryParse(i < pb.Length ? pb[i] : "0", out long y);
                if (x != y)
                    return x > y;
            }
            return false;
        }
    }
}
