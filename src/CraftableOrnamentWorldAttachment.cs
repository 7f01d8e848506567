using UnityEngine;

[ExecuteInEditMode]
public class CraftableOrnamentWorldAttachment : CardboardPartRootBase 
{

	//
	// Attributes
	//
	
	public MeshRenderer				m_prebakedWorldRenderer;
	public MeshRenderer[]			m_realtimeRenderers;
	
	Transform 						m_worldAttachParent;
	Vector3							m_attachLocalPosition;
	Vector3							m_attachLocalScale;
	Quaternion						m_attachLocalRotation;
	
	//
	// Functions
	//

	public bool HasBeenMade()
	{
		// We're a root
		var progressItem = GameData.Get().GetProgressItem< ProgressItem >( name );
		// Progress item lookup uses the GameObject name, so the object name must match its
		// progress item.
		return progressItem.progressState == ProgressItem.ProgressState.Completed;
	}

	public void RememberWorldAttachment()
	{
		// Only one saved attachment is held; remember and reattach must alternate.
		Starship.Assert( m_worldAttachParent == null , "Trying to remember world attachment, but we already had one - trying to keep this a one element stack!" );
		
		m_worldAttachParent = transform.parent;
		m_attachLocalPosition = transform.localPosition;
		m_attachLocalScale = transform.localScale;
		m_attachLocalRotation = transform.localRotation;
	}

	public void ReattachToWorld()
	{
		Starship.Assert( m_worldAttachParent != null , "Trying to reattach with null world parent" );
		
		transform.parent = m_worldAttachParent;
		transform.localPosition = m_attachLocalPosition;
		transform.localScale = m_attachLocalScale;
		transform.localRotation = m_attachLocalRotation;

		// Clearing it allows the next RememberWorldAttachment to pass its assert.
		m_worldAttachParent = null;
	}

	public void SetupForCrafting()
	{
		foreach(MeshRenderer renderer in m_realtimeRenderers)
		{
			renderer.enabled = true;
		}
	}

	public void SetupForDisplay()
	{
		if (m_prebakedWorldRenderer == null)
		{
			foreach(MeshRenderer renderer in m_realtimeRenderers)
			{
				renderer.enabled = true;
			}
		}
		else
		{
			// Hide all the realtime renderers, since we'll show the prebaked one instead.
			// Make sure that each real-time renderer is hooked up correctly already, and is a child of this
			foreach(MeshRenderer renderer in m_realtimeRenderers)
			{
				renderer.enabled = false;

				// Go up until we find this root object - if we either reach the end, or go up to another object,
				// we know we have a problem with this setup, since all the realtime renderers should just hang off
				// this root object
				var parent = renderer.transform;
				// Walks up to this object; reaching null means the renderer is outside this
				// hierarchy.
				while( (parent != gameObject.transform) && (parent != null) )
				{
					parent = parent.parent;
				}
				Starship.Assert( parent != null , "Renderer " + renderer.name + " should be a child of " + name + " but isn't" );
			}
			
			var cardboardObjShader = Singleton< DrawingAssetsSingleton >.Instance.cardboardObjShader;

			// Make sure we are drawn with the chalk texture
			var chalkText =  Singleton< DrawingAssetsSingleton >.Instance.chalkTexture;
			// Get the canvas used to draw onto the cardboard part
			var cardboardCanvas = gameObject.GetComponentInChildren< DrawingBoard >( true );
			// Assumes a DrawingBoard exists among children, including inactive ones.
			var drawLayerTexture = cardboardCanvas.GetCurrentTexture();

			// Get the original texture for this task
			var sourceMeshRenderer = cardboardCanvas.gameObject.GetComponent<MeshRenderer>();
			var mainTexture = sourceMeshRenderer.material.mainTexture;

			// If any drawing asset is missing the prebaked renderer keeps its existing materials.
			if ((cardboardObjShader != null) && (chalkText != null) && (drawLayerTexture != null))
			{
				foreach(var mat in m_prebakedWorldRenderer.materials)
				{
					mat.shader = cardboardObjShader;
					// Property names must match those in the cardboard shader.
					mat.SetTexture("ChalkTexture", chalkText);
					mat.SetTexture("DrawLayer", drawLayerTexture);
					mat.mainTexture = mainTexture;
				}		
			}
		}

	}
}
