/*
 * Holds a fixed palette of static read-only colours, each parsed once from an RGB or RGBA hex
 * string by a private helper when the class is first used.
 */
using UnityEngine;
using System.Globalization;

public class BrandColors
{
    /// <summary>
    /// Reads two hex digits per channel in R, G, B order; strings shorter than six characters or
    /// with non-hex digits throw, and any length other than eight leaves alpha at 255.
    /// </summary>
    static Color FromHex(string hex)
    {
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
        }

        // Color32 converts implicitly to Color, scaling each byte from 0–255 to 0–1, so a byte of
        // 128 becomes about 0.502.
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// F33929FF
    /// </summary>
    public static readonly Color Red = FromHex("F33929FF");

    /// <summary>
    /// 4C772FFF
    /// </summary>
    public static readonly Color Green = FromHex("4C772FFF");

    /// <summary>
    /// 0D61A6FF
    /// </summary>
    public static readonly Color Blue = FromHex("0D61A6FF");

    /// <summary>
    /// F3642CFF
    /// </summary>
    public static readonly Color Orange = FromHex("F3642CFF");

    /// <summary>
    /// F1F1F1FF
    /// </summary>
    public static readonly Color White = FromHex("F1F1F1FF");

    /// <summary>
    /// FDD031FF
    /// </summary>
    public static readonly Color Yellow = FromHex("FDD031FF");

    public BrandColors()
    {
    }
}
