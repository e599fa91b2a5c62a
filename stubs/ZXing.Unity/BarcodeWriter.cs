// Stand-in for the Unity build of ZXing.Net (zxing.unity.dll): BarcodeWriter whose Write returns Color32[]
// for Texture2D.SetPixels32, on the NuGet ZXing.Net's BarcodeWriter<T> (BitMatrix from its MultiFormatWriter).
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    /// <summary>Renders a barcode as Color32 pixels (Format and Options from BarcodeWriterGeneric).</summary>
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }
}

namespace ZXing.Rendering
{
    /// <summary>Black modules on white, rows in Unity texture order (row 0 at the bottom).</summary>
    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32 Foreground { get; set; } = new Color32(0, 0, 0, 255);
        public Color32 Background { get; set; } = new Color32(255, 255, 255, 255);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var result = new Color32[matrix.Width * matrix.Height];
            int last = matrix.Height - 1;
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    result[matrix.Width * (last - y) + x] = matrix[x, y] ? Foreground : Background;
                }
            }
            return result;
        }
    }
}
