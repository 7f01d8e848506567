using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps deactivated bad guy instances, keyed by prefab instance id under one root object, so that
/// enemies of a level are made up front and reused rather than instantiated during play.
/// </summary>
public class BadGuyPool : Singleton<BadGuyPool>
{
	[Serializable]
	public class InitData
	{
		public BadGuy m_prefab;
		public int m_numInstancesNeeded;
	}

	private class PoolEntry
	{
		public BadGuy m_instance;
		public bool m_inUse;
	}

	public InitData[] m_initData;

	private Dictionary<int, List<PoolEntry>> m_pool = new Dictionary<int, List<PoolEntry>>();
	// The prefab id each instance was made from.
	private Dictionary<BadGuy, int> m_sourcePrefabIds = new Dictionary<BadGuy, int>();

	private GameObject m_root;

	public void Initialise()
	{
		m_root = new GameObject("BadGuyPool");
		m_root.transform.parent = RuntimeObjects.GetRootObject().transform;
		m_pool.Clear();
		m_sourcePrefabIds.Clear();
	}

	// Makes the instances every InitData entry asks for.
	public void PreHeat()
	{
		foreach (InitData init in m_initData)
		{
			int prefabId = init.m_prefab.GetInstanceID();
			if (m_pool.ContainsKey(prefabId))
			{
				Starship.Assert(false, "BadGuyPool : InitData contains multiple references to the same prefab type");
				continue;
			}

			List<PoolEntry> bucket = new List<PoolEntry>(init.m_numInstancesNeeded);
			for (int a = 0; a < init.m_numInstancesNeeded; a++)
			{
				PoolEntry entry = new PoolEntry();
				entry.m_instance = MakeInstance(init.m_prefab, a);
				entry.m_instance.gameObject.SetActive(false);
				bucket.Add(entry);
			}
			m_pool[prefabId] = bucket;
		}
	}

	private BadGuy MakeInstance(BadGuy prefab, int index)
	{
		BadGuy instance = Instantiate(prefab) as BadGuy;
		instance.name = prefab.name + "_" + index;
		instance.transform.parent = m_root.transform;
		m_sourcePrefabIds[instance] = prefab.GetInstanceID();
		return instance;
	}

	/// <summary>
	/// Hands out a free instance, active and reset to its starting state; when all are in use the
	/// pool grows by one.
	/// </summary>
	public BadGuy GetInstance(BadGuy prefab)
	{
		int prefabId = prefab.GetInstanceID();
		List<PoolEntry> bucket;
		if (!m_pool.TryGetValue(prefabId, out bucket))
		{
			bucket = new List<PoolEntry>();
			m_pool[prefabId] = bucket;
		}

		PoolEntry chosen = null;
		foreach (PoolEntry entry in bucket)
		{
			if (!entry.m_inUse)
			{
				chosen = entry;
				break;
			}
		}

		if (chosen == null)
		{
			Starship.LogError("Trying to allocate a " + prefab.name + " from BadGuyPool - we ran out of instances of this type!");
			chosen = new PoolEntry();
			chosen.m_instance = MakeInstance(prefab, bucket.Count);
			bucket.Add(chosen);
		}

		chosen.m_inUse = true;
		BadGuy badGuy = chosen.m_instance;
		badGuy.gameObject.SetActive(true);
		// A reused enemy starts over: every component's Reset, and full health.
		badGuy.gameObject.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
		if (badGuy.GetHealth() != null)
		{
			badGuy.GetHealth().PhaseReset();
		}
		return badGuy;
	}

	// Takes an instance back, inactive and under the pool root; a second return does nothing.
	public void ReturnInstance(BadGuy instance)
	{
		int prefabId;
		if (instance == null || !m_sourcePrefabIds.TryGetValue(instance, out prefabId))
		{
			return;
		}

		foreach (PoolEntry entry in m_pool[prefabId])
		{
			if (entry.m_inUse && entry.m_instance == instance)
			{
				instance.gameObject.SetActive(false);
				instance.transform.parent = m_root.transform;
				entry.m_inUse = false;
				return;
			}
		}
	}
}
