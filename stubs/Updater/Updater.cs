// Stand-in for the DrainPlan Updater: takes the version and the download link, downloads the link into Updates/<version> of the program's data folder (DRAINPLAN_DATA, else beside itself) and prints what it did; it installs nothing.
using System;
using System.IO;
using System.Net.Http;

namespace DrainPlanStandIns
{
    public static class Updater
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("DrainPlanUpdater: usage: DrainPlanUpdater <version> <download link>");
                return 2;
            }
            string version = args[0];
            Uri link = new Uri(args[1]);
            string data = Environment.GetEnvironmentVariable("DRAINPLAN_DATA");
            string folder = Path.Combine(string.IsNullOrEmpty(data) ? AppContext.BaseDirectory : data, "Updates", version);
            string file = Path.Combine(folder, Path.GetFileName(link.LocalPath));
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    byte[] body = client.GetByteArrayAsync(Mapped(link)).GetAwaiter().GetResult();
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(file, body);
                    Console.WriteLine("DrainPlanUpdater: update to " + version + ": downloaded " + link + " (" + body.Length + " bytes) to " + file);
                    return 0;
                }
            }
            catch (HttpRequestException e)
            {
                Console.Error.WriteLine("DrainPlanUpdater: update to " + version + ": download of " + link + " failed: " + e.Message);
                return 1;
            }
        }

        // A host named in DRAINPLAN_HOSTS ("updates.example=127.0.0.1:5072,...") is reached over http at that address.
        private static Uri Mapped(Uri link)
        {
            string setting = Environment.GetEnvironmentVariable("DRAINPLAN_HOSTS") ?? "";
            foreach (string entry in setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), link.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri("http://" + pair[1].Trim() + link.PathAndQuery);
                }
            }
            return link;
        }
    }
}
