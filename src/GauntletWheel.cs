/*
 * Holds settings for a wheel of scene buttons with eight button slots. The shown behaviour only
 * resets m_fTimer in Start and adds real frame time to it in each Update.
 */
using UnityEngine;

public class GauntletWheel : MonoBehaviour
{
	public GameObject Segment;
	public GameObject TitleMesh;
	public AnimationCurve SpinCurve;
	public LevelLoad.KnownScenes[] Scenes;
	
	public float Radius = 1.0f;
	public float ItemSize = 1.0f;
	public float fSpinRate = 1.0f;
	public float SelectedSize = 1.2f;

	private GameObject[] m_Buttons = new GameObject[8];
	private int m_nSelectedButton;
	
	private enum State
	{
		Idle,
		Show,
		Seek,
		Hide
	}
	
	private State m_eState;
	
  	private float m_fTimer = 0.0f;
	private float m_fSeekAngle = 0.0f;
	private float m_fSeekDifference = 0.0f;
	
	private GameObject m_ButtonParent;
	private float m_fStartAngle;
	
	void Start()
	{
   		m_fTimer = 0.0f;
		
	}
	
	
	void Update()
	{
		m_fTimer += TimingManager.realDeltaTime;

	}
}
