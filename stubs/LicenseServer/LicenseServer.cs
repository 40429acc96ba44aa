// Stand-in for the licensing server (licensing.example): answers LicenseManager's two endpoints and refuses every key as not found.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DrainPlanStandIns
{
    public static class LicenseServer
    {
        // Listens on 127.0.0.1:port (0: any free port; the bound address is in app.Urls).
        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.MapPost("/validateLicense", Refuse);
            app.MapPost("/CheckLicenseKeyValidity", Refuse);
            app.Start();
            return app;
        }

        // Every key is unknown: 404 with a "not found" message, which LicenseManager reads as "License key not found".
        private static async Task Refuse(HttpContext context)
        {
            string key = "";
            try
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                using (JsonDocument json = JsonDocument.Parse(body))
                {
                    key = json.RootElement.GetProperty("licenseKey").GetString();
                }
            }
            catch (Exception e) when (e is JsonException || e is System.Collections.Generic.KeyNotFoundException || e is InvalidOperationException)
            {
                key = "(none)";
            }
            Console.WriteLine("licence: " + context.Request.Path + " key " + key + " -> 404 not found");
            context.Response.StatusCode = 404;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync("{\"message\":\"License key not found.\"}");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5071;
            WebApplication app = Start(port);
            Console.WriteLine("Licence server stand-in (refuses every key) on " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
