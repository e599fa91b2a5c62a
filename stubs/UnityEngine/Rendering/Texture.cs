// Stand-in for UnityEngine.Texture, Texture2D and TextureFormat: a Texture2D keeps its pixels (row 0 at the bottom,
// as in Unity); LoadImage decodes with StbImageSharp, EncodeToJPG encodes with StbImageWriteSharp.
// Image files in the Resources folders load as Texture2D or Sprite through Resources.ImageLoader.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public class Texture2D : Texture
    {
        static readonly Color32 s_New = new Color32(205, 205, 205, 205);
        Color32[] m_Pixels;
        TextureFormat m_Format;

        /// <summary>Placeholder for missing art: 2x2 white.</summary>
        internal Texture2D() : this(2, 2) { Fill(new Color32(255, 255, 255, 255)); }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            m_Format = textureFormat;
            Allocate(width, height);
            Fill(s_New);
        }

        void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
        }

        void Fill(Color32 c) { for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(c); }

        Color32 Store(Color32 c)
        {
            if (m_Format == TextureFormat.RGB24) c.a = 255;
            return c;
        }

        static int Wrap(int v, int size) { return size == 0 ? 0 : ((v % size) + size) % size; }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            // Coordinates always wrap, as under Unity's default Repeat wrap mode; this stub has no
            // Clamp mode. With width 4, x = -1 reads column 3 and x = 5 reads column 1.
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public Color[] GetPixels()
        {
            var result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel = 0) { SetPixels(0, 0, m_Width, m_Height, colors, miplevel); }
        /// <summary>
        /// miplevel is ignored: the stub keeps one level, where Unity writes to the given mip.
        /// </summary>
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: array size does not match the block size.");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture size.");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + "," + y + " " + w + "x" + h + " in " + m_Width + "x" + m_Height + ")");
        }

        /// <summary>
        /// The body is empty here. Unity uploads the pixels to the GPU, builds mips on request and,
        /// with makeNoLongerReadable, drops the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Reads the screen into the texture; the stand-in has no renderer, so the screen is blank (opaque black).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int j = Math.Max(0, destY); j < Math.Min(m_Height, destY + h); j++)
                for (int i = Math.Max(0, destX); i < Math.Min(m_Width, destX + w); i++)
                    m_Pixels[j * m_Width + i] = Store(new Color32(0, 0, 0, 255));
        }

        /// <summary>Decodes a PNG or JPG image into the texture, which takes the image's size.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (image == null || image.Data == null) return false;
            // markNonReadable is ignored; in Unity it makes the loaded texture unreadable.
            m_Format = TextureFormat.RGBA32;
            Allocate(image.Width, image.Height);
            byte[] d = image.Data;
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    int p = row + x * 4;
                    m_Pixels[y * m_Width + x] = new Color32(d[p], d[p + 1], d[p + 2], d[p + 3]);
                }
            }
            return true;
        }

        byte[] TopDown(int components)
        {
            var data = new byte[m_Width * m_Height * components];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int p = ((m_Height - 1 - y) * m_Width + x) * components;
                    data[p] = c.r; data[p + 1] = c.g; data[p + 2] = c.b;
                }
            return data;
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDown(3), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Mathf.Clamp(quality, 1, 100));
            return ms.ToArray();
        }

#pragma warning disable CA2255 // the stand-in is the application's engine: image files must load from the first Resources.Load
        [ModuleInitializer]
        internal static void RegisterImageLoader() { Resources.ImageLoader = LoadImageFile; }
#pragma warning restore CA2255

        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };

        static Object LoadImageFile(string file, Type type)
        {
            if (!(type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))) return null;
            if (Array.IndexOf(s_ImageExtensions, Path.GetExtension(file).ToLowerInvariant()) < 0) return null;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
            tex.name = Path.GetFileNameWithoutExtension(file);
            if (type != typeof(Sprite)) return tex;
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }
}
