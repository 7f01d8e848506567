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
	public readonly string name;
	public GroupAttribute(string name) { this.name = name; }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class HovertipAttribute : Attribute
{
	public readonly string text;
	public HovertipAttribute(string text) { this.text = text; }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class PopupAttribute : Attribute
{
	public readonly string[] options;
	public PopupAttribute(params string[] options) { this.options = options; }
}
