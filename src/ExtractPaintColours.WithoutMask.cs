using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class ExtractPaintColours
{
	/// <summary>
	/// The three most used painted colours of the whole texture, most used first, with their pixel
	/// counts as weights. Black pixels count as unpainted; missing colours are white with weight 0.
	/// </summary>
	private static Color[] ExtractCommonColoursWithoutMask(Texture2D drawLayerTexture, out int[] colourWeights)
	{
		Color32[] drawPixels = drawLayerTexture.GetPixels32();
		List<ColorEntry> entries = new List<ColorEntry>();
		int last = -1;
		foreach (Color32 pixel in drawPixels)
		{
			if (pixel.r == 0 && pixel.g == 0 && pixel.b == 0)
			{
				continue;
			}
			// Painted areas come in runs, so the last colour found is tried first.
			if (last < 0 || !ColEq(entries[last].color, pixel))
			{
				last = entries.FindIndex(e => ColEq(e.color, pixel));
				if (last < 0)
				{
					last = entries.Count;
					entries.Add(new ColorEntry { color = pixel });
				}
			}
			ColorEntry entry = entries[last];
			entry.count++;
			entries[last] = entry;
		}
		// Stable, so equal counts keep the order first seen.
		List<ColorEntry> sorted = entries.OrderByDescending(e => e.count).ToList();
		Color[] colours = new Color[3];
		colourWeights = new int[3];
		for (int i = 0; i < 3; i++)
		{
			colours[i] = i < sorted.Count ? (Color)sorted[i].color : Color.white;
			colourWeights[i] = i < sorted.Count ? sorted[i].count : 0;
		}
		return colours;
	}
}
