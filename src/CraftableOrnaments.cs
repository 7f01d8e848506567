/*
 * Finds every ornament attachment under this object and activates it. Once the drawing assets
 * exist and every ornament's drawing board has loaded its texture, it hides ornaments whose
 * progress item is not completed and sets up the rest for display. Ornaments can also be looked up
 * by name.
 */
using UnityEngine;

public class CraftableOrnaments : Singleton< CraftableOrnaments > 
{
	//
	// Attributes
	//
	CraftableOrnamentWorldAttachment[] m_allOrnaments;

	//
	// Functions
	//
	void Awake()
	{
		// Passing true includes inactive children, which are switched on so that SetupDrawLayers
		// alone decides which ones stay visible.
		m_allOrnaments = GetComponentsInChildren< CraftableOrnamentWorldAttachment >(true);
		foreach(var ornament in m_allOrnaments)
		{
			ornament.gameObject.SetActive(true);
		}
	}

	void Start()
	{
		Invoke("SetupDrawLayers", 1.0f);
	}

	void SetupDrawLayers()
	{
		if (!Singleton< DrawingAssetsSingleton >.Exists())
		{
			// Retries once a second until the singleton and every board texture are ready, so no
			// ornament is hidden or set up before then.
			Invoke("SetupDrawLayers", 1.0f);
			return;
		}

		// Make sure the draw layers are loaded first  - and if not try again
		foreach(var ornament in m_allOrnaments)
		{
			var cardboardCanvas = ornament.gameObject.GetComponentInChildren< DrawingBoard >( true );
			if (!cardboardCanvas.HasLoadedTexture())
			{
				Invoke("SetupDrawLayers", 1.0f);
				return;
			}
		}
		
		foreach(var ornament in m_allOrnaments)
		{
			if (!ornament.HasBeenMade())
			{
				ornament.gameObject.SetActive(false);
				continue;
			}
			
			ornament.SetupForDisplay();
		}
	}

	public CraftableOrnamentWorldAttachment GetCraftableOrnament( string progressItemName )
	{
		foreach(var ornament in m_allOrnaments)
		{
			if (ornament.name == progressItemName)
			{
				return ornament;
			}
		}

		// Returns null after the assert when no ornament's name matches.
		Starship.Assert( false , "Not found craftable ornament attachment for " + progressItemName );
		return null;
	}
}
