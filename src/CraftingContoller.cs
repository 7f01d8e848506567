/*
 * Holds references to two drawing boards, and both start methods are empty.
 */
using UnityEngine;

public class CraftingContoller : MonoBehaviour {
	
	public DrawingBoard		badgeCrafting;
	
	public DrawingBoard		helmetCrafting;
	
	public void StartCutout()
	{
	}
	
	public void StartHelmet()
	{
	}
	
}
