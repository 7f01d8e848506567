/*
 * A serializable key with object, int, float and string value slots.
 */
using UnityEngine;

[System.Serializable]
public class SectionStateDatum
{
	public string key;
	public UnityEngine.Object objValue;
	public int intValue;
	public float floatValue;
	public string stringValue = string.Empty;
}
