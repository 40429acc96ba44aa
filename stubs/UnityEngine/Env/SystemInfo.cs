// Stand-in for the Unity engine: SystemInfo and OperatingSystemFamily as a Windows player reports them (only the members DrainPlan calls).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum OperatingSystemFamily
    {
        MacOSX = 1,
        Windows = 2
    }

    public static class SystemInfo
    {
        private static string deviceId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                // Derived from the machine and user names.
                if (deviceId == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    deviceId = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return deviceId;
            }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get { return OperatingSystemFamily.Windows; }
        }

        // Megabytes of video memory of a common discrete card.
        public static int graphicsMemorySize
        {
            get { return 4096; }
        }

        public static int maxTextureSize
        {
            get { return 16384; }
        }
    }
}
