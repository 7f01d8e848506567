/*
 * Builds one layer mask per Mask value in the static constructor, before first use, and stores it
 * in a table. Each mask is the inverse of a set of ignored layers, so a raycast using it hits
 * every other layer.
 */
using UnityEngine;

public class LayerStateMasks
{
	public enum Mask
	{
		PathRayCast = 0,
		Projectile,
		ObjectPicking,
	};

	static int[] m_layerMasks;

	static LayerStateMasks()
	{
		// The size must match the number of Mask values, since GetMask indexes the table directly
		// by the enum's integer value.
		m_layerMasks = new int[3];

		int mask = 0;

		// The & 31 keeps the shift amount in 0–31; NameToLayer returns -1 for an unknown name,
		// which masks to 31.
		mask |= 1 << (LayerMask.NameToLayer("PickingAndWeaponCollision") & 31);
		mask |= 1 << (LayerMask.NameToLayer("Ignore Raycast") & 31);
		mask |= 1 << (LayerMask.NameToLayer("WorldTrigger") & 31);
		mask |= 1 << (LayerMask.NameToLayer("Hero") & 31);
		mask |= 1 << (LayerMask.NameToLayer("LevelTapHotspot") & 31);

		// Inverting turns the ignore list into the hit list, so path raycasts hit everything
		// except these five layers.
		m_layerMasks[(int)Mask.PathRayCast] = ~mask;

		// Layers to ignore for projectiles
		mask = 0;
		mask |= 1 << (LayerMask.NameToLayer("Hero") & 31);
		mask |= 1 << (LayerMask.NameToLayer("Ignore Raycast") & 31);
		mask |= 1 << (LayerMask.NameToLayer("WorldTrigger") & 31);
		mask |= 1 << (LayerMask.NameToLayer("LevelTapHotspot") & 31);

		m_layerMasks[(int)Mask.Projectile] = ~mask;

		// Layers to ignore for object picking
		mask = 0;
		mask |= 1 << (LayerMask.NameToLayer("Hero") & 31);
		mask |= 1 << (LayerMask.NameToLayer("Ignore Raycast") & 31);
		mask |= 1 << (LayerMask.NameToLayer("WorldTrigger") & 31);

		m_layerMasks[(int)Mask.ObjectPicking] = ~mask;
	}

	public static int GetMask(Mask mask)
	{
		return m_layerMasks[(int)mask];
	}
};
