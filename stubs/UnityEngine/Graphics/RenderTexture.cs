// Stand-in for the Unity engine: RenderTexture, RenderTextureFormat, RenderTextureReadWrite and Graphics (only the members DrainPlan calls).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Render textures here are plain pixel buffers. GetTemporary always makes a new texture
    /// instead of reusing a pooled one, ReleaseTemporary frees its pixels, and Graphics.Blit copies
    /// or bilinearly rescales the source pixels on the CPU, with no material or shader.
    /// </summary>
    public enum RenderTextureFormat
    {
        Default = 7,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
    }

    // A texture the camera renders into; its pixels are what the camera's Render left there.
    public class RenderTexture : Texture
    {
        private static RenderTexture activeTexture;

        internal int depth;
        internal RenderTextureFormat format = RenderTextureFormat.Default;
        internal RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default;
        internal bool released;

        public RenderTexture(int width, int height, int depth)
            : base(width, height)
        {
            this.depth = depth;
            antiAliasing = 1;
        }

        public static RenderTexture active
        {
            get { return activeTexture; }
            set { activeTexture = value; }
        }

        public int antiAliasing { get; set; }

        public override int width
        {
            get { return pixelWidth; }
            set { Resize(value, pixelHeight); }
        }

        public override int height
        {
            get { return pixelHeight; }
            set { Resize(pixelWidth, value); }
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            RenderTexture texture = new RenderTexture(width, height, depthBuffer);
            texture.format = format;
            texture.readWrite = readWrite;
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (!ReferenceEquals(temp, null))
            {
                temp.Release();
            }
        }

        // Frees the pixels; the texture stays usable and starts cleared when used again.
        public void Release()
        {
            DropPixels();
            released = true;
        }

        // What the camera draws: the stand-in renders no geometry, so a render is the camera's clear colour.
        internal void FillInternal(Color c)
        {
            released = false;
            FillPixels(c);
        }
    }

    public static class Graphics
    {
        // Copies the source's pixels into dest, scaled with bilinear filtering to dest's size.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (ReferenceEquals(source, null) || ReferenceEquals(dest, null))
            {
                // A null source or destination does nothing here, while in Unity a null
                // destination blits to the screen.
                return;
            }
            int sw = source.pixelWidth;
            int sh = source.pixelHeight;
            int dw = dest.pixelWidth;
            int dh = dest.pixelHeight;
            if (sw == 0 || sh == 0 || dw == 0 || dh == 0)
            {
                return;
            }
            byte[] src = source.Pixels;
            byte[] dst = dest.Pixels;
            if (sw == dw && sh == dh)
            {
                Buffer.BlockCopy(src, 0, dst, 0, dst.Length);
                return;
            }
            for (int y = 0; y < dh; y++)
            {
                float v = Mathf.Clamp((y + 0.5f) * sh / dh - 0.5f, 0f, sh - 1);
                int y0 = (int)v;
                int y1 = Math.Min(y0 + 1, sh - 1);
                float fy = v - y0;
                for (int x = 0; x < dw; x++)
                {
                    float u = Mathf.Clamp((x + 0.5f) * sw / dw - 0.5f, 0f, sw - 1);
                    int x0 = (int)u;
                    int x1 = Math.Min(x0 + 1, sw - 1);
                    float fx = u - x0;
                    int d = (y * dw + x) * 4;
                    int i00 = (y0 * sw + x0) * 4;
                    int i10 = (y0 * sw + x1) * 4;
                    int i01 = (y1 * sw + x0) * 4;
                    int i11 = (y1 * sw + x1) * 4;
                    for (int c = 0; c < 4; c++)
                    {
                        float top = src[i00 + c] + (src[i10 + c] - src[i00 + c]) * fx;
                        float bottom = src[i01 + c] + (src[i11 + c] - src[i01 + c]) * fx;
                        dst[d + c] = (byte)Math.Round(top + (bottom - top) * fy);
                    }
                }
            }
        }
    }
}
