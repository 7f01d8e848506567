using UnityEngine;

/// <summary>
/// Tells the gauntlet whether it can grab (and pull its user to) or carry and throw this object.
/// </summary>
public class CollisionTypes : MonoBehaviour
{
	public enum BasicType
	{
		Grabbale,
		Throwable,
	}

	public BasicType type;
}
