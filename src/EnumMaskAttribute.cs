/*
 * Inspector attribute that only stores the Type passed to its constructor.
 */
using UnityEngine;
using System;

public class EnumMaskAttribute : PropertyAttribute
{
	public Type propType;
	public EnumMaskAttribute(Type aType)
	{
		propType = aType;
	}
}
