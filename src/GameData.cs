/*
 * Keeps the game's progress items in a lazily created singleton that survives scene loads. Awake
 * collects every ProgressItem under the object into a name table and orders them so each follows
 * its inputs. It then loads each item's saved data and runs a refresh pass in that order, saving
 * any item that changed. Later changes, such as added playpoints, rerun the same pass. Static
 * helpers map SuitUpgrade values to items by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameData : MonoBehaviour
{
	/// <summary>
	/// Set by Awake, not by Get, so instantiating the prefab is what registers the instance.
	/// </summary>
	private static GameData s_instance = null;
	
	private ProgressItem[] m_sortedProgressItems;
	/// <summary>
	/// Keyed by each item's GameObject name; a duplicate name makes Dictionary.Add throw during
	/// registration.
	/// </summary>
	private Dictionary<string, ProgressItem> m_progressItemTable = new Dictionary<string, ProgressItem>();
	private ProgressItemPlaypoints m_playpoints;

	public static bool s_unlockEverything = false;

	public static GameData Get()
	{
		if(s_instance != null) {
			return s_instance;
		}

		Starship.Log("GameData.Get creating instance...");
		// Instantiating runs Awake on the prefab's GameData, which sets s_instance before
		// Instantiate returns; the asserts below rely on that.
		GameObject o = Instantiate(Resources.Load("MasterProgressObject")) as GameObject;
		Starship.Assert(o != null, "Couldn't load MasterProgressObject");
		Starship.Assert(s_instance != null, "No instance from MasterProgressObject");
		Starship.Assert(s_instance == o.GetComponentInChildren<GameData>(), "GameData instance found manually doesn't match registered instance");
		DontDestroyOnLoad(o);
		o.transform.parent = PersistentRuntimeObjects.GetRootObject().transform;
		Starship.Log("GameData.Get returning newly created instance");
		return s_instance;
	}

    /// <summary>
    /// Edits the count directly, then re-runs the ordered refresh so any item whose progress
    /// changes is saved.
    /// </summary>
    public void AddPlaypoints(int numPoints)
    {
        m_playpoints.m_numPlaypoints += numPoints;
        RefreshProgressDependancies();
    }

    public ProgressItemPlaypoints GetPlaypointsItem()
    {
        return m_playpoints;
    }

	private void Awake() {
		Starship.Log("GameData awake");
		Starship.Assert(s_instance == null, "GameData awake but there is already a singleton instance");

		s_instance = this;

        // Must run first: it builds the sorted array that loading and refreshing walk.
        RegisterProgressItems();
		
		// Load all progress items for first time
		foreach(ProgressItem i in m_sortedProgressItems)
		{
			i.LoadSaveData(i.gameObject);
		}

		RefreshProgressDependancies();

        // Get the playpoints out
        m_playpoints = GetProgressItem<ProgressItemPlaypoints>("PlayPoints");
        if (m_playpoints == null)
        {
            Starship.LogError("Error loading and registering expected ProgressItems - not playpoints item");
        }

	}

    /// <summary>
    /// Re-entry guard: a refresh requested from code called by RefreshProgress or SaveSaveData
    /// returns at once instead of nesting.
    /// </summary>
    private bool m_alreadyRefreshing = false;
    /// <summary>
    /// Refresh all progress items in the correct order.
    /// Any items that become complete should then save themselves 
    /// </summary>
    public void RefreshProgressDependancies()
    {
        if (m_alreadyRefreshing)
        {
            return;
        }
        m_alreadyRefreshing = true;

        // Sorted order means each item's inputs were already refreshed earlier in this same pass.
        foreach (ProgressItem i in m_sortedProgressItems)
        {
            bool modified = i.RefreshProgress();
            if (modified)
            {
                i.SaveSaveData();
            }
        }

        m_alreadyRefreshing = false;
    }

    /// <summary>
    /// Gives each item a level one above the highest level among its inputs, repeating passes until
    /// nothing changes, then sorts by level. Example: A has no inputs, B takes A, C takes B;
    /// visiting C, B, A, pass one sets C and B to 1, pass two raises C to 2, pass three changes
    /// nothing, giving A, B, C.
    /// </summary>
    public void ToposortProgressItems()
    {
        for (int i = 0; i < m_sortedProgressItems.Length; i++)
        {
            int r = Random.Range(0, m_sortedProgressItems.Length);
            ProgressItem t = m_sortedProgressItems[i];
            m_sortedProgressItems[i] = m_sortedProgressItems[r];
            m_sortedProgressItems[r] = t;
        }

        foreach (ProgressItem i in m_sortedProgressItems)
        {
            // Caches inputs and local order, and resets levels so a repeated call starts from
            // zero.
            i.m_inputs = i.GetInputs();
            i.m_localOrder = i.GetLocalOrder();
            i.m_topoOrder = 0;
        }

        bool sortSuccess;
        int loopCounter = 0;
        do
        {
            sortSuccess = true;
            loopCounter++;
            // With cyclic inputs levels rise forever; after 1000 passes this returns before the
            // final sort, leaving the array shuffled.
            if (loopCounter > 1000)
            {
                Starship.LogError("Timeout on toposort. Probable cyclic dependancies");
                return;
            }
            foreach (ProgressItem i in m_sortedProgressItems)
            {
                if (i.m_inputs.Length == 0)
                {
                    continue;
                }
                // Find inputs topo order
                int maxInputOrder = 0;
                foreach (ProgressItem j in i.m_inputs)
                {
                    Starship.Assert(j != null, "NULL input to progress item!");
                    maxInputOrder = Mathf.Max(maxInputOrder, j.m_topoOrder);
                }
                // Any raise marks the pass unsettled; only a pass with no raises ends the loop.
                if (i.m_topoOrder <= maxInputOrder)
                {
                    sortSuccess = false;
                    i.m_topoOrder = maxInputOrder+1;
                }
            }
        }
        while (sortSuccess == false);

        // Do the final validated sort of items
        System.Array.Sort(m_sortedProgressItems, (ProgressItem x, ProgressItem y) => x.m_topoOrder != y.m_topoOrder ? x.m_topoOrder - y.m_topoOrder : x.m_localOrder - y.m_localOrder);
    }

    private void RegisterProgressItems()
    {
        // Find all progress items within
        ProgressItem[] progressItems = GetComponentsInChildren<ProgressItem>(true);
        foreach (ProgressItem i in progressItems)
        {
            m_progressItemTable.Add(i.name, i);
        }

        // create sorted items list
        m_sortedProgressItems = new ProgressItem[m_progressItemTable.Count];
        int counter = 0;
        foreach (var kvp in m_progressItemTable)
        {
            m_sortedProgressItems[counter++] = kvp.Value;
        }

        // Topological sort them
        ToposortProgressItems();

        // Look for an unlock all progress component

        ProgressUnlocker unlockEverything = FindObjectOfType(typeof(ProgressUnlocker)) as ProgressUnlocker;
        if (unlockEverything == null)
        {
            Starship.Log("GameData - no progress unlocker found");
        }
        else if (ProgressUnlocker.m_unlockEverything == false)
        {
            Starship.Log("GameData - Progress unlocker inactive");
        }
        else
        {
            s_unlockEverything = true;
            Starship.Log("GameData - Completing EVERYTHING");
            foreach (ProgressItem i in m_sortedProgressItems)
            {
                i.progressState = ProgressItem.ProgressState.Completed;
            }
        }
    }

    public void ShowDebugInfo()
    {
        foreach (ProgressItem i in m_sortedProgressItems)
        {
            Starship.Log("Item " + i.name + " = " + i.progressState);
        }
    }

    /// <summary>
    /// Asserts the name exists and that the item is a T; the as cast gives null for another type.
    /// </summary>
    public T GetProgressItem<T>(string itemName) where T : ProgressItem
    {
        Starship.Assert(m_progressItemTable.ContainsKey(itemName), "Accessing non-existant progress item " + itemName);
        T t = m_progressItemTable[itemName] as T;
        Starship.Assert(t != null, "Mismatched ProgressItem requested type " + typeof(T) + " but is actually " + m_progressItemTable[itemName].GetType());
        return t;
    }

    /// <summary>
    /// Keeps dependency order; returns an empty array when no item is a T.
    /// </summary>
    public T[] GetAllProgressItems<T>() where T : ProgressItem
    {
        List<T> items = new List<T>();

        for (int i = 0; i < m_sortedProgressItems.Length; i++)
        {
            T item = m_sortedProgressItems[i] as T;
            if(item != null)
            {
                items.Add(item);
            }
        }
        return items.ToArray();
    }

	/// <summary>
	/// Clears only when this is the registered instance, so destroying a duplicate keeps the live
	/// one.
	/// </summary>
	void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
	}
	
	/// <summary>
	/// Destroy is deferred to the frame's end, so clearing s_instance now lets a following Get
	/// create a fresh object.
	/// </summary>
	public void DestroyGameData()
	{
        if (s_instance == this)
        {
            Destroy(s_instance.gameObject);
            s_instance = null;
        }
	}

	/// <summary>
	/// Member names must equal progress item GameObject names, because lookups go through ToString.
	/// </summary>
	[System.Serializable]
	public enum SuitUpgrade
	{
		Upgrade_None = 0,
		Upgrade_Helmet = 1,
		Upgrade_PrimaryFire_Lvl1 = 2,
		Upgrade_Belt_Tank1 = 3,
		Upgrade_SecondaryFire_Lvl1 = 4,
		Upgrade_Belt_Tank2 = 5,
		Upgrade_FlightBoots_Lvl1_RightOnly = 6,
		Upgrade_FlightBoots_Lvl1_LeftOnly = 7,
		Upgrade_Belt_Tank3 = 8,
		Upgrade_PrimaryFire_Lvl2 = 9,
		Upgrade_Belt_Tank4 = 10,
		Upgrade_Chestplate = 11,
		Upgrade_Belt_Tank5 = 12,
		Upgrade_FlightBoots_Lvl2_RightOnly = 13,
		Upgrade_FlightBoots_Lvl2_LeftOnly = 14,
		Upgrade_Belt_Tank6 = 15,
		Upgrade_SecondaryFire_Lvl2 = 16,
		Upgrade_FlightBoots_Lvl1_Both = 17,
		Upgrade_FlightBoots_Lvl2_Both = 18,
		Upgrade_ChestBadge = 19
	}

	/// <summary>
	/// Upgrade_None is always owned; otherwise owned means the item of the same name is Completed.
	/// </summary>
	public static bool HasSuitUpgrade(SuitUpgrade upgrade)
	{
		if(upgrade == SuitUpgrade.Upgrade_None)
		{
			return true;
		}
		ProgressItem item = GameData.Get().GetProgressItem<ProgressItem>(upgrade.ToString());
		Starship.Assert(item != null, "Upgrade enum item string '" + upgrade.ToString() + "'not found! Morgan blames himself");
		return item.progressState == ProgressItem.ProgressState.Completed;
	}

	public static SuitUpgrade GetEnumFromProgressItem(ProgressItem item)
	{
		// An item whose name matches no member maps to Upgrade_None.
		SuitUpgrade[] values = Enum.GetValues(typeof(SuitUpgrade)) as SuitUpgrade[];
		foreach(SuitUpgrade upgrade in values)
		{
			if(upgrade.ToString() == item.name)
			{
				return upgrade;
			}
		}
		return SuitUpgrade.Upgrade_None;
	}
};
