/*
 * Drives one outline's fade-in. It asks OutlineManager to create or destroy the outline object
 * when the wanted state or the GameObject's active state changes, and child outlines follow the
 * same EnableOutline value.
 */
using UnityEngine;

public class ObjectOutline : MonoBehaviour
{
	public GameObject m_readableMeshesRoot;
	public GameObject m_realMeshesRoot;

	public float m_outlineWidth = 0.004f;
	public Color m_outlineColourA = new Color(0.69f, 0.537f, 0.204f, 0.125f);
	public Color m_outlineColourB = new Color(0.69f, 0.537f, 0.204f, 1f);

	public float m_enableWidthMul = 200f;
	public float m_enableAlphaPower = 3f;
	public float m_enableSpeedPower = 0.2f;
	public float m_fadeSpeed = 1f;


	public ObjectOutline[] m_childOutlines;


	public float m_currentEnableAlpha;

	bool m_enableOutline;
	bool m_outlineEnabled;

	public float GetDynamicWidth()
	{
		// At enable alpha 0 the width is 201 times m_outlineWidth with the default multiplier,
		// narrowing to m_outlineWidth at 1.
		return m_outlineWidth * (1f + m_enableWidthMul * (1f - Smooth01(Mathf.Pow(m_currentEnableAlpha, m_enableSpeedPower))));
	}

	public float GetDynamicAlpha()
	{
		return Smooth01(Mathf.Pow(m_currentEnableAlpha, m_enableAlphaPower));
	}

	float Smooth01(float x)
	{
		// Smoothstep: 0, 0.5 and 1 map to themselves, with zero slope at both ends.
		return 3f * x * x - 2f * x * x * x;
	}

	public bool EnableOutline
	{
		set
		{
			m_enableOutline = value;
			UpdateOutlineState(gameObject.activeInHierarchy);

			if (m_childOutlines != null)
			{
				foreach (ObjectOutline o in m_childOutlines)
				{
					o.EnableOutline = value;
				}
			}
		}
	}
	

	// Update is called once per frame
	void Update ()
	{	
		// Enable alpha only rises, and only while the outline is registered with the manager.
		if (!m_outlineEnabled)
		{
			// Don't even bother incrementing/decrementing the enable
			// amount when it is not enabled.

			return;
		}

		if (m_outlineEnabled)
		{
			m_currentEnableAlpha = Mathf.Min(1.0f, m_currentEnableAlpha + Time.deltaTime * m_fadeSpeed);
		}
		else
		{
			m_currentEnableAlpha = Mathf.Max(0.0f, m_currentEnableAlpha - Time.deltaTime * m_fadeSpeed);
		}

	}

	void OnEnable()
	{
		UpdateOutlineState(true);
	}

	void OnDisable()
	{
		UpdateOutlineState(false);
	}

	void UpdateOutlineState(bool iAmEnabled)
	{
		bool wantsToBeEnabled = iAmEnabled && m_enableOutline;

		// Only transitions reach the manager, so repeated sets never create or destroy twice.
		if (wantsToBeEnabled != m_outlineEnabled)
		{
			if (wantsToBeEnabled)
			{
				OutlineManager.Get(true).CreateOutline(this);
			}
			else
			{
				OutlineManager.Get(false).DestroyOutline(this);
			}

			m_outlineEnabled = wantsToBeEnabled;

		}
	}

}
