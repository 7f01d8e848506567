/*
 * On Awake, loads each named scene additively in array order, then resets GameMetrics.
 */
using UnityEngine;

public class OverlaySceneLoader : MonoBehaviour
{
	public	string[]	m_sceneNames;
	
	
	void Awake()
	{
		foreach(string sceneName in m_sceneNames)
		{
			Starship.Log("LoadLevelAdditive( \"" + sceneName + "\" )");
			Application.LoadLevelAdditive(sceneName);
		}

		GameMetrics.Reset();
	}
}
