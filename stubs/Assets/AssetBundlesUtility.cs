// Stand-in of the AssetBundle Manager's Utility: the platform folder name of built bundles.
namespace AssetBundles
{
    public static class Utility
    {
        public static string GetPlatformName()
        {
            return "StandaloneLinux64";
        }
    }
}
