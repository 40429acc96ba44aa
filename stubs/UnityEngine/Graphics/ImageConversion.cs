// Stand-in for the Unity engine: ImageConversion, PNG and JPEG files to and from Texture2D (only the members DrainPlan calls).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Encodes and decodes images with the StbImage libraries. Rows are flipped because the texture
    /// keeps its bottom row first.
    /// </summary>
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.HasAlpha;
            StbImageWriteSharp.ColorComponents components = alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue;
            byte[] rows = TopDownRows(tex, alpha ? 4 : 3);
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(rows, tex.pixelWidth, tex.pixelHeight, components, stream);
                return stream.ToArray();
            }
        }

        // JPEG has no alpha; quality runs from 1 to 100.
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            byte[] rows = TopDownRows(tex, 3);
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(rows, tex.pixelWidth, tex.pixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
                return stream.ToArray();
            }
        }

        // Replaces the texture's size and pixels with a PNG or JPEG image; a PNG makes it RGBA32, a JPEG RGB24.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            bool png = data.Length >= 8 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47
                && data[4] == 0x0D && data[5] == 0x0A && data[6] == 0x1A && data[7] == 0x0A;
            bool jpeg = data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpeg)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0)
            {
                return false;
            }
            tex.format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            tex.Resize(image.Width, image.Height);
            byte[] pixels = tex.Pixels;
            int stride = image.Width * 4;
            for (int row = 0; row < image.Height; row++)
            {
                // The pixel buffer holds four bytes per pixel whatever the format, so a JPEG load
                // still copies RGBA rows, bottom row first.
                Buffer.BlockCopy(image.Data, row * stride, pixels, (image.Height - 1 - row) * stride, stride);
            }
            return true;
        }

        // The texture's pixels with the top row first, as image files store them.
        private static byte[] TopDownRows(Texture2D tex, int bytesPerPixel)
        {
            int w = tex.pixelWidth;
            int h = tex.pixelHeight;
            byte[] pixels = tex.Pixels;
            byte[] rows = new byte[w * h * bytesPerPixel];
            for (int y = 0; y < h; y++)
            {
                int s = (h - 1 - y) * w * 4;
                int d = y * w * bytesPerPixel;
                for (int x = 0; x < w; x++)
                {
                    rows[d] = pixels[s];
                    rows[d + 1] = pixels[s + 1];
                    rows[d + 2] = pixels[s + 2];
                    if (bytesPerPixel == 4)
                    {
                        rows[d + 3] = pixels[s + 3];
                    }
                    s += 4;
                    d += bytesPerPixel;
                }
            }
            return rows;
        }
    }
}
