/*
 * Derives representative paint colours from a drawn texture. Extract hands its work to
 * ExtractCommonColoursWithoutMask. The masked variant instead averages the drawn colours within
 * each region of a mask painted red, green, blue or black.
 */
using UnityEngine;

public static partial class ExtractPaintColours
{
	private struct ColorEntry
	{
		public int count;

		public Color32 color;
	}

	/// <summary>
	/// The order of this array fixes the order of the returned means. Black is matched, but it is
	/// never returned.
	/// </summary>
	private static Color[] targetMaskColours = new Color[4]
	{
		new Color(1f, 0f, 0f),
		new Color(0f, 1f, 0f),
		new Color(0f, 0f, 1f),
		new Color(0f, 0f, 0f)
	};

	/// <summary>
	/// The cast to Vector3 drops alpha, so this is RGB distance, at most about 1.73 for colours in
	/// the 0 to 1 range.
	/// </summary>
	private static float ColourDiff(Color col1, Color col2)
	{
		return Vector3.Distance((Vector4)col1, (Vector4)col2);
	}

	public static Color[] Extract(Texture2D drawLayerTexture, out int[] colourWeights)
	{
		return ExtractCommonColoursWithoutMask(drawLayerTexture, out colourWeights);
	}

	/// <summary>
	/// Compares RGB only and ignores alpha.
	/// </summary>
	private static bool ColEq(Color32 col1, Color32 col2)
	{
		if (col1.r == col2.r && col1.g == col2.g)
		{
			return col1.b == col2.b;
		}
		return false;
	}

	private static Color[] ExtractMeanColoursWithMask(Texture2D drawLayerTexture, Texture2D regionColourMask)
	{
		Color32[] maskPixels = regionColourMask.GetPixels32();
		Color32[] drawPixels = drawLayerTexture.GetPixels32();
		int maskWidth = regionColourMask.width;
		int maskHeight = regionColourMask.height;
		int drawWidth = drawLayerTexture.width;
		int drawHeight = drawLayerTexture.height;
		Vector3[] colourSums = new Vector3[targetMaskColours.Length];
		float[] colourCounts = new float[targetMaskColours.Length];
		for (int i = 0; i < maskWidth; i++)
		{
			for (int j = 0; j < maskHeight; j++)
			{
				// Scales mask coordinates to draw coordinates; for example, mask width 256 and
				// draw width 512 map i = 10 to drawX = 20.
				int drawX = Mathf.Clamp(i * drawWidth / maskWidth, 0, drawWidth - 1);
				int drawY = Mathf.Clamp(j * drawHeight / maskHeight, 0, drawHeight - 1);
				Color maskColour = maskPixels[i + j * maskWidth];
				Color drawColour = drawPixels[drawX + drawY * drawWidth];
				// Pure black drawn pixels count as unpainted and are skipped.
				if (drawColour.r != 0f || drawColour.g != 0f || drawColour.b != 0f)
				{
					// 100 is larger than any RGB distance, so a nearest target is always found.
					float bestDiff = 100f;
					int bestIndex = -1;
					for (int k = 0; k < targetMaskColours.Length; k++)
					{
						float diff = ColourDiff(maskColour, targetMaskColours[k]);
						if (diff < bestDiff)
						{
							bestDiff = diff;
							bestIndex = k;
						}
					}
					if (bestIndex != -1)
					{
						colourSums[bestIndex] += (Vector3)(Vector4)drawColour;
						colourCounts[bestIndex]++;
					}
				}
			}
		}
		for (int l = 0; l < targetMaskColours.Length; l++)
		{
			if (colourCounts[l] == 0f)
			{
				// A region with no painted pixels reports white.
				colourSums[l] = (Vector4)Color.white;
				continue;
			}
			colourSums[l] *= 1f / colourCounts[l];
		}
		return new Color[3]
		{
			(Vector4)colourSums[0],
			(Vector4)colourSums[1],
			(Vector4)colourSums[2]
		};
	}
}
