/*
 * Finds a named UI object anywhere under this object with a depth-first search that checks each
 * node before its children, so the first match in that order wins.
 */
using UnityEngine;


public class UIInterface : Singleton<UIInterface> 
{
	public GameObject GetUIComponent(string name)
	{
		// If no object has the name, FindRecursive returns null and reading gameObject throws.
		GameObject retObj = FindRecursive(transform,name).gameObject;

		return retObj;
	}
	
	private Transform FindRecursive(Transform t, string name)
	{
		if (t.name == name)
		{
			return t;
		}
		else
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform result = FindRecursive(t.GetChild(i), name);
				
				if (result != null)
				{
					return result;
				}
			}
		}
		
		return null;
	}
}
