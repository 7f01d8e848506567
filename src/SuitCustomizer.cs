/*
 * Tracks which suit parts exist in the scene, keeps the saved suit description in
 * GameGlobals.m_customSuit, and makes the scene match it by showing, hiding and colouring each
 * part's pieces. Awake adds this object to the search roots, indexes every ColourablePiece and
 * CardboardPartRoot under them by part name, then applies the saved suit data or a generated
 * default, and finally reloads custom textures. Each ApplySuitCustomisation call first updates the
 * saved entry and only then touches the scene objects, which it skips while the index is still
 * null. GetMultiplePartColours ranks the colours of several parts by weight into three slots.
 * Custom suit textures are loaded from saved byte data and cached by name.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class SuitCustomizer : Singleton<SuitCustomizer> {

	/// <summary>
	/// Scene objects collected for one part name by FindAvailableCustomParts, plus the saved poses
	/// of its drawing boards.
	/// </summary>
	private class CustomPartRuntime
	{
		public string partName;
		public List<ColourablePiece> colourablePieces = new List<ColourablePiece>();
		public List<CardboardPartRoot> cardRoots = new List<CardboardPartRoot>();
		/// <summary>
		/// Each cardboard root scanned under this part name replaces this array, so it holds the
		/// boards of the last such root, while cardboardPieceAttachments keeps adding entries for
		/// every root.
		/// </summary>
		public DrawingBoard[] drawLayers = new DrawingBoard[0];

		public List<PieceAttachment> cardboardPieceAttachments = new List<PieceAttachment>();
	}
	
	[System.Serializable]
	public struct CustomPart
	{
		public string partName;
		public bool isPresent;
		public Color colour1;
		public Color colour2;
		public Color colour3;
		public int colour1Weight;
		public int colour2Weight;
		public int colour3Weight;
	}
	
	[System.Serializable]
	public class CustomData
	{
		public CustomPart[] suitParts = new CustomPart[0];
	}
	
	/// <summary>
	/// When Awake has to build default data, true marks every found part as absent.
	/// </summary>
	public bool defaultToEmpty;
	/// <summary>
	/// Null entries are skipped by every loop over these roots.
	/// </summary>
	public GameObject[] suitSearchRoots;
	
	/// <summary>
	/// Keyed by part name; stays null until Awake runs, and GetPartInfo adds an empty entry for any
	/// unknown name it is asked about.
	/// </summary>
	private Dictionary<string, CustomPartRuntime> pieces;
	
	/// <summary>
	/// Gathers components from all non-null roots, inactive objects included, in root order.
	/// </summary>
	private static T[] GetComponentsInChildrens<T>(GameObject[] roots) where T : Component
	{
		var components = new List<T>();
		
		foreach (var root in roots)
		{
			if (root != null)
			{
				components.AddRange(root.GetComponentsInChildren<T>(true));
			}
		}
		
		return components.ToArray();
	}
	
	void Awake () {
		GameMetrics.LogStart("SuitCustomizer.Start ");
		// Add ourselves to the end of the list of search roots.
		var newList = new GameObject[this.suitSearchRoots.Length + 1];
		suitSearchRoots.CopyTo(newList, 0);
		newList[newList.Length - 1] = this.gameObject;
		suitSearchRoots = newList;
		
		FindAvailableCustomParts();
		
		CustomData currentSuitData = GameGlobals.Get().m_customSuit;
		// Saved data with zero or one part counts as missing, so a one-part suit is replaced by
		// the default below.
		if (currentSuitData != null && currentSuitData.suitParts.Length > 1)
		{
			Starship.Log("SuitCustomizer start already has suit data!");
			ApplySuitCustomisation(currentSuitData);
		}
		else
		{
			Starship.Log("SUIT DEFAULTING TO EMPTY");

			int numPieces = this.pieces.Count;
			var suitData = new CustomData(); // totally default suit data. Includes everything, all grey.
			// One entry per discovered part name, all mid grey with weight 1 in each slot.
			if (numPieces != 0) {
				suitData.suitParts = new CustomPart[numPieces];
				int index = 0;
				foreach(var kvp in pieces) {
					suitData.suitParts[index].partName = kvp.Value.partName;
					suitData.suitParts[index].isPresent = !defaultToEmpty;
					suitData.suitParts[index].colour1 = new Color32(128, 128, 128, 255);
					suitData.suitParts[index].colour2 = new Color32(128, 128, 128, 255);
					suitData.suitParts[index].colour3 = new Color32(128, 128, 128, 255);
					suitData.suitParts[index].colour1Weight = 1;
					suitData.suitParts[index].colour2Weight = 1;
					suitData.suitParts[index].colour3Weight = 1;
					index++;
				}
			}
			else {
				// Making a helmet suit, for example
				suitData.suitParts = new CustomPart[1];
				// With no parts found, the default is a single present Helmet part with red, white
				// and grey slots.
				suitData.suitParts[0].partName = "Helmet";
				suitData.suitParts[0].isPresent = true;
				suitData.suitParts[0].colour1 = new Color32(255, 0, 0, 255);
				suitData.suitParts[0].colour2 = new Color32(255, 255, 255, 255);
				suitData.suitParts[0].colour3 = new Color32(128, 128, 128, 255);
				suitData.suitParts[0].colour1Weight = 1;
				suitData.suitParts[0].colour2Weight = 1;
				suitData.suitParts[0].colour3Weight = 1;
			}

			// Stored before applying, so the part lookups made while applying read the new data.
			GameGlobals.Get().m_customSuit = suitData;
			ApplySuitCustomisation(suitData);
		}

		// Runs after the parts are applied, clearing the texture cache and reloading every piece's
		// custom texture.
		RefreshAllCustomSuitTextures();

		// The hero's avatar is rebuilt only when an AvatarDefinition exists and the hero and its
		// GameObject are both set.
		if(Singleton<AvatarDefinition>.Exists() 
		&& Singleton<TheGame>.Instance.hero != null
		&& Singleton<TheGame>.Instance.hero.gameObject != null) {
			Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(Singleton<TheGame>.Instance.hero.gameObject, false);
		}

		System.GC.Collect();
		GameMetrics.LogEnd("SuitCustomizer.Start ");
	}
	
	/// <summary>
	/// Checks the saved suit data, not the scene index, so a part can exist here while having no
	/// scene pieces.
	/// </summary>
	public bool PartExists(string partName) {
		if (GameGlobals.Get().m_customSuit != null && GameGlobals.Get().m_customSuit.suitParts != null) {
			foreach (var p in GameGlobals.Get().m_customSuit.suitParts) {
				if (p.partName == partName) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Color arguments are converted to bytes per channel, so two colours that round to the same
	/// bytes compare equal.
	/// </summary>
	static bool ColEq(Color32 col1, Color32 col2)
	{
		// ignoring alpha.
		return col1.r == col2.r && col1.g == col2.g && col1.b == col2.b;
	}

	/// <summary>
	/// One bubble pass from slot 3 up to slot 1, which is enough after a single slot's weight has
	/// grown: slot 3 can climb to slot 2 and then to slot 1 in the same pass. Ties do not swap.
	/// </summary>
	static void SortOneChange(ref CustomPart part)
	{
		if (part.colour3Weight > part.colour2Weight)
		{
			int wt = part.colour2Weight;
			Color col = part.colour2;
			part.colour2 = part.colour3;
			part.colour2Weight = part.colour3Weight;
			part.colour3Weight = wt;
			part.colour3 = col;
		}
		if (part.colour2Weight > part.colour1Weight)
		{
			int wt = part.colour1Weight;
			Color col = part.colour1;
			part.colour1 = part.colour2;
			part.colour1Weight = part.colour2Weight;
			part.colour2Weight = wt;
			part.colour2 = col;
		}
	}

	/// <summary>
	/// Adds weight to a slot holding the same colour, otherwise inserts the colour by weight and
	/// drops the old third slot. Example: slots red 5, white 3, grey 1 merged with blue 4 gives red
	/// 5, blue 4, white 3. A count not above slot 3's weight is discarded.
	/// </summary>
	static void ColourMerge(ref CustomPart part, Color col, int count)
	{
		if (ColEq(part.colour1, col))
		{
			// Slot 1 is already on top, so growing it needs no reordering.
			part.colour1Weight += count;
			return;
		}
		else if (ColEq(part.colour2, col))
		{
			part.colour2Weight += count;
			SortOneChange(ref part);
			return;
		}
		else if (ColEq(part.colour3, col))
		{
			part.colour3Weight += count;
			SortOneChange(ref part);
			return;
		}
		if (count > part.colour1Weight) {
			part.colour3 = part.colour2;
			part.colour3Weight = part.colour2Weight;
			part.colour2 = part.colour1;
			part.colour2Weight = part.colour1Weight;
			part.colour1 = col;
			part.colour1Weight = count;
		}
		else if (count > part.colour2Weight) {
			part.colour3 = part.colour2;
			part.colour3Weight = part.colour2Weight;
			part.colour2 = col;
			part.colour2Weight = count;
		}
		else if (count > part.colour3Weight) {
			part.colour3 = col;
			part.colour3Weight = count;
		}
	}
	
	/// <summary>
	/// Parts missing from the saved data are skipped. The first found part is copied as is and
	/// later parts are merged in by weight, and the result is absent if any found part is absent.
	/// With no part found it stays present, all grey, weight 1.
	/// </summary>
	public CustomPart GetMultiplePartColours(string[] partNames) {
		CustomPart output = new CustomPart();
		output.partName = "!MultipleTemp!";
		output.isPresent = true;
		output.colour1 = output.colour2 = output.colour3 = Color.gray;
		output.colour1Weight = output.colour2Weight = output.colour3Weight = 1;

		bool isFirst = true;
		foreach(var name in partNames) {
			if(!PartExists(name)) continue;

			CustomPart cP = GetSuitCustomisation(name);
			if(!cP.isPresent) output.isPresent = false;

			if(isFirst) {
				output.colour1 = cP.colour1;
				output.colour2 = cP.colour2;
				output.colour3 = cP.colour3;
				output.colour1Weight = cP.colour1Weight;
				output.colour2Weight = cP.colour2Weight;
				output.colour3Weight = cP.colour3Weight;
			}
			else {
				ColourMerge(ref output, cP.colour1, cP.colour1Weight);
				ColourMerge(ref output, cP.colour2, cP.colour2Weight);
				ColourMerge(ref output, cP.colour3, cP.colour3Weight);
			}
			isFirst = false;
		}
		
		return output;
	}

	public CustomPart GetSuitCustomisation(string partName) {
		if (GameGlobals.Get().m_customSuit != null && GameGlobals.Get().m_customSuit.suitParts != null) {
			foreach (var p in GameGlobals.Get().m_customSuit.suitParts) {
				if (p.partName == partName) {
					return p;
				}
			}
		}
		// An unknown name gets a default struct: absent, zero colours and zero weights.
		return new CustomPart { partName = partName };
	}
	
	public List<PieceAttachment> GetCardboardAttachments(string partName)
	{
		// Goes through GetPartInfo, so an unknown name yields a new empty list.
		return GetPartInfo(partName).cardboardPieceAttachments;
	}
	
	/// <summary>
	/// Never returns null: an unknown name gets a new empty entry that stays in the index. Needs
	/// the index built by Awake.
	/// </summary>
	private CustomPartRuntime GetPartInfo(string partName)
	{
		if (this.pieces.ContainsKey(partName))
		{
			return this.pieces[partName];
		}
		var newPartInfo = new CustomPartRuntime();
		this.pieces.Add(partName, newPartInfo);
		newPartInfo.partName = partName;

		return newPartInfo;
	}
	
	public ColourablePiece[] GetSuitPartsForPiece(string partName)
	{
		return this.GetPartInfo(partName).colourablePieces.ToArray();
	}
	
	/// <summary>
	/// Rebuilds the index from scratch, so entries GetPartInfo added for unknown names are dropped.
	/// </summary>
	private void FindAvailableCustomParts() {
		this.pieces = new Dictionary<string, CustomPartRuntime>();
		
		var pieceList = GetComponentsInChildrens<ColourablePiece>(suitSearchRoots);
		for(int index = 0; index < pieceList.Length; index++) {
			this.GetPartInfo(pieceList[index].PartName).colourablePieces.Add(pieceList[index]);
		}
		
		var cardList = GetComponentsInChildrens<CardboardPartRoot>(suitSearchRoots);
		for(int index = 0; index < cardList.Length; index++) {
			var part = GetPartInfo(cardList[index].PartName);
			part.cardRoots.Add(cardList[index]);
			// Called without includeInactive, so only boards on active objects are collected,
			// while the root scans above include inactive ones.
			var boards = cardList[index].GetComponentsInChildren<DrawingBoard>();
			part.drawLayers = boards;
			for(int i = 0; i < boards.Length; i++) {
				part.cardboardPieceAttachments.Add(new PieceAttachment(boards[i].transform));
			}
		}
	}
	
	/// <summary>
	/// Snapshot of a board's parent and local pose taken at scan time, which Reattach puts back.
	/// </summary>
	public class PieceAttachment {
		public Transform attachNode;
		public Transform attachParent;
		public Vector3 attachLocalPosition;
		public Quaternion attachLocalRotation;
		public Vector3 attachLocalScale;
		
		public PieceAttachment(Transform node) {
			this.attachNode = node;
			attachParent = node.parent;
			attachLocalPosition = node.localPosition;
			attachLocalRotation = node.localRotation;
			attachLocalScale = node.localScale;
		}
		
		/// <summary>
		/// The parent is set before the local values, so the pose is restored relative to the
		/// original parent; colliders under the node, inactive ones included, are then disabled.
		/// </summary>
		public void Reattach() {
			this.attachNode.parent = attachParent;
			this.attachNode.localPosition = attachLocalPosition;
			this.attachNode.localRotation = attachLocalRotation;
			this.attachNode.localScale = attachLocalScale;

			// To protect drawing board & cardboard pieces, we don't want to bother player colliders
			foreach(var collider in this.attachNode.GetComponentsInChildren<MeshCollider>(true)) {
				collider.enabled = false;
			}
		}
	}
	
	public static bool enableCustomSuitTextures {
		get { return true; }
	}
	
	public void ApplySuitCustomisation(CustomPart newPart) {
		var currentSuitData = GameGlobals.Get().m_customSuit;
		
		if (currentSuitData == null) {
			currentSuitData = new CustomData();
			GameGlobals.Get().m_customSuit = currentSuitData;
		}

		bool updated = false;
		for (int index = 0; index < currentSuitData.suitParts.Length; index++) {
			// Every entry with the same name is overwritten; the part is appended only when none
			// matched.
			if (currentSuitData.suitParts[index].partName == newPart.partName) {
				currentSuitData.suitParts[index] = newPart;
				updated = true;
			}
		}
		
		if (!updated) {
			// add new part;
			System.Array.Resize(ref currentSuitData.suitParts, currentSuitData.suitParts.Length + 1);
			currentSuitData.suitParts[currentSuitData.suitParts.Length - 1] = newPart;
		}

		// Protect against Rewind needing to apply suit customizations but hasn't called Awake on us yet, apparently.
		if (this.pieces == null) return;

		// Checked before GetPartInfo so that an unknown name is not added to the index.
		if (!this.pieces.ContainsKey(newPart.partName)) {
			Starship.LogWarning("Custom suit piece '" + newPart.partName + "' not found by the SuitCustomizer");
			return;
		}
		
		var partRuntimeInfo = this.GetPartInfo(newPart.partName);
		
		foreach (var meshPiece in partRuntimeInfo.colourablePieces) {
			// empty parts work okay as long as they don't disable any renderers.
			if (newPart.isPresent || !meshPiece.usePartColours) {
				meshPiece.gameObject.SetActive(true);
				Color col1, col2, col3;
				// Display colours come from SpreadColours, not straight from the saved slots.
				SpreadColours(out col1, out col2, out col3, newPart);
				meshPiece.SetCustomisation(col1, col2, col3, newPart.isPresent);
			} else {
				meshPiece.gameObject.SetActive(false);
			}
		}
		
		// NB. should only set colours of DrawingBoard surface textures if necessary, since they read-write textures.
		foreach (var drawLayer in partRuntimeInfo.drawLayers) {
			
		}

		foreach (var cardRoot in partRuntimeInfo.cardRoots) {
			// Cardboard roots follow isPresent directly.
			cardRoot.gameObject.SetActive(newPart.isPresent);

			var pieceThatMoves = cardRoot.m_partWhichMovesWhenIAppear;
			if(pieceThatMoves != null) {
				Starship.Assert(pieceThatMoves.m_moveAfterUpgrade, "Part " + cardRoot.name + " want to move part " + pieceThatMoves.name + " but it is not flagged to move");

				// The moved part copies local scale, position and rotation from its after or
				// before reference transform.
				var newTransform = newPart.isPresent ? pieceThatMoves.m_transformAfter : pieceThatMoves.m_transformBefore;
				var t = pieceThatMoves.transform;
				t.localScale = newTransform.localScale;
				t.localPosition = newTransform.localPosition;
				t.localRotation = newTransform.localRotation;
			}
		}
	}
	
	/// <summary>
	/// Writes the three saved colours into the DstColor properties of matching materials on every
	/// skinned mesh under the search roots; reading .materials gives each renderer its own material
	/// instances.
	/// </summary>
	void HackToApplyColoursToAllSuitParts(CustomPart newPart) {
		foreach (var searchRoot in suitSearchRoots) {
			
			if (searchRoot == null) {
				continue;
			}

			foreach (var skinnedMesh in searchRoot.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
				foreach (var material in skinnedMesh.materials) {
					if (material.name.Contains("Armour_01_MED_DIFF_2k")
					    || material.name.Contains("Armour_01_HEAVY_DIFF_2k")) {
						material.SetColor("DstColor1", newPart.colour1);
						material.SetColor("DstColor2", newPart.colour2);
						material.SetColor("DstColor3", newPart.colour3);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Darkens copies of dominant colours into lower slots when one slot outweighs the rest more
	/// than tenfold. Color times a float also scales alpha. Example: weights 100, 1, 1 give 100
	/// &gt; 20, so slot 2 becomes 0.8 and slot 3 0.6 of colour 1; weights 30, 2, 1 give 30 &gt; 30
	/// false, but 30 &gt; 20, so colour 2 moves to slot 3 and slot 2 becomes 0.8 of colour 1.
	/// </summary>
	private static void SpreadColours(out Color col1, out Color col2, out Color col3, CustomPart part) {
		col1 = part.colour1;
		col2 = part.colour2;
		col3 = part.colour3;
		
		float count1 = part.colour1Weight;
		float count2 = part.colour2Weight;
		float count3 = part.colour3Weight;

		// Slot 2 dominating slot 3 fills slot 3 with a darker slot 2 and splits the weight 90/10
		// for the next test. Example: 1, 20, 1 becomes counts 18 and 2, and slot 1 then changes
		// nothing.
		if (count2 > count3 * 10) {
			col3 = col2 * 0.8f;
			count3 = count2 * 0.1f;
			count2 = count2 * 0.9f;
		}
		
		if(count1 > (count2 + count3) * 10) {
			col2 = col1 * 0.8f;
			col3 = col1 * 0.6f;
		}
		else {
			if(count1 > count2 * 10) {
				col3 = col2;
				col2 = col1 * 0.8f;
			}
		}
	}
	
	public void ApplySuitCustomisation(CustomData newData) {
		// newData becomes the saved data before the loop, so each per-part call finds its own
		// entry in newData and overwrites it in place.
		GameGlobals.Get().m_customSuit = newData;
		foreach(var part in newData.suitParts) {
			ApplySuitCustomisation(part);
		}
	}
	
	
	public void RefreshPart(string partName) {
		// An unknown name creates an empty entry, so nothing is redrawn.
		var partRuntimeInfo = this.GetPartInfo(partName);
		
		foreach (var drawLayer in partRuntimeInfo.drawLayers) {
			drawLayer.ApplyCustomDrawlayerToPiece(true);
		}
	}
	
	public static bool HaveIGotAHelmet() {
		// Reads the saved data directly, expecting m_customSuit to be set.
		foreach (var part in GameGlobals.Get().m_customSuit.suitParts) {
			if (part.isPresent && part.partName == "Helmet") {
				return true;
			}
		}
		return false;
	}
	
	public Shader m_customDrawTextureIBLShader;
	public Shader m_customDrawTextureBumpedDiffuse;
	public Shader m_customDrawTextureBumpedDiffuseAlphaTest;
	
	// This is the CACHE so we don't keep reloading textures - reference one copy instead.
	// Other script components only need custom textures at 'Start' out of scene load so the 
	// garbage collector cleans them up promptly.
	
	private Dictionary<string, Texture2D> m_customTextures = new Dictionary <string, Texture2D>();
	// Get a texture from the cache or load it.

	// This is public so CustomTextureDecals can find 'at Start' tiem & 'at user texture reupload time'
	public Texture2D GetCustomSuitTexture(string customSuitTextureName, bool forceReload = false) {

		// Returns the cached texture for this name or loads it from saved bytes; with forceReload
		// the cached texture object is refilled in place, so holders of that reference see the new
		// image.
		if (!enableCustomSuitTextures) {
			return null;
		}

		Texture2D ret = null;
		byte[] loadData = null;
		
		if (m_customTextures.ContainsKey(customSuitTextureName)) {
			ret = m_customTextures[customSuitTextureName];
		}

		// A name cached as null counts as a miss and is loaded again.
		if (!forceReload && ret != null) {
			return ret;
		}

		// No textures in constructor, and may not even have texture object, so be careful
		if (ret == null) {
			// Placeholder size; LoadImage replaces the size and format with those of the loaded
			// image.
			ret = new Texture2D(8, 8, TextureFormat.ARGB4444, DrawingBoard.useDrawlayerMipmaps);
		}
		
		// Saved under the name prefixed with "cstss_".
		loadData = SaveData.LoadByteArray("cstss_" + customSuitTextureName);
		
		if (loadData != null) {
			ret.LoadImage(loadData);
			// Apply(true) rebuilds the mip levels before their edges are cleared.
			ret.Apply(true);
			DrawingBoard.ClearAllMipLevelEdges(ret);
			ret.wrapMode = TextureWrapMode.Clamp;
		}
		else {
			// With nothing saved, null is returned; an existing cache entry is left as it was, and
			// a new name is cached as null.
			ret = null;
		}
		// A reloaded texture was filled in place, so an existing entry already refers to it.
		if (!m_customTextures.ContainsKey(customSuitTextureName)) {
			m_customTextures.Add(customSuitTextureName, ret);
		}
		
		return ret;
	}
	
	
	// Signal to re-load this custom texture - haz 'forceReload = true'
	public void RefreshCustomSuitTexture(string customSuitTextureName) {
		
		if (!enableCustomSuitTextures) {
			return;
		}
		
		// Reloads first so that every piece and decal refreshed below picks up the new image.
		GetCustomSuitTexture(customSuitTextureName, true);
		
		foreach (var kvp in this.pieces) {
			foreach (var meshPiece in kvp.Value.colourablePieces) {
				if (meshPiece.useCustomSuitTexture && meshPiece.customSuitTextureName == customSuitTextureName) {
					meshPiece.RefreshCustomTexture(this);
				}
			}
		}

		// Decals are found by a scene-wide search, which returns active objects only.
		foreach (var meshPiece in FindObjectsOfType<CustomTextureDecal>()) {
		    if (meshPiece.customDecalTextureName == customSuitTextureName) {
		        meshPiece.RefreshCustomTexture(this);
		    }
		}
	}

	// Signal to re-load all custom suit textures (at load time)
	public void RefreshAllCustomSuitTextures() {
		
		if (!enableCustomSuitTextures) {
			return;
		}
		
		// Emptying the cache makes every piece refresh load its texture fresh from saved data.
		m_customTextures.Clear();
		
		foreach (var kvp in this.pieces) {
			foreach (var meshPiece in kvp.Value.colourablePieces) {
				if (meshPiece.useCustomSuitTexture) {
					meshPiece.RefreshCustomTexture(this);
				}
			}
		}
	}
	

}
