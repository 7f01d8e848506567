/*
 * Pops up an orb count at a world position and animates it for m_lifeTime seconds of game time,
 * then hides itself. Height, scale and alpha each come from a curve. It starts hidden and is
 * reused through Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrbsAwarded : MonoBehaviour
{
	public float m_lifeTime = 3.0f;
	public float m_yPosScale = 50.0f;
	public AnimationCurve m_alpha;
	public AnimationCurve m_scale;
	public AnimationCurve m_yPos;
	
	private ScoreNumbers m_scoreNumbers = null;
	private RectTransform m_transform;
	
	private float m_life;
	
	private Vector3 m_position;

	// Use this for initialization
	void Awake() 
	{
		m_scoreNumbers = this.gameObject.GetComponentInChildren<ScoreNumbers>();
		m_transform = this.gameObject.GetComponentInChildren<RectTransform>();
	}
	
	void Start()
	{
		this.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update() 
	{
		m_life += TimingManager.gameDeltaTime;
		
		// Set clamps the fraction, so the frame that passes m_lifeTime draws the end state before
		// hiding.
		Set(m_life/m_lifeTime);
		
		if(m_life > m_lifeTime)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	public void Show(Vector3 worldPos, int numOrbs)
	{
		m_scoreNumbers.NumberSet = 1;
		m_position = worldPos;
		m_scoreNumbers.SetValue(numOrbs.ToString());
		
		m_life = 0.0f;
		Set(0.0f);
		
		this.gameObject.SetActive(true);
	}
	
	void Set(float time)
	{
		time = Mathf.Clamp01(time);
		
		Vector3 screenPos = m_position;
		
		// The point is projected every frame, so the number follows it as the camera moves. A
		// curve value of 0.5 times the default scale of 50 lifts it 25 pixels.
		screenPos = Singleton<CameraManager>.Instance.theCamera.WorldToScreenPoint(screenPos);
		
		screenPos.y += m_yPos.Evaluate(time) * m_yPosScale;
		
		m_transform.position = screenPos;
		
		float scale = m_scale.Evaluate(time);
		m_transform.localScale = new Vector3(scale, scale, 1.0f);
		
		float fAlpha = m_alpha.Evaluate(time);
		
		m_scoreNumbers.SetAlpha(fAlpha);
	}
}
