// Stand-in for the Unity engine: Texture, Texture2D and TextureFormat (only the members DrainPlan calls).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    // Pixels are kept as RGBA bytes, row 0 at the bottom as in Unity.
    public class Texture : Object
    {
        internal int pixelWidth;
        internal int pixelHeight;
        private byte[] pixelData;

        internal Texture(int width, int height)
        {
            pixelWidth = Math.Max(0, width);
            pixelHeight = Math.Max(0, height);
        }

        public virtual int width
        {
            get { return pixelWidth; }
            set { throw new NotSupportedException("The width of this kind of texture can't be set."); }
        }

        public virtual int height
        {
            get { return pixelHeight; }
            set { throw new NotSupportedException("The height of this kind of texture can't be set."); }
        }

        // The RGBA bytes, made (cleared) when first needed.
        internal byte[] Pixels
        {
            get
            {
                if (pixelData == null)
                {
                    pixelData = new byte[pixelWidth * pixelHeight * 4];
                }
                return pixelData;
            }
            set { pixelData = value; }
        }

        internal void Resize(int width, int height)
        {
            pixelWidth = Math.Max(0, width);
            pixelHeight = Math.Max(0, height);
            pixelData = null;
        }

        internal void DropPixels()
        {
            pixelData = null;
        }

        // Whether the format keeps alpha; without it every stored alpha is 255.
        internal virtual bool HasAlpha
        {
            get { return true; }
        }

        internal Color GetPixelInternal(int x, int y)
        {
            if (x < 0 || y < 0 || x >= pixelWidth || y >= pixelHeight)
            {
                return Color.clear;
            }
            byte[] p = Pixels;
            int i = (y * pixelWidth + x) * 4;
            return new Color32(p[i], p[i + 1], p[i + 2], p[i + 3]);
        }

        internal void FillPixels(Color color)
        {
            Color32 c = color;
            byte alpha = HasAlpha ? c.a : (byte)255;
            byte[] p = Pixels;
            for (int i = 0; i < p.Length; i += 4)
            {
                p[i] = c.r;
                p[i + 1] = c.g;
                p[i + 2] = c.b;
                p[i + 3] = alpha;
            }
        }
    }

    public class Texture2D : Texture
    {
        internal TextureFormat format;
        internal bool mipChain;
        internal int applyCount;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : base(width, height)
        {
            format = textureFormat;
            this.mipChain = mipChain;
        }

        internal override bool HasAlpha
        {
            get { return format != TextureFormat.RGB24; }
        }

        // Uploads the pixels to the GPU in Unity; here they are already where they are read from.
        public void Apply()
        {
            applyCount++;
        }

        // The bytes in the texture's own format, bottom row first.
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            int bytesPerPixel = format == TextureFormat.RGB24 ? 3 : 4;
            int count = pixelWidth * pixelHeight;
            if (data.Length < count * bytesPerPixel)
            {
                throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            byte[] p = Pixels;
            for (int i = 0; i < count; i++)
            {
                int s = i * bytesPerPixel;
                int d = i * 4;
                p[d] = data[s];
                p[d + 1] = data[s + 1];
                p[d + 2] = data[s + 2];
                p[d + 3] = bytesPerPixel == 4 ? data[s + 3] : (byte)255;
            }
        }

        // Copies the source rectangle of the active render texture (pixel units, origin bottom left) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                // Unity reads the screen's back buffer here; the stand-in has no screen image.
                return;
            }
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            byte[] src = from.Pixels;
            byte[] dst = Pixels;
            bool keepAlpha = HasAlpha;
            for (int row = 0; row < h; row++)
            {
                int fy = sy + row;
                int ty = destY + row;
                // Rows and columns that fall outside either texture are skipped without a message,
                // whereas Unity logs an error when the rectangle reads outside the source.
                if (fy < 0 || fy >= from.pixelHeight || ty < 0 || ty >= pixelHeight)
                {
                    continue;
                }
                for (int col = 0; col < w; col++)
                {
                    int fx = sx + col;
                    int tx = destX + col;
                    if (fx < 0 || fx >= from.pixelWidth || tx < 0 || tx >= pixelWidth)
                    {
                        continue;
                    }
                    int s = (fy * from.pixelWidth + fx) * 4;
                    int d = (ty * pixelWidth + tx) * 4;
                    dst[d] = src[s];
                    dst[d + 1] = src[s + 1];
                    dst[d + 2] = src[s + 2];
                    dst[d + 3] = keepAlpha ? src[s + 3] : (byte)255;
                }
            }
        }
    }
}
