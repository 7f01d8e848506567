/*
 * Inspector data for crafting part roots: the required camera mode and zoom override, plus before
 * and after transforms for moving once upgraded.
 */
using UnityEngine;

public class CardboardPartRootBase : MonoBehaviour
{
	
	public CraftingCamera.CraftingCameraMode m_requiredCraftingCameraMode;
	public float m_craftingCameraMaxZoomOverride;
}

public class CardboardPartRoot : CardboardPartRootBase
{
	public string PartName;
	public bool m_moveAfterUpgrade = false;
	public Transform m_transformBefore;
	public Transform m_transformAfter;
	public CardboardPartRoot m_partWhichMovesWhenIAppear;
}
