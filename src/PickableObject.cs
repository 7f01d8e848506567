using UnityEngine;

/// <summary>
/// Marks an object that a tap can pick (see ObjectPicker).
/// </summary>
public class PickableObject : MonoBehaviour
{
	// Smallest size of the tap area, as a share of the screen height, however small the object looks.
	public float m_minNormScreenSize = 0.1f;
	// Off: the object cannot be picked while the hero's weapon is targeting it.
	public bool m_canPickWhenTargeted = true;

	void OnEnable()
	{
		ObjectPicker.ms_pickableObjects.Add(this);
	}

	void OnDisable()
	{
		ObjectPicker.ms_pickableObjects.Remove(this);
	}
}
