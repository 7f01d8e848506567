using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Finds which PickableObject a screen position falls on: the one whose tap area (its size on
/// screen, at least m_minNormScreenSize) holds the position, nearest first.
/// </summary>
public class ObjectPicker : Singleton<ObjectPicker>
{
	// Every enabled PickableObject; kept by PickableObject.
	internal static List<PickableObject> ms_pickableObjects = new List<PickableObject>();

	public PickableObject PickObject(Vector2 screenPos)
	{
		Camera cam = Camera.main;
		if (cam == null)
		{
			return null;
		}

		HeroAutoTargeting weapon = Singleton<TheGame>.Instance.hero.activeAutoTargetingWeapon;

		PickableObject picked = null;
		float closestDist = float.MaxValue;
		foreach (PickableObject po in ms_pickableObjects)
		{
			if (!po.m_canPickWhenTargeted && weapon != null && weapon.IsTargeted(po.gameObject))
			{
				continue;
			}

			Vector3 centre = po.transform.position;
			float size = 0f;
			Renderer renderer = po.GetComponentInChildren<Renderer>();
			if (renderer != null)
			{
				Bounds bounds = renderer.bounds;
				centre = bounds.center;
				Vector3 edge = cam.WorldToScreenPoint(centre + cam.transform.right * bounds.extents.magnitude);
				size = 2f * (edge - cam.WorldToScreenPoint(centre)).magnitude / Screen.height;
			}

			Vector3 screenPoint = cam.WorldToScreenPoint(centre);
			if (screenPoint.z <= 0f)
			{
				continue;
			}

			float dist = (new Vector2(screenPoint.x, screenPoint.y) - screenPos).magnitude / Screen.height;
			if (dist <= 0.5f * Mathf.Max(size, po.m_minNormScreenSize) && dist < closestDist)
			{
				closestDist = dist;
				picked = po;
			}
		}
		return picked;
	}

	// The list outlives scenes and must be cleared between them.
	public static void EndOfScene_Destroy()
	{
		ms_pickableObjects.Clear();
		instance = null;
	}
}
