/*
 * Exposes the most recently awakened instance through a static property, which is reset to null
 * whenever an instance is destroyed.
 */
using UnityEngine;

public class ProgressMessageUIComponent : MonoBehaviour
{
	static ProgressMessageUIComponent m_instance = null;

	public static ProgressMessageUIComponent Instance
	{
		get
		{
			return m_instance;
		}
	}

	void Awake()
	{
		m_instance = this;
	}

	void OnDestroy()
	{
		m_instance = null;
	}

	public static void TriggerCompletion(ProgressItem item)
	{
	}

	public static void TriggerReminder()
	{
	}
}
