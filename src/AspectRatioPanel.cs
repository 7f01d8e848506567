/*
 * Narrows a UI element's horizontal anchors so its content keeps a 4:3 proportion on wider
 * screens. Awake stores the element's original anchors once, then calls Reaspect. Reaspect always
 * recomputes from those stored values rather than the current anchors, so calling it again does
 * not shrink the element further. Screens at 4:3 or narrower leave the anchors untouched.
 */
using UnityEngine;

[AddComponentMenu("UI/Aspect Correct")]
public class AspectRatioPanel : MonoBehaviour
{
	public enum AspectAlignment
	{
		Left,
		Right,
		Centre
	}

	public AspectAlignment m_Alignment;
	
	/// <summary>
	/// The anchors as authored, captured in Awake; Reaspect depends on Awake having run first.
	/// </summary>
	private Vector2 m_vMin;
	private Vector2 m_vMax;
	
	public bool m_bEnabled = true;

	public void Reaspect()
	{
		CanvasRenderer thisRenderer = gameObject.GetComponent<CanvasRenderer>();
		if (thisRenderer)
		{
			RectTransform rt = (RectTransform)thisRenderer.transform;
			
			// Example: 1920x1080 gives 1.778, so ratio = 1.333/1.778 = 0.75. With authored anchors
			// x 0..1, Left gives max.x 0.75, Centre gives an inset of 0.125 (x 0.125..0.875), and
			// Right gives min.x 0.25.
			float screenAspect = (float)Screen.width/(float)Screen.height;
			
			//enforce 4:3 aspect in ui for widescreen
			if (screenAspect > 1.35f)
			{
				float gameAspect = 4/3f;
				
				float width = m_vMax.x - m_vMin.x;
				
				float ratio = gameAspect / screenAspect;

				switch (m_Alignment)
				{
				case AspectAlignment.Left:
					Vector2 newMax = m_vMin;
					newMax.x += width * ratio;
					newMax.y = m_vMax.y;
					rt.anchorMax = newMax;
					break;
				case AspectAlignment.Centre:
					// Half of the removed width comes off each side, so the centre of the anchor
					// span stays put.
					float inset = (width -(width * ratio)) /2.0f;

					Vector2 newMax2 = m_vMax;
					newMax2.x -=  inset;
					rt.anchorMax = newMax2;

					newMax2 = m_vMin;
					newMax2.x +=  inset;

					rt.anchorMin = newMax2;
					break;
				case AspectAlignment.Right:
					Vector2 newMin = m_vMax;
					newMin.x -= width * ratio;
					newMin.y = m_vMin.y;
					rt.anchorMin = newMin;
					break;
				}
			}
		}
	}
	
	void Awake()
	{
		CanvasRenderer thisRenderer = gameObject.GetComponent<CanvasRenderer>();
		if (thisRenderer)
		{
			RectTransform rt = (RectTransform)thisRenderer.transform;
			m_vMin = rt.anchorMin;
			m_vMax = rt.anchorMax;
			
			if (m_bEnabled)
				Reaspect();
		}
	}
}
