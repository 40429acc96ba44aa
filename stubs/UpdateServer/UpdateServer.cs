// Stand-in for the update server (updates.example): answers UpdateManager's endpoints from a releases data file and serves its downloads.
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DrainPlanStandIns
{
    public static class UpdateServer
    {
        // Listens on 127.0.0.1:port (0: any free port; the bound address is in app.Urls) and reads releasesPath on every request.
        public static WebApplication Start(int port, string releasesPath)
        {
            string path = Path.GetFullPath(releasesPath);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.MapGet("/getLatestAppVersion", context => Answer(context, path, "windows"));
            app.MapGet("/getLatestMacVersion", context => Answer(context, path, "mac"));
            app.MapGet("/getUpdatePreviewNotes", context => Answer(context, path, "releaseNotes"));
            app.MapGet("/getLatestUpdater", context => Answer(context, path, "updater"));
            app.MapGet("/downloads/{name}", context => Download(context, path));
            app.Start();
            return app;
        }

        // The named part of the releases data, as it stands in the file.
        private static async Task Answer(HttpContext context, string releasesPath, string part)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(releasesPath));
            JsonNode answer = data?[part];
            Console.WriteLine("updates: " + context.Request.Path + " -> " + (answer == null ? "404" : answer.ToJsonString()));
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer.ToJsonString());
        }

        // A file of the downloads folder beside the data file; NAME.zip of a folder NAME is zipped on the fly.
        private static async Task Download(HttpContext context, string releasesPath)
        {
            string name = (string)context.Request.RouteValues["name"];
            string folder = Path.Combine(Path.GetDirectoryName(releasesPath), "downloads");
            string file = Path.Combine(folder, name);
            byte[] body = null;
            if (Path.GetFileName(name) == name && File.Exists(file))
            {
                body = File.ReadAllBytes(file);
            }
            else if (Path.GetFileName(name) == name && name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && Directory.Exists(file.Substring(0, file.Length - 4)))
            {
                using (MemoryStream zip = new MemoryStream())
                {
                    ZipFile.CreateFromDirectory(file.Substring(0, file.Length - 4), zip);
                    body = zip.ToArray();
                }
            }
            Console.WriteLine("updates: " + context.Request.Path + " -> " + (body == null ? "404" : body.Length + " bytes"));
            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength = body.Length;
            await context.Response.Body.WriteAsync(body, 0, body.Length);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5072;
            string releases = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "releases.json");
            WebApplication app = Start(port, releases);
            Console.WriteLine("Update server stand-in on " + string.Join(" ", app.Urls) + ", releases from " + Path.GetFullPath(releases));
            app.WaitForShutdown();
        }
    }
}
