using UnityEngine;

/// <summary>
/// Per-totem data for a hub level. TotemUnlocking finds these in its children and sets
/// m_totemIsEnabled at runtime; it is never serialized, so every load starts disabled.
/// </summary>
public class LevelTotemInfo : MonoBehaviour {
	public string m_totemName;
	public CameraBase m_framingCamera;
	public Transform m_playerLocation;			
	public Transform m_playcloudTransform;			
	public Transform m_cutsceneAnchor;
	public Transform m_returnFxLocator;
	public Transform m_teleportFxLocator;
	
	public GameObject m_LockedSparkles; // turn this on if gate closed, or turn it off if the gate opens.
	public string m_LockedMessage;
	
	public StartGameCutsceneSection m_cutsceneSection;
	
	public LevelLoad.KnownScenes m_missionScene;
	
	public CameraCutTargetObj m_totemTargetObj;
	
	[System.NonSerialized]
	public bool m_totemIsEnabled;
}
