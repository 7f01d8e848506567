/*
 * Spawns the craft material pickups the player collects, builds the other craft piece variants
 * from shared prefabs, and tracks which pickups are still in the world. Awake gathers the spawn
 * points, moves the one named Default to index 0, and starts a self-repeating watchdog.
 * SpawnUnlockedCraftMaterials hands the first Unlocked progress item to SpawnCraftMaterial.
 * SpawnCraftMaterial builds the pickup through SpawnAsCollectable, places, scales and drops it to
 * the floor, then reveals it by cutaway or at once. m_spawnedCraftObjects is shared by spawning,
 * the watchdog and CollectCraftMaterial, which marks the item Completed, destroys it and saves;
 * the static SpawnAs helpers all start from SpawnInternal and add colliders, physics, layers and
 * components for each piece role.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CraftMaterialSpawnManager : Singleton<CraftMaterialSpawnManager>
{
	/// <summary>
	/// Cleared once SpawnUnlockedCraftMaterials finds an Unlocked item; NothingToDo reads it
	/// together with NothingCollected.
	/// </summary>
	private bool m_bNothingSpawned = true;

	private const string s_craftDraggableLayerName = "CraftDraggable";
	/// <summary>
	/// Lower bound on the magnitude of a pickup's collider bounds extents; smaller pickups are
	/// scaled up uniformly to reach it.
	/// </summary>
	public float m_minimumObjectSize;
	/// <summary>
	/// Children of the SpawnPoints child, with the one named Default at index 0 so items needing no
	/// play points can be sent there.
	/// </summary>
	private Transform[] m_spawnPoints;
	public Material m_debugRepairMaterial;
	private GameObject m_lastSpawnedCraftObj; 
	/// <summary>
	/// Root objects of pickups spawned and not yet collected; at most one per source progress item,
	/// since SpawnCraftMaterial refuses duplicates.
	/// </summary>
	private List<GameObject> m_spawnedCraftObjects = new List<GameObject>();
	/// <summary>
	/// Y position of the latest spawn after its floor drop, read by RemoveRigidBodyAfterTime only
	/// when its delay ends, so overlapping spawns all use the most recent value.
	/// </summary>
	private float m_heightAtSpawn = 0.0f;
	
	/// <summary>
	/// Sign patterns for the eight corners of an axis-aligned box: the centre plus the extents
	/// scaled by one of these gives one corner.
	/// </summary>
	static Vector3[] axisPermutations = new Vector3[]
	{
		new Vector3(1.0f, 1.0f, 1.0f),
		new Vector3(1.0f, 1.0f, -1.0f),
		new Vector3(1.0f, -1.0f, 1.0f),
		new Vector3(1.0f, -1.0f, -1.0f),
		new Vector3(-1.0f, 1.0f, 1.0f),
		new Vector3(-1.0f, 1.0f, -1.0f),
		new Vector3(-1.0f, -1.0f, 1.0f),
		new Vector3(-1.0f, -1.0f, -1.0f)
	};

	void Awake()
	{
		Transform spawnRoot = transform.FindChild("SpawnPoints");
		Starship.Assert(spawnRoot != null, "Expected a child called 'SpawnPoints'");

		List<Transform> allSpawnPoints = new List<Transform>();

		foreach(Transform t in spawnRoot)
		{
			allSpawnPoints.Add(t);
		}

		Starship.Assert(allSpawnPoints.Count >= 1, "Expected to have at least one valid spawn point");

		//shift the default one to the start
		int indexOfDefault = allSpawnPoints.IndexOf(allSpawnPoints.Single(x => x.name == "Default"));
		// Single throws unless exactly one child is named Default, so that child is required; the
		// swap moves it to index 0 and the former first point into its old slot, and is a no-op
		// when Default is already first.
		Transform defTrans = allSpawnPoints[0];
		allSpawnPoints[0] = allSpawnPoints[indexOfDefault];		// switch them
		allSpawnPoints[indexOfDefault] = defTrans;


		m_spawnPoints = allSpawnPoints.ToArray();

		//Watch dog is a bit of a hackfix until we can track down missing pieces issue
		Invoke ("WatchdogCheckSpawnedCraftPieces", 0.2f);
	}

	/// <summary>
	/// Runs every 0.2 seconds, rescheduling itself at the end. Each pickup gets 80 ticks, about 16
	/// seconds, before it is checked. After that, if any renderer is still disabled or the pickup
	/// is more than 4 units from its spawn point, its renderers are forced on with the repair
	/// material. They are tinted blue for the disabled case and red for the moved-only case, and
	/// the pickup is put back at the spawn point.
	/// </summary>
	void WatchdogCheckSpawnedCraftPieces()
	{
		foreach(GameObject g in m_spawnedCraftObjects)
		{
			RawCraftMaterial mat = g.GetComponent<RawCraftMaterial>();

			Starship.Assert(mat != null, "Object in m_spawnedCraftObjects doesn't have a RawCraftMaterial component");

			mat.m_watchDogTicks++;

			//let the game run a bit before thinking its messed up
			if(mat.m_watchDogTicks < 80)
				continue;


			bool allGood = false;
			MeshRenderer[] meshRenderers = g.GetComponentsInChildren<MeshRenderer>(true);
			
			foreach( MeshRenderer meshRenderer in meshRenderers )
			{
				if(!meshRenderer.enabled)
					allGood = true;
			}

			bool outOfPlace = Vector3.Distance(mat.m_watchDogSpawnPos, g.transform.position) > 4.0f;

			if(allGood || outOfPlace)
			{
				// Pushes the counter far negative so this pickup isn't checked again for a very
				// long time after one repair.
				mat.m_watchDogTicks = -10000000;
				
				Color debugColor = allGood ? Color.blue : Color.red;

				foreach( MeshRenderer meshRenderer in meshRenderers )
				{
					meshRenderer.enabled = true;

					// Reading materials gives this renderer's own array; every slot is replaced
					// and the array assigned back, then the renderer's instances are tinted.
					Material[] mats = meshRenderer.materials;
					for (int i =0; i<mats.Length; ++i)
					{
						mats[i]=m_debugRepairMaterial;
					}
					meshRenderer.materials=mats;
					foreach( Material material in meshRenderer.materials )
					{
						material.SetColor("BrushColor", debugColor);
					}
				}
				
				// The stored position is the spawn point itself, taken before the floor drop, so
				// the pickup may fall again from there.
				g.transform.position = mat.m_watchDogSpawnPos;
			}
		}
		Invoke ("WatchdogCheckSpawnedCraftPieces", 0.2f);
	}
	
	/// <summary>
	/// Returns null without spawning if a pickup for the same progress item already exists;
	/// otherwise returns the new pickup's RawCraftMaterial.
	/// </summary>
	public RawCraftMaterial SpawnCraftMaterial(ProgressItemCraftMaterial mat, bool showCutaway)
	{
        // Don't spawn more than one of each type
        foreach (var obj in m_spawnedCraftObjects)
        {
            var mat2 = obj.GetComponentInChildren<RawCraftMaterial>(true);
            if (mat2 != null && mat2.m_sourceItem == mat)
            {
                Starship.Log("Not spawning : " + mat.name + " as it's already spawned");
                return null;
            }
        }

		Vector3 playerPos = TheGame.Instance.hero.transform.position;

		//pick a spawn point thats not the closest
		int indexOfClosest = -1;
		float distToClosest = 0.0f;
		// Finds the spawn point nearest the hero; on equal distances the lower index is kept.
		for(int i=0; i<m_spawnPoints.Length; i++)
		{
			float dist = Vector3.Distance(m_spawnPoints[i].position, playerPos);
			if(indexOfClosest == -1 || dist < distToClosest)
			{
				indexOfClosest = i;
				distToClosest = dist;
			}
		}
		
		int spawnIndex = Random.Range(0, m_spawnPoints.Length);
		// Re-rolls until the pick differs from the nearest point, so with two or more points the
		// pickup never appears at the closest one; with a single point the loop is skipped.
		while(spawnIndex == indexOfClosest && m_spawnPoints.Length >= 2)
		{
			spawnIndex = Random.Range(0, m_spawnPoints.Length);
		}
		Transform chosenSpawnPoint = m_spawnPoints[spawnIndex];
		
		//override the spawnpoint for the first item
		if(mat.playPointsRequired == 0)
		{
			chosenSpawnPoint = m_spawnPoints[0];
		}
		
		//spawn the new object
		GameObject instance = SpawnAsCollectable(mat.m_rawObjectPrefab);	
		instance.transform.position = chosenSpawnPoint.position;
		instance.transform.rotation = chosenSpawnPoint.rotation;

		//scale it up if its too short
		Collider lastCollider = instance.GetComponentInChildren<Collider>();
		Starship.Assert(lastCollider != null, "Craft raw material should have a collider");
		 
		// Example: an extents magnitude of 0.25 with a minimum of 0.5 gives a factor of 2,
		// doubling localScale. Scaling comes before the floor drop so the drop uses the final
		// bounds.
		float colliderDimMag = Vector3.Magnitude(lastCollider.bounds.extents);
		Starship.Log("Craft object size is " + colliderDimMag);
		if(colliderDimMag < m_minimumObjectSize)
		{
			Vector3 s = instance.transform.localScale;
			s *= m_minimumObjectSize / colliderDimMag;
			instance.transform.localScale = s;
		}
		
		//teleport to floor - magic time
		TeleportToFloor(instance);
		
		//and add the craft peoperties
		RawCraftMaterial rawMat = instance.GetComponent<RawCraftMaterial>();
		Starship.Assert(rawMat != null, "Collectable craft item should have been created with a RawCraftMaterial component");
		// Starts the watchdog's grace period; the stored position is the spawn point, not the
		// dropped position.
		rawMat.m_watchDogTicks = 0;
		rawMat.m_watchDogSpawnPos = chosenSpawnPoint.position;
		
		rawMat.m_sourceItem = mat;
		rawMat.m_rootGameObject = instance;

		m_lastSpawnedCraftObj = instance;
		m_spawnedCraftObjects.Add (instance);

		instance.name = "NEW_CRAFT_OBJ";
		Starship.Log("Spawned " + instance.name);

		//show the cutaway
		MeshRenderer[] meshRenderers = instance.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer meshRenderer in meshRenderers )
		{
			// Renderers start off; the CutawayMakeVisible added below turns them on when the
			// reveal happens.
			meshRenderer.enabled = false;
		}

		instance.AddComponent<ObjectOutline>();

        CutawayMakeVisible makeVisible = instance.AddComponent<CutawayMakeVisible>();
        makeVisible.m_mode = CutawayMakeVisible.Mode.EnableRenderer;

        CameraCutTargetObj camCutTarget = instance.AddComponent<CameraCutTargetObj>();
		// The camera is taken from the chosen spawn point, so every spawn point needs a
		// CutawayCameraBase child.
		camCutTarget.m_cutawayCamera = chosenSpawnPoint.gameObject.GetComponentInChildren<CutawayCameraBase>(true);
		Starship.Assert((camCutTarget.m_cutawayCamera != null), "Missing cutaway camera from spawn point "+chosenSpawnPoint.name);

		m_heightAtSpawn = instance.transform.position.y;
		// Physics is removed 0.8 seconds before the reveal time, freezing the pickup where it has
		// settled.
		StartCoroutine(RemoveRigidBodyAfterTime(camCutTarget.m_makeVisibleTime - 0.8f, instance));

		// With showCutaway the cutaway sequence reveals the item; without it the item is made
		// visible at once and the reveal effect plays here.
		if (showCutaway)
		{
			TreehouseShowTargetObject.ShowObject(camCutTarget);
		}
		else
		{
			CutawayCameraBase.ForceVisibleImmediate(camCutTarget);
			TriggetRevealEffect(instance);
		}

		return instance.GetComponent<RawCraftMaterial>();
	}

	/// <summary>
	/// After the delay, destroys the first Rigidbody found so the pickup stops moving. If the
	/// pickup has then fallen more than 2 units below m_heightAtSpawn, it is lifted back to that
	/// height. For example, spawned at y 5 and now at y 2.5 is a drop of 2.5, so it returns to y 5.
	/// </summary>
	IEnumerator RemoveRigidBodyAfterTime(float delayTime, GameObject rootObj) 
	{
		Starship.Log ("Waiting to remove rigid body...");
		
		yield return new WaitForSeconds(delayTime);

		Starship.Log ("Pause in coroutine done");
		Rigidbody rb = rootObj.GetComponentInChildren<Rigidbody>(true);
		if(rb != null)
		{
			Destroy(rb);
		}
		
		float dropHeight = m_heightAtSpawn - rootObj.transform.position.y;
		if(dropHeight > 2.0f)
		{
			Vector3 pos = rootObj.transform.position;
			pos.y = m_heightAtSpawn;
			rootObj.transform.position = pos;
		}
	}

	/// <summary>
	/// Casts a ray straight down, up to 1000 units, from each of the eight corners of the
	/// collider's world bounds and moves the object down by the shortest hit distance minus 0.1.
	/// The corner with the shortest hit ends 0.1 above the surface; for example, hits at 3.0 and
	/// 2.4 move it down 2.3.
	/// </summary>
	void TeleportToFloor(GameObject go)
	{
		Collider collider = go.GetComponentInChildren<Collider>();
		Starship.Assert(collider != null, "Craft object should have collider");
		
		Matrix4x4 localToWorld = collider.transform.localToWorldMatrix;
		Bounds b = collider.bounds;
		float minRayHitDist = 1000.0f;
		for(int i=0; i<8; i++)
		{
			Vector3 worldSpaceRayorigin = b.center + Vector3.Scale(b.extents, axisPermutations[i]);
			
			RaycastHit hit;
			if(Physics.Raycast(worldSpaceRayorigin, Vector3.up * -1.0f, out hit, 1000))
			{
				float hitDist = Vector3.Distance(hit.point, worldSpaceRayorigin);
				minRayHitDist = Mathf.Min(minRayHitDist, hitDist);
			}
		}
		
		// A value still at 1000 means no ray hit anything in range, so the object stays where it
		// is.
		if(minRayHitDist == 1000.0f)
			return;
		
		Starship.Log("Moving object down to floor : " + minRayHitDist);
		go.transform.position = go.transform.position - (Vector3.up * (minRayHitDist - 0.1f));
	}

	/// <summary>
	/// Spawns at most one item per call: the first Unlocked craft material in GameData order, with
	/// the cutaway shown.
	/// </summary>
	public void SpawnUnlockedCraftMaterials()
	{
		// refresh the progress dependancies, something new may have been unlocked
        GameData.Get().RefreshProgressDependancies();

        // cycle through all the craft materials and spawn one that is unlocked
        bool bSpawnedSomething = false;

        ProgressItemCraftMaterial lastSpawnedThing = null;
		foreach (ProgressItemCraftMaterial mat in GameData.Get().GetAllProgressItems<ProgressItemCraftMaterial>())
        {
            if (mat.progressState == ProgressItem.ProgressState.Unlocked)
            {
                Starship.Log ("Spawning unlocked item " + mat.name);
                SpawnCraftMaterial(mat, true);
                bSpawnedSomething = true;
                m_bNothingSpawned = false;
                break;
            }
        }
	}

	/// <summary>
	/// Called by name through Invoke; after spawning it also shows the locked reminder.
	/// </summary>
	void DelayedSpawn()
	{
		SpawnUnlockedCraftMaterials();
		InfoBox.TriggerLockedReminder();
	}
	
	/// <summary>
	/// Delays the spawn by fDelay seconds; unlike the parameterless overload, this path also shows
	/// the locked reminder.
	/// </summary>
	public void SpawnUnlockedCraftMaterials(float fDelay)
	{
		Invoke ("DelayedSpawn", fDelay);
	}
        
	/// <summary>
	/// Marks the item Completed before saving so the saved progress includes it; craftObj must
	/// belong to a pickup still on the spawn list.
	/// </summary>
	public void CollectCraftMaterial(RawCraftMaterial craftObj)
	{
		// update the progress
		craftObj.m_sourceItem.progressState = ProgressItem.ProgressState.Completed;
		
		// delete the spawned object
		GameObject rootobj = craftObj.m_rootGameObject;
		Starship.Assert(m_spawnedCraftObjects.Contains(rootobj), "Collecting a craft material but it's not on the spawn list!");
		m_spawnedCraftObjects.Remove(rootobj);
		GameObject.Destroy(rootobj);
        
        // reset the nag count, we clearly haven't wondered off
        InfoBox.Instance.ResetNagTimer();
        SaveData.Save();
	}
	
	/// <summary>
	/// True only while at least one spawned pickup has not been collected.
	/// </summary>
	public bool ItemAvailableToCollect()
	{
		if (m_spawnedCraftObjects != null)
		{
			return m_spawnedCraftObjects.Count > 0;
		}
		return false;
	}

	/// <summary>
	/// Does nothing unless the object's root has a CraftPieceRootMarker with a spawn effect;
	/// otherwise plays the appear sound and spawns the effect at the object's pose, destroyed after
	/// 10 seconds.
	/// </summary>
	public static void TriggetRevealEffect(GameObject obj)
	{
		CraftPieceRootMarker o = obj.GetComponent<CraftPieceRootMarker>();
		if (o && o.m_SpawnParticleEffect)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip("craft_item_appear", 1.0f, false);
			GameObject g = GameObject.Instantiate(o.m_SpawnParticleEffect, obj.transform.position, obj.transform.rotation) as GameObject;
			g.SetActive(true);
			if (g)
			{
				Destroy(g, 10);
			}
		}
	}

	/// <summary>
	/// Only the collect effect from the root marker is used, and it is shown in front of the camera
	/// rather than at the object.
	/// </summary>
	public static void TriggetPickupEffect(GameObject obj)
	{
		CraftPieceRootMarker o = obj.GetComponent<CraftPieceRootMarker>();
		if (o && o.m_CollectParticleEffect)
		{
			TriggetHUDPickupEffect(o.m_CollectParticleEffect);
		}
	}

	/// <summary>
	/// Column 2 of a rotation-translation matrix is the camera's forward axis, so the effect is
	/// placed 0.5 units in front of the main camera and parented to it to stay in view; it is
	/// destroyed after 10 seconds.
	/// </summary>
	public static void TriggetHUDPickupEffect(GameObject obj)
	{
		if (obj)
		{
			Matrix4x4 mat = Matrix4x4.TRS(Camera.main.transform.position, Camera.main.transform.rotation, Vector3.one);
			Vector4 forward = mat.GetColumn(2);	// we want the z-axis
			Vector3 camOffset = Camera.main.transform.position + ((Vector3)forward * 0.5f);
			GameObject g = GameObject.Instantiate(obj, camOffset, Camera.main.transform.rotation) as GameObject;
			g.transform.parent = Camera.main.transform;
			g.transform.position = camOffset;
			g.SetActive(true);
			Singleton<SoundEffectManager>.Instance.PlayClip("craft_item_pickup", 1.0f, false);
			if (g)
			{
				Destroy(g, 10);
			}
		}
	}

	/// <summary>
	/// Builds a physics pickup: convex colliders, a Rigidbody, collectable components, precursor
	/// shading, hidden renderers and tap hotspot attributes on each collider.
	/// </summary>
	public static GameObject SpawnAsCollectable(CraftPieceRootMarker prefab)
	{
		GameObject rootObj = SpawnInternal(prefab, CraftPieceRootMarker.Type.PickUpPiece);

		// Convex colliders are needed because Unity lets non-kinematic Rigidbodies use only convex
		// mesh colliders.
		AddColliders (rootObj, true);
		AddRigidBody (rootObj);
		MakeCollectable (rootObj);
		SetPrecursorShader (rootObj);
		HideRenderers (rootObj);
		AddSfAttributes(rootObj, SfAttributes.GamePlayType.LevelTapHotspot);

		return rootObj;
	}
	
	/// <summary>
	/// Table piece: draggable on the CraftDraggable layer, with mustBeAttached deciding whether it
	/// has to be stuck to something.
	/// </summary>
	public static GameObject SpawnAsOnTablePiece(CraftPieceRootMarker prefab, bool mustBeAttached)
	{
		GameObject rootObj = SpawnInternal(prefab, CraftPieceRootMarker.Type.StickOnPiece);
		
		AddColliders (rootObj, true);
		AddRigidBody (rootObj);
		SetLayer (rootObj, LayerMask.NameToLayer (s_craftDraggableLayerName));
		MakeDraggable (rootObj, mustBeAttached);
		SetPrecursorShader (rootObj);
		
		return rootObj;
	}

    /// <summary>
    /// Same build as a table piece, but it never requires attachment.
    /// </summary>
    public static GameObject SpawnAsReloadedPiece(CraftPieceRootMarker prefab)
    {
        GameObject rootObj = SpawnInternal(prefab, CraftPieceRootMarker.Type.ReloadedPiece);

        AddColliders(rootObj, true);
        AddRigidBody(rootObj);
        MakeDraggable(rootObj, false);
        SetPrecursorShader(rootObj);
        SetLayer(rootObj, LayerMask.NameToLayer(s_craftDraggableLayerName));        

        return rootObj;
    }

	/// <summary>
	/// Anchor pieces get no colliders or physics and stay hidden; the name suffix marks them in the
	/// hierarchy.
	/// </summary>
	public static GameObject SpawnAsSuitAnchor(CraftPieceRootMarker prefab)
	{
		GameObject rootObj = SpawnInternal(prefab, CraftPieceRootMarker.Type.Anchor);
		
		MakeAnchor (rootObj);
		HideRenderers (rootObj);
		
		rootObj.name += "(Anchor)";
		
		return rootObj;
	}
	
	/// <summary>
	/// Re-enables every mesh collider, including those on inactive children.
	/// </summary>
	public static void ConvertToDraggable(GameObject pieceInstance)
	{
		MeshCollider[] unusedColliders = pieceInstance.GetComponentsInChildren<MeshCollider>(true);
		foreach(MeshCollider collider in unusedColliders)
		{
			collider.enabled = true;
		}
	}
	
	/// <summary>
	/// Prefabs that already contain DrawingBoards only have their non-convex colliders enabled and
	/// convex ones disabled. Otherwise all mesh colliders are disabled and DrawingBoards are added
	/// to meshes named Customisable, by object or mesh name, or to every mesh when none is. Each
	/// new board's collider is then made non-convex and enabled.
	/// </summary>
	public static void ConvertToDrawable(GameObject pieceInstance, int saveID)
	{
		CraftPieceRootMarker type = pieceInstance.GetComponent<CraftPieceRootMarker>();
		Starship.Assert(type != null, "Can't ConvertToDrawable if not a marked craft piece root");
		
		//test for prebaked
		if(pieceInstance.GetComponentsInChildren<DrawingBoard>().Length > 0)
		{
			// enable non-convex colliders, disable things that have colldiers but not boards
			MeshCollider[] colliders = pieceInstance.GetComponentsInChildren<MeshCollider>(true);
			foreach(MeshCollider o in colliders)
			{
				o.enabled = !o.convex;
			}
			return;
		}
		
		//turn off all colliders
		MeshCollider[] unusedColliders = pieceInstance.GetComponentsInChildren<MeshCollider>(true);
		foreach(MeshCollider collider in unusedColliders)
		{
			collider.enabled = false;
		}
		
		//add drawingboard components
		List<MeshFilter> m = new List<MeshFilter>();
		
		//if we have anything with customisable in it just use that
		foreach(MeshFilter mf in pieceInstance.GetComponentsInChildren<MeshFilter>(true))
		{
			if(mf.name.Contains("Customisable") || mf.sharedMesh.name.Contains("Customisable"))
			{
				m.Add(mf);
			}
		}
		
		//use all meshes as drawing boards
		if(m.Count == 0)
		{
			m.AddRange(pieceInstance.GetComponentsInChildren<MeshFilter>(true));
		}
		
		foreach(MeshFilter mf in m)
		{
			GameObject pieceObject = mf.gameObject;
			if(pieceObject.GetComponent<DrawingBoard>() != null)
				continue;
			
			DrawingBoard board = pieceObject.AddComponent<DrawingBoard>();
			board.meshIsCuttable = false;
			board.type = DrawingBoard.DrawingBoardType.DefaultDrawingBoard;
			board.canBeSerialized = true;
			board.serializeDrawLayerOnly = true;
			// IDs count up from saveID for each board added: saveID 10 with three new boards gives
			// SPDP_10, SPDP_11 and SPDP_12. Meshes that already had a board use no ID, and the
			// increment is local, so the caller's counter is unchanged.
			board.saveDataID = "SPDP_"+saveID;
			board.targetPartName = type.m_colourablePieceName;
			// A non-empty colourable piece name switches the board to ColourablePiece.
			if(type.m_colourablePieceName.Length > 0)
			{
				board.type = DrawingBoard.DrawingBoardType.ColourablePiece;
			}
			saveID++;
			
			MeshCollider lastCollider = pieceObject.GetComponent<MeshCollider>();
			if(lastCollider != null)
			{
				lastCollider.convex = false;
				lastCollider.enabled = true;
			}
			else
			{
				Starship.LogError("Dynamic drawingboard has no mesh collider");
			}
		}
	}
	
	/// <summary>
	/// Clones the prefab, strips Unity's (Clone) suffix, records the piece role on the root marker
	/// and turns on light probes for every renderer, inactive ones included; the prefab root must
	/// carry a CraftPieceRootMarker.
	/// </summary>
	private static GameObject SpawnInternal(CraftPieceRootMarker prefab, CraftPieceRootMarker.Type type)
	{
		GameObject rootObj = GameObject.Instantiate(prefab.gameObject) as GameObject;
		Starship.Assert(rootObj != null, "Failed to instantiate craft piece prefab : " + prefab.name);
		rootObj.name = rootObj.name.Replace("(Clone)", string.Empty);
		rootObj.GetComponent<CraftPieceRootMarker>().m_type = type;
		MeshRenderer[] renderers = rootObj.GetComponentsInChildren<MeshRenderer>(true);
		
		foreach( MeshRenderer meshRenderer in renderers )
		{
			meshRenderer.useLightProbes = true;
		}
		
		return rootObj;
	}

	private static void AddColliders(GameObject rootObj, bool convex)
	{
		MeshFilter[] meshFilters = rootObj.GetComponentsInChildren<MeshFilter>(true);
		
		// add a collider to each of the meshfilters
		foreach( MeshFilter meshfilter in meshFilters )
		{
			// One MeshCollider per MeshFilter, sharing that filter's mesh.
			MeshCollider col = meshfilter.gameObject.AddComponent<MeshCollider>();
			col.convex = convex;
			col.sharedMesh = meshfilter.sharedMesh;
		}
	}

	private static void HideRenderers(GameObject rootObj)
	{
		MeshRenderer[] meshRenderers = rootObj.GetComponentsInChildren<MeshRenderer>(true);
		
		foreach( MeshRenderer renderer in meshRenderers )
		{
			renderer.enabled = false;
		}
	}

	private static void SetLayer(GameObject rootObj, int layer)
	{
		Transform[] transforms = rootObj.GetComponentsInChildren<Transform>(true);
		
		foreach( Transform t in transforms )
		{
			t.gameObject.layer = layer;
		}
	}

	private static void AddSfAttributes(GameObject rootObj, SfAttributes.GamePlayType type)
	{
		Collider[] colliders= rootObj.GetComponentsInChildren<Collider>(true);
		
		foreach( Collider col in colliders )
		{
			// One SfAttributes per collider object, so each collider carries the gameplay type.
			SfAttributes attributes = col.gameObject.AddComponent<SfAttributes>();
			attributes.SF_GamePlayType = type;
		}
	}
	
	private static void AddRigidBody(GameObject rootObj)
	{
		// Added to the root only, so the child colliders move together as one body.
		Rigidbody rb = rootObj.AddComponent<Rigidbody>();
		rb.drag = 0.5f;
		rb.angularDrag = 0.1f;
	}

	private static void MakeDraggable(GameObject rootObj, bool requireAttachment)
	{
		CraftingObj obj = rootObj.AddComponent<CraftingObj>();
		obj.requiresAttachment = requireAttachment;
		obj.stickable = true;
	}

	private static void MakeCollectable(GameObject rootObj)
	{
		rootObj.AddComponent<RawCraftMaterial>();

        // Pick up points
        PickableObject pickup = rootObj.AddComponent<PickableObject>();
        pickup.m_minNormScreenSize = 0.25f;
	}
	
	private static void MakeAnchor(GameObject rootObj)
	{
		rootObj.AddComponent<StickOnPieceAnchor>();
	}

	/// <summary>
	/// Any material not already on the final drawing board shader is switched to the precursor
	/// shader, and every material gets EnvMapTint: the fixed tint for shiny pieces, opaque black
	/// otherwise. Only active renderers are touched, and reading materials gives per-renderer
	/// copies.
	/// </summary>
	public static void SetPrecursorShader(GameObject rootObj)
	{
		CraftPieceRootMarker root = rootObj.GetComponent<CraftPieceRootMarker>();
		
		Shader precursorShader = Shader.Find("Custom/Craft/CraftingDrawingBoardPrecursor");
		Shader actualShader = Shader.Find("Custom/Craft/CraftingDrawingBoard");
        Color envMapTint = root.m_useShinyDrawingBoardShader ? (Color)new Color32(158, 184, 206, 000) : new Color(0.0f, 0.0f, 0.0f, 1.0f);
		MeshRenderer[] meshRenderers = rootObj.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer meshRenderer in meshRenderers )
		{
			Material[] mats = meshRenderer.materials;
			for(int i=0; i<mats.Length; ++i)
			{					
				if(mats[i].shader != actualShader)
				{
					mats[i].shader = precursorShader;
				}
				mats[i].SetColor("EnvMapTint", envMapTint);
			}
		}
	}

	/// <summary>
	/// True until any craft material has reached Completed.
	/// </summary>
	public bool NothingCollected()
	{
		 // cycle through all the progress items and return false if we find one that's completed
		foreach (ProgressItemCraftMaterial mat in GameData.Get().GetAllProgressItems<ProgressItemCraftMaterial>())
        {
            if (mat.progressState == ProgressItem.ProgressState.Completed)
            {
                return false;
            }
		}
	
		return true;
	}
	
	/// <summary>
	/// True only when SpawnUnlockedCraftMaterials has never found an item to spawn and nothing has
	/// been collected.
	/// </summary>
	public bool NothingToDo()
	{
		return m_bNothingSpawned && NothingCollected();
	}
}
