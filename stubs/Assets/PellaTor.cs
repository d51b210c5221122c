// Stand-in of the hosting app's PellaTor library: where the web build lives (scheme, host,
// directory) and the Android intent extras. A run sets them from environment variables
// (README); with none set, files are read from the checkout and nothing is uploaded.
using System;

namespace PellaTor
{
    public static class ApplicationHandler
    {
        public static string Scheme = Setting("PELLATOR_SCHEME", "file");
        public static string Host = Setting("PELLATOR_HOST", string.Empty);
        static string directory = Setting("PELLATOR_DIRECTORY", null);
        /// <summary>Without a setting, the checkout's root as it is now.</summary>
        public static string Directory
        {
            get { return directory ?? UnityEngine.Host.DataRoot.TrimStart('/'); }
            set { directory = value; }
        }
        /// <summary>The Android data path; empty when not started by the Android app, and the extras are not read.</summary>
        public static string DataPath = Setting("PELLATOR_DATA_PATH", string.Empty);

        internal static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }
    }

    /// <summary>The intent extras, from PELLATOR_EXTRA_&lt;name&gt; variables.</summary>
    public static class AndroidJava
    {
        public static int GetIntExtra(string name)
        {
            int value;
            return int.TryParse(GetStringExtra(name), out value) ? value : -1;
        }

        public static string GetStringExtra(string name)
        {
            return ApplicationHandler.Setting("PELLATOR_EXTRA_" + name, null);
        }
    }
}
