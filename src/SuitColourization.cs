/*
 * Swaps each part's shared material for this renderer's instanced copy in the same slot, so edits
 * through partMaterial touch only this renderer.
 */
using UnityEngine;
using System;

public class SuitColourization : MonoBehaviour
{
	[System.Serializable]
	public class PartInfo {
		public Material partMaterial;
	};


	public PartInfo[] suitParts;

	
	void Start ()
	{
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
		
		Material[] starshipSharedMaterials = skin.sharedMaterials;
		Material[] starshipMaterials = skin.materials;		
		
		foreach ( var part in suitParts ) {
			for ( int i=0; i<starshipSharedMaterials.Length; i++ ) {
				// Parts matching no slot keep their shared material.
				if ( starshipSharedMaterials[i] == part.partMaterial ) {
					part.partMaterial = starshipMaterials[i];
				}
			}
		}
	}

	void Update ()
	{

	}
}
