/*
 * Reports memory and resource use for the scene. Output goes to s_logFile when it is set, and to
 * the Starship log otherwise. GatherResourceMetrics drives the report. It first logs counts and
 * Profiler sizes for every loaded object type, then reports on each configured root in array
 * order, passing along one shared set of textures already reported. A texture met again in a later
 * root is then labelled as shared, not new. After the roots it sums lightmaps, then lists every
 * loaded texture not claimed by a root or a lightmap. The bits-per-pixel tables and helpers
 * support texture warnings and a size estimate computed without the Profiler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class ResourceBudgets : MonoBehaviour
{
	const bool kUseConsistentTextureMemoryApproximation = false;

    /// <summary>
    /// rootName becomes the heading and metric-key suffix for the root. A null rootObject is logged
    /// as an error and skipped.
    /// </summary>
    [Serializable]
    public class ProfileRoot
    {
        public string rootName;
        public GameObject rootObject;
    }

    public ProfileRoot[] m_resourceRoots;
    /// <summary>
    /// Every name is looked up on every material under a root. Only properties the material has,
    /// and that hold a texture, are counted.
    /// </summary>
    public string[] m_possibleTexturePropertyNames;

	/// <summary>
	/// Bits per pixel for one texture format, used for warnings and size estimates.
	/// </summary>
	private struct TexInfo
	{
		public TextureFormat format;
		public float bpp;
	}

	/// <summary>
	/// Searched linearly by GetTextureBPP. A format missing from the table yields 0 bpp.
	/// </summary>
	private static TexInfo[] texInfo = new TexInfo[]
	{
			new TexInfo() { format = TextureFormat.Alpha8, 			bpp = 8 },
			new TexInfo() { format = TextureFormat.ARGB4444, 		bpp = 16 },
			new TexInfo() { format = TextureFormat.RGB24, 			bpp = 24 },
			new TexInfo() { format = TextureFormat.RGBA32, 			bpp = 32 },
			new TexInfo() { format = TextureFormat.ARGB32, 			bpp = 32 },
			new TexInfo() { format = TextureFormat.RGB565, 			bpp = 16 },
			new TexInfo() { format = TextureFormat.DXT1, 			bpp = 4 },
			new TexInfo() { format = TextureFormat.DXT5, 			bpp = 8 },
			new TexInfo() { format = TextureFormat.RGBA4444, 		bpp = 16 },
			new TexInfo() { format = TextureFormat.BGRA32, 			bpp = 32 },
			new TexInfo() { format = TextureFormat.PVRTC_RGB2, 		bpp = 2 },
			new TexInfo() { format = TextureFormat.PVRTC_RGBA2, 	bpp = 2 },
			new TexInfo() { format = TextureFormat.PVRTC_RGB4, 		bpp = 4 },
			new TexInfo() { format = TextureFormat.PVRTC_RGBA4, 	bpp = 4 },
			new TexInfo() { format = TextureFormat.ETC_RGB4, 		bpp = 4 },
			new TexInfo() { format = TextureFormat.ATC_RGB4, 		bpp = 4 },
			new TexInfo() { format = TextureFormat.ATC_RGBA8, 		bpp = 8 },
			new TexInfo() { format = TextureFormat.ASTC_RGB_4x4, 	bpp = 8 },
			new TexInfo() { format = TextureFormat.ASTC_RGB_5x5, 	bpp = 5.12f },
			new TexInfo() { format = TextureFormat.ASTC_RGB_6x6, 	bpp = 3.56f },
			new TexInfo() { format = TextureFormat.ASTC_RGB_8x8, 	bpp = 2.0f },
			new TexInfo() { format = TextureFormat.ASTC_RGB_10x10, 	bpp = 1.28f },
			new TexInfo() { format = TextureFormat.ASTC_RGB_12x12, 	bpp = 0.89f },
			new TexInfo() { format = TextureFormat.ASTC_RGBA_4x4, 	bpp = 8 },
			new TexInfo() { format = TextureFormat.ASTC_RGBA_5x5, 	bpp = 5.12f },
			new TexInfo() { format = TextureFormat.ASTC_RGBA_8x8, 	bpp = 2.0f },
			new TexInfo() { format = TextureFormat.ASTC_RGBA_10x10, bpp = 1.28f },
			new TexInfo() { format = TextureFormat.ASTC_RGBA_12x12, bpp = 0.89f },
			new TexInfo() { format = TextureFormat.PVRTC_RGB2, 		bpp = 2 },
			new TexInfo() { format = TextureFormat.PVRTC_RGBA2, 	bpp = 2 },
			new TexInfo() { format = TextureFormat.PVRTC_RGB4, 		bpp = 4 },
			new TexInfo() { format = TextureFormat.PVRTC_RGBA4, 	bpp = 4 }
	};

	private struct RenderTexInfo
	{
		public RenderTextureFormat format;
		public float bpp;
	}
	/// <summary>
	///  source http://docs.unity3d.com/Documentation/ScriptReference/RenderTextureFormat.html
	/// </summary>
	private static RenderTexInfo[] renderTexInfo = new RenderTexInfo[]
	{
			new RenderTexInfo() { bpp = 32 },
			new RenderTexInfo() { format = RenderTextureFormat.Depth, bpp = 32 },
			new RenderTexInfo() { format = RenderTextureFormat.ARGBHalf, bpp = 64 },
			new RenderTexInfo() { format = RenderTextureFormat.RGB565, bpp = 16 },
			new RenderTexInfo() { format = RenderTextureFormat.ARGB4444, bpp = 16 },
			new RenderTexInfo() { format = RenderTextureFormat.ARGB1555, bpp = 16 },
			new RenderTexInfo() { format = RenderTextureFormat.Default, bpp = 32 },
			new RenderTexInfo() { format = RenderTextureFormat.DefaultHDR, bpp = 64 },
			new RenderTexInfo() { format = RenderTextureFormat.ARGBFloat, bpp = 128 },
			new RenderTexInfo() { format = RenderTextureFormat.RGFloat, bpp = 64 },
			new RenderTexInfo() { format = RenderTextureFormat.RGHalf, bpp = 32 },
			new RenderTexInfo() { format = RenderTextureFormat.RFloat, bpp = 32 },
			new RenderTexInfo() { format = RenderTextureFormat.RHalf, bpp = 16 },
			new RenderTexInfo() { format = RenderTextureFormat.R8, bpp = 8 },
			new RenderTexInfo() { format = RenderTextureFormat.ARGBInt, bpp = 128 },
			new RenderTexInfo() { format = RenderTextureFormat.RGInt, bpp = 64 },
			new RenderTexInfo() { format = RenderTextureFormat.RInt, bpp = 32 },
	};

    /// <summary>
    /// Static, so all instances share it. While it is null, AddLog and AddMetric write to the
    /// Starship log instead.
    /// </summary>
    static StreamWriter s_logFile;

    static void AddLog(string str)
    {
        if (s_logFile != null)
            s_logFile.WriteLine(str);
        else
            Starship.Log(str);
    }

    /// <summary>
    /// Uses the same line format as PerfMetricOutput.RecordMetric, so both sources can be parsed
    /// alike.
    /// </summary>
    static void AddMetric(string str, float value)
    {
        if (s_logFile != null)
            s_logFile.WriteLine("Metric : " + str + " = " + value);
        else
            Starship.Log("Metric : " + str + " = " + value);
    }

    void Start()
    {
        m_doneReport = false;
    }
    bool m_doneReport = false;
    /// <summary>
    /// Sets the flag on the first frame only. Start clears it again.
    /// </summary>
    void Update()
    {
        if (!m_doneReport)
        {
            m_doneReport = true;
        }
    }

	/// <summary>
	/// A linear scan. An unknown format logs an error and returns 0, which makes any size estimate
	/// 0 and never trips the bpp check in the warnings.
	/// </summary>
	static float GetTextureBPP(TextureFormat format)
	{
		for (int i = 0; i < texInfo.Length; ++i)
		{
			if (texInfo[i].format == format)
				return texInfo[i].bpp;
		}
		Starship.LogError("Unknown texture format " + format.ToString());
		return 0;
	}
	
	static float GetTextureBPP(RenderTextureFormat format)
	{
		for (int i = 0; i < renderTexInfo.Length; ++i)
		{
			if (renderTexInfo[i].format == format)
				return renderTexInfo[i].bpp;
		}
		Starship.LogError("Unknown texture format " + format.ToString());
		return 0;
	}
	
	/// <summary>
	/// Dispatches on the runtime type. Any other texture type is logged and gives 0.
	/// </summary>
	static float GetTextureBPP(Texture tex)
	{
		if (tex is RenderTexture)
		{
			return GetTextureBPP((tex as RenderTexture).format);
		}
		else if (tex is Texture2D)
		{
			return GetTextureBPP((tex as Texture2D).format);
		}
		else if (tex is Cubemap)
		{
			return GetTextureBPP((tex as Cubemap).format);
		}
		Starship.Log("Unknown texture type " + tex.GetType().Name);
		return 0f;
	}
	
	/// <summary>
	/// Sums the geometric series 1 + 1/4 + 1/16 + … over mipmapCount levels, because each mip has a
	/// quarter of the pixels of the one above. For example, 3 levels give 1.3125. A count of 0
	/// gives 0.
	/// </summary>
	static float GetMipMultiplier(int mipmapCount)
	{
		float total = 0;
		float value = 1;
		for (int i = 0; i < mipmapCount; ++i)
		{
			total += value;
			value *= 0.25f;
		}
		return total;
	}

	/// <summary>
	/// Estimates bytes as width × height × bpp / 8, then scales by mip levels for Texture2D. For
	/// example, a 256×256 DXT1 texture at 4 bpp gives 32768 bytes, and with 3 mips it gives 32768 ×
	/// 1.3125 = 43008. The result is truncated to an int.
	/// </summary>
	static int GetTextureSizeBytesApprox(Texture tex)
	{
		float size = tex.width * tex.height;
		if (tex is Cubemap)
		{
			size *= 6;
		}
		
		float bpp = GetTextureBPP(tex);
		size *= bpp / 8;
		switch (tex.GetType().Name)
		{
		case "Cubemap":
			size *= 6;
			break;
			
		case "RenderTexture":
			if ((tex as RenderTexture).generateMips)
			{
			}
			break;
			
		case "Texture2D":
			size *= GetMipMultiplier((tex as Texture2D).mipmapCount);
			break;
		}
		return (int)size;
	}

	/// <summary>
	/// Uses 1024-based units with the default float formatting. For example, 1536 gives "1.5 KB",
	/// and 1048576 falls through to "1 MB".
	/// </summary>
	public static string HumanReadableBytes(float numBytes)
	{
		if (numBytes < 1024) return string.Format("{0} B", numBytes);
		else if (numBytes < 1024 * 1024) return string.Format("{0} KB", numBytes / 1024);
		return string.Format("{0} MB", numBytes / (1024*1024));
	}

	/// <summary>
	/// Always reports in MB, with no space before the unit.
	/// </summary>
	public static string MBString(float numBytes)
	{
		return string.Format("{0}MB", numBytes / (1024 * 1024));
	}

	/// <summary>
	/// Unity's overloaded == also treats destroyed objects as null, so those give 0 without a
	/// Profiler call.
	/// </summary>
	static int GetRuntimeMemorySizeExt(UnityEngine.Object obj)
	{
		if (obj == null)
			return 0;
		return Profiler.GetRuntimeMemorySize(obj);
	}
    /// <summary>
    /// Sums the Profiler runtime sizes into an int. Null entries add 0.
    /// </summary>
    static int GetTotalResourceMemory<T>(T[] resources) where T : UnityEngine.Object
    {
        int res = 0;
        foreach (T resource in resources)
        {
            res += GetRuntimeMemorySizeExt(resource);
        }
        return res;
    }

	/// <summary>
	/// warningsFor collects the textures that GetTextureSummary flags.
	/// </summary>
	class TextureSummary
	{
		public int totalNum;
        public List<Texture> warningsFor = new List<Texture>();
	}

    /// <summary>
    /// Flags a texture when it has more than 8 bpp or is not square. For example, a 512×256 DXT1
    /// texture is flagged for its shape, and a square RGBA32 texture is flagged for its 32 bpp.
    /// Callers pass set contents, so each texture is flagged at most once.
    /// </summary>
    static TextureSummary GetTextureSummary(Texture[] textures)
    {
        TextureSummary sum = new TextureSummary();

        foreach (Texture tex in textures)
        {
            float BPP = GetTextureBPP(tex);
            if (BPP > 8 || tex.width != tex.height)
            {
                sum.warningsFor.Add(tex);
            }
        }

        return sum;
    }

	/// <summary>
	/// Builds a one-line description of a texture. For Texture2D the prefixes are prepended in
	/// turn, so a texture with both faults reads "UNCOMPRESSED : NON-SQUARE : …". The size at the
	/// end comes from the Profiler, not from the estimate.
	/// </summary>
	static string GetTextureSig(Texture tex)
	{
		string text = string.Empty;
		switch (tex.GetType().Name)
		{
		case "Texture2D":
			Texture2D tex2d = tex as Texture2D;
			text = "Tex '" + tex.name + "' " + tex2d.width + "x" + tex2d.height + " : " + tex2d.format.ToString();
			if (tex2d.width != tex2d.height)
				text = "NON-SQUARE : " + text;
			if (GetTextureBPP(tex2d.format) > 8)
				text = "UNCOMPRESSED : " + text;
			break;
		case "Cubemap":
			Cubemap cm = tex as Cubemap;
			text = "Cubemap '" + tex.name + "' " + cm.width + "x" + cm.height + " : " + cm.format.ToString();
			break;
		case "RenderTexture":
            RenderTexture rt = tex as RenderTexture;
			text = "RenderTexture '" + tex.name + "' " + rt.width + "x" + rt.height + " : " + rt.format.ToString();
			break;
		default:
			text = "Unknown texture type " + tex.name;
			break;
		}
		text = text + " : " + HumanReadableBytes(GetRuntimeMemorySizeExt(tex));
		return text;
	}

    /// <summary>
    /// Null meshes are skipped, so they add no vertices.
    /// </summary>
    static int GetTotalMeshVerts(Mesh[] meshes)
    {
        int totalVerts = 0;
        foreach (Mesh mesh in meshes)
        {
            if (mesh == null)
                continue;
            totalVerts += mesh.vertexCount;
        }
        return totalVerts;
    }

    /// <summary>
    /// FindObjectsOfTypeAll includes loaded assets and inactive objects, not only scene objects.
    /// The memory metric, in MB, is emitted only when some size was nonzero.
    /// </summary>
    static void LogAllObjs<T>() where T : UnityEngine.Object
    {
        T[] allObjects = Resources.FindObjectsOfTypeAll<T>();

        int totalSize = 0;
        int numZeroSize = 0;
        foreach (T obj in allObjects)
        {
            int size = GetRuntimeMemorySizeExt(obj);
            totalSize += size;
            if (size == 0)
                ++numZeroSize;
        }

        AddMetric(typeof(T).Name + "_count", allObjects.Length);
        if (totalSize != 0)
            AddMetric(typeof(T).Name + "_mem", totalSize / (1024f * 1024f));
    }

    /// <summary>
    /// The last call covers every UnityEngine.Object, so its totals overlap the per-type lines
    /// before it.
    /// </summary>
    void DoGeneralProfile()
    {
        AddMetric("TotalAllocatedMemory", Profiler.GetTotalAllocatedMemory() / (1024f * 1024f));
        AddMetric("UsedHeapSize", Profiler.usedHeapSize / (1024f * 1024f));

        LogAllObjs<Texture>();
        LogAllObjs<Mesh>();
        LogAllObjs<AnimationClip>();
        LogAllObjs<AudioClip>();
        LogAllObjs<Material>();
        LogAllObjs<GameObject>();
        LogAllObjs<UnityEngine.Object>();
    }

	private struct SimpleSummary
	{
		public int numTextures;
		public int numWarnings;
		public float totalTextureBytes;

		public int numMeshes;
		public int totalMeshVerts;
		public int totalMeshBytes;

		public int numSkinnedMeshes;
		public int totalSkinnedMeshBytes;
		public int totalSkinnedMeshVerts;

        public int numAnimationClips;
        public int totalAnimationClipsBytes;
	}

	/// <summary>
	/// Merges all roots into one set per resource kind, so an asset shared by several roots is
	/// counted once. ReportOnGameObject, by contrast, works on one root at a time.
	/// </summary>
	static SimpleSummary GetSimpleSummary(GameObject[] roots, string[] texturePropertyNames)
	{
		SimpleSummary sum = new SimpleSummary();
		HashSet<Texture> texs = new HashSet<Texture>();
		HashSet<Mesh> meshes = new HashSet<Mesh>();
		HashSet<Mesh> skinnedMeshes = new HashSet<Mesh>();
		HashSet<AnimationClip> animationClips = new HashSet<AnimationClip>();
		foreach (GameObject rootObj in roots) {
			// Passing true also includes inactive children.
			foreach (Renderer renderer in rootObj.GetComponentsInChildren<Renderer>(true)) {
				foreach (Material mat in renderer.sharedMaterials) {
					foreach (string property in texturePropertyNames) {
						if (mat == null)
							continue;
						if (mat.HasProperty(property)) {
							Texture tex = mat.GetTexture(property);
							if (tex != null) {
								texs.Add(tex);
							}
						}
					}
				}
			}
			foreach (MeshFilter filter in rootObj.GetComponentsInChildren<MeshFilter>(true)) {
				if (filter.sharedMesh != null) {
					meshes.Add(filter.sharedMesh);
				}
			}
			foreach (SkinnedMeshRenderer renderer in rootObj.GetComponentsInChildren<SkinnedMeshRenderer>(true)) {
				if (renderer.sharedMesh != null) {
					skinnedMeshes.Add(renderer.sharedMesh);
				}
			}

		}

		Texture[] texArray = texs.ToArray();
		sum.numTextures = texArray.Length;
		sum.totalTextureBytes = GetTotalResourceMemory(texArray);
		var texSum = GetTextureSummary(texArray);
		sum.numWarnings = texSum.warningsFor.Count;
		
		Mesh[] meshArray = meshes.ToArray();
		sum.numMeshes = meshArray.Length;
		sum.totalMeshVerts = GetTotalMeshVerts(meshArray);
		sum.totalMeshBytes = GetTotalResourceMemory(meshArray);

		// Reuses meshArray for the skinned set, now that the plain mesh totals are stored.
		meshArray = skinnedMeshes.ToArray();
		sum.numSkinnedMeshes = meshArray.Length;
		sum.totalSkinnedMeshVerts = GetTotalMeshVerts(meshArray);
		sum.totalSkinnedMeshBytes = GetTotalResourceMemory(meshArray);

        AnimationClip[] animArray = animationClips.ToArray();
        sum.numAnimationClips = animArray.Length;
        sum.totalAnimationClipsBytes = GetTotalResourceMemory(animArray);

		return sum;
	}

    /// <summary>
    /// Splits this root's textures into new ones and ones already in reportedTextures. Size metrics
    /// include both, but warnings cover only the new ones. It then adds the new textures to
    /// reportedTextures, so whichever root the caller reports first owns a shared texture. Meshes
    /// are not de-duplicated across roots.
    /// </summary>
    static void ReportOnGameObject(GameObject rootObj, string rootName, HashSet<Texture> reportedTextures, string[] texturePropertyNames)
    {
        AddLog("Resources for " + rootName);

        HashSet<Texture> newTextures = new HashSet<Texture>();
        HashSet<Texture> previouslySeenTextures = new HashSet<Texture>();
        foreach (Renderer renderer in rootObj.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material mat in renderer.sharedMaterials)
            {                
                foreach (string property in texturePropertyNames)
                {
                    if (mat == null)
                        continue;
                    if (mat.HasProperty(property))
                    {
                        Texture tex = mat.GetTexture(property);
                        if (tex != null)
                        {
                            if (reportedTextures.Contains(tex))
                            {
                                // NOTE - this addresses the problem of shared textures being realized in multiple profiles (duplicatedly)
                                // For better or worse, it means textures are attributed to the first profile they're encountered in, as the shared seed
                                previouslySeenTextures.Add(tex);
                            }
                            else
                            {
                                newTextures.Add(tex);
                            }
                        }
                    }
                }
            }
        }


		int sizeOfAlreadySeen = GetTotalResourceMemory(previouslySeenTextures.ToArray());
		// For example, 3 MB of new textures and 1 MB already seen give Texture_mem_<root> = 4,
		// with 1 MB logged as shared.
		int size = GetTotalResourceMemory(newTextures.ToArray()) + sizeOfAlreadySeen;
		AddMetric("Texture_mem_" + rootName, size / (1024f * 1024f));
		AddLog("Texture memory : " + HumanReadableBytes(size) + " (of which " + HumanReadableBytes(sizeOfAlreadySeen) + " is shared with previous items");
		

        var summary = GetTextureSummary(newTextures.ToArray());
        AddLog("Texture warnings : " + summary.warningsFor.Count);
        // The key has no root suffix, so every root emits the same metric name.
        AddMetric("Texture_NumWarnings", summary.warningsFor.Count);
        foreach (var tex in summary.warningsFor)
        {
            AddLog(GetTextureSig(tex));
        }

        // This must come after the split above. Otherwise textures repeated within this root would
        // be marked as shared with themselves.
        reportedTextures.UnionWith(newTextures);


        HashSet<Mesh> meshes = new HashSet<Mesh>();
        foreach (MeshFilter filter in rootObj.GetComponentsInChildren<MeshFilter>(true))
        {
            // A filter without a mesh is logged by name and left out of the counts.
            if (filter.sharedMesh == null)
            {
                AddLog("Null mesh on " + filter.name);
                continue;
            }
            meshes.Add(filter.sharedMesh);
        }

        Mesh[] meshArray = meshes.ToArray();
        int totalMeshMemory = GetTotalResourceMemory(meshArray);
        int totalVerts = GetTotalMeshVerts(meshArray);
        AddLog("Mesh memory : " + HumanReadableBytes(totalMeshMemory));
        AddLog("Total mesh vertices : " + totalVerts);
        AddMetric("Mesh_count_" + rootName, meshArray.Length);
        AddMetric("Mesh_mem_" + rootName, totalMeshMemory / (1024f * 1024f));
        AddMetric("Mesh_verts_" + rootName, totalVerts);

		HashSet<Mesh> skinnedMeshes = new HashSet<Mesh>();
		foreach (SkinnedMeshRenderer renderer in rootObj.GetComponentsInChildren<SkinnedMeshRenderer>(true))
		{
			if (renderer.sharedMesh == null)
			{
				AddLog("Null mesh on " + renderer.name);
				continue;
			}
			skinnedMeshes.Add(renderer.sharedMesh);
		}
		
		meshArray = skinnedMeshes.ToArray();
		int totalSkinnedMeshMemory = GetTotalResourceMemory(meshArray);
		totalVerts = GetTotalMeshVerts(meshArray);
		AddLog("Skinned mesh memory : " + HumanReadableBytes(totalSkinnedMeshMemory));
		AddLog("Total skinned mesh vertices : " + totalVerts);
		AddMetric("SkinnedMesh_count_" + rootName, meshArray.Length);
		AddMetric("SkinnedMesh_mem_" + rootName, totalSkinnedMeshMemory / (1024f * 1024f));
		AddMetric("SkinnedMesh_verts_" + rootName, totalVerts);
	}

    /// <summary>
    /// The order matters. Roots are reported in array order so that earlier roots claim shared
    /// textures, and reportedTextures must be complete before the leftover textures are worked out.
    /// </summary>
    void GatherResourceMetrics()
    {
        DoGeneralProfile();

		HashSet<Texture> reportedTextures = new HashSet<Texture>();
        foreach (ProfileRoot root in m_resourceRoots)
		{
			GameObject rootObj = root.rootObject;
			if (rootObj == null)
			{
				AddLog("ERROR! Resource profile root '" + root.rootName + "' isn't set");
			}
			else
			{
				ReportOnGameObject(rootObj, root.rootName, reportedTextures, m_possibleTexturePropertyNames);
			}
		}


        // resolve lightmaps
        HashSet<Texture> lmtexs = new HashSet<Texture>();
        // Both the far and near lightmap of each entry are collected into one set, so a texture
        // used twice is counted once.
        foreach (LightmapData lmd in LightmapSettings.lightmaps)
        {
            if (lmd.lightmapFar != null)
                lmtexs.Add(lmd.lightmapFar);
            if (lmd.lightmapNear != null)
                lmtexs.Add(lmd.lightmapNear);
        }


        int totalLightmapMemory = GetTotalResourceMemory(lmtexs.ToArray());
        AddLog("Total lightmaps : " + HumanReadableBytes(totalLightmapMemory));
        AddMetric("Texture_mem_lightmaps", totalLightmapMemory / (1024f * 1024f));
        AddMetric("Texture_count_lightmaps", lmtexs.Count);

        // find textures we didn't see in roots

        HashSet<Texture> extraTexs = new HashSet<Texture>(Resources.FindObjectsOfTypeAll<Texture>());
        
        foreach (Texture t in reportedTextures)
        {
            if (extraTexs.Contains(t))
            {
                extraTexs.Remove(t);
            }
        }
        foreach (Texture lmt in lmtexs)
        {
            if (extraTexs.Contains(lmt))
            {
                extraTexs.Remove(lmt);
            }
        }
        int totalExtraMemory = GetTotalResourceMemory(extraTexs.ToArray());
        AddLog("Remaining textures : " + HumanReadableBytes(totalExtraMemory));
        foreach (Texture t in extraTexs)
        {
            AddLog(GetTextureSig(t));
        }
    }


}
