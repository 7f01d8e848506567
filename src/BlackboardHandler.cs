/*
 * On Start, turns scene objects into a blackboard drawing setup. Each chalk object gets a
 * CraftingObj with its colour and brush width. The board gets its collision mesh, hotspot
 * attributes and a serialisable DrawingBoard that then loads its customisations. If
 * m_blackboardObj is unassigned, it only logs an error.
 */
using UnityEngine;
using System;

public class BlackboardHandler : Singleton< BlackboardHandler >
{
	[Serializable]
	public class ToolInfo
	{
		public GameObject chalkObject;
		public Color chalkColour;
		public float brushWidth = 0.05f;
	}
	
	public ToolInfo[] m_tools;
	public GameObject m_blackboardObj;
	public GameObject m_readableCollisionObj;
	
	void Start() {
		
		if( m_blackboardObj == null ) {
			Starship.LogError( "BlackboardHandler not set up correctly (lost references to processed environment?)" );
			return;
		}
		
		// Setup tools
		foreach( ToolInfo tool in m_tools ) {
			if( tool.chalkObject == null ) continue;
			// Width and colour are set before SetupMaterials runs for each tool; tools without a
			// chalk object are skipped.
			var craftingObj = tool.chalkObject.AddComponent<CraftingObj>();
			craftingObj.brushWidth = tool.brushWidth;
			craftingObj.chalkColour = tool.chalkColour;
			foreach( var meshCollider in tool.chalkObject.GetComponentsInChildren<MeshCollider>( true )) {
				meshCollider.convex = true;
			}
			craftingObj.SetupMaterials();
		}
		
		// Set up drawing board
		foreach( var meshCollider in m_blackboardObj.GetComponentsInChildren<MeshCollider>(true)) {
			// Every mesh collider under the board, inactive ones included, takes the readable
			// object's shared mesh and transform and is made non-convex.
			meshCollider.sharedMesh = m_readableCollisionObj.GetComponent<MeshFilter>().sharedMesh;
			meshCollider.transform.CopyFrom( m_readableCollisionObj.transform );
			meshCollider.convex = false;
		}
		
		foreach( var attr in m_blackboardObj.GetComponentsInChildren<SfAttributes>(true)) {
			attr.SF_GamePlayType = SfAttributes.GamePlayType.LevelTapHotspot;
			attr.gameObject.name = "BlackboardHotspot";
		}
		
		var drawingBoard = m_blackboardObj.AddComponent<DrawingBoard>();
		drawingBoard.meshIsCuttable = false;
		drawingBoard.type = DrawingBoard.DrawingBoardType.DefaultDrawingBoard;
		drawingBoard.canBeSerialized = true;
		drawingBoard.serializeDrawLayerOnly = true;
		// The serialization settings are assigned before ResizeDrawLayer and LoadCustomisations
		// are called.
		drawingBoard.saveDataID = "TreehouseBlackboard";
		drawingBoard.ResizeDrawLayer(1024,4);
		drawingBoard.LoadCustomisations();
		m_blackboardObj.AddComponent<CardboardPartRootBase>();
	}
}
