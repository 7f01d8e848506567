/*
 * Serializable data table, filled in the inspector, that maps suit body locations to lists of
 * progress items, each with a sprite, an outline sprite and one of seven layers.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class ProgressImageMap : MonoBehaviour 
{
	public enum Layer
	{
		Layer1,
		Layer2,
		Layer3,
		Layer4,
		Layer5,
		Layer6,
		Layer7
	}
	
	[System.Serializable]
	public struct ProgressItemImage
	{
		public string m_ProgressItemName;
		public Sprite m_Image;
		public Sprite m_OutlineImage;
		public Layer m_Layer;
	}
	
	[System.Serializable]
	public struct ProgressSuitItem
	{
		public ProgressItemSuitComponent.BodyLocation m_Location;
		public ProgressItemImage[] m_Items;
	}
	
	public ProgressSuitItem[] m_ImageMap;
}
