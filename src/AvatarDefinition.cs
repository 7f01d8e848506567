/*
 * Chooses one of several configured avatar looks and applies it to a character hierarchy. It shows
 * or hides child renderers by GameObject name and assigns skin and hair materials to them. Awake
 * runs Initialise, which gathers every mesh name any avatar set or clothes set can use and reads
 * the saved selection; BuildAvatar also initialises on demand, so it works even before Awake.
 * SetSelectedAvatar validates and saves an index that BuildSelectedAvatar and SendAnalytics later
 * read. All name lookups go through FindRenderersWithName, which shares one scratch list across
 * calls. After its first Update the component disables itself, and it can also discard its data
 * and destroy itself.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AvatarDefinition : Singleton<AvatarDefinition>
{
	/// <summary>
	/// When true, BuildAvatar destroys the swappable renderers it left inactive and then unloads
	/// unused assets.
	/// </summary>
	public bool m_destroyUnusedRenderers = false;
	/// <summary>
	/// When true, the first Update clears every configuration array and destroys this component.
	/// </summary>
	public bool m_destroyAfterStart = false;

	#region material types
	public enum Skin
	{
		MaleSkinBlack,
		MaleSkinCaucasianBlueEyes,
		MaleSkinCaucasianBrownEyes,
		MaleSkinMid,
		MaleSkinMix,
		MaleSkinOriental,
		FemaleSkinBlack,
		FemaleSkinCaucasianBlueEyes,
		FemaleSkinCaucasianGreenEyes,
		FemaleSkinMid,
		FemaleSkinMix,
		FemaleSkinOriental
	}
	
	public enum Hair
	{
		MaleHairBlack,
		MaleHairBlonde,
		MaleHairBrown,
		MaleHairFlatTopBlack,
		MaleHairFlatTopMix,
		MaleHairRed,
		MaleHairShortBlack,
		MaleHairShortCaucasian,
		MaleHairShortMid,
		FemaleHairBlack,
		FemaleHairBlond,
		FemaleHairBunBlack,
		FemaleHairRed,
		FemaleHairBrown,
		MaleHairShortOriental
	}
	#endregion
	public enum Gender
	{
		Male,
		Female,
	}

	#region entries for the materials
	[System.Serializable]
	public class SkinMaterial
	{
		public Skin m_skin;
		public Material m_material;
	}
	
	[System.Serializable]
	public class HairMaterial
	{
		public Hair m_hair;
		public Material m_material;
	}
	#endregion

	#region avatar definition
	/// <summary>
	/// Describes one selectable avatar. Mesh names are matched against child GameObject names, and
	/// a null or empty name matches nothing. Eyelashes take their material from the hair list
	/// because they use the Hair enum.
	/// </summary>
	[System.Serializable]
	public class AvatarSet
	{
		public Gender m_gender;
		public string m_headMeshName;
		public string m_hairMeshName;
		public string m_eyelashesMeshName;
		public Skin m_skinMaterial;
		public Hair m_hairMaterial;
		public Hair m_eyelashMaterial;
	}
	
	/// <summary>
	/// Clothes meshes that are turned on for every avatar of the matching gender.
	/// </summary>
	[System.Serializable]
	public class SwappableClothesSet
	{
		public Gender m_gender;
		public string[] m_meshes;
	}
	#endregion

	// master list of materials the game knows about
	public SkinMaterial[] m_skinMaterials;
	public HairMaterial[] m_hairMaterials;

	// list of meshes I need to hide
	public AvatarSet[] m_avatarSets;
	/// <summary>
	/// Names of renderers that receive the skin material without being shown or hidden.
	/// </summary>
	public string[] m_skinMeshes;
	public SwappableClothesSet[] m_swappableClothes;

	// what's currently being used 
	List<string> m_allSwappableMeshNames;
	int m_selectedAvatarIndex = default(int); // 0 is a valid index so we can't use -1 to indicate invalid
	/// <summary>
	/// Scratch list reused by FindRenderersWithName; callers get a copy through ToArray, so their
	/// results survive the next search.
	/// </summary>
	List<Renderer> m_searchList = new List<Renderer>(4);
	/// <summary>
	/// Key under which the selected index is stored in SaveData.
	/// </summary>
	readonly string m_saveKey = "SelectedAvatarIdx";
	/// <summary>
	/// Passed to SaveData.GetInt as the fallback for the saved index. Like any loaded value, it is
	/// only range-checked later, by BuildAvatar and SendAnalytics.
	/// </summary>
	readonly int m_defaultAvatarIndex = 13;

	/// <summary>
	/// Guards Initialise so that mesh collection and the saved-index read happen once, whether
	/// Awake or BuildAvatar gets there first.
	/// </summary>
	bool m_initialised = false;

	void Awake()
	{
		Initialise();
	}

	void Initialise()
	{
		if (m_initialised == false)
		{
			CollectSwappableMeshes(); // get meshes that might be swapped

			// do we have a saved avatar?
			m_selectedAvatarIndex = SaveData.GetInt(m_saveKey, m_defaultAvatarIndex);

			m_initialised = true; // now initialised
		}
	}

	void CollectSwappableMeshes()
	{
		m_allSwappableMeshNames = new List<string>();

		// first all the mesh sets
		for (int i = 0; i < m_avatarSets.Length; ++i)
		{
			AvatarSet prop = m_avatarSets[i];

			// first all the mesh sets
			if ((prop.m_headMeshName != null) && (prop.m_headMeshName.Length > 0) && (m_allSwappableMeshNames.Contains(prop.m_headMeshName) == false))
            {
				m_allSwappableMeshNames.Add(prop.m_headMeshName);
            }

			if ((prop.m_hairMeshName != null) && (prop.m_hairMeshName.Length > 0) && (m_allSwappableMeshNames.Contains(prop.m_hairMeshName) == false))
			{
				m_allSwappableMeshNames.Add(prop.m_hairMeshName);
			}

			if ((prop.m_eyelashesMeshName != null) && (prop.m_eyelashesMeshName.Length > 0) && (m_allSwappableMeshNames.Contains(prop.m_eyelashesMeshName) == false))
			{
				m_allSwappableMeshNames.Add(prop.m_eyelashesMeshName);
			}
		}
		
		// then all the constant clothes
		for (int i = 0; i < m_swappableClothes.Length; ++i)
		{
			SwappableClothesSet prop = m_swappableClothes[i];

			// Clothes names of both genders are added here without the duplicate check used above,
			// so BuildAvatar first hides every gender's clothes.
			for (int j = 0; j < prop.m_meshes.Length; ++j)
			{
				if ((prop.m_meshes[j] != null) && (prop.m_meshes[j].Length > 0))
				{
					m_allSwappableMeshNames.Add(prop.m_meshes[j]);
				}
			}
		}
	}

	/// <summary>
	/// Checks that every Skin and Hair value has at least one material entry and that no value has
	/// two. Each pair of entries is compared once, so a value listed three times asserts three
	/// times.
	/// </summary>
	void DoSanityChecks()
	{
		Skin[] allSkins = (Skin[])System.Enum.GetValues(typeof(Skin));
		foreach (Skin skin in allSkins)
		{
			bool foundSkin = false;
			for (int i = 0; i < m_skinMaterials.Length; ++i)
			{
				if (m_skinMaterials[i].m_skin == skin)
				{
					foundSkin = true;
					break;
				}
			}

			Starship.Assert(foundSkin, "AvatarDefinition : Could not find a skin material for " + skin);
		}

		for (int i = 0; i < m_skinMaterials.Length; ++i)
		{
			for (int j = i + 1; j < m_skinMaterials.Length; ++j)
			{
				if (m_skinMaterials[i].m_skin == m_skinMaterials[j].m_skin)
				{
					Starship.Assert(false, "AvatarDefinition : Found multiple materials for skin " + m_skinMaterials[i].m_skin);
				}
			}
		}

		Hair[] allHairs = (Hair[])System.Enum.GetValues(typeof(Hair));
		foreach (Hair hair in allHairs)
		{
			bool foundHair = false;
			for (int i = 0; i < m_hairMaterials.Length; ++i)
			{
				if (m_hairMaterials[i].m_hair == hair)
				{
					foundHair = true;
					break;
				}
			}

			Starship.Assert(foundHair, "AvatarDefinition : Could not find a hair material for " + hair);
		}

		for (int i = 0; i < m_hairMaterials.Length; ++i)
		{
			for (int j = i + 1; j < m_hairMaterials.Length; ++j)
			{
				if (m_hairMaterials[i].m_hair == m_hairMaterials[j].m_hair)
				{
					Starship.Assert(false, "AvatarDefinition : Found multiple materials for hair " + m_hairMaterials[i].m_hair);
				}
			}
		}
	}

	/// <summary>
	/// Returns the renderers whose GameObject name equals name exactly, or an empty array for a
	/// null or empty name.
	/// </summary>
	Renderer[] FindRenderersWithName(Renderer[] renderers, string name)
	{
		m_searchList.Clear();

		if ((name != null) && (name.Length > 0))
		{
			foreach (Renderer r in renderers)
			{
				if (r.gameObject.name == name)
				{
					m_searchList.Add(r);
				}
			}
		}

		return m_searchList.ToArray();
	}

	public int GetNumAvatars()
	{
		return m_avatarSets.Length;
	}

	public int GetSelectedAvatarIndex()
	{
		return m_selectedAvatarIndex;
	}

	// return whether set is successful or not
	public bool SetSelectedAvatar(int avatarIndex)
	{
		// Rejects out-of-range indices without touching the current selection or the save.
		if ((avatarIndex < 0) || (avatarIndex >= m_avatarSets.Length))
        {
			return false;
        }

		// store the selected avatar on save - it's the index into the avatar set list
		m_selectedAvatarIndex = avatarIndex;
		SaveData.SetInt(m_saveKey, avatarIndex);

        return true;
	}

	public bool HasSavedData()
	{
		return SaveData.HasKey(m_saveKey);
	}

	public bool BuildSelectedAvatar(GameObject heroRoot, bool withHair = true)
	{
        return BuildAvatar(heroRoot, withHair, m_selectedAvatarIndex);
	}

	public void SendAnalytics()
	{
		// The loaded index is not range-checked, so an out-of-range value sends nothing.
		if ((m_selectedAvatarIndex < 0) || (m_selectedAvatarIndex >= m_avatarSets.Length))
        {
			return;
        }

		AvatarSet avatarSet = m_avatarSets[m_selectedAvatarIndex];

		if (avatarSet.m_gender == Gender.Male)
		{
			analyticsSend.SendEvent(analytics_events.avatar_male);
		}
		else
		{
			analyticsSend.SendEvent(analytics_events.avatar_female);
		}
	}

	/// <summary>
	/// Returns false and changes nothing for a null root or a bad index. Otherwise it returns true,
	/// even when a material or mesh name finds no match.
	/// </summary>
	public bool BuildAvatar(GameObject heroRoot, bool withHair, int avatarIndex)
    {
		if (m_initialised == false)
        {
			Initialise();
        }

        if ((heroRoot == null)
 			|| (avatarIndex < 0) || (avatarIndex >= m_avatarSets.Length))
        {
            return false;
        }

		AvatarSet avatarSet = m_avatarSets[avatarIndex];

		// stash all the meshes in the system
		Renderer[] renderers = heroRoot.GetComponentsInChildren<Renderer>(true);

		// find the renderers for every object in the swappable mesh set and add them to a list for stuff I'm not taking
		List<Renderer> deleteList = new List<Renderer>();
		// Every name any avatar or clothes set can use is hidden first, and the chosen ones are
		// re-activated below. For example, with head mesh HeadA in set 0 and HeadB in set 1,
		// building set 1 hides both and then shows only HeadB.
		foreach (string meshName in m_allSwappableMeshNames)
		{
			Renderer[] foundRenderers = FindRenderersWithName(renderers, meshName);
			deleteList.AddRange(foundRenderers);

			foreach (Renderer renderer in foundRenderers)
			{
				renderer.gameObject.SetActive(false);
			}
		}

		// find the materials in the list
		Material skinMat = null;
		// If no entry matches, the material stays null and is still assigned to the matching
		// renderers below.
		foreach (SkinMaterial skin in m_skinMaterials)
		{
			if (skin.m_skin == avatarSet.m_skinMaterial)
			{
				skinMat = skin.m_material;
				break;
			}
		}

		Material hairMat = null;
		foreach (HairMaterial hair in m_hairMaterials)
		{
			if (hair.m_hair == avatarSet.m_hairMaterial)
			{
				hairMat = hair.m_material;
				break;
			}
		}

		Material eyelashMat = null;
		foreach (HairMaterial eyelash in m_hairMaterials)
		{
			if (eyelash.m_hair == avatarSet.m_eyelashMaterial)
			{
				eyelashMat = eyelash.m_material;
				break;
			}
		}

		// do the head meshes
		Renderer[] headMesh = FindRenderersWithName(renderers, avatarSet.m_headMeshName);
		Renderer[] hairMesh = FindRenderersWithName(renderers, avatarSet.m_hairMeshName);
		Renderer[] eyelashMesh = FindRenderersWithName(renderers, avatarSet.m_eyelashesMeshName);

        // do the skin meshes to do
        List<Renderer> sharedSkinList = new List<Renderer>();
        foreach (string meshName in m_skinMeshes)
        {
	        Renderer[] foundRenderers = FindRenderersWithName(renderers, meshName);
	        sharedSkinList.AddRange(foundRenderers);
        }

		// finally the clothes
		List<Renderer> clothesList = new List<Renderer>();
		// Only sets of the avatar's gender are re-shown; the other gender's clothes stay hidden
		// from the first pass.
		foreach (SwappableClothesSet clothesSet in m_swappableClothes)
		{
			if (clothesSet.m_gender == avatarSet.m_gender)
			{
				foreach (string meshName in clothesSet.m_meshes)
				{
					Renderer[] foundRenderers = FindRenderersWithName(renderers, meshName);
					clothesList.AddRange(foundRenderers);
				}
			}
		}

        // set up the meshes
        foreach (Renderer r in headMesh)
		{
			r.gameObject.SetActive(true);
			r.sharedMaterial = skinMat;
		}

        // Shared skin renderers only get the material; whether they are active is left unchanged.
        foreach (Renderer r in sharedSkinList)
        {
	        r.sharedMaterial = skinMat;
        }

        foreach (Renderer r in hairMesh)
		{
			r.gameObject.SetActive(true);
			r.sharedMaterial = hairMat;
		}

		foreach (Renderer r in eyelashMesh)
		{
			r.gameObject.SetActive(true);
			r.sharedMaterial = eyelashMat;
		}

		foreach (Renderer r in clothesList)
		{
			r.gameObject.SetActive(true);
		}

		if (m_destroyUnusedRenderers)
		{
			foreach (Renderer r in deleteList)
			{
				// Only renderers that are still inactive are destroyed, so the chosen head, hair,
				// eyelashes and clothes, which were re-activated above, survive.
				if (r.gameObject.activeSelf == false)
				{
					DestroyImmediate(r.gameObject);
				}
			}

			Resources.UnloadUnusedAssets();
		}

        return true;
	}

	/// <summary>
	/// Runs once, because the component disables itself at the end of its first frame. With
	/// m_destroyAfterStart set it also drops its data and destroys itself, so any BuildAvatar call
	/// must come before that first Update.
	/// </summary>
	void Update()
	{
		// destroy self if not debugging material properties in Unity
		if (m_destroyAfterStart)
		{
			m_skinMaterials = null;
			m_hairMaterials = null;
			m_avatarSets = null;
			m_skinMeshes = null;
			m_swappableClothes = null;
			m_allSwappableMeshNames = null;
			m_searchList.Clear();

			Resources.UnloadUnusedAssets();
			GC.Collect();

			Destroy(this);
		}

		this.enabled = false;
	}
}
