/*
 * Keeps a resolution preset and explicit width and height values in sync every frame, including in
 * the editor.
 */
using UnityEngine;

/// <summary>
/// Because of ExecuteInEditMode, Update runs in edit mode, so Inspector edits take effect without
/// entering Play mode.
/// </summary>
[ExecuteInEditMode]
public class GameWindowResolution : MonoBehaviour
{
	public enum KnownResolutions
	{
		Custom,
		iPhone4,
		iPhone5,
		iPad,
		Aspect16x9_720p
	}
	
	public float scale = 1.000000f;
	public int xResolution = 1280;
	public int yResolution = 720;
	[SerializeField]
	public GameWindowResolution.KnownResolutions knownResolution = GameWindowResolution.KnownResolutions.Aspect16x9_720p;
	
	/// <summary>
	/// Snapshots of the last seen values; Update detects changes by comparing against them.
	/// </summary>
	private GameWindowResolution.KnownResolutions lastSetResolution;
	
	private int lastXResolution;
	
	private int lastYResolution;
	
	/// <summary>
	/// Seeding the snapshots here keeps the first Update from treating the initial values as a
	/// change.
	/// </summary>
	private void Start()
	{
		lastSetResolution = knownResolution;
		lastXResolution = xResolution;
		lastYResolution = yResolution;
	}
	
	private void Update()
	{
		// A newly chosen preset overwrites the width and height, e.g. iPad sets 1024 x 768.
		if (knownResolution != lastSetResolution)
		{
			lastSetResolution = knownResolution;
			switch (knownResolution)
			{
			// Custom keeps whatever width and height are already set.
			case KnownResolutions.Custom:
			default:
				break;
			case KnownResolutions.iPhone4:
				xResolution = 960;
				yResolution = 640;
				break;
			case KnownResolutions.iPhone5:
				xResolution = 1136;
				yResolution = 640;
				break;
			case KnownResolutions.iPad:
				xResolution = 1024;
				yResolution = 768;
				break;
			case KnownResolutions.Aspect16x9_720p:
				xResolution = 1280;
				yResolution = 720;
				break;
			}
			// Refreshing the snapshots keeps the check below from flipping the new preset straight
			// back to Custom.
			lastXResolution = xResolution;
			lastYResolution = yResolution;
		}
		// Editing the width or height by hand switches the preset to Custom.
		if (lastXResolution != xResolution || lastYResolution != yResolution)
		{
			lastXResolution = xResolution;
			lastYResolution = yResolution;
			knownResolution = KnownResolutions.Custom;
		}
	}
	
	public void Go()
	{
	}
}
