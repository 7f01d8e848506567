using UnityEngine;

public class GestureHelpers
{
	//Helper method to get the game object selected via a gesture.
	public static GameObject GetGameObjectSelectedByGesture(Gesture gesture)
	{
        return gesture.Selection;
	}
	
	//Helper method to get the collider selected via a gesture.
	public static Collider GetColliderSelectedByGesture(Gesture gesture)
	{
		// The Unity bool conversion treats a destroyed selection as none.
		if (gesture != null && gesture.Selection)
		{
			return gesture.Hit.collider;
		}
		return null;
	}
	
	//Helper method to get the SFAttributes selected via a gesture.
	public static SfAttributes GetSFAttributeSelectedByGesture(Gesture gesture)
	{
		SfAttributes result = null;
		Collider colliderSelectedByGesture = GetColliderSelectedByGesture(gesture);
		if (colliderSelectedByGesture)
		{
			// Searches the collider's object and its parents, so the attributes may sit on an
			// ancestor.
			result = colliderSelectedByGesture.GetComponentInParent<SfAttributes>();
		}
		return result;
	}
	
	//Helper method to get the gameplay type selected via a gesture.
	public static SfAttributes.GamePlayType GetGamePlayTypeSelectedByGesture(Gesture gesture)
	{
		// None when nothing is selected or no SfAttributes is found.
		SfAttributes.GamePlayType result = SfAttributes.GamePlayType.None;
		SfAttributes sFAttributeSelectedByGesture = GetSFAttributeSelectedByGesture(gesture);
		if (sFAttributeSelectedByGesture)
		{
			result = sFAttributeSelectedByGesture.SF_GamePlayType;
		}
		return result;
	}
}
