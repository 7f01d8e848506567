/*
 * Four float-field structs mirror Unity's Vector2, Vector3, Vector4 and Quaternion and are marked
 * serializable. Each has implicit conversions in both directions, so a Unity value can be assigned
 * to the struct and read back without casts, and every conversion copies the components one to
 * one.
 */
using UnityEngine;

[System.Serializable]
public struct SVector2 {
	[SerializeField]
	public float x;
	[SerializeField]
	public float y;
	
	/// <summary>
	/// Because the conversions are implicit both ways, an SVector2 field can take a Vector2
	/// directly and can be passed wherever a Vector2 is expected.
	/// </summary>
	public static implicit operator Vector2(SVector2 val)
	{
		return new Vector2(val.x, val.y);
	}
	
	public static implicit operator SVector2(Vector2 val)
	{
		// new zero-fills every field, and each field is then overwritten from the source.
		SVector2 ret = new SVector2();
		ret.x = val.x;
		ret.y = val.y;
		return ret;
	}
}

[System.Serializable]
public struct SVector3 {
	[SerializeField]
	public float x;
	[SerializeField]
	public float y;
	[SerializeField]
	public float z;
	
	public static implicit operator Vector3(SVector3 val)
	{
		return new Vector3(val.x, val.y, val.z);
	}
	
	public static implicit operator SVector3(Vector3 val)
	{
		SVector3 ret = new SVector3();
		ret.x = val.x;
		ret.y = val.y;
		ret.z = val.z;
		return ret;
	}
}

[System.Serializable]
public struct SVector4 {
	[SerializeField]
	public float x;
	[SerializeField]
	public float y;
	[SerializeField]
	public float z;
	[SerializeField]
	public float w;
	
	public static implicit operator Vector4(SVector4 val)
	{
		return new Vector4(val.x, val.y, val.z, val.w);
	}
	
	public static implicit operator SVector4(Vector4 val)
	{
		SVector4 ret = new SVector4();
		ret.x = val.x;
		ret.y = val.y;
		ret.z = val.z;
		ret.w = val.w;
		return ret;
	}
}

/// <summary>
/// Components are copied as they are, with no normalization, so a non-unit Quaternion stays
/// non-unit through a round trip.
/// </summary>
[System.Serializable]
public struct SQuaternion {
	[SerializeField]
	public float x;
	[SerializeField]
	public float y;
	[SerializeField]
	public float z;
	[SerializeField]
	public float w;
	
	public static implicit operator Quaternion(SQuaternion val)
	{
		return new Quaternion(val.x, val.y, val.z, val.w);
	}
	
	public static implicit operator SQuaternion(Quaternion val)
	{
		SQuaternion ret = new SQuaternion();
		ret.x = val.x;
		ret.y = val.y;
		ret.z = val.z;
		ret.w = val.w;
		return ret;
	}
}
