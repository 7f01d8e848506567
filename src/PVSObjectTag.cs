/*
 * Tags an object with one of three PVS handling types.
 */
using UnityEngine;

public class PVSObjectTag : MonoBehaviour
{
	public enum PVSType
	{
		AlwaysInDefaultPVSNode,
		PVSButDontCull,
		NormalPVS
	}

	public PVSType m_type;
}
