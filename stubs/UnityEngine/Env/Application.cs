// Stand-in for the Unity engine: Application, NetworkReachability and RuntimePlatform (only the members DrainPlan calls).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Application reports a fixed Windows player that is never the editor and is always reachable
    /// over a local network. Its data folders sit under DataRoot, and each folder is created when
    /// its path is read.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2
    }

    public static class Application
    {
        private static string dataRoot;

        // Folder that holds dataPath, persistentDataPath and temporaryCachePath.
        // Default: the DRAINPLAN_DATA environment variable, else a "DrainPlan" folder under the local application data folder.
        internal static string DataRoot
        {
            get
            {
                if (string.IsNullOrEmpty(dataRoot))
                {
                    dataRoot = DefaultDataRoot();
                }
                return dataRoot;
            }
            set
            {
                dataRoot = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
            }
        }

        internal static string DefaultDataRoot()
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("DRAINPLAN_DATA");
            if (!string.IsNullOrEmpty(fromEnvironment))
            {
                return Path.GetFullPath(fromEnvironment);
            }
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(local))
            {
                local = Path.GetTempPath();
            }
            return Path.Combine(local, "DrainPlan");
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string dataPath
        {
            get { return Folder("DrainPlan_Data"); }
        }

        public static string persistentDataPath
        {
            get { return Folder("PersistentData"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("TemporaryCache"); }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.WindowsPlayer; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static event Func<bool> wantsToQuit;

        // Nothing is opened; the URL is printed.
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Func<bool> handlers = wantsToQuit;
            if (handlers != null)
            {
                foreach (Delegate handler in handlers.GetInvocationList())
                {
                    if (!((Func<bool>)handler)())
                    {
                        return;
                    }
                }
            }
            UnityStandIn.Engine.QuitRequested = true;
        }
    }
}
