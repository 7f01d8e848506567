/*
 * Draws a segmented health bar for a WelvalioController. Start adds up the hits required across
 * every phase's weak spots, and the bar gets one cloned segment per hit, spread along the
 * background. Every frame, EvaluateHealth shows as many segments as there are hits remaining in
 * total. If no controller is assigned, the bar and the heart are hidden and no segments are made.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthBar : MonoBehaviour {

	public Image m_Background;
	public Image m_Segment;

	public WelvalioController m_WelvalioController;
	public GameObject m_Heart;

	/// <summary>
	/// Holds the clones in layout order, so index 0 is the leftmost segment; the array is created
	/// in InitHealtBar.
	/// </summary>
	GameObject[] m_Segments;
	public GameObject[] m_Indicators;

	/// <summary>
	/// The total hit count from Start. It stays fixed while m_nNumSegments is reused for the
	/// remaining count.
	/// </summary>
	int m_nMaxSegments;
	/// <summary>
	/// The 20 is overwritten in Start with the required-hit total before it is ever used.
	/// </summary>
	int m_nNumSegments = 20;

	void EvaluateHealth()
	{
		m_nNumSegments = 0;
		foreach (WelvalioController.PhaseData phaseData in m_WelvalioController.m_phaseData)
		{
			foreach ( WelvalioController.WeakspotData wData in phaseData.m_weakSpotData )
			{
				m_nNumSegments += wData.m_weakSpot.numHitsRemaining;
			}
		}

		// Segments are filled from the right end. Example: with a max of 10 and 7 hits remaining,
		// i = 1..7 activates indices 9..3 and indices 2..0 are hidden, so the bar empties from the
		// left.
		for ( int i = 1 ; i <= m_nMaxSegments ; i++ )
		{
			if ( i <= m_nNumSegments )
				m_Segments[m_nMaxSegments - i].SetActive(true);
			else
				m_Segments[m_nMaxSegments - i].SetActive(false);
		}
	}

	void InitHealtBar()
	{
		if (m_WelvalioController != null)
		{
			// Resizing the field from null allocates a new array of the required size.
			System.Array.Resize<GameObject>(ref m_Segments, m_nNumSegments);

			// The segments span 96.5% of the background's anchor width. Example: background
			// anchors 0..1 with 20 segments give a span of 0.965 and a step of 0.04825 between
			// segment left edges.
			float fBarWidth = (m_Background.rectTransform.anchorMax.x - m_Background.rectTransform.anchorMin.x) * 0.965f;
			float fAdvance = fBarWidth/m_nNumSegments;
			
			Vector2 anchorMin = m_Segment.rectTransform.anchorMin;
			Vector2 anchorMax = m_Segment.rectTransform.anchorMax;

			float fSegmentWidth = anchorMax.x - anchorMin.x;	

			RectTransform rectTransform = gameObject.GetComponent<RectTransform>();

			Rect SegmentRect = m_Segment.rectTransform.rect;
			Rect ScreenRect = rectTransform.rect;

			Vector2 vMin;
			Vector2 vMax;
			GameObject newSegment;

			// This scales the template's anchor width so that N segments together cover 96.5% of
			// this object's rect, measured in template-rect widths; it sets each clone's width,
			// while fAdvance sets the spacing.
			float fRatio = (ScreenRect.width *0.965f)/ SegmentRect.width;
			fRatio /= m_nNumSegments;

			for ( int i = 0 ; i < m_nNumSegments ; i++ )
			{
				newSegment = (GameObject)Instantiate(m_Segment.gameObject);
				newSegment.transform.SetParent(m_Segment.transform.parent, false);

				Image newImage = newSegment.GetComponent<Image>();

				newImage.rectTransform.localPosition = m_Segment.rectTransform.localPosition;
				newImage.rectTransform.localRotation = m_Segment.rectTransform.localRotation;
				newImage.rectTransform.localScale = m_Segment.rectTransform.localScale;
				
				newImage.rectTransform.position = m_Segment.rectTransform.position;
				newImage.rectTransform.right = m_Segment.rectTransform.right;

				newImage.rectTransform.sizeDelta = m_Segment.rectTransform.sizeDelta;
				
				vMin = anchorMin;
				vMin.x += fAdvance * i;
				newImage.rectTransform.anchorMin = vMin;
				
				vMax = anchorMax;
				vMax.x = vMin.x + fRatio * fSegmentWidth;

				newImage.rectTransform.anchorMax = vMax;

				m_Segments[i] = newSegment;
			}
			
			// The template is hidden so only the clones are visible.
			m_Segment.gameObject.SetActive(false);

			EvaluateHealth();
		}

		foreach (GameObject go in m_Indicators)
		{
			go.SetActive(true);
		}
	}

	// Use this for initialization
	void Start () {

		if (m_WelvalioController != null)
		{
			// This counts the hits required, not the hits remaining, so a boss that is already
			// damaged still gets a full-length bar with some segments empty.
			m_nNumSegments = 0;
			foreach (WelvalioController.PhaseData phaseData in m_WelvalioController.m_phaseData)
			{
				foreach ( WelvalioController.WeakspotData wData in phaseData.m_weakSpotData )
				{
					m_nNumSegments += wData.m_numHitsRequired;
				}
			}
	
			m_nMaxSegments = m_nNumSegments;
			
			InitHealtBar();
		}
		else
		{
			gameObject.SetActive(false);
			m_Heart.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Runs every frame, so hits on weak spots show up without any event from the controller.
		EvaluateHealth();
	}
}
