using UnityEngine;

/// <summary>
/// Per-object tags: gameplay role, object category and surface material.
/// </summary>
public class SfAttributes : MonoBehaviour
{
	public enum GamePlayType
	{
		None,
		BadGuy,
		LevelTapHotspot,
		Navigable,
	}

	// Any value but None blocks the view of an enemy (LiveEnemies).
	public enum ObjectType
	{
		None,
		StaticEnvironment,
		DynamicEnvironment,
		Destructible,
	}

	public enum SurfacePhysicsType
	{
		None,
		BreakableGlass,
		Tarmac,
	}

	public GamePlayType SF_GamePlayType;
	public ObjectType SF_ObjectType;
	public SurfacePhysicsType SF_SurfacePhysicsType;
}
