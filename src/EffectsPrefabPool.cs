/*
 * Keeps inactive copies of effect prefabs ready, keyed by each prefab's GetInstanceID, so effects
 * can be shown and hidden without instantiating. Awake builds one bucket per InitData entry.
 * GetInstance marks a free entry in use, activates it and restarts its particles through the
 * attached EffectsPrefabPoolInstance. ReturnInstance, called directly or after a delay, stops,
 * hides and reparents the object and marks it free. Each copy stores its source prefab ID, which
 * is how a returned object finds its bucket. When a bucket runs dry, GetInstance instantiates and
 * appends a new copy, so buckets only grow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ArabicSupport;


using System.Collections;
using UnityEngine;

public class EffectsPrefabPool : Singleton<EffectsPrefabPool>
{
	[Serializable]
	public class InitData {
		public GameObject m_prefab;
		public int m_numInstancesNeeded;
	}

	/// <summary>
	/// Per-copy bookkeeping; m_inUse is the only record of whether an object has been handed out.
	/// </summary>
	private class PoolEntry {
        public GameObject m_instance;
        public EffectsPrefabPoolInstance m_instanceData;
        public bool m_inUse;
    }

    /// <summary>
    /// One bucket per prefab; m_lastIndex is the slot handed out last and is where the next search
    /// begins.
    /// </summary>
    private class DictionaryEntry {
        public int m_highWaterMark = 0;
        public int m_lastIndex = 0;
        public List<PoolEntry> m_list = new List<PoolEntry>();
    }

    
	public InitData[] m_initData;

    /// <summary>
    /// The key is the prefab's instance ID, not a copy's own ID; copies hold it in
    /// m_sourcePrefabId.
    /// </summary>
    private Dictionary<int, DictionaryEntry> m_pool = new Dictionary<int, DictionaryEntry>();
    
    private GameObject m_root;
    
    // Use this for initialization
    public void Awake()
    {
        // The root is created before prewarming so every copy, including ones made later, can be
        // parented under it.
        m_root = new GameObject("EffectsPrefabPool");
        m_root.transform.parent = RuntimeObjects.GetRootObject().transform;
        
        // specify numbers on initialization
        foreach(InitData init in m_initData) {
            int instanceId = init.m_prefab.GetInstanceID();
            // A repeated prefab is asserted and its later entry skipped, so the first entry's
            // count applies.
            if (m_pool.ContainsKey(instanceId)) {
                // this means someone set up the InitData with two references to the same prefab
                Starship.Assert(false, "BadGuyPool : InitData contains multiple references to the same prefab type");
            } else {
                DictionaryEntry entry = new DictionaryEntry();
                entry.m_list.Capacity = init.m_numInstancesNeeded;
                for(int a=0;a<init.m_numInstancesNeeded;a++) {
                    GameObject instance = Instantiate (init.m_prefab) as GameObject;
                    instance.name = init.m_prefab.name + "_" + a;
                    instance.SetActive(false);
                    instance.transform.parent = m_root.transform;
                    // This marker lets ReturnInstance find the bucket from the object alone.
                    EffectsPrefabPoolInstance enemyInstance = instance.AddComponent<EffectsPrefabPoolInstance>();
                    enemyInstance.m_sourcePrefabId = instanceId;
                    PoolEntry poolEntry = new PoolEntry();
                    poolEntry.m_instance = instance;
                    poolEntry.m_instanceData = enemyInstance;
                    poolEntry.m_inUse = false;
                    entry.m_list.Add(poolEntry);
                }
                m_pool[instanceId] = entry;
            }
        }
    }
    
    // get this next available entry in the pool
    public GameObject GetInstance(GameObject prefab)
    {
        int instanceId = prefab.GetInstanceID();
        if (!m_pool.ContainsKey(instanceId)) {
            Starship.LogError("Trying to allocate a " + prefab.name + " from EffectsPrefabPool - there are no instances with a matching ID!");
            return null;
        }
        
        DictionaryEntry dEntry = m_pool[instanceId];
        PoolEntry chosenEntry = null;
        List<PoolEntry> chosenBucket = dEntry.m_list;
        
        // try to speed up search by jumping to the last place we saw a free entry
        int i;
        // The search starts just after the last slot handed out and wraps round. Example: with 4
        // slots, m_lastIndex 2, slot 3 in use and slot 0 free, the first loop checks 3, the second
        // finds 0, and m_lastIndex becomes 0. Because m_lastIndex starts at 0, slot 0 is only
        // reached in the wrap.
        for(i=dEntry.m_lastIndex+1; i<chosenBucket.Count; i++) {
            PoolEntry entry = chosenBucket[i];
            if (!entry.m_inUse) {
                chosenEntry = entry;
                break;
            }
        }
        // let's search for a bit longer if we can
        if (chosenEntry == null) {
            // Wrap-around part: covers slots 0..m_lastIndex and is also bounded by Count.
            for(i=0; i<=dEntry.m_lastIndex && i<chosenBucket.Count; i++) {
                PoolEntry entry = chosenBucket[i];
                if (!entry.m_inUse) {
                    chosenEntry = entry;
                    break;
                }
            }
        }

        if (chosenEntry != null) {
            // i still holds the index where the loop broke, which is the chosen slot.
            dEntry.m_lastIndex = i; // add to find routine 
            chosenEntry.m_inUse = true;
            // Activation must come first: the added component's Awake runs only once the object is
            // active, and Start uses the particle systems Awake collects.
            chosenEntry.m_instance.gameObject.SetActive(true);
            chosenEntry.m_instanceData.Start();
        } else {
            // we ran out of ready instances, instantiate one on the spot
            Starship.LogError("Trying to allocated a " + prefab.name + " from EffectsPrefabPool - we ran out of instances of this type!");
            // The overflow copy joins the bucket for good, so it can be reused after it is
            // returned; its name uses the bucket size before the add.
            GameObject instance = Instantiate (prefab) as GameObject;
            instance.name = prefab.name + "_" + chosenBucket.Count;
            instance.SetActive(true);
            instance.transform.parent = m_root.transform;
            EffectsPrefabPoolInstance enemyInstance = instance.AddComponent<EffectsPrefabPoolInstance>();
            enemyInstance.m_sourcePrefabId = instanceId;
            chosenEntry = new PoolEntry();
            chosenEntry.m_instance = instance;
            chosenEntry.m_instanceData = enemyInstance;
            chosenEntry.m_inUse = true;
            chosenBucket.Add(chosenEntry);
            enemyInstance.Start();
        }
        return chosenEntry.m_instance;
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so with Time.timeScale lowered the return comes later in
    /// real time.
    /// </summary>
    private IEnumerator ReturnInstanceDelayedInternal(GameObject instance, float delay) {
        yield return new WaitForSeconds(delay);
        ReturnInstance(instance);
    }

    public void ReturnInstanceDelayed(GameObject instance, float delay) {
        // The coroutine runs on the pool's own component, not the caller's.
        StartCoroutine(ReturnInstanceDelayedInternal(instance,delay));
    }
    // release an entry in the pool
    public void ReturnInstance(GameObject instance)
    {
        if (instance == null) {
            Starship.LogError("Trying to return a null instance to EffectsPrefabPool!");
            return;
        }

        EffectsPrefabPoolInstance poolInstanceData = instance.GetComponent<EffectsPrefabPoolInstance>();
        // Objects without the marker were not made by this pool and are ignored without a log.
        if (poolInstanceData == null) {return;}
        int instanceId = poolInstanceData.m_sourcePrefabId;
        
        DictionaryEntry dEntry = m_pool[instanceId];
        List<PoolEntry> chosenBucket = dEntry.m_list;
        for(int a=0;a<chosenBucket.Count;a++) {
            PoolEntry entry = chosenBucket[a];
            // Only an in-use slot matches, so returning the same object twice does nothing the
            // second time.
            if (entry.m_inUse == true && entry.m_instance == instance) { 
                poolInstanceData.Stop();
                instance.gameObject.SetActive(false);
                // Reparenting undoes any parent the caller set while the object was in use.
                instance.gameObject.transform.parent = m_root.transform;
                entry.m_inUse = false;
                return;
            }
        }
    }
}
