/*
 * Holds runtime-only data for a craft material: its source item, root object, watchdog ticks and
 * spawn position.
 */
using UnityEngine;

public class RawCraftMaterial : MonoBehaviour {
	
	[System.NonSerialized]
	public ProgressItemCraftMaterial m_sourceItem;
	
	[System.NonSerialized]
	public GameObject m_rootGameObject;
	
	[System.NonSerialized]
	public int m_watchDogTicks;
	
	[System.NonSerialized]
	public Vector3 m_watchDogSpawnPos;
	
};
