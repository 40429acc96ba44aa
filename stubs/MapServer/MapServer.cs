// Stand-in for the static-map image service (maps.example): GET /staticmap?center=LAT,LON&zoom=Z&size=WxH&maptype=roadmap|hybrid
// answers a PNG of W x H pixels in one flat colour (roadmap light grey, hybrid dark green); no map is rendered.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DrainPlanStandIns
{
    public static class MapServer
    {
        private const int MaxSide = 4096;

        // Listens on 127.0.0.1:port (0: any free port; the bound address is in app.Urls).
        public static WebApplication Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + port);
            app.MapGet("/staticmap", Answer);
            app.Start();
            return app;
        }

        private static async Task Answer(HttpContext context)
        {
            IQueryCollection query = context.Request.Query;
            string mapType = query.ContainsKey("maptype") ? query["maptype"].ToString() : "roadmap";
            int width, height;
            bool valid = ParseSize(query["size"], out width, out height) && ParseCenter(query["center"])
                && (mapType == "roadmap" || mapType == "hybrid");
            Console.WriteLine("map: " + context.Request.QueryString + (valid ? " -> " + width + "x" + height + " " + mapType : " -> 400"));
            if (!valid)
            {
                context.Response.StatusCode = 400;
                await context.Response.WriteAsync("center=LAT,LON, size=WxH (1 to " + MaxSide + ") and maptype=roadmap|hybrid are needed.");
                return;
            }
            byte[] colour = mapType == "hybrid" ? new byte[] { 46, 84, 50 } : new byte[] { 232, 229, 222 };
            byte[] png = FlatPng(width, height, colour);
            context.Response.ContentType = "image/png";
            await context.Response.Body.WriteAsync(png, 0, png.Length);
        }

        private static bool ParseSize(string size, out int width, out int height)
        {
            width = height = 0;
            string[] parts = (size ?? "").Split('x');
            return parts.Length == 2
                && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out width)
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out height)
                && width > 0 && height > 0 && width <= MaxSide && height <= MaxSide;
        }

        private static bool ParseCenter(string center)
        {
            string[] parts = (center ?? "").Split(',');
            double lat, lon;
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon)
                && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180;
        }

        // A PNG of one colour, written by hand: every row is the same (filter 0, the pixels), deflated by zlib.
        private static byte[] FlatPng(int width, int height, byte[] rgb)
        {
            byte[] row = new byte[1 + width * 3];
            for (int x = 0; x < width; x++)
            {
                Buffer.BlockCopy(rgb, 0, row, 1 + x * 3, 3);
            }
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            byte[] header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bits per channel
            header[9] = 2; // RGB

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            Buffer.BlockCopy(data, 0, typed, 4, data.Length);
            byte[] number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number, 0, 4);
            png.Write(typed, 0, typed.Length);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(typed));
            png.Write(number, 0, 4);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5073;
            WebApplication app = Start(port);
            Console.WriteLine("Map image service stand-in (plain PNGs) on " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
