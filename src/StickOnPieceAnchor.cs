/*
 * Marks an anchor point and hides every child renderer, inactive ones included, on Awake.
 */
using System;
using UnityEngine;

public class StickOnPieceAnchor : MonoBehaviour {

	public bool pieceSnapsToPlace;

	[NonSerialized]
	public GameObject m_ghostObjectAtThisAnchor;

	void Awake() {

		Renderer[] rends = GetComponentsInChildren<Renderer>(true);
		foreach(Renderer rend in rends) {
			rend.enabled = false;
		}

	}

}
