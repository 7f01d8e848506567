/*
 * Converts colours to and from a hue, saturation and lightness triple packed in a Vector3 as x, y
 * and z, each in 0..1. Lightness here is weighted luma (0.3, 0.59, 0.11) rather than the mean of
 * max and min. The reverse conversion shifts all channels so the output's luma matches the
 * requested lightness. HueToRGBComponent supplies one channel at a time for that reverse path.
 */
using UnityEngine;

public class RGBToHSL
{
    public static Vector3 ConvertRGBToHSL(Color c)
    {
        //Based on RGB2HSL

        float fMin = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
        float fMax = Mathf.Max(Mathf.Max(c.r, c.g), c.b);
        float delta = fMax - fMin;
        float hue = 0f;
        float sat = 0f;

        // For example, pure red gives 0.3 and white gives 1.
        float luminance = 0.3f * c.r + 0.59f * c.g + 0.11f * c.b;

        // A spread of 0.001 or less counts as grey, so hue and saturation stay 0.
        if (delta > 0.001f)
        {
            if (luminance < 0.5f)
            {
                sat = delta / (fMin + fMax);
            }
            else
            {
                sat = delta / (2f - fMax - fMin);
            }

            // Dividing by delta is only reached when delta is positive, because delta > 0.001.
            float deltaR = ((fMax - c.r) / 6f + delta * 0.5f) / delta;
            float deltaG = ((fMax - c.g) / 6f + delta * 0.5f) / delta;
            float deltaB = ((fMax - c.b) / 6f + delta * 0.5f) / delta;

            // For pure red, fMax 1 and delta 1 give deltaR 0.5 and deltaG = deltaB = 0.6667, so
            // the hue is 0.
            if (c.r == fMax)
            {
                hue = deltaB - deltaG;
            }
            else if (c.g == fMax)
            {
                hue = 0.33333333333f + deltaR - deltaB;
            }
            else
            {
                hue = 0.66666666667f + deltaG - deltaR;
            }

            // The sector offsets plus differences can fall just outside 0..1, so one wrap brings
            // the hue back into range.
            if (hue < 0f)
                hue += 1f;
            else if (hue > 1f)
                hue -= 1f;
        }
        return new Vector3(hue, sat, luminance);
    }

    // again based on HSL2RGB
    public static Color ConvertHSLToRGB(Vector3 hsl)
    {
        float h = hsl.x;
        float s = hsl.y;
        float l = hsl.z;
        float r = 0f;
        float g = 0f;
        float b = 0f;

        // Treats near-zero saturation as grey, with every channel equal to l.
        if (s <= 0.001f)
        {
            r = l;
            g = l;
            b = l;
        }
        else
        {
            float v2;
            if (l < 0.5f)
            {
                v2 = l * (1f + s);
            }
            else
            {
                v2 = (l + s) - (l * s);
            }

            float v1 = 2f * l - v2;

            // The red and blue channels sample the hue shifted by plus and minus a third.
            r = HueToRGBComponent(v1, v2, h + (1f / 3f));
            g = HueToRGBComponent(v1, v2, h);
            b = HueToRGBComponent(v1, v2, h - (1f / 3f));
        }

        // Adds the gap between l and the computed colour's luma to every channel, then clamps. For
        // example, HSL (0, 1, 0.3) first gives (0.6, 0, 0) with luma 0.18, so 0.12 is added,
        // giving (0.72, 0.12, 0.12).
        float lum = l - (0.3f * r + 0.59f * g + 0.11f * b);
        r = Mathf.Clamp01(r + lum);
        g = Mathf.Clamp01(g + lum);
        b = Mathf.Clamp01(b + lum);

        return new Color(r, g, b);
    }

    /// <summary>
    /// Wraps h once into 0..1, then rises linearly from v1 to v2 over the first sixth, holds v2
    /// until one half, falls back to v1 by two thirds, and stays at v1 after that.
    /// </summary>
    private static float HueToRGBComponent(float v1, float v2, float h)
    {
        if (h < 0f)
            h += 1f;
        else if (h > 1f)
            h -= 1f;

        if (((h * 6f) < 1f))
        {
            return (v1 + (v2 - v1) * 6f * h);
        }
        if (((h * 2f) < 1f))
        {
            return (v2);
        }
        if (((h * 3f) < 2f))
        {
            return (v1 + (v2 - v1) * ((2f / 3f) - h) * 6f);
        }
        return (v1);
    }
}
