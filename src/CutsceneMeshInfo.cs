/*
 * Holds named renderer groups that cutscenes enable by name; on Start, builds the selected avatar
 * onto this object if AvatarDefinition exists.
 */
using UnityEngine;

public class CutsceneMeshInfo : MonoBehaviour
{
	[System.Serializable]
	public class MeshSet
	{
		public string m_name = null;
		public Renderer[] m_renderers = null;
	}

	public MeshSet[] m_meshSets = null;
	public bool m_isInTreehouse = false;

	void Start()
	{
		if (Singleton<AvatarDefinition>.Exists() == false) { return; }
		
		Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(gameObject, m_isInTreehouse);
	}
}
