using UnityEngine;
using System.Collections.Generic;

public static class GameObjectExtensions
{
    //Helper methood to remove all the components of a type in child game objects.
    public static void RemoveComponentsInChildren<T>(this GameObject go) where T : Component
    {
        List<Object> list = new List<Object>();
        // The search includes inactive children and go itself; DestroyImmediate removes them at
        // once, which also works in edit mode.
        T[] componentsInChildren = go.GetComponentsInChildren<T>(true);
        foreach (T item in componentsInChildren)
        {
            list.Add(item);
        }
        foreach (Object item2 in list)
        {
            Object.DestroyImmediate(item2);
        }
    }
	
	/// <summary>
	/// Returns the existing component of type T, or adds one; never adds a second.
	/// </summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T t = go.GetComponent<T>();
		// Unity's equality treats a destroyed component as missing, so a new one is added.
		if (t == null)
		{
			t = go.AddComponent<T>();
		}
		
		return t;
	}
	
	//Helper extension method mimitcing the behaviour of GetComponentInChildren without the limitation of being unable to include inactive objects 
	public static T GetComponentInChildren<T>(this GameObject go, bool includeInactive) where T : Component
	{
		if (!includeInactive) {
			return go.GetComponentInChildren<T>();
		} else {
			// The array starts with go itself when it has a T, then its children.
			var candidates = go.GetComponentsInChildren<T>(true);
			if (candidates.Length == 0) {
				return null;
			} else {
				return candidates[0];
			}
		}
	}
	
	//Helper extension method mimicking the behaviour of GetComponentInParent without the limitation of being unable to include inactive objects 
	public static T GetComponentInParent<T>(this GameObject go, bool includeInactive) where T : Component
	{
		if (!includeInactive) {
			return go.GetComponentInParent<T>();
		} else {
			var t = go.transform;
			// Walks from go itself to the root, whatever the active state.
			while (t != null) {
				var candidate = t.gameObject.GetComponent<T>();
				if (candidate != null) {
					return candidate;
				}
				t = t.parent;
			}
			return null;
		}
	}
}
