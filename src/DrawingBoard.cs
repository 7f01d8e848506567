/*
 * Lets a player paint on, and optionally cut, a mesh in UV space, and saves and restores the
 * result. Strokes are drawn by a private canvas camera that renders scaled brush and mitre quads
 * into a full-resolution RenderTexture. SetDrawMode swaps between that texture and a smaller
 * mipmapped Texture2D, writing PNGs to SaveData as it leaves full resolution. For cuttable meshes,
 * DoDraw and EndDraw thread cuts through a Mesh2D, and RepartitionAndBuildMesh turns disconnected
 * partitions into falling physics pieces, possibly flagging one as a craftable piece.
 * SaveCustomisations and LoadCustomisations persist the draw layer, cut mesh and attached
 * CraftingObj pieces under keys built from saveDataID, and the badge code turns the full-res layer
 * into a round, palette-cleaned texture.
 */
using UnityEngine;
using System;
using Gamelogic.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Object = UnityEngine.Object;

/// <summary>
/// Awake must run before any drawing or mode switch, because it creates the material instances and
/// the canvas camera that every other method uses; OnDestroy destroys them again.
/// </summary>
public class DrawingBoard : PimpedMonoBehaviour
{
	/// <summary>
	/// After a switch, only the texture for the current mode is kept alive: renderTexture for
	/// DynamicRenderTexture, staticTexture for StaticMipTexture. SetDrawMode destroys the other
	/// one.
	/// </summary>
	public enum DrawMode
	{
		DynamicRenderTexture,
		StaticMipTexture,
	}

	/// <summary>
	/// Only ColourablePiece boards push colours to the suit in ApplyCustomDrawlayerToPiece, and
	/// only CutoutPieceTemplate boards score cut-off pieces against a PieceMapper.
	/// </summary>
	public enum DrawingBoardType
	{
		DefaultDrawingBoard,
		CutoutPieceTemplate,
		ColourablePiece,
	}

	/// <summary>
	/// Extra size in pixels on each side of the no-alpha brush quads. DoDraw divides it by
	/// runtimeDrawTexSize to get canvas units, e.g. 4 / 128 = 0.03125.
	/// </summary>
	private const float m_noAlphaBorderWidth = 4f;

	/// <summary>
	/// When false, SaveCustomisations and LoadCustomisations return at once, so nothing is written
	/// or read.
	/// </summary>
	public bool canBeSerialized = true;

	public Shader cardboardObjShader;
	public Object canvasCameraPrefab;
	public Texture2D chalkTexture;
	public Material brushMaterial;
	public Material brushMaterialNoAlpha;

	/// <summary>
	/// Shared by every board. runtimeDrawTexSize divides drawTexSize by it, so a change only
	/// affects textures created afterwards.
	/// </summary>
	private static int m_drawingRezDownsizeInternal = 1;

	public static int drawingRezDownsize
	{
		get
		{
			return m_drawingRezDownsizeInternal;
		}
		set
		{
			m_drawingRezDownsizeInternal = value;
		}
	}

	/// <summary>
	/// Full-resolution edge of the draw layer in pixels, before downsizing. The low-res static
	/// texture is this size divided by lowResMultiplier, which must be a power of two no larger
	/// than 16 for the mipLevels lookup to give a valid level.
	/// </summary>
	public int drawTexSize = 128;
	public int lowResMultiplier = 4;

	/// <summary>
	/// Folded into brushWidthScale each time a different tool is selected.
	/// </summary>
	public float worldSpaceBrushSizeMul = 1.0f;

	/// <summary>
	/// When true, saving writes only the low-res texture, and loading stops after the layer colours
	/// are applied to the suit part; the cut mesh and stick-on pieces are not handled.
	/// </summary>
	public bool serializeDrawLayerOnly = false;
	public string targetPartName;
	/// <summary>
	/// Extra suit parts that receive the same three extracted colours and weights as
	/// targetPartName.
	/// </summary>
	public string[] m_subPartNames;

	/// <summary>
	/// Non-cuttable boards add back faces to these meshes and give them the shared drawing
	/// material. Cuttable boards merge them into the Mesh2D with tags 1, 2, ... in MakeCutMesh and
	/// hide their renderers.
	/// </summary>
	public MeshFilter[] m_secondaryMeshes;
	private SuitCustomizer m_targetSuitCustomizer;
	public Texture2D pieceMapTexture;
	/// <summary>
	/// When true, the MeshRenderer is hidden and a generated cutMeshObj shows the Mesh2D instead.
	/// </summary>
	public bool meshIsCuttable = false;

	/// <summary>
	/// Forms the save key prefix; a null or empty value turns off saving and loading.
	/// </summary>
	public string saveDataID;

	public DrawingBoardType type;

	/// <summary>
	/// Starts as StaticMipTexture even though no texture exists yet, so the first
	/// SetDrawMode(StaticMipTexture) takes the forced-load branch.
	/// </summary>
	private DrawMode m_currentMode = DrawMode.StaticMipTexture;
	/// <summary>
	/// Cleared by the first SetDrawMode call. Start only auto-loads while it is still set, so an
	/// explicit mode change made earlier suppresses the automatic load.
	/// </summary>
	private bool m_currentModeNeverSet = true;

	private GameObject canvasCameraObj;
	private Camera canvasCamera;
	/// <summary>
	/// Children of the canvas camera prefab, found by name in Awake. They are scaled to zero after
	/// each render so they draw nothing until the next stroke.
	/// </summary>
	private GameObject canvasBrushObj;
	private GameObject canvasMitreObj;
	private GameObject canvasBrushObjNoAlpha;
	private GameObject canvasMitreObjNoAlpha;

	/// <summary>
	/// Last drawn UV and stroke direction. A continuing stroke starts from these values, and
	/// prevDir shapes the mitre joint at the previous point.
	/// </summary>
	private Vector2 prevUV;
	private Vector2 prevDir;

	/// <summary>
	/// Measured in canvas units, where the full UV range spans 2. SelectDrawingTool recomputes it
	/// from the tool.
	/// </summary>
	private float brushWidth = 0.025f;
	private float brushWidthScale = 1.0f;

	private Mesh2D cutMesh;
	private GameObject cutMeshObj;
	private MeshFilter sourceMeshFilter;

	/// <summary>
	/// Scratch buffers. EndDraw passes cutEndEdges to GetTaggedEdgesNear, which fills it and
	/// returns how many edges it found.
	/// </summary>
	Mesh2D.Vert[] cutEndVerts = new Mesh2D.Vert[8];
	Mesh2D.Edge[] cutEndEdges = new Mesh2D.Edge[32];

	/// <summary>
	/// Mesh2D vert where the current cut stroke last ended, or null when the stroke is not attached
	/// to the mesh.
	/// </summary>
	Mesh2D.Vert prevCutVert = null;

	private bool currentToolIsCutting = false;
	private bool currentToolIsErasing = false;

	private Material drawingSurfaceMat;

	/// <summary>
	/// A full-res RenderTexture shared between all boards. SetDrawMode takes it when its width
	/// matches runtimeDrawTexSize and destroys it otherwise.
	/// </summary>
	private static RenderTexture s_spareRenderTexture;

	private RenderTexture renderTexture;
	private Texture2D staticTexture;
	// make this false if piece map is required onstart, to stop
	// drawing layer loading first
	public bool m_autoLoadAtStart;

	/// <summary>
	/// Filled by SnapshotCutMesh and read by RestoreCutMesh. drawLayerSnapshot holds the static
	/// texture as it was when the snapshot was taken.
	/// </summary>
	private Mesh2D cutMeshSnapshot;
	private Texture2D drawLayerSnapshot;

	/// <summary>
	/// Inspector triggers. Update performs the snapshot or the restore once, then clears the flag.
	/// </summary>
	public bool mesh2DSnapShot = false;
	public bool mesh2DRestore = false;

	/// <summary>
	/// Mesh2D tag timestamp at the moment the current cut entered the mesh. EndDraw only snaps the
	/// cut's end onto an edge if more than five joins have happened since then.
	/// </summary>
	private int timeOfLastEntry = 0;
	/// <summary>
	/// A cut-off piece and its age in seconds. UpdateFallingPieces destroys it once t passes 2.5.
	/// </summary>
	class PieceInfo
	{
		public GameObject obj;
		public GameObject shinyObj;
		public float t = 0;
	}
	private List<PieceInfo> fallingPieces = new List<PieceInfo>();

	/// <summary>
	/// Chooses the parent of spawned pieces: the great-grandparent of this board when true,
	/// otherwise its parent.
	/// </summary>
	public bool fallingPiecesPushUp = true;

	private CraftingObj m_currentDrawingTool;

	/// <summary>
	/// Score of the last cut-off piece that matched the template. Nothing in this class clears
	/// hasCraftablePiece once it has been set.
	/// </summary>
	PieceMapper.PieceScoreCard currentCraftablePieceInfo;
	bool hasCraftablePiece = false;

	[System.NonSerialized]
	public Transform cutoutPieceAnchor;

	// ----------------------------------------------------------------
	// Suit Custom Texture creation info
	// ----------------------------------------------------------------
	public bool generateSuitCustomTexture = false;
	public string suitCustomTextureName;

	/// <summary>
	/// Colour given to fully transparent background pixels in TidyUpBadgeTexture.
	/// </summary>
	public Color m_badgeBackgroundColour;

	// ----------------------------------------------------------------
	//
	// One-time configuration functions
	//
	// ----------------------------------------------------------------

	public static bool useDrawlayerMipmaps
	{
		// Mipmaps are only built when textures are at full quality, that is, when
		// masterTextureLimit is 0.
		get
		{
			return QualitySettings.masterTextureLimit == 0;
		}

	}

	/// <summary>
	/// For example, drawTexSize 128 with a downsize of 2 gives 64.
	/// </summary>
	private int runtimeDrawTexSize
	{
		get
		{
			return drawTexSize / DrawingBoard.drawingRezDownsize;
		}
	}

	/// <summary>
	/// Fills any inspector field left null from the shared DrawingAssetsSingleton.
	/// brushMaterialNoAlpha is not fetched here because Awake instantiates it from the canvas
	/// prefab.
	/// </summary>
	void FetchAssets()
	{
		DrawingAssetsSingleton damgr = Singleton<DrawingAssetsSingleton>.Instance;
		if (cardboardObjShader == null)
			cardboardObjShader = damgr.cardboardObjShader;
		if (canvasCameraPrefab == null)
			canvasCameraPrefab = damgr.canvasCameraPrefab;
		if (chalkTexture == null)
			chalkTexture = damgr.chalkTexture;
		if (brushMaterial == null)
			brushMaterial = damgr.brushMaterial;
	}

	public Material GetDrawingSurfaceMaterial()
	{
		return drawingSurfaceMat;
	}

	/// <summary>
	/// Renders once with a Color clear so the target fills with transparent black, then switches
	/// back to Nothing so later stroke renders add to the layer instead of wiping it. The camera
	/// object is left inactive so it does not render every frame.
	/// </summary>
	void ClearRenderTexture()
	{
		canvasCamera.targetTexture = renderTexture;
		canvasCameraObj.SetActive(true);
		canvasCamera.backgroundColor = drawLayerBackgroundColour;
		canvasCamera.clearFlags = CameraClearFlags.Color;
		canvasCamera.Render();
		canvasCamera.clearFlags = CameraClearFlags.Nothing;
		canvasCameraObj.SetActive(false);
	}
	
	/// <summary>
	/// Hides the root by moving it 10 units up and shows it by moving it back down, so calls must
	/// alternate or the object drifts.
	/// </summary>
	static void SetAllVisible(GameObject root, bool visible)
	{
		if (!visible) {
			root.transform.position += new Vector3 (0, 10, 0);
		} else {
			root.transform.position -= new Vector3 (0, 10, 0);
		}
	}

	/// <summary>
	/// Order matters here. FetchAssets must fill in the shader and brush material before they are
	/// used, and brushMaterial is replaced by an instance so that later BrushColor changes do not
	/// alter the shared asset.
	/// </summary>
	void Awake ()
	{
		FetchAssets();
		// calculate PI now, before colliders are removed after crafting
		CalculateBrushUVScale ();

		brushMaterial = Object.Instantiate(brushMaterial) as Material;
		m_targetSuitCustomizer = Singleton<TheGame>.Instance.GetComponent<SuitCustomizer>();
		
		var meshRenderer = GetComponent<MeshRenderer> ();
		sourceMeshFilter = GetComponent<MeshFilter> ();

		// Back faces are only added when the mesh is readable and not cuttable; a cuttable board
		// renders its own double-sided Mesh2D instead.
		if (!meshIsCuttable && sourceMeshFilter.sharedMesh.isReadable) {
			sourceMeshFilter.sharedMesh = CreateMeshBackFaces.Go (sourceMeshFilter.sharedMesh);
		}
		// Reading material gives this renderer its own instance, which OnDestroy later destroys.
		// Secondary meshes below share this same instance, so they all show the one draw layer.
		var mat = meshRenderer.material;
		drawingSurfaceMat = mat;
		mat.shader = cardboardObjShader;
		drawingSurfaceMat.SetTexture("ChalkTexture", chalkTexture);

		if (!meshIsCuttable && m_secondaryMeshes != null) {
			foreach (var otherMesh in m_secondaryMeshes) {
				if (otherMesh == null) {
					Starship.LogError ("Null secondary mesh on " + this.name);
					continue;
				}
				if (otherMesh.sharedMesh.isReadable) {
					otherMesh.sharedMesh = CreateMeshBackFaces.Go (otherMesh.sharedMesh);
				}
				var mr = otherMesh.gameObject.GetComponent<MeshRenderer>();
				if (mr != null) {
					var m = mr.sharedMaterials;
					for (int i = 0; i < m.Length; i++) {
						m[i] = drawingSurfaceMat;
					}
					mr.sharedMaterials = m;
				}
			}
		}

		// we alter the brush mat in the secondary canvas camera to produce the
		// UV difference image, so we don't want anything in the colour channel initially
		brushMaterial.SetColor ("BrushColor", new Color (1.0f, 1.0f, 1.0f, 1.0f));
		meshRenderer.material = drawingSurfaceMat;
		meshRenderer.castShadows = true;
		meshRenderer.receiveShadows = true;

		// Each board gets its own canvas camera, named after this object and parented under the
		// runtime root rather than under this board.
		canvasCameraObj = Object.Instantiate(canvasCameraPrefab) as GameObject;
		canvasCameraObj.name = "CanvasCam_" + gameObject.name;

		canvasBrushObj = canvasCameraObj.transform.FindChild("CanvasRenderObj").gameObject;
		canvasMitreObj = canvasCameraObj.transform.FindChild("CanvasMitreObj").gameObject;
		canvasBrushObjNoAlpha = canvasCameraObj.transform.FindChild("CanvasRenderObjNoAlpha").gameObject;
		canvasMitreObjNoAlpha = canvasCameraObj.transform.FindChild("CanvasMitreObjNoAlpha").gameObject;

		var brushMeshRenderer = canvasBrushObj.GetComponent<MeshRenderer> ();
		var mitreMeshRenderer = canvasMitreObj.GetComponent<MeshRenderer> ();
		brushMeshRenderer.sharedMaterial = brushMaterial;
		mitreMeshRenderer.sharedMaterial = brushMaterial;

		// The no-alpha pair gets its own material instance, so SelectDrawingTool can colour it
		// without touching the prefab's asset.
		brushMaterialNoAlpha = (Material)Instantiate (canvasBrushObjNoAlpha.GetComponent<MeshRenderer> ().sharedMaterial);
		canvasBrushObjNoAlpha.GetComponent<MeshRenderer> ().sharedMaterial = brushMaterialNoAlpha;
		canvasMitreObjNoAlpha.GetComponent<MeshRenderer> ().sharedMaterial = brushMaterialNoAlpha;

		canvasCamera = canvasCameraObj.GetComponent<Camera>();

		canvasCameraObj.SetActive(true);
		canvasCameraObj.transform.parent = RuntimeObjects.GetRootObject().transform;

		canvasCamera.targetTexture = null;

		drawingSurfaceMat.SetTexture("DrawLayer", null);
		ClearRenderTexture();

		// cutMesh can only exist here if it was set before Awake. Otherwise it is built from the
		// source mesh, and the renderer is disabled in favour of cutMeshObj.
		if (meshIsCuttable) {
			if (cutMesh == null) {
				MakeCutMesh ();
			}
			BuildCutMeshObj ();
			meshRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Rebuilds cutMesh from the source mesh, then merges each secondary mesh, transformed into
	/// this object's local space, with tag i + 1. Secondary renderers are switched off because the
	/// merged Mesh2D now draws them.
	/// </summary>
	void MakeCutMesh ()
	{
		cutMesh = new Mesh2D ();
		cutMesh.Reset ();
		cutMesh.MakeFromMesh (sourceMeshFilter.sharedMesh);
		for (int i = 0; i < m_secondaryMeshes.Length; i++) {
			MeshFilter f = m_secondaryMeshes [i];
			GameObject fgo = f.gameObject;
			Matrix4x4 m = transform.worldToLocalMatrix * fgo.transform.localToWorldMatrix;
			cutMesh.AddSecondaryMesh (f.sharedMesh, m, i + 1);

			MeshRenderer meshRenderer = fgo.GetComponent<MeshRenderer> ();
			if (meshRenderer != null) {
				meshRenderer.enabled = false;
			}
                 }
	}

	/// <summary>
	/// Only valid in static mode, as the assert on renderTexture shows. The new sizes take effect
	/// the next time a texture is created.
	/// </summary>
	public void ResizeDrawLayer(int newSize, int newLowResMultiplier)
	{
		Starship.Assert(renderTexture == null, "Can't resize draw layer with active renderTexture");
		drawTexSize = newSize;
		lowResMultiplier = newLowResMultiplier;
	}
	
	/// <summary>
	/// Auto-loading happens here rather than in Awake, so the canvas camera and materials that
	/// SetDrawMode relies on already exist.
	/// </summary>
	void Start ()
	{
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes" );
		if (m_autoLoadAtStart && m_currentModeNeverSet) {
			// We need to load straight away, don't require a manual
			// call to SetDrawMode with neverSave if we're loading
			LoadCustomisations();
		}
	}
	
	/// <summary>
	/// Unbinds the render texture from RenderTexture.active before destroying it, then destroys
	/// each object this board instantiated in Awake.
	/// </summary>
	void OnDestroy ()
	{
		if (renderTexture != null) {
			if (RenderTexture.active == renderTexture) {
				RenderTexture.active = null;
			}
			DestroyImmediate (renderTexture);
			renderTexture = null;
		}
		if (staticTexture != null) {
			DestroyImmediate (staticTexture);
			staticTexture = null;
		}
		DestroyImmediate (canvasCameraObj);
		canvasCameraObj = null;

		DestroyImmediate (brushMaterial);
		brushMaterial = null;

		DestroyImmediate (brushMaterialNoAlpha);
		brushMaterialNoAlpha = null;

		DestroyImmediate (drawingSurfaceMat);
		drawingSurfaceMat = null;
	}

	/// <summary>
	/// Does nothing on non-cuttable boards. GetCurrentTexture forces static mode, which first saves
	/// the full-res layer if it was active.
	/// </summary>
	public void SnapshotCutMesh() {
		if (!meshIsCuttable) return;

		if (cutMeshSnapshot == null) {
			cutMeshSnapshot = new Mesh2D ();
		}
		cutMeshSnapshot.DeepCopyFrom (cutMesh);
		drawLayerSnapshot = GetCurrentTexture ();
	}

	public void RestoreCutMesh() {
		if (!meshIsCuttable) return;

		// has a snapshot been made?
		if (cutMeshSnapshot == null) return;

		cutMesh.DeepCopyFrom (cutMeshSnapshot);
		// now rebuild mesh - ideally the right way would be to add the verts to cutmesh
		// but that's complicated, tbh (we'd need to calc/store the tag)
		// this way is simpler, though slighlty perf expensive
		Destroy(cutMeshObj);
		cutMeshObj = null;
		BuildCutMeshObj ();
	}

	/// <summary>
	/// A board with no cut mesh counts as OK.
	/// </summary>
	public bool CuttableMeshIsOK() {
		if (cutMesh == null) return true;
		return (!cutMesh.GetIsBroken ());
	}

	/// <summary>
	/// Creates cutMeshObj on the first call as a child with an identity local transform, then
	/// always refreshes its mesh data from cutMesh. Callers destroy and null cutMeshObj first when
	/// they want a fresh object.
	/// </summary>
	void BuildCutMeshObj ()
	{
		// if no cut mesh - don't remake the mesh obj
		if (cutMesh == null)
			return;

		Vector3 v;
		if (cutMeshObj == null) {
			cutMeshObj = cutMesh.MakeTestObj (drawingSurfaceMat, out v);
			cutMeshObj.transform.parent = transform;
			cutMeshObj.transform.localPosition = Vector3.zero;
			cutMeshObj.transform.localRotation = Quaternion.identity;
			cutMeshObj.transform.localScale = Vector3.one;
		}
		cutMesh.UpdateMesh (cutMeshObj.GetComponent<MeshFilter> ().sharedMesh, out v);
	}

	/// <summary>
	/// Adds a MeshCollider and a Rigidbody only when they are missing, so a second call leaves an
	/// existing body's motion alone. Example: startVel (0, 1, 0) becomes (0, 3, 0), gains random
	/// jitter of up to 0.5 and is scaled by 0.2, about 0.6 upward, before TransformVector maps it
	/// to world space.
	/// </summary>
	private void UpdateCutMeshPhysics(GameObject go, bool makeConvex, Vector3 startVel) {
		var meshFilter = go.GetComponent<MeshFilter> ();
		var collider = go.GetComponent<MeshCollider> ();
		if (collider == null) {
			collider = go.AddComponent<MeshCollider> ();
			collider.convex = makeConvex;
			collider.sharedMesh = meshFilter.mesh;
		}
		var rb = go.GetComponent<Rigidbody> ();
		if (rb == null) {
			rb = go.AddComponent<Rigidbody> ();
			rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			rb.useGravity = true;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			rb.drag = 1.0f;
			rb.angularDrag = 1.0f;
			startVel.y *= 3.0f; // we add bias towards blowing up, not down
			startVel += UnityEngine.Random.insideUnitSphere * 0.5f;
			startVel *= 0.2f;
			rb.velocity = rb.transform.TransformVector(startVel);
			// The spin axis is perpendicular to both a random direction and the launch velocity,
			// with its size scaled by four times the speed.
			rb.angularVelocity = Vector3.Cross (UnityEngine.Random.onUnitSphere, 4.0f * rb.velocity);
		}
	}

	/// <summary>
	/// Ages each piece by the frame time and destroys those older than 2.5 seconds. The list is
	/// pruned afterwards with the same test, because removing items inside the foreach would break
	/// the enumerator.
	/// </summary>
	void UpdateFallingPieces() {
		var dt = Time.deltaTime;
		foreach (var pi in fallingPieces) {
			pi.t += dt;
			
			if (pi.t > 2.5f) {
				Destroy (pi.obj);
			}
		}
		fallingPieces.RemoveAll ((pi) => {
			return pi.t > 2.5f;
		});
	}

	/// <summary>
	/// Destroys every tracked piece at once, whatever its age.
	/// </summary>
	public void RemoveFallingPieces() {
		foreach (var pi in fallingPieces) {
			Destroy(pi.obj);
		}
		fallingPieces.Clear ();
	}

	/// <summary>
	/// Reads the full-res layer, extracts three colours and their weights, and writes them into the
	/// suit part and into each sub-part. With makePresent false, the part's isPresent flag is left
	/// as it was; sub-parts never have that flag changed.
	/// </summary>
	public void ApplyCustomDrawlayerToPiece(bool makePresent = true)
	{
		if (type != DrawingBoardType.ColourablePiece) {
			return;
		}

		if (m_targetSuitCustomizer == null) {
			return;
		}

		string partName = this.targetPartName;
		var curPartData = m_targetSuitCustomizer.GetSuitCustomisation(partName);

		// GetFullRezTexture returns a new texture each time, so it is destroyed here once the
		// colours have been read.
		var curTex = GetFullRezTexture ();
		int[] partWeights = new int[3];
		Color[] extractedColours = ExtractPaintColours.Extract (curTex, out partWeights);
		DestroyImmediate (curTex);

		System.GC.Collect ();	// Additional explicit garbage collection to free up the memory used by the above

		// Returns without touching the suit if the extractor did not return exactly three colours.
		if (extractedColours.Length != 3) {
			Starship.LogError ("Expected 3 colours from ExtractPaintColours.Extract but got " + extractedColours.Length);
			return;
		}
		
		curPartData.colour1 = extractedColours[0];
		curPartData.colour2 = extractedColours[1];
		curPartData.colour3 = extractedColours[2];
		
		curPartData.colour1Weight = partWeights[0];
		curPartData.colour2Weight = partWeights[1];
		curPartData.colour3Weight = partWeights[2];
		
		if (makePresent) {
			curPartData.isPresent = true;
		}

		m_targetSuitCustomizer.ApplySuitCustomisation(curPartData);

		if (m_subPartNames != null) {
			foreach (string subPartName in m_subPartNames) {
				var curSubPartData = m_targetSuitCustomizer.GetSuitCustomisation(subPartName);
				
				curSubPartData.colour1 = extractedColours[0];
				curSubPartData.colour2 = extractedColours[1];
				curSubPartData.colour3 = extractedColours[2];
				
				curSubPartData.colour1Weight = partWeights[0];
				curSubPartData.colour2Weight = partWeights[1];
				curSubPartData.colour3Weight = partWeights[2];
				
				m_targetSuitCustomizer.ApplySuitCustomisation(curSubPartData);
			}
		}
    }
	
	/// <summary>
	/// Maps lowResMultiplier to the mip level that is that many times smaller: 1→0, 2→1, 4→2, 8→3,
	/// 16→4. -1 marks values that are not powers of two.
	/// </summary>
	readonly int[] mipLevels = { -1,	// 0
								  0,	// 1
								  1,	// 2
								 -1,	// 3
								  2,	// 4
								 -1,	// 5
								 -1,	// 6
								 -1,	// 7
								  3,	// 8
								 -1,	// 9
								 -1,	// 10
								 -1,	// 11
								 -1,	// 12
								 -1,	// 13
								 -1,	// 14
								 -1,	// 15
								  4 };	// 16
	/// <summary>
	/// Ratio of summed UV edge lengths to summed mesh edge lengths, set by CalculateBrushUVScale;
	/// it stays 1 when no collider is found.
	/// </summary>
	float m_meanUVScale = 1.0f;

	public bool HasLoadedTexture()
	{
		return staticTexture != null || renderTexture != null;
	}
	
	/// <summary>
	/// Forces static mode, saving both PNGs if a full-res layer was active. It returns the board's
	/// own texture, so callers must not destroy it.
	/// </summary>
	public Texture2D GetCurrentTexture()
	{
		SetDrawMode(DrawMode.StaticMipTexture, false);
		Starship.Assert(staticTexture != null, string.Empty);
		return staticTexture;
	}
	
	/// <summary>
	/// In dynamic mode, copies the live RenderTexture. Otherwise, builds a full-size texture from
	/// the saved th PNG, or clears it to the background colour if none exists. Either way the
	/// caller owns the returned texture and must destroy it.
	/// </summary>
	public Texture2D GetFullRezTexture()
	{
		if (m_currentMode == DrawMode.DynamicRenderTexture && renderTexture != null) {
			Texture2D fullSizeTex = RenderTextureToTexture2D.ToTexture2D(renderTexture, TextureFormat.ARGB32, false);
			fullSizeTex.name = "DrawingBoard.GetFullRezTexture:" + name;
			return fullSizeTex;
		} else {
			Texture2D fullSizeTex = new Texture2D(runtimeDrawTexSize, runtimeDrawTexSize, TextureFormat.ARGB32, false);
			fullSizeTex.name = "DrawingBoard.GetFullRezTexture2:" + name;
			byte[] texBytes = SaveData.LoadByteArray(GetSaveName() + "th");
			if (texBytes == null) {
				RenderTextureToTexture2D.Clear(fullSizeTex, drawLayerBackgroundColour);
			} else {
				fullSizeTex.LoadImage(texBytes);
				fullSizeTex.Apply(true);
			}
			return fullSizeTex;
		}
	}

	/// <summary>
	/// Transparent black. ClearRenderTexture and the Clear calls fill with it, and
	/// TidyUpBadgeTexture treats pixels equal to it as background.
	/// </summary>
	private static Color32 drawLayerBackgroundColour = new Color32(0, 0, 0, 0);
	
	/// <summary>
	/// Returns true whenever the mode actually changes, or when a forced static load finds saved
	/// bytes. False means the static texture already existed, or was cleared to empty. neverSave
	/// stops the th and tl PNGs from being written when leaving dynamic mode.
	/// </summary>
	public bool SetDrawMode(DrawMode newMode, bool neverSave = false)
	{
		bool textureLoadedDuringSwitch = false;

		m_currentModeNeverSet = false;

		if (newMode != m_currentMode) {
			Starship.Log("Draw mode to " + newMode + " : " + name);
			if (newMode == DrawMode.DynamicRenderTexture) {
				// switching from static/low-res to full-rez
				Starship.Assert(renderTexture == null, "Shouldn't have a render texture if switching to dynamic mode");
				if (s_spareRenderTexture != null && s_spareRenderTexture.width == runtimeDrawTexSize) {
					renderTexture = s_spareRenderTexture;
					s_spareRenderTexture = null;
					Starship.Log("Reusing renderTexture : " + name);
				} else {
					if (s_spareRenderTexture != null) {
                        DestroyImmediate(s_spareRenderTexture);
						s_spareRenderTexture = null;
					}
					// A square texture of runtimeDrawTexSize, with linear read/write and no depth
					// buffer.
					renderTexture = new RenderTexture(runtimeDrawTexSize, runtimeDrawTexSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
					renderTexture.name = "CraftingDrawLayer";
					renderTexture.Create();
					renderTexture.MarkRestoreExpected();
					Starship.Log ("Created renderTexture : " + name);
				}
				// Restores the last full-res PNG, or starts from an empty layer when none has been
				// saved.
				byte[] texBytes = SaveData.LoadByteArray(GetSaveName() + "th");
				if (texBytes == null) { // ClearColor
					ClearRenderTexture();
				} else {
					Texture2D fullSizeHintTex = new Texture2D(runtimeDrawTexSize, runtimeDrawTexSize, TextureFormat.ARGB32, false);
					fullSizeHintTex.LoadImage(texBytes);
					fullSizeHintTex.Apply(useDrawlayerMipmaps);

					RenderTextureToTexture2D.ToRenderTexture(fullSizeHintTex, renderTexture);
					DestroyImmediate(fullSizeHintTex);
					textureLoadedDuringSwitch = true;
				}
				drawingSurfaceMat.SetTexture("DrawLayer", renderTexture);
				canvasCamera.targetTexture = renderTexture;
				// Leaving static mode discards the low-res texture; it is rebuilt from the render
				// texture on the way back.
				DestroyImmediate(staticTexture);
				staticTexture = null;
				System.GC.Collect();
			} else {
				Starship.Assert(staticTexture == null, "Shouldn't have a static texture if switching to static mode");
				Texture2D fullSizeTex = null;
				if (renderTexture != null) {
					// switching from full-rez to static/low-res
					fullSizeTex = RenderTextureToTexture2D.ToTexture2D(renderTexture, TextureFormat.ARGB32, true);
					fullSizeTex.name = "DrawingBoard_to_low_rez:" + name;
					if (!neverSave) {
						byte[] pngBytes = fullSizeTex.EncodeToPNG();
						SaveData.SaveByteArray(pngBytes, GetSaveName() + "th");
					}
				}
				// For example, 128 / 4 gives a 32 by 32 texture, filled from mip 2 of the 128-wide
				// full-size copy, which is also 32 wide.
				staticTexture = new Texture2D(runtimeDrawTexSize / lowResMultiplier, runtimeDrawTexSize / lowResMultiplier, TextureFormat.ARGB32, useDrawlayerMipmaps);
				if (fullSizeTex != null) {
					Starship.Assert(lowResMultiplier >= 0 && lowResMultiplier  <= mipLevels.Length, "Low res multiplier " + lowResMultiplier + " is out of allowable range");
					int mipFrom = mipLevels[lowResMultiplier];
					Starship.Assert(mipFrom >= 0, "Low rez multiplier " + lowResMultiplier + " is not pow2");
					staticTexture.SetPixels32(fullSizeTex.GetPixels32(mipFrom));
					staticTexture.Apply(true);
					if (!neverSave) {
						byte[] pngBytes = staticTexture.EncodeToPNG();
						SaveData.SaveByteArray(pngBytes, GetSaveName() + "tl");
					}
					DestroyImmediate(fullSizeTex);
				} else {
					byte[] texBytes = SaveData.LoadByteArray(GetSaveName() + "tl");
					if (texBytes == null) {
						RenderTextureToTexture2D.Clear(staticTexture, drawLayerBackgroundColour);
					} else {
						staticTexture.LoadImage(texBytes);
						staticTexture.Apply(useDrawlayerMipmaps);
						textureLoadedDuringSwitch = true;
					}
				}
				drawingSurfaceMat.SetTexture("DrawLayer", staticTexture);
				// RenderTexture.active must not still point at the texture that is about to be
				// destroyed.
				if (RenderTexture.active == renderTexture) {
					RenderTexture.active = null;
				}
				DestroyImmediate(renderTexture);
				renderTexture = null;
				canvasCamera.targetTexture = null;
				System.GC.Collect();
			}
			m_currentMode = newMode;
			Starship.Log("Finished setting mode to " + newMode + " : " + name);
			// Any actual switch reports a load, even when the layer was only cleared.
			textureLoadedDuringSwitch = true;
		} else if (newMode == DrawMode.StaticMipTexture && staticTexture == null) {
			// Same mode but no static texture yet, as on the very first call: build it from the
			// saved tl PNG, or clear it.
			Starship.Log("Forced load of low-rez drawlayer : " + name);
			staticTexture = new Texture2D(runtimeDrawTexSize / lowResMultiplier, runtimeDrawTexSize / lowResMultiplier, TextureFormat.ARGB32, useDrawlayerMipmaps);
			staticTexture.name = "DrawLayer_LowRez:" + name;
			byte[] texBytes = SaveData.LoadByteArray(GetSaveName() + "tl");
			if (texBytes == null) {
				RenderTextureToTexture2D.Clear(staticTexture, drawLayerBackgroundColour);
			} else {
				staticTexture.LoadImage(texBytes);
				staticTexture.Apply(useDrawlayerMipmaps);
				textureLoadedDuringSwitch = true;
			}
			drawingSurfaceMat.SetTexture("DrawLayer", staticTexture);
		}
		return textureLoadedDuringSwitch;
	}

	/// <summary>
	/// IsCreated turns false when the hardware texture has been released. The texture is then
	/// recreated and cleared, so strokes painted since the last save are not restored here. Falling
	/// pieces and the inspector snapshot flags are only handled on boards that have a cut mesh.
	/// </summary>
	void Update ()
	{
		if (renderTexture != null && !renderTexture.IsCreated()) {
			renderTexture.Create();
			ClearRenderTexture();
		}

		if (cutMesh == null) return;
		UpdateFallingPieces ();

		if (mesh2DSnapShot) {
			mesh2DSnapShot = false;
			SnapshotCutMesh ();
		}
		if (mesh2DRestore) {
			mesh2DRestore = false;
			RestoreCutMesh ();
		}
	}

	/// <summary>
	/// Sums triangle edge lengths in UV space and in mesh space and keeps their ratio. Example: a
	/// triangle with mesh edges 1, 1, 1.414 and UV edges 0.5, 0.5, 0.707 gives 0.5. The collider
	/// search also includes inactive children; if no collider is found, the method returns early
	/// and the value stays at 1.
	/// </summary>
	void CalculateBrushUVScale()
	{
		m_meanUVScale = 1.0f;
		var meshCollider = gameObject.GetComponentInChildren<MeshCollider>(true);
		if (meshCollider == null)
			return;

		if (!meshCollider.sharedMesh.isReadable) {
			Starship.LogError ("DrawingBoard " + name + " can't read mesh " + meshCollider.sharedMesh.name);
		}

		var uvs = meshCollider.sharedMesh.uv;
		var verts = meshCollider.sharedMesh.vertices;
		var tris = meshCollider.sharedMesh.triangles;

		float worldArea = 0.0f;
		float uvArea = 0.0f;
		for (int i = 0; i < tris.Length - 2; i += 3) {
			int p0i = tris[i];
			int p1i = tris [i + 1];
			int p2i = tris [i + 2];
			
			Vector3 p0 = verts [p0i];
			Vector3 p1 = verts [p1i];
			Vector3 p2 = verts [p2i];
			
			worldArea += Vector3.Distance (p0, p1);
			worldArea += Vector3.Distance (p1, p2);
			worldArea += Vector3.Distance (p2, p0);
			
			Vector2 p0uv = uvs [p0i];
			Vector2 p1uv = uvs [p1i];
			Vector2 p2uv = uvs [p2i];
			
			uvArea += Vector2.Distance (p0uv, p1uv);
			uvArea += Vector2.Distance (p1uv, p2uv);
			uvArea += Vector2.Distance (p2uv, p0uv);
		}
		m_meanUVScale = uvArea / worldArea;
	}		

	/// <summary>
	/// Reselecting the same tool does nothing, so a change in the board's scale is not picked up
	/// until a different tool is chosen. Example: worldSpaceBrushSizeMul 1, m_meanUVScale 1.25 and
	/// a lossyScale magnitude of 1.6 give a brushWidthScale of 1, so a tool width of 0.1 becomes a
	/// brush width of 0.05.
	/// </summary>
	public void SelectDrawingTool(CraftingObj drawingTool)
	{
		if (drawingTool == m_currentDrawingTool) {
			return;
		}
		
		m_currentDrawingTool = drawingTool;

		brushWidthScale = worldSpaceBrushSizeMul * (m_meanUVScale / 1.25f) / (transform.lossyScale.magnitude / 1.6f);

		// HALVED as we wanted to increase Chalk Pixel Counts approx 30%, and the brush size is halved
		// by this change, so really we've increased them by 4 / Pi.
		brushWidth = drawingTool.brushWidth * 0.5f * brushWidthScale;

		Color32 curColour = drawingTool.chalkColour;
		brushMaterial.SetColor("BrushColor", curColour);
		brushMaterialNoAlpha.SetColor("BrushColor", curColour);

		// Colours with alpha below 32 count as erasers, which skip the no-alpha border quads in
		// DoDraw.
		currentToolIsErasing = curColour.a < 32;
		currentToolIsCutting = drawingTool.doesCut;
    }

	/// <summary>
	/// Stamps a single unrotated square at the hit point, with no continuity, mitres or cutting. UV
	/// (0.25, 0.75) maps to canvas position (-0.5, 0.5), since UV 0..1 becomes -1..1.
	/// </summary>
	public void DoDebugDraw(Vector2 hitUV) {
		SetDrawMode(DrawMode.DynamicRenderTexture);

		canvasCameraObj.SetActive(true);
		(canvasCameraObj.GetComponent<Camera>()).enabled = true;
		Starship.Assert(canvasCamera.targetTexture != null, "Trying to draw with null canvas camera target texture");
		canvasBrushObj.transform.localScale = new Vector3(brushWidth, brushWidth, brushWidth);
		canvasBrushObj.transform.rotation = Quaternion.identity;
		canvasBrushObj.transform.position = new Vector3((hitUV.x * 2.0f) - 1.0f, (hitUV.y * 2.0f) - 1.0f, 2.0f);
		
		canvasBrushObjNoAlpha.transform.localScale = new Vector3(brushWidth, brushWidth, brushWidth);
		canvasBrushObjNoAlpha.transform.rotation = Quaternion.identity;
		canvasBrushObjNoAlpha.transform.position = new Vector3((hitUV.x * 2.0f) - 1.0f, (hitUV.y * 2.0f) - 1.0f, 2.0f);
		
		canvasCamera.Render();
		
		canvasBrushObj.transform.localScale = Vector3.zero;
		canvasMitreObj.transform.localScale = Vector3.zero;
		canvasBrushObjNoAlpha.transform.localScale = Vector3.zero;
		canvasMitreObjNoAlpha.transform.localScale = Vector3.zero;
		canvasCameraObj.SetActive(false);
	}

	/// <summary>
	/// Draws one stroke segment from prevUV to hitUV as a stretched quad plus a mitre quad at the
	/// joint. For cutting tools on a cuttable board, it also threads the same path through the
	/// Mesh2D. A new stroke resets prevUV, so its first call has zero delta and draws nothing.
	/// </summary>
	public void DoDraw(Vector2 hitUV, bool continuousWithPrevious) {
		if (CraftingSectionController.m_debugTouchMode) {
			DoDebugDraw(hitUV);
			return;
		}

		SetDrawMode(DrawMode.DynamicRenderTexture);

		Vector2 curUV = hitUV;
		if (!continuousWithPrevious) {
			prevUV = curUV;	// initialize to prevent garbage data in first draw
			prevDir = Vector2.zero;

			if (cutMesh != null) {
				var v = prevUV;
				prevCutVert = cutMesh.InsertVert (v);
			}
		}
		var delta = curUV - prevUV;
		// A cut must move 0.01 in UV before a new vertex is added, which limits mesh density;
		// painting updates every 0.001.
		float deltaThreshold = currentToolIsCutting ? 0.01f : 0.001f;

		if (delta.magnitude > deltaThreshold) {
			if (currentToolIsCutting && cutMesh != null) {
				var pos = curUV;
				var vFinal = cutMesh.InsertVert (pos);

				bool finalWasEdge = false;
				// The previous vert may have been removed by a repartition, in which case the
				// stroke has to reattach.
				if (prevCutVert != null && !cutMesh.HasVert (prevCutVert)) {
					prevCutVert = null;
				}

				// A null previous vert with a vert at the current point means the stroke has just
				// entered: its timestamp is recorded, and an edge vert is inserted at prevUV to
				// start from.
				if (prevCutVert == null && vFinal != null) {
					timeOfLastEntry = cutMesh.currentTagTimestamp;
				}
				if (prevCutVert == null && vFinal != null) {
					var src = prevUV;
					prevCutVert = cutMesh.InsertEdgeVert (src);
				}

				// The reverse case, a previous vert but no vert at the current point, ends the run
				// at an edge vert on the current point.
				if (prevCutVert != null && vFinal == null) {
					var snk = curUV;
					vFinal = cutMesh.InsertEdgeVert (snk);
					finalWasEdge = true;
				}

				// Each join increments the tag timestamp, which EndDraw compares against
				// timeOfLastEntry.
				if (prevCutVert != null && vFinal != null && vFinal != prevCutVert) {
					cutMesh.currentTagTimestamp++;
					cutMesh.EdgeJoinVerts (prevCutVert, vFinal, 1, true);
					RepartitionAndBuildMesh ();
				}
                
                // After ending on an edge vert, the next segment starts detached and must re-enter
                // before it joins again.
                if (finalWasEdge) {
					vFinal = null;
				}
				prevCutVert = vFinal;
			} else {
				prevCutVert = null;
			}

			// now do the painting bit
			Vector2 dir = delta.normalized;
			// The quad sits at the segment's midpoint, with a length of twice the UV delta because
			// canvas units span 2 per UV unit. The extra 90 degrees turns its local Y axis, which
			// carries the length, along the stroke.
			Vector2 delta2 = prevUV + (delta * 0.5f);
			float length = delta.magnitude * 2.0f;
			float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg + 90.0f;
            
            // The mitre quad fills the gap at prevUV between the previous and the current
            // direction. Example: a right-angle turn gives mitreRot 45, mitreWidth of tan(22.5°)·2
            // ≈ 0.83 brush widths, and mitreWidth2 ≈ 0.71. A straight line, or a fresh stroke with
            // prevDir zero, gives mitreRot 0 and a zero-length mitre.
            Vector2 mitreDir = (dir + prevDir).normalized;
            float mitreRot = Vector2.Angle(mitreDir, dir);
            float mitreWidth = Mathf.Clamp01(Mathf.Tan(mitreRot * Mathf.Deg2Rad * 0.5f) * 2.0f) * brushWidth;
            float mitreAngle = Mathf.Atan2(mitreDir.y, mitreDir.x) * Mathf.Rad2Deg + 90.0f;
            float mitreWidth2 = brushWidth * Mathf.Cos(mitreRot * Mathf.Deg2Rad);
			
			canvasCameraObj.SetActive(true);
			(canvasCameraObj.GetComponent<Camera>()).enabled = true;
			Starship.Assert(canvasCamera.targetTexture != null, "Trying to draw with null canvas camera target texture");

			// Converts the border from pixels to canvas units, e.g. 4 / 128.
			float adjust = m_noAlphaBorderWidth / runtimeDrawTexSize;

			canvasBrushObj.transform.localScale = new Vector3(brushWidth, length, brushWidth);
			canvasBrushObj.transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
			canvasBrushObj.transform.position = new Vector3((delta2.x * 2.0f) - 1.0f, (delta2.y * 2.0f) - 1.0f, 2.0f);
			
			canvasMitreObj.transform.localScale = new Vector3(mitreWidth2, mitreWidth, mitreWidth2);
			canvasMitreObj.transform.rotation = Quaternion.Euler(0.0f, 0.0f, mitreAngle);
			canvasMitreObj.transform.position = new Vector3((prevUV.x * 2.0f) - 1.0f, (prevUV.y * 2.0f) - 1.0f, 2.0f);

			// Erasers leave the no-alpha quads at zero scale, so only the alpha brush changes the
			// layer.
			if (!currentToolIsErasing) {
				canvasBrushObjNoAlpha.transform.localScale = new Vector3(brushWidth + adjust, length + adjust, brushWidth + adjust);
				canvasBrushObjNoAlpha.transform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
				canvasBrushObjNoAlpha.transform.position = new Vector3((delta2.x * 2.0f) - 1.0f, (delta2.y * 2.0f) - 1.0f, 2.0f);
				
				canvasMitreObjNoAlpha.transform.localScale = new Vector3(mitreWidth2 + adjust, mitreWidth + adjust, mitreWidth2 + adjust);
				canvasMitreObjNoAlpha.transform.rotation = Quaternion.Euler(0.0f, 0.0f, mitreAngle);
				canvasMitreObjNoAlpha.transform.position = new Vector3((prevUV.x * 2.0f) - 1.0f, (prevUV.y * 2.0f) - 1.0f, 2.0f);
			}

            // Updated before rendering; only the transforms set above affect this render.
            prevDir = dir;
			prevUV = curUV;
			canvasCamera.Render();
			
			// Shrinking all four quads to zero stops any later render, such as ClearRenderTexture,
			// from stamping them again.
			canvasBrushObj.transform.localScale = Vector3.zero;
			canvasMitreObj.transform.localScale = Vector3.zero;
			canvasBrushObjNoAlpha.transform.localScale = Vector3.zero;
			canvasMitreObjNoAlpha.transform.localScale = Vector3.zero;
			canvasCameraObj.SetActive(false);
		}
	}

	/// <summary>
	/// Finishes a cut stroke. If the last vert still exists and more than five joins have been made
	/// since the cut entered, the end is snapped to the nearest tagged edge within 0.05 UV and
	/// joined to it, and the mesh is then repartitioned. prevCutVert is cleared in every case.
	/// </summary>
	public void EndDraw() {
		if (prevCutVert != null && cutMesh != null) {
			if (!cutMesh.HasVert (prevCutVert)) {
				prevCutVert = null;
			} else {
				if (timeOfLastEntry < (cutMesh.currentTagTimestamp - 5)) {
					var pc = prevCutVert.pos;
					int num = cutMesh.GetTaggedEdgesNear (pc, 0.05f, cutEndEdges, 1, 10);
					Mesh2D.Edge closestEdge = null;
					float closestDisSqr = 10000.0f;
					for (int i = 0; i < num; i++) {
						var edge = cutEndEdges [i];
						var closestP = edge.ClosestPos (pc);
						// Compared as plain distance; the starting value of 10000 is beaten by any
						// edge found within the search radius.
						float testDisSqr = Vector2.Distance (closestP, pc);
						if (testDisSqr < closestDisSqr) {
							closestEdge = edge;
							closestDisSqr = testDisSqr;
						}
					}
					if (closestEdge != null) {
						var closestP = closestEdge.ClosestPos (pc);
						var vert = cutMesh.InsertVert (closestP);
						if (vert != null) {
							cutMesh.EdgeJoinVerts (prevCutVert, vert, 1, true);
						}
					}
				}
				RepartitionAndBuildMesh ();
			}
		}
		prevCutVert = null;
	}

	public bool HasActiveCraftablePiece()
	{
		return hasCraftablePiece;
	}

	/// <summary>
	/// Only meaningful once HasActiveCraftablePiece returns true.
	/// </summary>
	public PieceMapper.PieceScoreCard GetActivateCraftablePiece()
	{
		return currentCraftablePieceInfo;
	}

	/// <summary>
	/// Splits cutMesh into connected triangle partitions for tag 1. When more than one partition
	/// results, every partition except the master becomes its own falling GameObject, and only the
	/// master is kept and rebuilt into cutMeshObj. doubleSided and extractMeshIndex are set only
	/// for the extraction loop and restored afterwards.
	/// </summary>
	void RepartitionAndBuildMesh() {
		if (cutMesh == null)
			return;
		cutMesh.PartitionTris (1);

		if (cutMesh.numTriPartitions > 1) {
			// it splits, make a new object for each partition, but biased towards the master
		
			cutMesh.doubleSided = true;
			// Partitions are numbered from 1, so the loop includes numTriPartitions itself.
			for (int meshIndex = 1; meshIndex <= cutMesh.numTriPartitions; meshIndex++) {
				if (meshIndex == cutMesh.masterTriPartitionIndex)
					continue;

				Vector3 v;
				cutMesh.extractMeshIndex = meshIndex;
				var go = cutMesh.MakeTestObj (drawingSurfaceMat, out v);
				if (fallingPiecesPushUp) {
					go.transform.parent = transform.parent.parent.parent;
				} else {
					go.transform.parent = transform.parent;
				}
				// Copies this board's world position and rotation, and its localScale, onto the
				// piece.
				go.transform.position = transform.position;
				go.transform.rotation = transform.rotation;
				go.transform.localScale = transform.localScale;
				go.name = "SrcObj";
				go.layer = LayerMask.NameToLayer("CutPiece");
				
				var pi = new PieceInfo ();
				pi.obj = go;
				
				// this also turns it into a falling piece
				UpdateCutMeshPhysics (go, true, v.normalized);
				
				if (type == DrawingBoardType.CutoutPieceTemplate) {

					// error checking
					PieceMapper pieceMapper = GetComponent<PieceMapper> ();
					if (pieceMapper == null) {
						Starship.LogError ("Of type DrawingBoardType.CutoutPieceTemplate, but have no PieceMapper!");
					}
					var pscore = pieceMapper.ScoreMesh (go.GetComponent<MeshFilter>().sharedMesh);
					
					// A piece counts as craftable only if the mapper matched a piece and each
					// covers more than 60% of the other. Its t is set past 2.5, so
					// UpdateFallingPieces destroys it on the next update.
					if (pscore.piece != null &&
						pscore.percentPieceCoveringSource > 60.0f &&
						pscore.percentSourceCapturedByPiece > 60.0f) {
						var rb = go.GetComponent<Rigidbody> ();
						var cm = rb.centerOfMass;
						cm = go.transform.rotation * cm;
						cm += go.transform.position;

						currentCraftablePieceInfo = pscore;
						hasCraftablePiece = true;
						pi.t = 2000.0f;
					}
				}
				
				fallingPieces.Add (pi);
			}

			// Restores the extraction settings, then keeps only the master partition in cutMesh.
			cutMesh.doubleSided = false;
			cutMesh.extractMeshIndex = 0;
			cutMesh.RemoveTrisExcept (cutMesh.masterTriPartitionIndex);
			BuildCutMeshObj ();
		}
	}

	// ----------------------------------------------------------------
	//
	// Save & Load
	//
	// ----------------------------------------------------------------

	string GetSaveName()
	{
		// Every saved blob uses this prefix plus a suffix: th for the full-res PNG, tl for the
		// low-res PNG, m for the cut mesh, and p for the stick-on pieces.
		return "SDCustDB2_" + saveDataID;
	}

	/// <summary>
	/// Packs each colour as four bytes in r, g, b, a order; for example, 3 colours give 12 bytes.
	/// </summary>
	byte[] BytesFromColor32(Color32[] input)
	{
		byte[] output = new byte[input.Length * 4];
		int offset = 0;
		for (int i = 0; i < input.Length; i++) {
			Color32 c = input[i];
			output[offset++] = c.r;
			output[offset++] = c.g;
			output[offset++] = c.b;
			output[offset++] = c.a;
		}
		return output;
	}

	/// <summary>
	/// Reads four bytes per colour in the same r, g, b, a order. C# evaluates constructor arguments
	/// left to right, so the offset increments land in the correct order.
	/// </summary>
	Color32[] Color32FromBytes(byte[] input)
	{
		Starship.Assert(input.Length % 4 == 0, "Packed colour array should be multiple of four in length");
		Color32[] output = new Color32[input.Length / 4];
		int offset = 0;
		for (int i = 0; i < output.Length; i++) {
			output[i] = new Color32(input[offset++], input[offset++], input[offset++], input[offset++]);
		}
		return output;
	}

	/// <summary>
	/// Transform of one stuck-on piece relative to this board, plus its saved ID.
	/// SerializeStickOnPieces assigns the fields straight from Unity vectors and quaternions.
	/// </summary>
	[Serializable]
	class StickOnPieceInfo {
		[UnityEngine.SerializeField]
		public string m_pieceName;
		[UnityEngine.SerializeField]
		public int m_drawingBoardSaveID;
		[UnityEngine.SerializeField]
		public SQuaternion m_rotation;
		[UnityEngine.SerializeField]
		public SVector3 m_position;
		[UnityEngine.SerializeField]
		public SVector3 m_scale;
	}

	// only lets the stick-on piece list and this program's own types be read back
	sealed class StickOnPieceBinder : SerializationBinder
	{
		/// <summary>
		/// Resolves each type named in the stream and allows it only if it is
		/// List&lt;StickOnPieceInfo&gt; or, once array ranks are stripped, is declared in this
		/// class's assembly. Anything else, including names that fail to resolve, throws
		/// SerializationException and stops the load.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			Type elementType = type;
			while (elementType != null && elementType.IsArray) {
				elementType = elementType.GetElementType();
			}
			if (elementType != null && (type == typeof(List<StickOnPieceInfo>) || elementType.Assembly == typeof(DrawingBoard).Assembly)) {
				return type;
			}
			throw new SerializationException("Unexpected type in stick-on piece data: " + typeName);
		}
	}

	/// <summary>
	/// Always writes the low-res PNG; this forces static mode, which also saves the full-res PNG if
	/// a render texture was active. Draw-layer-only boards stop there. Others also save the cut
	/// mesh when cuttable, and always save the stick-on piece list.
	/// </summary>
	public void SaveCustomisations()
	{
		if (!canBeSerialized) {
			return;
		}
		if (saveDataID == null || saveDataID.Length == 0) {
			return;
		}
		System.GC.Collect();
		string saveBase = GetSaveName();

		// we always need to save the low-rez texture, as we may load in non-crafting room builds
		var lowResTex = GetCurrentTexture();
		byte[] pngBytes = lowResTex.EncodeToPNG();
		SaveData.SaveByteArray(pngBytes, saveBase + "tl");
		
		if (serializeDrawLayerOnly) {
			// do NOT apply the customisation to the suit - the suit should already have it
			System.GC.Collect();
			return;
		}
		if (meshIsCuttable) {
			var meshBytes = this.cutMesh.Serialize();
			SaveData.SaveByteArray(meshBytes, saveBase + "m");
		}

		// now save IN-PLACE objects
		SaveData.SaveByteArray(SerializeStickOnPieces(), saveBase + "p");
		System.GC.Collect();
	}

	/// <summary>
	/// Rebuilds the cut mesh from the source and deletes all four saved blobs. It then calls
	/// SetDrawMode twice: the first call leaves dynamic mode without saving, and after the static
	/// texture is destroyed, the second call finds no texture and clears a fresh one, since no tl
	/// data remains.
	/// </summary>
	public void ResetToInitialState()
	{
		if (meshIsCuttable) {
            MakeCutMesh ();
			Destroy(cutMeshObj);
			cutMeshObj = null;
			BuildCutMeshObj();
			System.GC.Collect();
		}
		string saveBase = GetSaveName();
		SaveData.DeleteByteArray(saveBase + "th");
		SaveData.DeleteByteArray(saveBase + "tl");
		SaveData.DeleteByteArray(saveBase + "m");
		SaveData.DeleteByteArray(saveBase + "p");

		SetDrawMode(DrawMode.StaticMipTexture, true);
		drawingSurfaceMat.SetTexture("DrawLayer", null);
		DestroyImmediate(staticTexture);
		staticTexture = null;
		SetDrawMode(DrawMode.StaticMipTexture, true);
	}

	/// <summary>
	/// Switches to static mode without saving. If that loaded nothing, the tl PNG is read directly,
	/// or the layer is cleared when none exists. Unless the board is draw-layer only, it then
	/// restores the cut mesh and the stick-on pieces. Finally, it pushes the colours to the suit
	/// part.
	/// </summary>
	public void LoadCustomisations()
	{
		if (!canBeSerialized) {
			return;
		}
		if (saveDataID == null || saveDataID.Length == 0) {
			return;
		}
		System.GC.Collect();

		string saveBase = GetSaveName();
		bool textureLoadedDuringSwitch = SetDrawMode(DrawMode.StaticMipTexture, true);
		if (!textureLoadedDuringSwitch) {
			if (staticTexture == null) {
				staticTexture = new Texture2D (runtimeDrawTexSize / lowResMultiplier, runtimeDrawTexSize / lowResMultiplier, TextureFormat.ARGB32, useDrawlayerMipmaps);
			}
			var texBytes = SaveData.LoadByteArray (saveBase + "tl");
			if (texBytes != null) {
				staticTexture.LoadImage (texBytes);
				staticTexture.Apply (useDrawlayerMipmaps);
				Starship.Log ("Loaded low res customisation for " + this.name);
			} else {
				Starship.Log ("No save for " + this.name + " defaulting to empty");
				RenderTextureToTexture2D.Clear (staticTexture, drawLayerBackgroundColour);
			}
		}

		drawingSurfaceMat.SetTexture("DrawLayer", staticTexture);

		if (serializeDrawLayerOnly) {
			ApplyCustomDrawlayerToPiece();
			System.GC.Collect();
			return;
		}

		if (meshIsCuttable) {
			var meshBytes = SaveData.LoadByteArray(saveBase + "m");
			if (meshBytes != null) {
				// Replaces cutMesh entirely, so the old object is destroyed and rebuilt from the
				// loaded data.
				cutMesh = Mesh2D.Deserialize(meshBytes);
				Destroy (cutMeshObj);
				cutMeshObj = null;
				BuildCutMeshObj();
			}
		}

		// now load IN-PLACE objects
		var stickOnBytes = SaveData.LoadByteArray (saveBase + "p");
		if (stickOnBytes != null) {
			DeserializeStickOnPieces(stickOnBytes);
		}

		ApplyCustomDrawlayerToPiece();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Collects every CraftingObj under this board, including inactive ones. Each is briefly
	/// reparented directly to this board so its local transform is read relative to it, then
	/// returned to its old parent.
	/// </summary>
	byte[] SerializeStickOnPieces()
	{
		List<StickOnPieceInfo> result = new List<StickOnPieceInfo> ();
		foreach (var co in this.gameObject.GetComponentsInChildren<CraftingObj> (true)) {
			StickOnPieceInfo r = new StickOnPieceInfo ();
			var tt = co.transform;
			var p = tt.parent;
			tt.parent = transform;
			r.m_pieceName = co.name;
			r.m_position = tt.localPosition;
			r.m_rotation = tt.localRotation;
			r.m_scale = tt.localScale;
			r.m_drawingBoardSaveID = co.m_drawingBoardSaveID;
			tt.parent = p;
			result.Add(r);
		}

		MemoryStream ms = new MemoryStream ();
		var bf = new BinaryFormatter ();
		bf.Serialize (ms, result);
		var ar = ms.ToArray ();
		return ar;
	}
	
	/// <summary>
	/// Destroys every existing CraftingObj object under the board first. Destroy takes effect at
	/// the end of the frame, so for that frame the old pieces sit alongside the newly spawned ones.
	/// </summary>
	void DeserializeStickOnPieces(byte[] input)
	{
		List<GameObject> removalSet = new List<GameObject>();
		foreach (var extg in this.gameObject.GetComponentsInChildren<CraftingObj> (true)) {
			removalSet.Add(extg.gameObject);
		}

		foreach (var removePiece in removalSet) {
			Destroy(removePiece);
		}

		MemoryStream ms = new MemoryStream(input);
		var bf = new BinaryFormatter ();
		bf.Binder = new StickOnPieceBinder ();
		// The binder limits which types the stream may create; a payload of any other type yields
		// null here and an error is logged.
		var result = bf.Deserialize(ms) as List<StickOnPieceInfo>;

		if (result == null) {
			Starship.LogError ("Error deserializing List<StickOnPieceInfo>");
			return;
		}

		StickOnPieceMapper spm = Singleton<StickOnPieceMapper>.Instance;

		foreach (var pieceData in result) {
			CraftPieceRootMarker sourcePiece = spm.FindPiece (pieceData.m_pieceName);

			// Names the stick-on mapper cannot resolve are skipped without a log.
			if (sourcePiece == null) {
				continue;
			}
			GameObject go = CraftMaterialSpawnManager.SpawnAsReloadedPiece(sourcePiece);
			
			go.transform.parent = transform;
			go.transform.localPosition = pieceData.m_position;
			go.transform.localScale = pieceData.m_scale;
			go.transform.localRotation = pieceData.m_rotation;
			go.name = sourcePiece.name;

			// Reloaded pieces are frozen: kinematic, with collision detection and colliders off.
			// Each CraftingObj is marked as stuck on and made drawable under its saved ID.
			foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true)) {
				rb.isKinematic = true;
				rb.detectCollisions = false;
			}
			foreach (var collider in go.GetComponentsInChildren<Collider>(true)) {
				collider.enabled = false;
			}

			foreach (var co in go.GetComponentsInChildren<CraftingObj>(true)) {
				co.m_isCurrentlyStuckOn = true;
				co.m_drawingBoardSaveID = pieceData.m_drawingBoardSaveID;
				CraftMaterialSpawnManager.ConvertToDrawable(co.gameObject, pieceData.m_drawingBoardSaveID);
			}
			// Nested draw-layer-only boards load their own saved layer immediately.
			foreach (var db in go.GetComponentsInChildren<DrawingBoard>(true)) {
				if (db.serializeDrawLayerOnly) {
					db.LoadCustomisations();
				}
			}
			// Colliders are disabled a second time, after ConvertToDrawable and the nested loads
			// have run.
			foreach (var collider in go.GetComponentsInChildren<Collider>(true)) {
				collider.enabled = false;
			}
			// put it on the default layer - we only allow the greater model to be CutPiece
			go.layer = LayerMask.NameToLayer ("Default");
		}
	}
	
	// ----------------------------------------------------------------
	//
	// Suit Custom Texture creation 
	//
	// ----------------------------------------------------------------
	

	public void GenerateCustomSuitTexture()
	{
		// Only runs when custom suit textures are enabled both globally and on this board. It
		// saves a tidied, round PNG of the full-res layer under cstss_ plus the texture name, then
		// asks the SuitCustomizer singleton, if one exists, to refresh it.
		if (!SuitCustomizer.enableCustomSuitTextures || !generateSuitCustomTexture) {
			return;
		}

		Starship.Log ("Saving custom suit texture " + suitCustomTextureName);
		
		Texture2D tidiedBadgeTexture = TidyUpBadgeTexture(GetFullRezTexture ());
		System.GC.Collect();

		var pngBytes = tidiedBadgeTexture.EncodeToPNG ();
		SaveData.SaveByteArray(pngBytes, "cstss_" + suitCustomTextureName);

		System.GC.Collect();
		
		if (Singleton<SuitCustomizer>.Exists ()) {
			Singleton<SuitCustomizer>.Instance.RefreshCustomSuitTexture (suitCustomTextureName);
		}
	}

	/// <summary>
	/// Compares two Color32 values channel by channel.
	/// </summary>
	public static bool Eq(Color32 col1, Color32 col2)
	{
		return (col1.r == col2.r && col1.g == col2.g && col1.b == col2.b && col1.a == col2.a);
	}
	
	/// <summary>
	/// Returns the flat index of the pixel offset by dx, dy, or -1 if that would fall outside the
	/// image. Example: index 5 in a 4-wide image is (1, 1); dx -1 gives index 4, and dx -2 gives
	/// -1.
	/// </summary>
	static int GetNeighbour(int index, int width, int height, int dx, int dy) {
		int x = (index % width) + dx;
		int y = (index / width) + dy;
		if (x < 0 || x >= width || y < 0 || y >= height) {
			return -1;
		}
		return y * width + x;
	}

	const int MaxPalette = 32;
	/// <summary>
	/// Modifies and returns the texture it is given. It builds a palette of up to 32 exact colours
	/// and runs four passes of a 3x3 majority filter over the palette indices to remove stray
	/// pixels. It then recolours background pixels and cuts the image to a circle, with alpha 255
	/// inside and 0 outside.
	/// </summary>
	public Texture2D TidyUpBadgeTexture(Texture2D tex) {
		int width = tex.width;
		int height = tex.height;

		Color32[] pixels = tex.GetPixels32();
		Color32 bgColour = drawLayerBackgroundColour;

		int i, x, y, p;
		Color32 c;

		Color32[] palette = new Color32[MaxPalette];
		int numPalette = 0;
		int[] indices = new int[pixels.Length];
		int[] indices2 = new int[pixels.Length];

		for (i = 0; i < pixels.Length; i++) {
			// search for the colour in the current palette
			c = pixels[i];
			for (p = 0; p < numPalette; p++) {
				var paletteColour = palette[p];
				if (c.Equals(paletteColour)) {
					break;
				}
			}
			
			// Colours beyond the 32nd all share the last palette slot, index 31.
			if (p == numPalette) {
				// we have a new colour - add it to the palette
				if (numPalette < MaxPalette) {
					palette[numPalette++] = c;
				} else {
					p = MaxPalette - 1;
				}
			}
			indices[i] = p;
		}

		int[] weights = new int[numPalette];

		// Each pass writes into indices2 and then swaps the arrays, so every pass reads the result
		// of the one before. Only interior pixels are filtered; the border rows and columns are
		// never written.
		for (int srcIters = 0; srcIters < 4; srcIters++) {

			for (y = 1; y < height - 1; y++) {
				int yOff = y * width;
				for (x = 1; x < width - 1; x++) {
					for (p = 0; p < numPalette; p++) {
						weights[p] = 0;
					}
					int i2 = yOff + x;
					weights[indices[i2 - height - 1]] += 1;
					weights[indices[i2 - height]] += 1;
					weights[indices[i2 - height + 1]] += 1;
					weights[indices[i2 - 1]] += 1;
					weights[indices[i2]] += 1;
					weights[indices[i2 + 1]] += 1;
					weights[indices[i2 + height - 1]] += 1;
					weights[indices[i2 + height]] += 1;
					weights[indices[i2 + height + 1]] += 1;
					
					int mostWeight = 0;
					// default to the colour already there so we can preserve transparent sections
					int mostColour = indices[i2];
					// Ties go to the lowest palette index, because only a strictly larger count
					// replaces the current best.
					for (p = 0; p < numPalette; p++) {
						if (weights[p] > mostWeight) {
							mostWeight = weights[p];
							mostColour = p;
						}
					}
					indices2[i2] = mostColour;
				}
			}
			var t = indices;
			indices = indices2;
			indices2 = t;
		}

		for (i = 0; i < pixels.Length; i++) {
			pixels[i] = palette[indices[i]];
		}
		
		i = 0;
		// Example for a 128-wide square: sizeX and sizeY are 63.5 and centerCutJut is 2 / 63.5 ≈
		// 0.031. A pixel is therefore inside when its normalised distance from the centre is below
		// about 0.969, which trims roughly two pixels off the circle's edge.
		float sizeX = (width - 1) / 2.0f;
		float sizeY = (height - 1) / 2.0f;
		float centerCutJut = 2.0f / Mathf.Min(sizeX, sizeY);
		for (y = 0; y < height; y++) {
			float yScaled = (y - sizeY) / sizeY;
			for (x = 0; x < width; x++) {
				float xScaled = (x - sizeX) / sizeX;
				bool inside = Mathf.Sqrt(xScaled * xScaled + yScaled * yScaled) < 1.0f - centerCutJut;
				
				c = pixels[i];
				// Only pixels exactly equal to the transparent black background get the badge
				// colour; the alpha of every pixel is then overwritten.
				if (Eq (c, bgColour)) {
					c = m_badgeBackgroundColour;
				}
				c.a = (byte)((inside) ? 255 : 0);

				pixels[i] = c;
				i++;
			}
		}
		
		tex.SetPixels32(pixels);
		tex.Apply (true);

		var bg = tex;

		// The texture is applied with mipmaps first, so that ClearAllMipLevelEdges can zero the
		// alpha border on every level.
		ClearAllMipLevelEdges(bg);

		return bg;
	}

	/// <summary>
	/// Sets alpha to 0 on the outer one-pixel frame of each mip level, then uploads without
	/// regenerating mipmaps so the per-level edits survive. Each level is treated as a square of
	/// width tex.width &gt;&gt; m, e.g. 32, 16, 8 and so on down to 1.
	/// </summary>
	public static void ClearAllMipLevelEdges(Texture2D tex) {
		for (int m = 0; m < tex.mipmapCount; m++) {
			int w = tex.width >> m;
			var p = tex.GetPixels32(m);
			
			for (int x = 0; x < w; x++) {
				p[x].a =                   0;
				p[x + w * (w - 1)].a =                   0;
				p[w * x].a =          0;
				p[w * x + (w - 1)].a =          0;
			}
			tex.SetPixels32(p, m);
		}
		tex.Apply (false);
	}
}
