/*
 * Unity component that holds the configuration and runtime state for freezing and shattering an
 * enemy: its normal skinned renderers, a frozen prefab, the skeleton root, a physics material,
 * freeze timing values and a list of chunk objects. Other code reads the frozen flag through
 * isFrozen.
 */
using UnityEngine;
using System.Collections.Generic;

public class BadGuyFreezer : MonoBehaviour
{
	public SkinnedMeshRenderer[] m_normalSkinnedMeshRenderers;
	public GameObject m_frozenPrefab;
	public GameObject m_skeletonRoot;
	public PhysicMaterial m_physicsMaterial;

	Material[] m_skinMaterials;

	Material m_iceMaterial;
	AnimState m_animState;
	CharacterPhysics m_physics;

	SkinnedMeshRenderer m_frozenSkinnedMeshRenderer;
	bool m_frozen;
	bool m_shattered;

	float m_freezeTime;
	float m_freezeAmount;
	public float m_freezeSpeedMultiplier = 0.975f;
	public float m_freezeDuration = 8.0f;

	List<GameObject> m_chunks = new List<GameObject> ();

	/// <summary>
	/// Read-only view of m_frozen for other components.
	/// </summary>
	public bool isFrozen
	{
		get { return m_frozen; }
	}

	void Awake()
	{
	}
	void OnDestroy()
	{
	}

	void Start () 
	{
	}

	public void Freeze()
	{
	}

	void Thawed()
	{
	}

	public void Shatter(bool fullyDisableBadGuy = true)
	{
	}

	void Update ()
	{
	}
}
