/*
 * Slides this UI element from its starting position to the target image's position along an
 * animation curve, using game time. When the move ends it fires m_OnBank and destroys itself.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class BankImage : MonoBehaviour 
{
	public Image m_TargetImage = null;
	public AnimationCurve m_Curve;
    public Action m_OnBank = null;

	Vector2 m_vStartPosition;
	Vector2 m_vTarget;

	float m_fTimer = 0.0f;
	public float m_MoveTime = 0.5f;

	RectTransform m_RectTrans;

	// Use this for initialization
	void Start () 
	{
		m_RectTrans = this.gameObject.GetComponent<RectTransform>();

		m_vStartPosition = m_RectTrans.position;

		m_vTarget = m_TargetImage.rectTransform.position;
		m_fTimer = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_fTimer += TimingManager.gameDeltaTime;
		float fValue = m_Curve.Evaluate(m_fTimer/m_MoveTime);

		// Curve values up to 1 are blend fractions between start and target. The move ends only
		// once the curve returns more than 1, for example a final key of 1.1.
		if( fValue <= 1.0f )
		{
			m_RectTrans.position = Vector2.Lerp(m_vStartPosition, m_vTarget, fValue);
		} 
		else
		{
            if(m_OnBank != null)
            {
                m_OnBank();
            }
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
        } 
	}
}
