// Stand-in for the Pimp My Editor inspector package: its base class and field attributes only shape the
// editor's inspector, so here they are plain.
using System;
using UnityEngine;

public class PimpedMonoBehaviour : MonoBehaviour
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class GroupAttribute : Attribute
{
	public GroupAttribute(string name) { }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class HovertipAttribute : Attribute
{
	public HovertipAttribute(string text) { }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class PopupAttribute : Attribute
{
	public PopupAttribute(params string[] options) { }
}
