/*
 * Runs a crafting session in which a suit piece, ornament or blackboard is moved onto
 * pieceAttachTransform, decorated, and then put back. BeginCrafting records the target, which
 * pieces are already stuck on and the saved dirty flag. It then enters StickEssantials if kit
 * pieces remain, or Freeform otherwise. BeginStage and EndCurrentStage create and destroy kits,
 * ghosts and the drop shadow, and EndCrafting reattaches the work and returns to Inactive. Each
 * frame Update reduces raw touches to single-finger phases for HandleFinger, which either marches
 * strokes across DrawingBoard UVs or drags, snaps and sticks pieces onto anchors. A start-state
 * thumbnail and per-item dirty flags back the undo and restart buttons, and m_nextDrawingBoardID
 * persists through ISaveData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CraftingSectionController : MonoBehaviour, ISaveData {
	
	/// <summary>
	/// Thumbnails are the screen size divided by this on each axis. For example, a 1024×768 screen
	/// gives 128×96, and CaptureThumbnail averages 8×8 = 64 screen pixels into each thumbnail
	/// pixel.
	/// </summary>
	private const int kThumbnailSizeRatio = 8;

	/// <summary>
	/// Target local sizes for the assembled piece. SetPieceAnchorScaleToFit scales
	/// pieceAttachTransform until either the measured half-height reaches this value or the
	/// horizontal half-extent reaches m_targetPieceWidth, whichever needs the smaller scale.
	/// </summary>
	public float m_targetPieceHeight = 0.125f;
	public float m_targetPieceWidth = 0.19f;
	/// <summary>
	/// When true, dragged pieces take pieceAttachTransform's scale while hovering and reset to unit
	/// local scale once parented to the surface they stick to.
	/// </summary>
	public bool m_rescalePiecesOnAttachment = true;

	public SuitCustomizer targetSuitCustomizer;
	public CameraBase pieceZoomCam;
	public GameObject m_heroRoot;

	/// <summary>
	/// Holds the StickEssantials kit of spawned pieces. CreateCraftKit creates it and
	/// EndCurrentStage destroys it.
	/// </summary>
	private GameObject m_craftKitInstance;
	/// <summary>
	/// Freeform kit prefabs: the colouring-book one is used for ornaments, the badge-colouring one
	/// for suit components flagged m_onlyUseColouringKit, and the plain one for other suit
	/// components. Blackboards get no kit.
	/// </summary>
	public GameObject m_kitPrefabFreeform;
	public GameObject m_kitPrefabFreeformColouringBook;
	public GameObject m_kitPrefabFreeformBadgeColouring;
	/// <summary>
	/// Instance of whichever freeform kit BeginStage chose. EndCurrentStage destroys it and clears
	/// m_scissors with it.
	/// </summary>
	private GameObject m_kitInstance;
	public Transform m_craftKitSpawnPoint;

	public Camera m_colouringBookCaptureCamera;
	
	/// <summary>
	/// Set to the kit's child named Scissors when Freeform begins. It is shown only while some
	/// DrawingBoard under the piece has a cuttable mesh.
	/// </summary>
	public CraftingObj m_scissors;

	public Shader m_ghostComponentShader;
	
	public Transform pieceAttachTransform;
	/// <summary>
	/// ShadowAttach child of pieceAttachTransform. It is given the inverse of its parent's scale,
	/// so the drop shadow keeps its size while the piece is rescaled.
	/// </summary>
	private Transform m_shadowParentTransform;
	/// <summary>
	/// Number of horizontal-plus-vertical blur passes applied to the drop shadow mask. Zero leaves
	/// a hard-edged mask.
	/// </summary>
	public int m_dropShadowBlurPasses = 1;

	/// <summary>
	/// Pieces pulled off the craftable are parented here while dragged, and every child is
	/// destroyed when a stage ends.
	/// </summary>
	private Transform m_removedPiecesBin;
	
	private Transform m_heroSuitPieceAlignTransfrom;
	private Transform m_heroSuitPieceRootTransfrom;
	private Vector3 m_heroSuitRootOriginalPosition;
	private Quaternion m_heroSuitRootOriginalRotation;
	private Vector3 m_heroSuitRootOriginalLocalScale;
	
	public float pieceRotateSpeed = 1;
	/// <summary>
	/// World distance within which a dragged piece snaps to its nearest anchor. HandleFinger
	/// shrinks the measured distance by 0.75 when the piece was already anchored, so it is harder
	/// to pull away than to snap on.
	/// </summary>
	public float anchorAttachMaxDist = 0.05f;

	private Camera m_dropShadowCamera;
	private GameObject m_dropShadow;
	private Renderer[] m_otherRenderers;

	private ProgressItemCraftableBase m_craftableObject;

	private Vector3 discardOffset = new Vector3(2,0,0);

	private CameraBase m_normalCamera;

	/// <summary>
	/// True while the start-state thumbnail coroutine runs. HandleFinger ignores input and
	/// OKToPlayTutorial reports false until it clears.
	/// </summary>
	private bool m_waitingForCoroutine;
	/// <summary>
	/// Non-base required materials from the craftable's whole suit-component chain. They are
	/// compared by prefab name against m_existingStuckPieces to decide which still need sticking.
	/// </summary>
	private ProgressItemCraftMaterial[] m_potentialStickablePieces;
	private CraftingObj[] m_existingStuckPieces;
	private CraftingAudio m_audio;

	private CraftingSectionController.Stage m_currentStage = CraftingSectionController.Stage.Inactive;
	private bool m_pieceBaseIsActive;

	private CraftingCamera.CraftingCameraMode m_cameraMode;

	public static bool m_debugTouchMode = false;

	private Texture2D m_startStateThumbnail;
	/// <summary>
	/// m_currentSessionIsDirty records edits made since BeginCrafting, and m_wasDirtyOnEntry is the
	/// saved flag read at BeginCrafting. Together they drive the undo button and decide whether the
	/// start thumbnail is saved or offered.
	/// </summary>
	private bool m_currentSessionIsDirty;
	private bool m_wasDirtyOnEntry;

	public GameObject m_undoButton;

	private HashSet<Texture> m_allTextures;

	private ColourablePiece[] m_suitParts;
	private CameraType m_currentCameraType;
	private Vector3 m_pieceExtents;
	private DrawingBoard mainCraftingTemplate;
	private GameObject m_templObj;
	/// <summary>
	/// Seconds left during which HandleFinger ignores input after a stage begins. Update counts it
	/// down to zero.
	/// </summary>
	private float drawInputDeadTime;
	/// <summary>
	/// Set when a stage begins, so a finger already on the screen is ignored until a touch starts
	/// or ends.
	/// </summary>
	private bool cancelInputUntilUpOrDown;
	private int numAnchoredPieces;
	private float curBadgeLerp;
	private float targetBadgeLerp;
	/// <summary>
	/// Cut piece taken from the template when CutOutline ends. It is cleared on reattachment and
	/// tested by EndBadgeCut.
	/// </summary>
	private PieceMapper.PieceScoreCard m_currentCraftablePieceInfo;
	public bool m_liveTweakScale;
	public ThoughtBubbleTouchControls thoughtBubble;
	/// <summary>
	/// Whether the dragged piece was snapped or laid on a board at the last update. It also drives
	/// the snapping hysteresis in HandleFinger.
	/// </summary>
	private bool currentlyAnchored;

	/// <summary>
	/// Static cache of positions, UVs and indices keyed by mesh, shared by every instance of this
	/// controller.
	/// </summary>
	private static Dictionary<Mesh, CachedMesh> s_meshCache = new Dictionary<Mesh, CachedMesh>();

	private struct CachedMesh {
		public Vector3[] m_cachedPositions;
		public Vector2[] m_cachedUVs;
		public int[] m_cachedIndices;
	}

	/// <summary>
	/// BeginCrafting starts at StickEssantials or Freeform. OnButtonNext moves StickEssantials on
	/// to Freeform and ends crafting from Freeform or ShowResults. CutOutline asserts as soon as it
	/// begins.
	/// </summary>
	private enum Stage {
		Inactive,
		CutOutline,
		StickEssantials,
		Freeform,
		ShowResults
	}

	/// <summary>
	/// False until CaptureThumbnailCoroutine finishes, so nothing shown by a tutorial can land in
	/// the start-state thumbnail.
	/// </summary>
	public bool OKToPlayTutorial() {
		return !m_waitingForCoroutine;
	}

	/// <summary>
	/// Looks up the removed-pieces bin, which dragging and EndCurrentStage rely on, and the
	/// optional CraftingAudio. m_audio may be null, and each use checks for that.
	/// </summary>
	private void Start() {
		m_removedPiecesBin = transform.FindChild("RemovedPiecesBin");
		Starship.Assert(m_removedPiecesBin != null, "Couldn't find RemovedPiecesBin");

		m_audio = GetComponent<CraftingAudio>();
	}

	/// <summary>
	/// The undo thumbnail is offered only when this session has edits and the item was already
	/// dirty on entry. If the item was clean on entry, the saved restart thumbnail already shows
	/// that start state.
	/// </summary>
	public Texture2D GetUndoThumbnail() {
		if (m_currentSessionIsDirty && m_wasDirtyOnEntry) {
			return m_startStateThumbnail;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Walks m_baseSuitPiece to the root of the chain, so every piece built on the same base shares
	/// one saved restart thumbnail. Other craftables use their own name.
	/// </summary>
	private string GetRestartThumbnailName() {
		if (m_craftableObject is ProgressItemSuitComponent) { 
			ProgressItemSuitComponent suitComponent = m_craftableObject as ProgressItemSuitComponent;
			while(suitComponent.m_baseSuitPiece!=null) {
				suitComponent = suitComponent.m_baseSuitPiece;
			}
			return suitComponent.name+" _startthumb";
		} else {
			return m_craftableObject.name+" _startthumb";
		}
	}
	/// <summary>
	/// Returns null when nothing is being crafted or no restart thumbnail was saved. Otherwise it
	/// decodes the saved PNG; LoadImage resizes the texture to the image, so the screen-derived
	/// size given here is only provisional.
	/// </summary>
	public Texture2D GetRestartThumbnail() {
		if (m_craftableObject==null) {
			return null;
		}
		var thumbData = SaveData.LoadByteArray(GetRestartThumbnailName());
		if (thumbData==null) {
			return null;
		} else {
			Texture2D tex = new Texture2D(Screen.width/kThumbnailSizeRatio, Screen.height/kThumbnailSizeRatio, TextureFormat.RGB24, false);
			tex.LoadImage(thumbData);
			tex.Apply();

			return tex;
		}
	}


	/// <summary>
	/// Waits 1.5 seconds and then for the end of a frame, so the scene has settled and ReadPixels
	/// sees a finished frame before the start state is captured.
	/// </summary>
	private System.Collections.IEnumerator CaptureThumbnailCoroutine() {
		yield return new WaitForSeconds(1.5f);
		yield return new WaitForEndOfFrame();

		m_startStateThumbnail = CaptureThumbnail(kThumbnailSizeRatio);

		if (m_craftableObject!=null) { 
			// A restart thumbnail is written only for an item that had no saved edits on entry, so
			// the stored image is of its unedited state.
			bool saveStartThumbnail = !m_wasDirtyOnEntry;
			if (saveStartThumbnail) {
				byte[] textureData = m_startStateThumbnail.EncodeToPNG();
				SaveData.SaveByteArray(textureData, GetRestartThumbnailName());
			}
		}

		// Clearing this re-enables input in HandleFinger.
		m_waitingForCoroutine = false;
	}

	/// <summary>
	/// Marks the session dirty once. Later calls do nothing, so the undo button is refreshed only
	/// on the first edit.
	/// </summary>
	private void SetCraftingDirty() {
		if (!m_currentSessionIsDirty) {
			m_currentSessionIsDirty = true;
			RefreshUndoButtonState();
		}
	}
	/// <summary>
	/// Writes the flag on every component in the suit chain, from the crafted piece down to its
	/// base.
	/// </summary>
	private void SetSavedCraftingDirtyFlag(bool isDirty) {
		if (m_craftableObject is ProgressItemSuitComponent) { 
			ProgressItemSuitComponent suitComponent = m_craftableObject as ProgressItemSuitComponent;
			while (suitComponent!=null) {
				suitComponent.m_craftingIsDirty = isDirty;
				suitComponent = suitComponent.m_baseSuitPiece;
			}
		} else {
			m_craftableObject.m_craftingIsDirty = isDirty;
		}
	}
	/// <summary>
	/// The loop overwrites isDirty on each step, so the result is the flag of the last component
	/// reached, the base of the chain.
	/// </summary>
	private bool GetSaveCraftingDirtyFlag() {
		if (m_craftableObject is ProgressItemSuitComponent) { 
			ProgressItemSuitComponent suitComponent = m_craftableObject as ProgressItemSuitComponent;
			bool isDirty = false;
			while (suitComponent!=null) {
				isDirty = suitComponent.m_craftingIsDirty;
				suitComponent = suitComponent.m_baseSuitPiece;
			}
			return isDirty;
		} else {
			return m_craftableObject.m_craftingIsDirty;
		}
	}

	/// <summary>
	/// Undo is available when there were saved edits on entry or edits in this session.
	/// </summary>
	private void RefreshUndoButtonState() {
		if (m_undoButton != null) {
			m_undoButton.SetActive(m_wasDirtyOnEntry || m_currentSessionIsDirty);
		}
	}

	public delegate void ThumbnailReadyDelegate(Texture2D tex);

	/// <summary>
	/// Captures a thumbnail at the end of the current frame and passes it to onReady. The callback
	/// receives a new texture that nothing here destroys.
	/// </summary>
	public void RequestThumbnailCapture(ThumbnailReadyDelegate onReady) {
		StartCoroutine(CaptureThumbnailCoroutine(onReady));
	}
	private IEnumerator CaptureThumbnailCoroutine(ThumbnailReadyDelegate onReady) {
		yield return new WaitForEndOfFrame();

		Texture2D tex = CaptureThumbnail(kThumbnailSizeRatio);
		
		onReady(tex);
	}

	/// <summary>
	/// Box-downsamples the back buffer by ratio on each axis. The screen is read as ratio×ratio
	/// tiles of thumbnail size, and screen pixel (sx, sy) lands in thumbnail pixel (sx/ratio,
	/// sy/ratio) weighted by 1/ratio². With ratio 8 and a 1024×768 screen, the tiles are 128×96,
	/// there are 64 of them, and each output pixel sums 64 samples each scaled by 1/64.
	/// </summary>
	public static Texture2D CaptureThumbnail(int ratio) {
		RenderTexture prevRenderTex = RenderTexture.active;
		// With no active render texture, ReadPixels reads the screen. The previous target is
		// restored before returning.
		RenderTexture.active = null;
		
		int screenWidth = Screen.width;
		int screenHeight = Screen.height;
		int thumbnailWidth = screenWidth / ratio;
		int thumbnailHeight = screenHeight / ratio;
		
		Texture2D result = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.ARGB32, false);
		Texture2D framebufferTexture = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.ARGB32, false);
		
		Color[] accumulatedBytes = new Color[thumbnailWidth*thumbnailHeight];
		// Every output pixel starts at Color.black and then receives the weighted sum of its
		// samples.
		for (int i=0; i<accumulatedBytes.Length; ++i) {
			accumulatedBytes[i] = Color.black;
		}
		float invRatioSqr = 1.0f / (ratio*ratio);
		for (int picX=0; picX<ratio; ++picX) {
			for (int picY=0; picY<ratio; ++picY) {
				int readX = picX*thumbnailWidth;
				int readY = picY*thumbnailHeight;
				// ReadPixels copies the tile at (readX, readY) from the framebuffer, and Apply
				// makes it visible to GetPixels32.
				framebufferTexture.ReadPixels(new Rect(readX,readY,thumbnailWidth,thumbnailHeight), 0, 0);
				framebufferTexture.Apply();
				Color32[] pixels = framebufferTexture.GetPixels32();
				
				int offX = readX / ratio;
				int offY = readY / ratio;
				
				for (int tx=0; tx<thumbnailWidth; ++tx) {
					int writeX = (tx+readX) / ratio;
					for (int ty=0; ty<thumbnailHeight; ++ty) {
						int writeY = (ty+readY) / ratio;
						// For ratio 8, tile picX=1 starts at readX = thumbnailWidth, so its column
						// tx=0 is screen x = thumbnailWidth and adds into thumbnail column
						// thumbnailWidth/8.
						accumulatedBytes[writeX + writeY*thumbnailWidth] += (Color)pixels[tx+ty*thumbnailWidth] * invRatioSqr;
					}
				}
			}
		}
		result.SetPixels(accumulatedBytes);
		result.Apply();

		RenderTexture.active = prevRenderTex;

		// Only the scratch texture is destroyed here; result belongs to the caller.
		UnityEngine.Object.DestroyImmediate(framebufferTexture);
		return result;
	}


	/// <summary>
	/// Diagnostic that first unloads unused assets so they are not counted. The first call records
	/// every loaded texture, and later calls log only textures not seen before.
	/// </summary>
	private void ExamineTextureCheckpoint() {
		Resources.UnloadUnusedAssets();

		var textures = Resources.FindObjectsOfTypeAll<Texture>();
		Starship.LogError("Texture checkpoint with "+textures.Length+" textures");
		if (m_allTextures==null) {
			m_allTextures = new HashSet<Texture>();
			foreach(var tex in textures) {
				m_allTextures.Add(tex);
			}
		} else {
			foreach(var tex in textures) {
				if (!m_allTextures.Contains(tex)) {
					Starship.LogError("New "+tex.GetType().ToString()+" : "+tex.name+" of "+tex.width+"x"+tex.height);
					m_allTextures.Add(tex);
				}
			}
		}
	}

	/// <summary>
	/// Order matters here. m_craftableObject and m_potentialStickablePieces must be set before
	/// HasEssentialStickablePieces runs, and the shadow objects must be found before BeginStage
	/// assembles the piece, because EnableDropShadow uses them. The restore methods pass
	/// disableThumbnailCapture so the existing start state is kept.
	/// </summary>
	public void BeginCrafting(ProgressItemCraftableBase craftableObject, CraftingCamera.CraftingCameraMode cameraMode, bool disableThumbnailCapture=false) {
		m_craftableObject = craftableObject;
		m_potentialStickablePieces = GetAllPotentialStickablePieces(craftableObject);

		//Make a list of all the pieces that are already stuck to the craftableObject
		var parentObj = FindRootForCraftable(craftableObject).gameObject;
		// Only pieces whose CraftPieceRootMarker forbids removal count as already stuck.
		// AlreadyHasPiece compares their names with the kit prefabs.
		m_existingStuckPieces = FindAllExistingEssentialPieces(parentObj);

		m_currentSessionIsDirty = false;
		// Read before any edits, so undo and restart decisions reflect the saved state at entry.
		m_wasDirtyOnEntry = GetSaveCraftingDirtyFlag();
		RefreshUndoButtonState();


		m_cameraMode = cameraMode;
		m_shadowParentTransform = pieceAttachTransform.FindChild("ShadowAttach");
		Starship.Assert(m_shadowParentTransform != null, "Can't find ShadowAttach");
		m_dropShadowCamera = m_shadowParentTransform.gameObject.GetComponentInChildren<Camera>(true);
		var shadowTsf = m_shadowParentTransform.FindChild("DropShadow");
		Starship.Assert(shadowTsf!=null, "Can't find drop shadow object");
		m_dropShadow = shadowTsf.gameObject;

		// Clears any rotation left on the anchor by two-finger dragging or autorotation.
		pieceAttachTransform.localRotation = Quaternion.identity;

		Starship.Log("BeginCrafting");
		m_normalCamera = CameraManager.Instance.GetCurrentCamera();
		m_currentCameraType = CameraType.NormalCam;

		// Beginning while a stage is active is only logged; the session still restarts.
		if (m_currentStage!=CraftingSectionController.Stage.Inactive) {
			Starship.LogError("Trying to BeginCrafting but stage is already "+m_currentStage);
		}

		// Items with nothing left to stick go straight to Freeform.
		var startingStage = CraftingSectionController.Stage.Freeform;
		if (HasEssentialStickablePieces(m_craftableObject)) {
			startingStage = CraftingSectionController.Stage.StickEssantials;
		}
		BeginStage(startingStage);

		// m_waitingForCoroutine blocks input until the start state has been captured.
		if (!disableThumbnailCapture) {
			m_waitingForCoroutine = true;
			StartCoroutine(CaptureThumbnailCoroutine());
		}
	}

	/// <summary>
	/// Non-suit craftables have no stickable kit pieces, so they always start in Freeform. For a
	/// suit component, the non-base required materials of the whole chain are collected, the
	/// crafted piece's first and its bases' after. Duplicates across the chain are kept.
	/// </summary>
	private ProgressItemCraftMaterial[] GetAllPotentialStickablePieces(ProgressItemCraftableBase craftableObject) {
		if (!(craftableObject is ProgressItemSuitComponent)) {
			return new ProgressItemCraftMaterial[0];
		} else {
			List<ProgressItemCraftMaterial> result = new List<ProgressItemCraftMaterial>();
			ProgressItemSuitComponent suitComponent = craftableObject as ProgressItemSuitComponent;
			while (suitComponent!=null) {
				foreach(var m in suitComponent.m_requiredCraftMaterials) {
					if (!m.m_isPieceBase) {
						result.Add(m);
					}
				}
				suitComponent = suitComponent.m_baseSuitPiece;
			}

			return result.ToArray();
		}
	}

	/// <summary>
	/// Searches inactive children too. Each CraftingObj under searchRoot must carry a
	/// CraftPieceRootMarker on the same GameObject, because the marker is read without a null
	/// check.
	/// </summary>
	private CraftingObj[] FindAllExistingEssentialPieces(GameObject searchRoot) {
		var spawnedPieces = searchRoot.GetComponentsInChildren<CraftingObj>(true);
		List<CraftingObj> result = new List<CraftingObj>();
		foreach(var p in spawnedPieces) {
			if (p.gameObject.GetComponent<CraftPieceRootMarker>().cantBeRemovedOnceStuck) {
				result.Add (p);
			}
		}
		return result.ToArray();
	}

	/// <summary>
	/// Matches by name only: a stuck piece counts if its GameObject name equals the material's
	/// prefab name.
	/// </summary>
	private bool AlreadyHasPiece(ProgressItemCraftMaterial piece) {
		string pieceName = piece.m_rawObjectPrefab.name;
		foreach(var s in m_existingStuckPieces) {
			if (s.name == pieceName) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does the given craftable object have essential pieces to be stuck on, that aren't already stuck on?
	/// </summary>
	/// <returns><c>true</c> if this instance has essential sticky pieces the specified craftableObject; otherwise, <c>false</c>.</returns>
	private bool HasEssentialStickablePieces(ProgressItemCraftableBase craftableObject) {
		// Reads m_potentialStickablePieces and m_existingStuckPieces set by BeginCrafting, not its
		// argument, so it is meaningful only after BeginCrafting. An empty material list gives
		// false.
		foreach(var reqMat in m_potentialStickablePieces) {
			if (!AlreadyHasPiece(reqMat)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Spawns each still-missing kit piece at m_craftKitSpawnPoint and parents it under a new
	/// GameObject, which is also stored in m_craftKitInstance.
	/// </summary>
	private GameObject CreateCraftKit(ProgressItemCraftableBase craftableObject) {
		m_craftKitInstance = new GameObject();
		Starship.Assert(craftableObject is ProgressItemSuitComponent, "Only suit components can currently have a craft kit");
		ProgressItemSuitComponent suitComponent = craftableObject as ProgressItemSuitComponent;

		var positionOffset = Vector3.zero;

		bool onLeft = true;
		foreach(var reqMat in m_potentialStickablePieces) {
			if (AlreadyHasPiece(reqMat)) {
				continue;
			}
			
			var spawnedPiece = CraftMaterialSpawnManager.SpawnAsOnTablePiece(reqMat.m_rawObjectPrefab, true);
			(spawnedPiece.transform).CopyFrom(m_craftKitSpawnPoint);
			spawnedPiece.transform.position += positionOffset;
			
			//Rescale for the crafting kit
			spawnedPiece.transform.localScale = pieceAttachTransform.localScale;
			
			// Pieces alternate between two columns 0.15 apart and move up a row after each
			// right-hand piece. Before jitter, the offsets go (0,0), (0.15,0), (0,0.15),
			// (0.15,0.15), (0,0.3) and so on.
			if (onLeft) {
				positionOffset.x += 0.15f;
			} else {
				positionOffset.x -= 0.15f;
				positionOffset.y += 0.15f;
			}
			// Up to ±0.01 of random jitter in x and z accumulates from piece to piece, so the
			// pieces don't sit exactly on a grid.
			positionOffset.z += UnityEngine.Random.Range(-0.01f, 0.01f);
			positionOffset.x += UnityEngine.Random.Range(-0.01f, 0.01f);
			
			onLeft = !onLeft;
			
			spawnedPiece.transform.parent = m_craftKitInstance.transform;
		}
		
		return m_craftKitInstance;
	}

	/// <summary>
	/// The stage is set before its setup runs, so a nested BeginStage call (StickEssantials falling
	/// through to Freeform) leaves the later stage current.
	/// </summary>
	private void BeginStage(CraftingSectionController.Stage newStage) {
		m_currentStage = newStage;
		Starship.Log("Begin stage "+m_currentStage);
		switch (m_currentStage) {
		case Stage.Inactive:
			break;
		case Stage.CutOutline:
			AssemblePieceTemplate();
			Starship.Assert(false, "Stage.CutOutline is being used, but is deprecated!");
			break;
		case Stage.StickEssantials:
			// The base piece is assembled at most once per session. m_pieceBaseIsActive is cleared
			// when the piece is reattached.
			if (!m_pieceBaseIsActive) {
				AssembleBasePiece();
			}
			// Checked after assembly, so a session whose remaining pieces are all stuck moves on
			// to Freeform, which then finds the base already active.
			if (!HasEssentialStickablePieces(m_craftableObject)) {
				BeginStage(Stage.Freeform);
				return;
			}
			// Input is ignored for 1.5 s and until the current touch ends, so the touch that
			// started the stage does not draw.
			drawInputDeadTime = 1.5f;
			cancelInputUntilUpOrDown = true;
			ChooseCamera(CameraType.ZoomCam);
			m_craftKitInstance = CreateCraftKit(m_craftableObject);
			m_craftKitInstance.transform.parent = transform;
			m_craftKitInstance.SetActive(true);
			// PrepareCraftKitInfo needs the kit to exist. CreateGhostComponents then pairs each
			// kit piece with its anchors and builds hidden ghosts.
			PrepareCraftKitInfo();
			CreateGhostComponents();
			break;
		case Stage.Freeform:
			if (m_craftableObject is ProgressItemCraftableOrnament) {
				m_kitInstance = (GameObject)UnityEngine.Object.Instantiate(m_kitPrefabFreeformColouringBook);
			} else if (m_craftableObject is ProgressItemSuitComponent) {
				if ((m_craftableObject as ProgressItemSuitComponent).m_onlyUseColouringKit) {
					m_kitInstance = (GameObject)UnityEngine.Object.Instantiate(m_kitPrefabFreeformBadgeColouring);
				} else {
					m_kitInstance = (GameObject)UnityEngine.Object.Instantiate(m_kitPrefabFreeform);
				}
			}
			// Cleared first, so a kit without a Scissors child, or no kit at all, leaves no stale
			// scissors.
			m_scissors = null;
			if (m_kitInstance!=null) {
				m_kitInstance.transform.parent = transform;
				m_kitInstance.SetActive(true);
				var scissorsTsf = m_kitInstance.transform.Find("Scissors");
				if (scissorsTsf!=null) {
					m_scissors = scissorsTsf.gameObject.GetComponent<CraftingObj>();
				}
			}
			drawInputDeadTime = 1.5f;
			cancelInputUntilUpOrDown = true;
			ChooseCamera(CameraType.ZoomCam);
			// The base is in place before EnableScissorsAsNeeded inspects the DrawingBoards under
			// the anchor.
			if (!m_pieceBaseIsActive) {
				AssembleBasePiece();
			}
			EnableScissorsAsNeeded();
			break;
		case Stage.ShowResults:
			// Shows the thought bubble pointed at the anchor until EndCrafting disables the
			// override.
			thoughtBubble.gameObject.SetActive(true);
			thoughtBubble.EnableOverride(pieceAttachTransform);
			break;
		}
	}

	private enum CameraType {
		None,
		NormalCam,
		ZoomCam
	}
	private void ChooseCamera(CameraType which) {
	}

	/// <summary>
	/// Advances the flow: StickEssantials cleans up its kit and moves to Freeform, while Freeform
	/// and ShowResults end the session.
	/// </summary>
	public void OnButtonNext() {
		switch (m_currentStage) {
		case Stage.Inactive:
			break;
		case Stage.CutOutline:
			break;
		case Stage.StickEssantials:
			EndCurrentStage();
			BeginStage(Stage.Freeform);
			break;
		case Stage.Freeform:
			EndCrafting();
			break;
		case Stage.ShowResults:
			EndCrafting();
			break;
		}
	}

	/// <summary>
	/// Mirrors OnButtonNext: true exactly for the stages where it calls EndCrafting.
	/// </summary>
	public bool NextWouldEndCrafting() {
		switch (m_currentStage) {
		case Stage.Inactive:
		case Stage.CutOutline:
		case Stage.StickEssantials:
		default:
			return false;
		case Stage.Freeform:
		case Stage.ShowResults:
			return true;
		}
	}


	public bool IsIdle() {
		return m_currentStage == Stage.Inactive;
	}

	/// <summary>
	/// Saves the dirty flag only when this session made edits, so ending a session without edits
	/// leaves the saved flag unchanged. The start thumbnail is freed here, which is why
	/// RestoreToLastSave detaches it first.
	/// </summary>
	public void EndCrafting() {
		//Save the fact that we've (potentially) modified the suit
		if (m_currentSessionIsDirty) {
			SetSavedCraftingDirtyFlag(true);
		}

		if (m_startStateThumbnail!=null) {
			UnityEngine.Object.DestroyImmediate(m_startStateThumbnail);
			m_startStateThumbnail = null;
		}

		// Stage cleanup runs before reattachment, while m_currentStage still names the stage being
		// left.
		EndCurrentStage();
		switch (m_currentStage) {
		case Stage.Inactive:
			break;
		case Stage.CutOutline:
			break;
		case Stage.StickEssantials: 
		case Stage.Freeform:
			ReattachCraftablePiece();
			break;
		case Stage.ShowResults:
			thoughtBubble.DisableOverride();
			ReattachCraftablePiece();
			break;
		}

		// Stops the flashing highlight on the selected tool before the selection is dropped.
		if (currentTool!=null) {
			currentTool.EndSelectFlash();
		}
		currentTool = null;

		// Inactive has no setup, so this just marks the controller idle for Update, input and
		// IsIdle.
		BeginStage(CraftingSectionController.Stage.Inactive);
	}

	/// <summary>
	/// Only CutOutline advances on its own, once the template reports an active cut piece.
	/// </summary>
	private void UpdateCurrentStage() {
		switch (m_currentStage) {
		case Stage.Inactive:
			break;
		case Stage.CutOutline:
			if (mainCraftingTemplate != null && mainCraftingTemplate.HasActiveCraftablePiece()) {
				EndCurrentStage();
				BeginStage(Stage.StickEssantials);
			}
			break;
		case Stage.StickEssantials:
			break;
		case Stage.Freeform:
			break;
		case Stage.ShowResults:

			break;
		}
	}

	/// <summary>
	/// Cleans up whatever any stage may have created: both kits, every piece in the removed-pieces
	/// bin and, for CutOutline, the template.
	/// </summary>
	private void EndCurrentStage() {
		Starship.Log("End stage "+m_currentStage);
		//Clean up ice and craft kit spawns
		if (m_craftKitInstance!=null) {
			Destroy(m_craftKitInstance);
			m_craftKitInstance = null;
		}

		if (m_kitInstance!=null) {
			Destroy(m_kitInstance);
			m_kitInstance = null;
			m_scissors = null;
		}
		
		//Clean up removed pieces
		List<GameObject> toDestroy = new List<GameObject>();
		foreach(Transform child in m_removedPiecesBin) {
			toDestroy.Add(child.gameObject);
		}
		foreach(var go in toDestroy) {
			Destroy(go);
		}


		//Pull files out and release template

		switch (m_currentStage) {
		case Stage.Inactive:
			//no clean up
			break;
		case Stage.CutOutline:
			//Before we throw away the piece template, grab the cut piece.
			m_currentCraftablePieceInfo = mainCraftingTemplate.GetActivateCraftablePiece();
			// CleanupTemplate runs 2.5 s later. Meanwhile the template is re-parented to this
			// controller, so it no longer moves with the anchor.
			Invoke("CleanupTemplate", 2.5f);
			m_templObj.transform.parent = transform;
			break;
		case Stage.StickEssantials: 
			break;
		case Stage.Freeform:
			break;
		case Stage.ShowResults:
			break;
		}
	}

	/// <summary>
	/// Delayed from EndCurrentStage. It clears the board's falling pieces before destroying the
	/// template object.
	/// </summary>
	private void CleanupTemplate() {
		mainCraftingTemplate.RemoveFallingPieces();
		UnityEngine.Object.Destroy(m_templObj);
	}

	/// <summary>
	/// Reached only from CutOutline. It resets the anchor scale, selects the scissors if present,
	/// and mounts m_templObj at the anchor with an identity local pose.
	/// </summary>
	private void AssemblePieceTemplate() {
		pieceAttachTransform.localScale = Vector3.one;
		m_shadowParentTransform.localScale = Vector3.one;

		if (m_scissors!=null) {
			currentTool = m_scissors;
		}

		targetBadgeLerp = 0;
		numAnchoredPieces = 0;

		m_templObj.transform.parent = pieceAttachTransform;
		m_templObj.transform.localPosition = Vector3.zero;
		m_templObj.transform.localRotation = Quaternion.identity;
		m_templObj.transform.localScale = Vector3.one;

		mainCraftingTemplate = m_templObj.GetComponentInChildren<DrawingBoard>();
		mainCraftingTemplate.cutoutPieceAnchor = pieceAttachTransform;
		
		EnableDropShadow();
	}
	/// <summary>
	/// Dispatches by craftable type. Any other type assembles nothing and leaves
	/// m_pieceBaseIsActive unchanged.
	/// </summary>
	private void AssembleBasePiece() {
		if (m_craftableObject is ProgressItemSuitComponent) {
			AssembleBaseSuitPiece();
		} else if (m_craftableObject is ProgressItemCraftableOrnament) {
			AssembleBaseOrnamentPiece();
		} else if (m_craftableObject is ProgressItemBlackboard) {
			AssembleBlackboard();
		}
	}

	/// <summary>
	/// Finds the scene root for a craftable. For a suit component, it tries each attachment of each
	/// piece name, searching the attach node's children and then its parents, and returns the first
	/// CardboardPartRoot found. Ornaments come from the CraftableOrnaments registry by name, and
	/// the blackboard from BlackboardHandler. Anything else, or a suit component with no root
	/// found, gives null.
	/// </summary>
	public static CardboardPartRootBase FindRootForCraftable(ProgressItemCraftableBase craftObj) {
		if (craftObj is ProgressItemSuitComponent) {
			ProgressItemSuitComponent suitComponent = craftObj as ProgressItemSuitComponent;


			foreach(var pieceName in suitComponent.GetSuitPieceNamesIncludingBase()) {
				var attachments = Singleton<SuitCustomizer>.Instance.GetCardboardAttachments(pieceName);
				foreach(var attachment in attachments) {
					{
						var suitPart = attachment.attachNode.gameObject.GetComponentInChildren<CardboardPartRoot>(true);
						if (suitPart!=null) {
							return suitPart;
						}
					}
					{
						var suitPart = attachment.attachNode.gameObject.GetComponentInParent<CardboardPartRoot>(true);
						if (suitPart!=null) {
							return suitPart;
						}
					}
				}
			}
		} 
		if (craftObj is ProgressItemCraftableOrnament) {
			CraftableOrnamentWorldAttachment ornament = Singleton<CraftableOrnaments>.Instance.GetCraftableOrnament(craftObj.name);
			return ornament;
		}
		if (craftObj is ProgressItemBlackboard) {
			return Singleton<BlackboardHandler>.Instance.m_blackboardObj.GetComponent<CardboardPartRootBase>();
		}
		return null;
	}

	/// <summary>
	/// Blackboards are drawn on in place. Only the board's draw mode changes, to the dynamic render
	/// texture, until ReattachBlackboard switches it back.
	/// </summary>
	private void AssembleBlackboard() {
		Starship.Assert(m_craftableObject is ProgressItemBlackboard, "Shouldn't be called if not blackboard");
		ProgressItemBlackboard badge = m_craftableObject as ProgressItemBlackboard;
		Starship.Assert(badge.m_blackboardObject!=null, "Using blackboard, but a blackboard object hasn't been set");
		
		var drawCompBadge = badge.m_blackboardObject.GetComponentInChildren<DrawingBoard>(true);
		Starship.Assert(drawCompBadge!=null, "Reattaching blackboard, but can't get DrawingBoard");
		drawCompBadge.SetDrawMode(DrawingBoard.DrawMode.DynamicRenderTexture);
	}

	/// <summary>
	/// Remembers the ornament's world attachment, sets it up for crafting, and mounts it at the
	/// anchor with an identity local pose. Its renderers are then measured at unit scale so
	/// SetPieceAnchorScaleToFit can size it.
	/// </summary>
	private void AssembleBaseOrnamentPiece() {
		Starship.Assert(m_craftableObject is ProgressItemCraftableOrnament, "Shouldn't be called if not craftable ornament");
		ProgressItemCraftableOrnament badge = m_craftableObject as ProgressItemCraftableOrnament;
		CraftableOrnamentWorldAttachment craftObj = Singleton<CraftableOrnaments>.Instance.GetCraftableOrnament(badge.name);

		pieceAttachTransform.localScale = Vector3.one;
		m_shadowParentTransform.localScale = Vector3.one;
		
		var suitPartRoot = craftObj.gameObject;
		
		var basePart = suitPartRoot;
		Vector3 maxExtents = Vector3.zero;
		suitPartRoot.gameObject.SetActive(true);

		//Record original world position
		craftObj.RememberWorldAttachment();
		craftObj.SetupForCrafting();

		var basePartTsf = basePart.transform;
		basePartTsf.parent = pieceAttachTransform;
		basePartTsf.localPosition = Vector3.zero;
		basePartTsf.localRotation = Quaternion.identity;
		basePartTsf.localScale = Vector3.one;
		
		// Takes the componentwise maximum of the renderers' world-space bounds extents while the
		// anchor scale is one.
		foreach(var renderer in basePartTsf.gameObject.GetComponentsInChildren<Renderer>(true)) {
			maxExtents = Vector3.Max(renderer.bounds.extents, maxExtents);
		}
		// Unity reports RaycastHit.textureCoord only for non-convex mesh colliders, and FindHitUV
		// needs it for drawing. These colliders are disabled again on reattachment.
		foreach(var c in basePartTsf.gameObject.GetComponentsInChildren<MeshCollider>(true)) {
			if (!c.convex) {
				c.enabled = true;
			}
		}
		
		m_pieceExtents = maxExtents;
		SetPieceAnchorScaleToFit();
		
		m_pieceBaseIsActive = true;
		
		EnableDropShadow();

		// Every board under the anchor switches to live render-texture drawing for the session.
		var drawComps = this.pieceAttachTransform.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var drawComp in drawComps) {
			drawComp.SetDrawMode(DrawingBoard.DrawMode.DynamicRenderTexture);
		}
	}

	/// <summary>
	/// Shows the scissors only if at least one DrawingBoard under the anchor, inactive ones
	/// included, has a cuttable mesh. Nothing happens when the kit has no scissors.
	/// </summary>
	private void EnableScissorsAsNeeded() {
		if (m_scissors==null) {
			return;
		}

		bool atLeastOneCuttable = false;
		DrawingBoard[] drawingBoards = this.pieceAttachTransform.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var db in drawingBoards) {
			if (db.meshIsCuttable) {
				atLeastOneCuttable = true;
				break;
			}
		}

		m_scissors.gameObject.SetActive(atLeastOneCuttable);
	}

	/// <summary>
	/// Marks every piece in the suit chain present, then moves each of their cardboard attachments
	/// under pieceAttachTransform, measures them and fits the anchor scale.
	/// </summary>
	private void AssembleBaseSuitPiece() {
		Starship.Assert(m_craftableObject is ProgressItemSuitComponent, "Shouldn't be called if not crafting suit piece");
		ProgressItemSuitComponent suitComponent = m_craftableObject as ProgressItemSuitComponent;

		pieceAttachTransform.localScale = Vector3.one;
		m_shadowParentTransform.localScale = Vector3.one;
		
		Starship.Log("AssembleBasePiece");

		List<SuitCustomizer.PieceAttachment> partsToMove = new List<SuitCustomizer.PieceAttachment>();

		foreach(var pieceName in suitComponent.GetSuitPieceNamesIncludingBase()) {
			Starship.Log("Base piece : "+pieceName);
			partsToMove.AddRange(targetSuitCustomizer.GetCardboardAttachments(pieceName));
			
			SuitCustomizer.CustomPart customPart = targetSuitCustomizer.GetSuitCustomisation(pieceName);
			customPart.isPresent=true;
			targetSuitCustomizer.ApplySuitCustomisation(customPart);
		}
		
		Vector3 maxExtents = Vector3.zero;
		foreach(var att in partsToMove) {
			var shadowPart = att.attachNode.gameObject;
			Starship.Log("Attaching 2 piece "+att.attachNode.name);
			var suitPartRoot2 = shadowPart.gameObject.GetComponentInParent<CardboardPartRoot>();
			Starship.Assert(suitPartRoot2!=null, "Cardboard piece had no CardboardPartRoot!");
			// Parenting to the CardboardPartRoot first yields the node's pose relative to that
			// root. Reapplying that local pose under pieceAttachTransform lays the parts out
			// around the anchor as they sat around the root.
			shadowPart.transform.parent = suitPartRoot2.transform;
			Vector3 localPosition = shadowPart.transform.localPosition;
			Quaternion localRot = shadowPart.transform.localRotation;

			shadowPart.transform.parent = pieceAttachTransform;
			shadowPart.transform.localPosition = localPosition;
			shadowPart.transform.localRotation =localRot;
			shadowPart.transform.localScale = Vector3.one;

			foreach(var renderer in shadowPart.gameObject.GetComponentsInChildren<Renderer>(true)) {
				maxExtents = Vector3.Max(renderer.bounds.extents, maxExtents);
			}
			foreach(var c in shadowPart.gameObject.GetComponentsInChildren<MeshCollider>(true)) {
				if (!c.convex) {
					c.enabled = true;
				}
			}
		}
		m_pieceExtents = maxExtents;
		SetPieceAnchorScaleToFit();
		m_pieceBaseIsActive = true;
		
		EnableDropShadow();
		
		var drawComps = this.pieceAttachTransform.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var drawComp in drawComps) {
			Starship.Log("Setting drawing board to dynamic : "+drawComp.name);
			drawComp.SetDrawMode(DrawingBoard.DrawMode.DynamicRenderTexture);
		}
	}

	/// <summary>
	/// Uses the largest half-extents measured at unit scale. Example with the default targets and
	/// extents (0.3, 0.25, 0.4): the height ratio is 0.125/0.25 = 0.5 and the width ratio is
	/// 0.19/|(0.3,0,0.4)| = 0.19/0.5 = 0.38. The anchor therefore scales by 0.38 and ShadowAttach
	/// by 1/0.38 ≈ 2.63, which cancels it. A zero height gives an infinite ratio, leaving the width
	/// ratio to win.
	/// </summary>
	private void SetPieceAnchorScaleToFit() {
		float scaleNeed = m_targetPieceHeight/m_pieceExtents.y;
		float scaleNeedWide = m_targetPieceWidth/Vector3.Magnitude(Vector3.Scale(m_pieceExtents, new Vector3(1,0,1)));
		float scale = Mathf.Min(scaleNeed, scaleNeedWide);
		pieceAttachTransform.localScale = Vector3.one*scale;
		m_shadowParentTransform.localScale = Vector3.one*(1.0f/scale);
	}

	/// <summary>
	/// Builds a soft shadow from the current piece. The piece's meshes are moved temporarily to the
	/// DropShadowObjects layer and rendered once by the shadow camera into a 64×64 temporary
	/// texture. The copy is then turned into a white texture whose alpha is the blurred coverage.
	/// </summary>
	private void EnableDropShadow() {
		// The shadow quad is itself a MeshRenderer under pieceAttachTransform, so it is hidden
		// before the layer swap to keep it out of its own render.
		m_dropShadow.SetActive(false);
		
		RenderTexture shadowRenderTex = RenderTexture.GetTemporary(64,64);
		m_dropShadowCamera.targetTexture = shadowRenderTex;

		Dictionary<GameObject, int> layerToRestore = new Dictionary<GameObject, int>();
		int newLayer = LayerMask.NameToLayer("DropShadowObjects");
		Starship.Log("Moving to layer : "+newLayer);
		var meshRenderers = pieceAttachTransform.gameObject.GetComponentsInChildren<MeshRenderer>(true);
		foreach(var mr in meshRenderers) {
			layerToRestore.Add(mr.gameObject, mr.gameObject.layer);
			mr.gameObject.layer = newLayer;
		}
		m_dropShadowCamera.Render();
		// Each renderer's original layer is restored straight after the single Render call.
		foreach(var kvp in layerToRestore) {
			kvp.Key.layer = kvp.Value;
		}
		
		Texture2D shadowOpaque = RenderTextureToTexture2D.ToTexture2D(shadowRenderTex, TextureFormat.ARGB32, false);
		shadowOpaque.name = "CraftingShadowTex";
		// The temporary render texture is released once copied. shadowOpaque lives on until
		// DisableDropShadow destroys it.
		RenderTexture.ReleaseTemporary(shadowRenderTex);
		
		ChromaKeyAndBlur(shadowOpaque);
		
		MeshRenderer r = m_dropShadow.GetComponentInChildren<MeshRenderer>(true);
		r.material.mainTexture = shadowOpaque;
		m_dropShadow.SetActive(true);
	}
	
	/// <summary>
	/// Turns the shadow render into a blurred mask. Pixels exactly r=255, g=0, b=255 are background
	/// (0) and every other pixel is covered (1). A separable binomial blur then runs
	/// m_dropShadowBlurPasses times, and the result becomes white with that value as alpha. The
	/// texture must be square because rows and columns share N.
	/// </summary>
	private void ChromaKeyAndBlur(Texture2D tex) {
		//Naive blur algorithm
		
		Starship.Assert(tex.width == tex.height, "Blur only works on square texture");
		int x, y, kx, ky ;
		int N = tex.width;
		var origPixels = tex.GetPixels32();
		int count = origPixels.Length;
		float[] xblurred = new float[count];
		float[] temp = new float[count];
		
		for(x = 0; x < count; ++x)
		{
			Color32 pixel = origPixels[x];
			xblurred[x] = (pixel.r == 255 && pixel.g == 0 && pixel.b == 255) ? 0.0f : 1.0f;
		}

		// Row 10 of Pascal's triangle; its taps sum to 1024 = 1<<10, which the divisions below use
		// to normalise. Near an edge, taps that fall outside are skipped and not renormalised, so
		// coverage fades towards the border.
		float[] kernel = new float[]{1, 10, 45, 120, 210, 252, 210, 120, 45, 10, 1}; //From binomial theorem
		Starship.Assert(kernel.Length%2==1, "Only odd kernel sizes are supported");
		int halfkernel = (kernel.Length-1)/2;
		
		for (int i=0; i<m_dropShadowBlurPasses; i++) {
			// Horizontal pass from xblurred into temp. kv starts at the kernel tap for the first
			// in-range column; for example, kx=2 gives from=0 and kv=3.
			for(ky = 0; ky < N; ++ky) {
				for(kx = 0; kx < N; ++kx) {
					int from = Mathf.Max(0, kx - halfkernel);
					int to =  Mathf.Min(N, kx + halfkernel);
					float val = 0;
					int kv = from - (kx - halfkernel);
					for(x = from; x < to; ++x) {
						val += xblurred[ky * N + x] * kernel[kv++];
					}
					val /= (1<<10);
					temp[ky * N + kx] = val;
				}
			}
			
			// Vertical pass from temp back into xblurred, so each pass leaves its result where the
			// next pass and the output read it.
			for(kx = 0; kx < N; ++kx) {
				for(ky = 0; ky < N; ++ky) {
					int from = Mathf.Max(0, ky - halfkernel);
					int to =  Mathf.Min(N, ky + halfkernel);
					float val = 0;
					int kv = from - (ky - halfkernel);
					for(y = from; y < to; ++y) {
						val += temp[y * N + kx] * kernel[kv++];
					}
					val /= (1<<10);
					xblurred[ky * N + kx] = val;
				}
			}
		}
		
		Color32 newCol = new Color32(255,255,255,255);
		for (x = 0; x < count; ++x) {
			// Coverage in 0..1 becomes alpha 0..255, while the colour stays white.
			newCol.a = (byte)(xblurred[x]*255);
			origPixels[x] = newCol;
		}
		tex.SetPixels32(origPixels);
		tex.Apply();
	}
	
	/// <summary>
	/// Hides the shadow and destroys the texture EnableDropShadow made, so each assembly and
	/// reattachment cycle releases its own texture.
	/// </summary>
	private void DisableDropShadow() {
		m_dropShadow.SetActive(false);

		MeshRenderer r = m_dropShadow.GetComponentInChildren<MeshRenderer>(true);
		UnityEngine.Object.DestroyImmediate(r.material.mainTexture);
		r.material.mainTexture = null;
	}
	
	/// <summary>
	/// Counterpart of AssembleBasePiece, dispatching by the same craftable types.
	/// </summary>
	private void ReattachCraftablePiece() {
		if (m_craftableObject is ProgressItemSuitComponent) {
			ReattachCraftableSuitPiece();
		} else if (m_craftableObject is ProgressItemCraftableOrnament) {
			ReattachCraftableOrnament();
		} else if (m_craftableObject is ProgressItemBlackboard) {
			ReattachBlackboard();
		}
	}

	/// <summary>
	/// Saves the board's drawing, switches the board back to the static mipmapped texture, and
	/// reloads the saved drawing into it.
	/// </summary>
	private void ReattachBlackboard() {
		Starship.Assert(m_craftableObject is ProgressItemBlackboard, "Shouldn't be called if not blackboard");
		ProgressItemBlackboard badge = m_craftableObject as ProgressItemBlackboard;
		Starship.Assert(badge.m_blackboardObject!=null, "Reattaching blackboard, but a blackboard object hasn't been set");
		
		var drawCompBadge = badge.m_blackboardObject.GetComponentInChildren<DrawingBoard>(true);
		Starship.Assert(drawCompBadge!=null, "Reattaching blackboard, but can't get DrawingBoard");
		drawCompBadge.SaveCustomisations();
		drawCompBadge.SetDrawMode(DrawingBoard.DrawMode.StaticMipTexture);
		drawCompBadge.LoadCustomisations();
	}

	/// <summary>
	/// Renders the colouring-book camera into a square 256×256 texture and copies it with mipmaps.
	/// Mip level 1, which is 128×128, is saved as a PNG under the item's name with _selectthumb
	/// appended. Every texture made here is released.
	/// </summary>
	private void CaptureColouringBookThumbnail() {
		//First, just render to texture.
		RenderTexture thumbBookRender = RenderTexture.GetTemporary(256,256,16);
		m_colouringBookCaptureCamera.aspect = 1;
		m_colouringBookCaptureCamera.targetTexture = thumbBookRender;
		m_colouringBookCaptureCamera.Render();
		m_colouringBookCaptureCamera.targetTexture = null;
		
		Texture2D quickCapture = RenderTextureToTexture2D.ToTexture2D(thumbBookRender, TextureFormat.RGB24, true);
		quickCapture.name = "CaptureColouringBookThumbnail:"+m_craftableObject.name;
		Texture2D thumbnailTex = new Texture2D(128,128,TextureFormat.RGB24, false);
		var rgbPix = quickCapture.GetPixels32(1);
		thumbnailTex.SetPixels32(rgbPix);
		
		var textureData = thumbnailTex.EncodeToPNG();
		SaveData.SaveByteArray(textureData, m_craftableObject.name+"_selectthumb");
		RenderTexture.ReleaseTemporary(thumbBookRender);
		UnityEngine.Object.DestroyImmediate(quickCapture);
		UnityEngine.Object.DestroyImmediate(thumbnailTex);
	}

	/// <summary>
	/// The thumbnail is taken first, while the ornament is still posed for crafting. Then the
	/// shadow is removed, each board's drawing is saved and reloaded, the colliders are turned off,
	/// and the ornament returns to its remembered world place.
	/// </summary>
	private void ReattachCraftableOrnament() {
		Starship.Assert(m_craftableObject is ProgressItemCraftableOrnament, "Shouldn't be called if not craftable ornament");
		ProgressItemCraftableOrnament badge = m_craftableObject as ProgressItemCraftableOrnament;
		CraftableOrnamentWorldAttachment craftObj = Singleton<CraftableOrnaments>.Instance.GetCraftableOrnament(badge.name);

		//Capture thumbnail
		CaptureColouringBookThumbnail();

		DisableDropShadow();
		SaveData.Save();
		var drawingComps = pieceAttachTransform.gameObject.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var dc in drawingComps) {
			dc.SaveCustomisations();
		}
		foreach(var dc in drawingComps) {
			dc.LoadCustomisations();
		}
		foreach(var c in this.pieceAttachTransform.GetComponentsInChildren<MeshCollider>(true)) {
			c.enabled = false;
		}
		
		craftObj.ReattachToWorld();
		craftObj.SetupForDisplay();

		
		m_currentCraftablePieceInfo = null;
		m_pieceBaseIsActive= false;
	}

	/// <summary>
	/// DestroyImmediate removes the pieces at once, so the drawing-board search that follows in the
	/// restore methods does not find boards on them.
	/// </summary>
	private void RemoveStuckPieces() {
		//Remove all the stuck pieces
		var components = pieceAttachTransform.gameObject.GetComponentsInChildren<CraftingObj>(true);
		foreach(var c in components) {
			UnityEngine.Object.DestroyImmediate(c.gameObject);
		}
	}
	/// <summary>
	/// Undo: discards this session's pieces and reloads each board's saved customisations, then
	/// restarts the session. The start thumbnail is detached so EndCrafting does not destroy it,
	/// and it is put back afterwards. The saved dirty flag returns to its value at entry, because
	/// EndCrafting will have set it if the session was dirty.
	/// </summary>
	public void RestoreToLastSave() {
		Starship.Assert((m_currentStage != CraftingSectionController.Stage.Inactive), "Restore only intended for use during crafting");

		RemoveStuckPieces();
		
		//Restore all the drawing boards
		var drawComps = pieceAttachTransform.gameObject.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var d in drawComps) {
			d.LoadCustomisations();
			d.SetDrawMode(DrawingBoard.DrawMode.DynamicRenderTexture);
		}
		
		//Restart crafting session
		var thumb = m_startStateThumbnail;
		m_startStateThumbnail=null;
		EndCrafting();
		SetSavedCraftingDirtyFlag(m_wasDirtyOnEntry);

		var rootObj = FindRootForCraftable(m_craftableObject);
		// Restarts without a new thumbnail capture, so the restored session keeps its original
		// start state.
		BeginCrafting(m_craftableObject, rootObj.m_requiredCraftingCameraMode, true);
		m_startStateThumbnail = thumb;

		Resources.UnloadUnusedAssets();

	}
	/// <summary>
	/// Restart: each board is reset to its initial state and saved, the saved dirty flag is
	/// cleared, and a session begins again without capturing a thumbnail. Unlike in
	/// RestoreToLastSave, m_startStateThumbnail is left for EndCrafting to destroy.
	/// </summary>
	public void RestoreToInitialState() {
		Starship.Assert((m_currentStage != CraftingSectionController.Stage.Inactive), "Restore only intended for use during crafting");
		
		RemoveStuckPieces();
		
		//Restore all the drawing boards
		var drawComps = pieceAttachTransform.gameObject.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var d in drawComps) {
			d.ResetToInitialState();
			d.SetDrawMode(DrawingBoard.DrawMode.DynamicRenderTexture);
			d.SaveCustomisations();
		}
		
		//Restart crafting session
		EndCrafting();
		SetSavedCraftingDirtyFlag(false);
		var rootObj = FindRootForCraftable(m_craftableObject);
		BeginCrafting(m_craftableObject, rootObj.m_requiredCraftingCameraMode, true);

		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Saves each board's drawing and bakes it into the suit texture, then reloads the saved
	/// drawing. It turns off the anchor's mesh colliders, and reattaches and refreshes every
	/// cardboard part of the suit chain.
	/// </summary>
	private void ReattachCraftableSuitPiece() {
		Starship.Assert(m_craftableObject is ProgressItemSuitComponent, "Shouldn't be called without suit component");
		ProgressItemSuitComponent suitComponent = m_craftableObject as ProgressItemSuitComponent;

		//Begin by restoring the drop shadow
		DisableDropShadow();

		SaveData.Save();

		//Now, restore the texture
		var drawingComps = pieceAttachTransform.gameObject.GetComponentsInChildren<DrawingBoard>(true);
		foreach(var dc in drawingComps) {
			dc.SaveCustomisations();
			dc.GenerateCustomSuitTexture();
		}

		foreach(var dc in drawingComps) {
			dc.LoadCustomisations();
		}

		//Make sure we have a suit customiser we can target
		Starship.Log("Reattaching craftable piece");
		if (targetSuitCustomizer==null) {
			Starship.LogError("Don't seem to have a targetSuitCustomizer, but somehow I've got a currently active craftable piece!");
			return;
		}

		//Reattach all the parts that should be attached
		List<SuitCustomizer.PieceAttachment> partsToMove = new List<SuitCustomizer.PieceAttachment>();
		foreach(var c in this.pieceAttachTransform.GetComponentsInChildren<MeshCollider>(true)) {
			c.enabled = false;
		}
		foreach(string pieceName in suitComponent.GetSuitPieceNamesIncludingBase()) {
			Starship.Log("Getting pieces : "+pieceName);
			partsToMove.AddRange(targetSuitCustomizer.GetCardboardAttachments(pieceName));
		}

		if (partsToMove!=null) {
			foreach(var att in partsToMove) {
				Starship.Log("Reattaching PieceAttachment");
				att.Reattach();
			}
		}

		//Refresh the parts
		foreach(var pieceName in suitComponent.GetSuitPieceNamesIncludingBase()) {
			targetSuitCustomizer.RefreshPart(pieceName);
		}

		//Mark the badge as undone
		m_currentCraftablePieceInfo = null;
		m_pieceBaseIsActive = false;
	}

	/// <summary>
	/// During StickEssantials, true while any kit piece is not yet stuck on; every other stage
	/// gives false. m_essentialPieces is the kit list from PrepareCraftKitInfo.
	/// </summary>
	public bool NeedsToWaitForIceRay() {
		if (m_currentStage!=Stage.StickEssantials) {
			return false;
		}

		foreach (var piece in m_essentialPieces) {
			if (!piece.m_isCurrentlyStuckOn) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Reattaches only when a cut piece was taken from the template, which happens when CutOutline
	/// ends.
	/// </summary>
	public void EndBadgeCut() {
		targetBadgeLerp = 0;

		Starship.Log("Reattaching craftable piece");
		if (m_currentCraftablePieceInfo != null) {
			ReattachCraftablePiece();
		}

		Starship.Log("Done");
	}

	/// <summary>
	/// Smoothstep on x clamped to 0..1: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both
	/// ends.
	/// </summary>
	private static float SmoothLerp(float x) {
		x = Mathf.Clamp01(x);
		return 3*x*x - 2*x*x*x;
	}
	/// <summary>
	/// Moves cur toward target by at most maxStep without passing it. With target 1 and step 0.3,
	/// cur 0.2 gives 0.5 and cur 0.9 gives 1.
	/// </summary>
	private static float StepTowards(float cur, float target, float maxStep) {
		if (cur < target) {
			return Mathf.Min(target, cur+maxStep);
		} else {
			return Mathf.Max(target, cur-maxStep);
		}
	}

	/// <summary>
	/// Per-frame driver while crafting. It runs autorotation, optional live scale fitting in
	/// Freeform, the input dead-time countdown and stage transitions, and it handles touch input
	/// unless time is paused.
	/// </summary>
	void Update() {
		if (m_currentStage == CraftingSectionController.Stage.Inactive) {
			//not crafting, don;t care
			return;
		}

		UpdateAutorotation();

		if (m_liveTweakScale && m_currentStage == CraftingSectionController.Stage.Freeform) {
			SetPieceAnchorScaleToFit();
		}

		drawInputDeadTime = Mathf.Max(0, drawInputDeadTime-Time.deltaTime);

		UpdateCurrentStage();

		if (TimingManager.timeScale!=0) {
			UpdateInput();
		}
	}
	private void LateUpdate() {
		if (m_currentStage == CraftingSectionController.Stage.ShowResults) {
		}
	}

	/// <summary>
	/// The gesture handler is registered while enabled and removed on disable, so a disabled
	/// controller receives no gestures.
	/// </summary>
	private void OnEnable() {
		FingerGestures.AddGestureEventHandler(OnGesture, this, 0);
	}
	private void OnDisable() {
		FingerGestures.RemoveGestureEventHandler(OnGesture, this);
	}


	
	/// <summary>
	/// Reduces raw touches to a single-finger stream for HandleFinger. The first frame with one
	/// finger down sends Started, later frames send Updated, and lifting sends Ended at the last
	/// position. Once a second finger goes down, the stroke is ended and tracking stays cancelled
	/// until every finger is up.
	/// </summary>
	private void UpdateInput() {
		if (m_currentStage == CraftingSectionController.Stage.Inactive) {
			return;
		}
		
		// Debug mode draws straight onto any board under each finger, with no stroke joining. If
		// no tool is chosen, it takes one that neither cuts nor sticks and whose chalk alpha is
		// above 128; the last such tool found wins.
		if (m_debugTouchMode) {


			foreach(var db in FingerGestures.Touches) {

				if (db.IsDown) {
					Ray ray = Camera.main.ScreenPointToRay(db.Position);
					
					DrawingBoard db2 = null;
					Vector2 hitUV = Vector2.zero;
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit)) {
						db2 = hit.collider.gameObject.GetComponentInParent<DrawingBoard>();
						hitUV = FindHitUV(hit);
					}
					if (db2 != null) {
						if (currentTool==null) {
							var allTools = UnityEngine.Object.FindObjectsOfType<CraftingObj>();
							foreach(var t in allTools) {
								if (!t.doesCut && !t.stickable && t.chalkColour.a > 128) {
									currentTool = t;
								}
							}
						}
						db2.SelectDrawingTool(currentTool);
						db2.DoDraw(hitUV, false);
					}
				}
				
			}
			return;
		}

		//Prioritise pieces
		int numTouches = 0;
		Vector2 earliestPos= Vector2.zero;
		// earliestPos ends up as the last down touch in the list. It is used only when exactly one
		// finger is down.
		foreach(var db in FingerGestures.Touches) {
			if (db.IsDown) {
				earliestPos = db.Position;
				numTouches++;
			}
		}

		switch (numTouches) {
		case 0:
			if (m_wasTracking && !m_trackingCancelled) {
				//We finished a tap
				HandleFinger(m_lastTrackingPos, ContinuousGesturePhase.Ended);
			}
			m_wasTracking = false;
			m_trackingCancelled = false;
			break;
		case 1:
			if (!m_trackingCancelled) {
				m_lastTrackingPos = earliestPos;
				HandleFinger(m_lastTrackingPos, m_wasTracking ? ContinuousGesturePhase.Updated : ContinuousGesturePhase.Started);
				
				m_wasTracking = true;
			}
			break;
		default:
			if (m_wasTracking && !m_trackingCancelled) {
				//We finished a tap
				HandleFinger(m_lastTrackingPos, ContinuousGesturePhase.Ended);
			}
			
			// Stays set until a frame with no touches, so lifting one of two fingers does not
			// start a new stroke.
			m_trackingCancelled = true;
			break;
		}
	}

	/// <summary>
	/// Claims only two-finger drags, and only while crafting and not paused. Everything else is
	/// left to other handlers.
	/// </summary>
	private FingerGestures.HandlerResult OnGesture (Gesture gesture, bool isOwned)
	{
		if (IsIdle() || TimingManager.timeScale==0) {
			return FingerGestures.HandlerResult.Ignore;
		}

		if (gesture is DragGesture) {
			DragGesture drag = gesture as DragGesture;
			if (drag.Fingers.Count == 2) {
				OnDragTwo(drag);
				return FingerGestures.HandlerResult.KeepOwnership;
			}
		}

		return FingerGestures.HandlerResult.Ignore;
	}

	/// <summary>
	/// Tapping a non-stickable CraftingObj selects it as the tool, moves the select flash to it,
	/// and cancels the current tracking so the tap does not also draw.
	/// </summary>
	private FingerGestures.HandlerResult OnTap (TapGesture gesture) {
		if (TimingManager.timeScale==0) {
			return FingerGestures.HandlerResult.Ignore;
		}
		if (m_currentStage == CraftingSectionController.Stage.Inactive) {
			return FingerGestures.HandlerResult.Ignore;
		}
		
		Starship.Log("CraftingSectionController OnTap");

		Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit)) {
			CraftingObj co = hit.collider.gameObject.GetComponentInParent<CraftingObj>();
			if (co!=null && !co.stickable) {
				//Selecting a tool
				if (currentTool!=null) {
					currentTool.EndSelectFlash();
				}
				Starship.Log("Selected current tool : "+co.name);
				currentTool = co;
				currentTool.BeginSelectFlash();

				m_trackingCancelled = true;
				
				return FingerGestures.HandlerResult.KeepOwnership;
			}
		}
		
		return FingerGestures.HandlerResult.Ignore;
	}

	/// <summary>
	/// Rotates only in the rotate camera mode. The drag distance in x is scaled by pieceRotateSpeed.
	/// </summary>
	private void OnDragTwo(DragGesture gesture) {
		if (m_cameraMode==CraftingCamera.CraftingCameraMode.RotateTiltAndZoom) {
			pieceAttachTransform.RotateAround(Vector3.up, gesture.DeltaMove.x*pieceRotateSpeed);
		}
	}
	
	/// <summary>
	/// Texture coordinates are reported only for non-convex mesh colliders; any other hit gives
	/// (0,0).
	/// </summary>
	private Vector2 FindHitUV(RaycastHit hit) {
		MeshCollider meshCollider = hit.collider as MeshCollider;
		if (meshCollider == null || meshCollider.convex) {
			// Note! This doesn't give sub-frame accuracy, so drawing is quite a lower fidelity
			return Vector2.zero;
		}
		Vector2 hit2 = hit.textureCoord;
		return hit2;
	}

	/// <summary>
	/// Sets each kit piece's scale to the anchor scale times its first anchor's local scale. Pieces
	/// with no anchors keep their scale.
	/// </summary>
	private void AdjustPieceScale() {
		foreach(CraftingObj piece in m_essentialPieces) {
			if (piece.m_pieceAnchors.Length > 0) {
				piece.transform.localScale = Vector3.Scale(pieceAttachTransform.localScale,piece.m_pieceAnchors[0].transform.localScale);
			}
		}
	}

	private CraftingObj[] m_essentialPieces;
	/// <summary>
	/// Takes the kit pieces present now; only active ones, since no includeInactive flag is passed.
	/// NeedsToWaitForIceRay and AdjustPieceScale use this list.
	/// </summary>
	private void PrepareCraftKitInfo() {
		Starship.Assert(m_craftKitInstance != null, "Can't prepare craft kit info without craft kit");
		//Find all the craft essential things and set their parent transform to us
		m_essentialPieces = m_craftKitInstance.GetComponentsInChildren<CraftingObj>();
	}

	private GameObject[] m_ghostObjects;
	/// <summary>
	/// Pairs kit pieces with anchors by name: an anchor named after the piece plus (Anchor) belongs
	/// to it. Each such anchor gets one hidden ghost copy of the piece at its pose, reused if the
	/// anchor already has one. The piece keeps the list of its anchors for snapping and ghost
	/// display.
	/// </summary>
	private void CreateGhostComponents() {
		Starship.Assert(m_craftKitInstance != null, "Can't create ghost components without craft kit");
		CraftingObj[] pieces = m_craftKitInstance.GetComponentsInChildren<CraftingObj>();

		var sceneAnchors = pieceAttachTransform.GetComponentsInChildren<StickOnPieceAnchor>();
		Starship.Log("Looking for anchors");
		foreach(var a in sceneAnchors) {
			Starship.Log("Has anchor : "+a.name);
		}

		List<GameObject> createdGhosts = new List<GameObject>();

		foreach(CraftingObj piece in pieces) {
			List<StickOnPieceAnchor> findAnchors = new List<StickOnPieceAnchor>();
			foreach(var sceneAnchor in sceneAnchors) {
				if (sceneAnchor.name == piece.name+"(Anchor)") {
					findAnchors.Add(sceneAnchor);
					
					if (sceneAnchor.m_ghostObjectAtThisAnchor==null) {
						var ghostComponent = CreateGhostComponent(piece.gameObject);
						(ghostComponent.transform).CopyFrom(sceneAnchor.transform);
						ghostComponent.transform.parent = pieceAttachTransform;
						ghostComponent.SetActive(false);
						
						createdGhosts.Add(ghostComponent);
						sceneAnchor.m_ghostObjectAtThisAnchor = ghostComponent;
					}				
				}
			}
			Starship.Assert(findAnchors.Count > 0, "Couldn't find any anchors ("+piece.name+") for piece : " + piece.name);
			piece.m_pieceAnchors = findAnchors.ToArray();
		}

		m_ghostObjects = createdGhosts.ToArray();
	}
	/// <summary>
	/// The ghost keeps only its visuals. Rigidbodies, colliders and CraftingObj are stripped so it
	/// cannot be hit, dragged or drawn on, and every material gets the ghost shader. Reading
	/// rend.materials yields per-renderer copies, so the source piece's materials are untouched.
	/// </summary>
	private GameObject CreateGhostComponent(GameObject sourceObject) {
		GameObject ghostComponent = UnityEngine.Object.Instantiate(sourceObject) as GameObject;
		ghostComponent.name = sourceObject.name+"(ghost)";
		ghostComponent.RemoveComponentsInChildren<Rigidbody>();
		ghostComponent.RemoveComponentsInChildren<Collider>();
		ghostComponent.RemoveComponentsInChildren<CraftingObj>();

		foreach( MeshRenderer rend in ghostComponent.GetComponentsInChildren<MeshRenderer>()) {
			Material[] materials = rend.materials;
			for (int i=0; i<materials.Length; i++) {
				materials[i].shader = m_ghostComponentShader;
			}
			rend.materials = materials;
		}
		
		return ghostComponent;
	}

	/// <summary>
	/// Shows or hides the ghosts at every anchor of the piece, looking for the CraftingObj below,
	/// above and on sourceObj. When showing turns on a ghost that was hidden, autorotation starts
	/// toward the last such anchor. It therefore runs once as a hover begins, not every frame.
	/// </summary>
	private void SetGhostActive(GameObject sourceObj, bool active) {
		CraftingObj source = sourceObj.GetComponentInChildren<CraftingObj>();
		if (source==null) {
			source = sourceObj.GetComponentInParent<CraftingObj>();
		}
		if (source==null) {
			source = sourceObj.GetComponent<CraftingObj>();
		}
		Starship.Assert(source!=null, "Can't activate ghost for something without CraftingObj : "+sourceObj.name);

		if (source.m_pieceAnchors == null) {
			//Not an error for piece being dragged over floor.
			return;
		}

		bool startedAutorotate = false;
		Transform autorotateTargetTransform = null;

		foreach(var anchor in source.m_pieceAnchors) {
			Starship.Assert(anchor.m_ghostObjectAtThisAnchor != null, "Craft object piece anchor has no ghost");

			if (active && !anchor.m_ghostObjectAtThisAnchor.activeSelf) {
				startedAutorotate = true;
				autorotateTargetTransform = anchor.transform;
			}

			anchor.m_ghostObjectAtThisAnchor.SetActive(active);
		}


		if (startedAutorotate) {
			BeginAutorotatePiece(autorotateTargetTransform);
		}
	}

	/// <summary>
	/// Turns the piece so the target anchor faces the camera. Angles are measured in the XZ plane:
	/// the camera and anchor positions relative to the attach point, and the anchor's up direction.
	/// The spin is 90% of the angle halfway from the normal-based angle to the position-based one.
	/// Example: posRotation 1.0 and negRotation 0.6 rad give negToPos 0.4 and a total of (0.6 +
	/// 0.2) × 0.9 = 0.72 rad.
	/// </summary>
	private void BeginAutorotatePiece(Transform targetTransform) {
		Vector3 cameraPos = CameraManager.Instance.GetCurrentCamera().transform.position;
		Vector3 pieceAttachPt = pieceAttachTransform.position;
		Vector3 anchorPos = targetTransform.position;
		Vector3 normalVec = targetTransform.TransformVector(Vector3.up);

		//Project all to XZ
		cameraPos -= pieceAttachPt;
		anchorPos -= pieceAttachPt;

		float cameraAngle = Mathf.Atan2(cameraPos.z, cameraPos.x);
		float anchorAngle = Mathf.Atan2(anchorPos.z, anchorPos.x);
		float normalAngle = Mathf.Atan2(normalVec.z, normalVec.x);

		//Which way should we spin?
		float posRotation = AngClamp(anchorAngle-cameraAngle);
		float negRotation = AngClamp(normalAngle-cameraAngle);
		

		m_autoRotateActive = true;
		//Find average spin (that blends toward the positive), so we don't swap twice.
		float negToPos = AngClamp(posRotation-negRotation);
		m_totalAutoRotateYRotation = AngClamp(negRotation + negToPos*0.5f)*0.9f;
		m_autoRotateTime = 0;
		Starship.Log("posr="+posRotation*Mathf.Rad2Deg+" normr="+negRotation*Mathf.Rad2Deg + " blendr="+m_totalAutoRotateYRotation*Mathf.Rad2Deg+ " p2n="+negToPos*Mathf.Rad2Deg);
	}

	/// <summary>
	/// Wraps an angle in radians into -π..π; for example, 4 becomes 4 − 2π ≈ −2.28.
	/// </summary>
	private static float AngClamp(float x) {
		while(x < -Mathf.PI) {x += 2 * Mathf.PI;}
		while(x > Mathf.PI) {x -= 2 * Mathf.PI;}
		return x;
	}


	/// <summary>
	/// Unclamped smoothstep; its caller keeps x within 0..1.
	/// </summary>
	private static float SmoothX(float x) {
		return 3*x*x - 2*x*x*x;
	}

	private bool m_autoRotateActive;
	private float m_totalAutoRotateYRotation;
	private float m_autoRotateTime;
	/// <summary>
	/// Applies the eased rotation in slices. Time runs from 0 to 1 at twice real time, taking about
	/// half a second, and each frame rotates by the change in the eased value, so the slices add up
	/// to m_totalAutoRotateYRotation (radians, converted to degrees). Min pins time at exactly 1.0,
	/// so the equality test ends it.
	/// </summary>
	private void UpdateAutorotation() {
		if (!m_autoRotateActive) {
			return;
		}
		float prevT = m_autoRotateTime;
		m_autoRotateTime = Mathf.Min(1.0f, m_autoRotateTime + Time.deltaTime*2);

		float easedPrev = SmoothX(prevT);
		float easedCur = SmoothX(m_autoRotateTime);
		pieceAttachTransform.Rotate(0, (easedCur - easedPrev) * m_totalAutoRotateYRotation * Mathf.Rad2Deg, 0 );

		if (m_autoRotateTime==1.0f) {
			m_autoRotateActive=false;
		}
	}

	/// <summary>
	/// Destroys the ghost at every anchor under the piece and clears the reference, so
	/// CreateGhostComponents would build fresh ones.
	/// </summary>
	private void DestroyGhostComponents() {
		Starship.Assert(m_craftKitInstance != null, "Can't create ghost components without craft kit");
		var pieceAnchors = pieceAttachTransform.GetComponentsInChildren<StickOnPieceAnchor>();
		foreach(var a in pieceAnchors) {
			if (a.m_ghostObjectAtThisAnchor!=null) {
				Destroy(a.m_ghostObjectAtThisAnchor);
				a.m_ghostObjectAtThisAnchor = null;
			}
		}
	}

	/// <summary>
	/// Nothing until a touch starts drawing or dragging; reset to Nothing when the touch ends.
	/// </summary>
	private enum CurrentMode {
		Drawing, Dragging, Nothing
	}
	private CurrentMode mode = CurrentMode.Nothing;
	private SpanPoint m_prevSpanPoint = new SpanPoint();
	
	/// <summary>
	/// Rigidbody of the piece being dragged, or null.
	/// </summary>
	private Rigidbody dragObject;

	private float dragLockY;

	CraftingObj currentTool;

	/// <summary>
	/// Draws only when a board and a tool are present and any cutting tool meets a cuttable mesh.
	/// Only an actual draw resets m_stepsSinceLastDraw.
	/// </summary>
	private void DrawIfOK(DrawingBoard db, Vector2 uv, bool continuous) {
		if (db == null) {
			return;
		}
		if (currentTool==null) {
			return;
		}
		if (currentTool.doesCut && !db.meshIsCuttable) {
			return;
		}

		db.SelectDrawingTool(currentTool);
		db.DoDraw(uv, continuous);
		
		m_stepsSinceLastDraw = 0;
	}

	/// <summary>
	/// One march sample: the screen position, the board hit (or null) and the UV there.
	/// </summary>
	private struct SpanPoint {
		public Vector2 screenPos;
		public DrawingBoard drawObject;
		public Vector2 drawUV;
	}

	/// <summary>
	/// UV of the point before the previous draw point, used to extrapolate a stroke tip in the
	/// direction of travel.
	/// </summary>
	private Vector2 m_beforePrevDrawUV;
	private bool m_hasBeforePrevDrawUV = false;
	private bool m_lastDrawWasContinuous;
	/// <summary>
	/// March samples since the last actual draw. Past 50, a sample on the same board draws even
	/// without a UV jump.
	/// </summary>
	private int m_stepsSinceLastDraw;

	/// <summary>
	/// Largest UV gap seen between successive samples on one board.
	/// </summary>
	private float maxUVStep;
	/// <summary>
	/// Marches from the previous sample to screenPos in 50 steps of 2%, raycasting at each; the
	/// epsilon lets the last step reach 1 despite float rounding. Entering or leaving a board
	/// starts or ends the stroke and its sound. On the same board, a sample draws when it jumps
	/// more than 0.1 in UV or after 50 steps without drawing. Returns true if any step on a board
	/// reached DrawIfOK.
	/// </summary>
	private bool HandleDrawSpan(Vector2 screenPos, ContinuousGesturePhase phase) {
		bool result = false;

		// A new touch has no previous board and starts marching from its own position.
		if (phase==ContinuousGesturePhase.Started) {
			m_prevSpanPoint.drawObject = null;
			m_prevSpanPoint.screenPos = screenPos;
		}

		float marchPercent = 0.02f;
		var prevScreenPoint = m_prevSpanPoint.screenPos;
		const float epsilon = 0.5f;
		for (float sp=marchPercent; sp<1+(marchPercent*epsilon); sp+= marchPercent) {
			//Find the 3d hit for our step
			var screenPosStep = Vector3.Lerp(prevScreenPoint, screenPos, sp);
			
			Ray ray = Camera.main.ScreenPointToRay(screenPosStep);
			
			DrawingBoard db2 = null;
			Vector2 hitUV = Vector2.zero;
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit)) {
				db2 = hit.collider.gameObject.GetComponentInParent<DrawingBoard>();
				hitUV = FindHitUV(hit);
			}

			// Crossing a board boundary finishes the stroke on the old board and begins one on the
			// new board.
			if (db2!=m_prevSpanPoint.drawObject) {
				var prevHitObj = m_prevSpanPoint.drawObject;
				if (m_audio!=null && currentTool!=null) {
					// Sound type is cutting for a cutting tool, chalk on the blackboard whatever
					// the tool, and colouring otherwise.
					if (prevHitObj==null && db2!=null) {
						var drawType = CraftingAudio.DrawingType.Colouring;
						if (currentTool.doesCut) {
							drawType = CraftingAudio.DrawingType.Cutting;
						}
						if (m_craftableObject is ProgressItemBlackboard) {
							drawType = CraftingAudio.DrawingType.Chalk;
						}

						m_audio.BeginDrawing(drawType);
					} else if (prevHitObj!=null && db2==null) {
						m_audio.EndDrawing();
					}
				}

				if (prevHitObj!=null && m_hasBeforePrevDrawUV) {
					var prevUV = m_prevSpanPoint.drawUV;
					//Draw double tip using the direction we were last drawing in
					if (Vector2.Distance(prevUV, m_beforePrevDrawUV) <= 0.1f) {
						Vector2 tip = prevUV + (prevUV-m_beforePrevDrawUV);
						DrawIfOK(prevHitObj, tip, true);
					}
					prevHitObj.EndDraw();
				}
				m_hasBeforePrevDrawUV = false;


				if (db2!=null) {
					bool multidraw = false;
					//Draw double tip using the direction we are drawing in as this point
					
					var nextScreenPosStep = Vector3.Lerp(prevScreenPoint, screenPos, sp+marchPercent);
					Ray nextRay = Camera.main.ScreenPointToRay(nextScreenPosStep);
					RaycastHit nextHit;
					if (Physics.Raycast(nextRay, out nextHit)) {
						DrawingBoard nextDB = nextHit.collider.gameObject.GetComponentInParent<DrawingBoard>();
						if (nextDB==db2) {
							var nextUV = FindHitUV(nextHit);

							if (Vector2.Distance(nextUV, hitUV)<=0.1f) {
								Vector2 tip = hitUV - (nextUV-hitUV);
								
								DrawIfOK(db2, tip, false);
								multidraw = true;

								m_hasBeforePrevDrawUV = true;
								m_beforePrevDrawUV = tip;
							}
						}
					}
					DrawIfOK(db2, hitUV, multidraw);
					
					result = true;
				}
			} else if (db2!=null) {
				//Calculate the max distance of these two points, and see if we need to draw more to account for this
				float uvDelta = Vector2.Distance(hitUV, m_prevSpanPoint.drawUV);
				if (uvDelta > maxUVStep) {
					maxUVStep = uvDelta;
				}
				// A jump of more than 0.1 UV draws a fresh, non-continuous point. Otherwise a
				// continuous point is drawn only after more than 50 samples without drawing.
				bool discontinuous = uvDelta > 0.1f;
				if (discontinuous || m_stepsSinceLastDraw>50) {
					DrawIfOK(db2, hitUV, !discontinuous);

					result = true;
					// Sound follows the finger's speed in viewport units per second over the whole
					// frame's movement. Frames with near-zero deltaTime are skipped to avoid
					// dividing by zero.
					if (m_audio!=null && m_hasBeforePrevDrawUV && Time.deltaTime>0.00001f) {
						var thisUV = (Vector2) Camera.main.ScreenToViewportPoint(screenPos);
						var prevUV = (Vector2) Camera.main.ScreenToViewportPoint(prevScreenPoint);
						m_audio.UpdateDrawing((thisUV-prevUV)*(1.0f/Time.deltaTime));
					}

				}

				m_hasBeforePrevDrawUV = true;
				m_beforePrevDrawUV = m_prevSpanPoint.drawUV;
			}
			m_stepsSinceLastDraw++;

			m_prevSpanPoint.drawObject = db2;
			m_prevSpanPoint.drawUV = hitUV;
			m_prevSpanPoint.screenPos = screenPosStep;
		}

		// On release, the last sample is drawn if more than one step has passed since a draw, and
		// the stroke on that board is closed.
		if (phase==ContinuousGesturePhase.Ended && m_prevSpanPoint.drawObject != null) {
			if (m_stepsSinceLastDraw>1) {
				DrawIfOK(m_prevSpanPoint.drawObject, m_prevSpanPoint.drawUV, true);

				result =  true;
			}
			m_prevSpanPoint.drawObject.EndDraw();
			m_prevSpanPoint.drawObject = null;
			m_hasBeforePrevDrawUV = false;
		}

		return result;
	}

	/// <summary>
	/// Tracking state owned by UpdateInput: whether a single-finger stroke is under way, whether it
	/// was cancelled by a second finger or a tool tap, and the last position sent.
	/// </summary>
	private bool m_wasTracking;
	private bool m_trackingCancelled;
	private Vector2 m_lastTrackingPos;

	/// <summary>
	/// Handles one phase of the single-finger stream. While mode is Nothing, each call tries to
	/// start a drawing (a tool is selected and the march touches a board), a drag (a stickable
	/// piece is grabbed), or a tool selection (a non-stickable piece is touched). Dragging then
	/// places the piece each frame and sticks it on release, while drawing keeps marching.
	/// </summary>
	private void HandleFinger(Vector2 pos, ContinuousGesturePhase phase) {
		if (TimingManager.timeScale==0) {
			return;
		}
		if (phase == ContinuousGesturePhase.Started) {
			dragObject = null;
			mode = CurrentMode.Nothing;
			m_prevSpanPoint.drawObject = null;
		}
		if (phase == ContinuousGesturePhase.Started || phase == ContinuousGesturePhase.Ended) {
			m_hasBeforePrevDrawUV = false;
			cancelInputUntilUpOrDown = false;
		}
		// Input is ignored while the stage's dead time runs, until the current touch starts or
		// ends, or while the start thumbnail is pending.
		if (cancelInputUntilUpOrDown || drawInputDeadTime > 0 || m_waitingForCoroutine) {
			return;
		}

		if (mode == CurrentMode.Dragging) {
			Ray ray = Camera.main.ScreenPointToRay(pos);
			
			bool validPoint = false;
			bool wasAnchored = currentlyAnchored;
			RaycastHit hit;
			
			int draggableLayer = LayerMask.NameToLayer("CraftDraggable");
			// The mask excludes the CraftDraggable layer, so the ray passes through the dragged
			// piece itself to the surface beneath.
			if (Physics.Raycast(ray, out hit, Mathf.Infinity, ~(1<<draggableLayer))) {
				//Can't use badgeDrawing for the back, since it may not be the parent
				DrawingBoard db = hit.collider.gameObject.GetComponentInParent<DrawingBoard>();
				if (db!=null) {

					GameObject pieceGo = dragObject.gameObject;
					CraftingObj pieceComponent = pieceGo.GetComponentInChildren<CraftingObj>();

					float closestAnchorDistance = 10000;
					Transform closestAnchor = null;
					StickOnPieceAnchor anchor = null;
					var pieceAnchors = pieceComponent.m_pieceAnchors;
					// Pieces with no anchors lie on whatever board they are over and count as
					// anchored there.
					if (pieceAnchors == null || pieceAnchors.Length == 0) {
						//We're not a sticky thing. just use the plane and continue.
						currentlyAnchored=true;
						dragObject.transform.position = hit.point;
						dragObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
					} else {
						foreach(StickOnPieceAnchor a in pieceAnchors) {
							var attachTransform = a.transform;
							var distance = Vector3.Distance(attachTransform.position, dragObject.transform.position);
							if (distance < closestAnchorDistance) {
								closestAnchorDistance = distance;
								closestAnchor = attachTransform;
								anchor = a;
							}
						}

						Starship.Log("Closest anchor at "+closestAnchorDistance);
						//If we've already snapped to something,
						//be more certain about breaking away
						if (wasAnchored) {
							// Hysteresis: with anchorAttachMaxDist 0.05, a piece 0.06 away stays
							// snapped if it already was (0.06 × 0.75 = 0.045) but does not snap
							// afresh.
							closestAnchorDistance*=0.75f;
						}

						if (closestAnchor!=null && closestAnchorDistance < anchorAttachMaxDist) {
							currentlyAnchored=true;
							
							// Snapping pieces take the anchor's exact pose. Other pieces follow
							// the surface hit and only borrow the anchor's forward axis.
							if (anchor.pieceSnapsToPlace) {
								dragObject.transform.CopyFrom(closestAnchor);
							} else {
								//With a normal rotate, we don't get as much ability to turn around the Z axis when
								//we're on a wall.
								Vector3 forward = new Vector3(0,0,1);
								Vector3 upish = new Vector3(0,1,0);
								
								Vector3 anchorForward = closestAnchor.TransformVector(forward);
								Vector3 anchorUpish = closestAnchor.TransformVector(upish);
								
								dragObject.transform.position = hit.point;
								//1. Adjust up angle
								dragObject.transform.rotation = Quaternion.FromToRotation(upish, hit.normal);
								
								
								//2. Now adjust forward to match parent axis of rotation
								Vector3 currentForward = dragObject.transform.TransformVector(forward);
								Vector3 currentUpish = dragObject.transform.TransformVector(upish);

								// Rotates the piece about the surface normal so its side axis
								// lines up with the anchor's forward crossed with that normal,
								// keeping its up on the normal.
								Vector3 currentRotAxis = Vector3.Cross(currentForward, currentUpish).normalized;
								Vector3 targetRotAxis = Vector3.Cross(anchorForward, currentUpish).normalized;

								Quaternion rotComp = Quaternion.FromToRotation(currentRotAxis, targetRotAxis);
								dragObject.transform.rotation = rotComp*dragObject.transform.rotation;
								
								if (m_rescalePiecesOnAttachment) {
									dragObject.transform.localScale = pieceAttachTransform.localScale;
								}
							}
						} else {
							currentlyAnchored = false;
							//If we can't find an anchor, just use the raycast position and anim up to the normal
							dragObject.transform.position = hit.point;
							dragObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
							
							if (m_rescalePiecesOnAttachment) {
								dragObject.transform.localScale = pieceAttachTransform.localScale;
							}
						}
					}
					
					
					
					// Releasing while anchored sticks a stickable piece: physics is turned off, it
					// moves to the Default layer, it is parented to the surface hit, and it is
					// made drawable.
					if (phase == ContinuousGesturePhase.Ended && currentlyAnchored) {
						if (pieceComponent.stickable) {
							Starship.Log("Locking piece in place");
							dragObject.isKinematic = true;
							dragObject.detectCollisions = false;
							pieceComponent.m_isCurrentlyStuckOn = true;
							pieceGo.layer = LayerMask.NameToLayer("Default");
							pieceGo.transform.parent = hit.collider.gameObject.transform;
							if (m_rescalePiecesOnAttachment) {
								pieceGo.transform.localScale = Vector3.one;
							}
							
							// A piece with no board of its own gets the next save ID, and IDs
							// advance by 10 (1, 11, 21, ...). m_nextDrawingBoardID is saved with
							// this controller, so IDs keep advancing across sessions.
							if (pieceGo.GetComponentInChildren<DrawingBoard>() == null) {
								int atID = m_nextDrawingBoardID;
								pieceComponent.m_drawingBoardSaveID = atID;
								CraftMaterialSpawnManager.ConvertToDrawable(pieceGo, atID);
								m_nextDrawingBoardID += 10;
							} else {
								CraftMaterialSpawnManager.ConvertToDrawable(pieceGo, 0);
							}

							numAnchoredPieces += 1;

							SetCraftingDirty();
						}
					}
					validPoint = true;
					
				}
			}
			// Over no board, the grabbed point is moved to the closest point on the touch ray with
			// the vertical part removed, so MovePosition only slides the piece in X and Z and
			// keeps its height.
			if (!validPoint) {
				//If there's nothing there and we aren't anchored, hide the ghost
				currentlyAnchored=false;

				//Attempt to keep a constant height
				Vector3 rayDir = ray.direction.normalized;
				Vector3 rayOrigin = ray.origin;
				Vector3 dragLockPoint = dragObject.transform.TransformPoint(m_dragObjectLocalDragPos);
				Vector3 nearest_p = rayOrigin + rayDir * Vector3.Dot(rayDir, dragLockPoint - rayOrigin);
				Vector3 nearestVec = nearest_p - dragLockPoint;
				nearestVec -= Vector3.Project(nearestVec, Vector3.up);
				dragObject.MovePosition(dragObject.transform.position + nearestVec);
			}
			// Ghosts stay visible while dragging and hide on release.
			SetGhostActive(dragObject.gameObject, phase != ContinuousGesturePhase.Ended);
		} else if (mode == CurrentMode.Drawing) {
			HandleDrawSpan(pos, phase);
		} else {
			//Check to see if we've hit anything
			if (currentTool!=null && HandleDrawSpan(pos, phase)) {
				SetCraftingDirty();
				mode = CurrentMode.Drawing;
			} else {
				Ray ray = Camera.main.ScreenPointToRay(pos);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit)) {
					var piece = hit.collider.gameObject.GetComponentInParent<CraftingObj>();

					//Do we really want this piece?
					if (piece!=null && piece.m_isCurrentlyStuckOn) {
						//Piece assets that are essential aren't allowed to be dragged
						var marker = piece.gameObject.GetComponent<CraftPieceRootMarker>();
						Starship.Assert(marker!=null, "CraftingObj found without root marker, which shouldn't be allowed to happen");

						if (marker.m_type == CraftPieceRootMarker.Type.ReloadedPiece) {
							if (marker.cantBeRemovedOnceStuck) {
								piece = null;
							}
						} else if (m_currentStage!=Stage.StickEssantials && marker.cantBeRemovedOnceStuck) {
							piece = null;
						}
					}

					if (piece!=null) {
						//We've got something that's sticky and might be draggable
						if (phase == ContinuousGesturePhase.Started) {
							// Non-stickable pieces are tools. Selecting one cancels tracking, so
							// the same touch does not go on to draw or drag.
							if (!piece.stickable) {
								// Tool, let's select it.
								if (currentTool!=null) {
									currentTool.EndSelectFlash();
								}
								currentTool = piece;
								currentTool.BeginSelectFlash();
								m_trackingCancelled = true;
							} else {
								if (currentTool!=null) {
									currentTool.EndSelectFlash();
								}
								currentTool = null;

								// Grabbing a stickable piece deselects the tool and remembers the
								// grab point in the piece's local space for level dragging. If the
								// piece was stuck on, it is detached into the removed-pieces bin
								// with physics back on.
								dragObject = piece.gameObject.GetComponentInChildren<Rigidbody>();
								dragLockY = dragObject.transform.position.y;
								if (dragObject!=null) {
									mode = CurrentMode.Dragging;
									
									CraftMaterialSpawnManager.ConvertToDraggable(dragObject.gameObject);
									m_dragObjectLocalDragPos = dragObject.transform.InverseTransformPoint(hit.point);
									
									if (piece.m_isCurrentlyStuckOn) {
										SetCraftingDirty();

										piece.m_isCurrentlyStuckOn = false;
										dragObject.isKinematic = false;
										dragObject.detectCollisions = true;
										dragObject.gameObject.layer = LayerMask.NameToLayer("CraftDraggable");
										dragObject.transform.parent = m_removedPiecesBin;
									}
								}
							}
						}
					}
				}
			}
		}
		
		// Every release ends the drawing sound if drawing was under way, and returns to Nothing
		// with no dragged piece.
		if (phase == ContinuousGesturePhase.Ended) {
			if (m_audio!=null && mode==CurrentMode.Drawing) {
				m_audio.EndDrawing();
			}
			dragObject = null;
			mode = CurrentMode.Nothing;
		}
	}

	private Vector3 m_dragObjectLocalDragPos;
	
	// - ISaveData ------------------------------------------------------------
	
	[SaveDataField(true, SaveDataType.AnyScene)]
	protected int m_nextDrawingBoardID = 1;
	
	/// <summary>
	/// Makes LoadSaveData run only once; SaveSaveData asserts that it has run.
	/// </summary>
	protected bool m__saveDataIsLoaded = false;
	
	/// <summary>
	/// Reads the next drawing-board ID from a key built from the GameObject's name. The default of
	/// 1 is kept when no key exists.
	/// </summary>
	public virtual void LoadSaveData(GameObject go) {
		if(m__saveDataIsLoaded) { return; }
		m__saveDataIsLoaded = true;
		
		if(SaveData.HasKey("CraftingSectionController_m_nextDrawingBoardID_" + go.name)) m_nextDrawingBoardID = SaveData.GetInt("CraftingSectionController_m_nextDrawingBoardID_" + go.name, 0);
	}
	
	public virtual void LoadExtraSaveData() {
		GameObject go = this.gameObject;
	}
	
	/// <summary>
	/// Writes the ID under the same name-based key that LoadSaveData reads, so the value follows
	/// the GameObject's name.
	/// </summary>
	public virtual void SaveSaveData() {
		GameObject go = this.gameObject;
		Starship.Assert(m__saveDataIsLoaded, "SaveSaveData called before load for " + this.name + " : " + this.GetType());
		
		SaveData.SetInt("CraftingSectionController_m_nextDrawingBoardID_" + go.name, m_nextDrawingBoardID);
	}
}
