/*
 * Forces the PVSManager to AlwaysOn while this component is disabled and back to Enabled when it
 * is enabled.
 */
using UnityEngine;

public class PVSProfileSwitch : MonoBehaviour
{
	public PVSManager m_PVSManager;

	private void OnDisable()
	{
		m_PVSManager.m_currentMode = PVSManager.Mode.AlwaysOn;
	}

	private void OnEnable()
	{
		m_PVSManager.m_currentMode = PVSManager.Mode.Enabled;
	}
}
