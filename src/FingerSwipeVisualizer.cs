using UnityEngine;

/**
  This component uses a TrailRenderer and the FingerGestures.OnFingerEvent event to visually draw a path following the finger as it moves
  on the screen.
*/
public class FingerSwipeVisualizer : MonoBehaviour
{
	private bool m_fingerDown = true;
	public float m_depth;
	private Vector2 m_initialFingerDownPos;
	private Vector2 m_lastFingerPos;
	private bool m_firstPoint = true;
	private TrailRenderer m_trailRenderer;

	void Start()
	{
		FingerGestures.OnFingerEvent += OnFingerEvent;
		m_trailRenderer = GetComponentInChildren<TrailRenderer>();
	}

	void OnDestroy()
	{
		FingerGestures.OnFingerEvent -= OnFingerEvent;
	}

	void OnFingerEvent( FingerEvent fingerEvent )
	{
		// Swipe trails are suppressed while movie frames are being captured.
		if (CaptureMovieFrames.Instance != null)
			return;

		if (fingerEvent is FingerDownEvent)
		{
			m_fingerDown = true;
			m_firstPoint = true;
			m_trailRenderer.time = 0;
			m_initialFingerDownPos = fingerEvent.Position;
			m_lastFingerPos = fingerEvent.Position;
		}
		else if (fingerEvent is FingerUpEvent)
		{
			m_fingerDown = false;
		}
		else if (fingerEvent is FingerMotionEvent)
		{
			FingerMotionEvent fme = (fingerEvent as FingerMotionEvent);
			m_lastFingerPos = fingerEvent.Position;
		}

		if (m_fingerDown)
		{
			Vector3 newPos = new Vector3(m_lastFingerPos.x, m_lastFingerPos.y, m_depth);
			if (m_firstPoint)
			{ // miss off the first point, it is bad
				// The trail stays hidden until the finger has moved more than 64 pixels from where
				// it went down, then starts at the down point.
				if ((m_lastFingerPos - m_initialFingerDownPos).magnitude > 64)
				{ // only create trail after we have dragged away
					newPos = new Vector3(m_initialFingerDownPos.x, m_initialFingerDownPos.y, m_depth);
					m_firstPoint = false;
					// Time was zeroed on finger down so the old trail vanishes; restoring it here
					// lets the new trail persist.
					m_trailRenderer.time = 0.5f; // correct for only drawing after we drag
				}
				else
					return;
			}

			// account for size of screen
			float adjScale = (Screen.height * 0.5f);
			// Maps screen pixels to units where screen height spans -1 to 1, centred; on a
			// 1024x768 screen pixel (1024,384) becomes (1.33,0).
			newPos.x = (newPos.x - Screen.width * 0.5f) / adjScale;
			newPos.y = (newPos.y - Screen.height * 0.5f) / adjScale;

			m_trailRenderer.transform.position = newPos;
		}
	}
}
