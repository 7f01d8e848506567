/*
 * Keeps a fixed-size pool of HealthOrb copies parented under this object. Awake sizes the array
 * and Start fills it from the prefab. An orb counts as in use exactly when its GameObject is
 * active, and retrieve, release, kill-all and listing all rely on that flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthOrbManager : Singleton<HealthOrbManager>
{

	public Vector2 m_finalScreenNormalised = new Vector2(0.1f, 0.9f);
	public HealthOrb prefab;
	public int poolSize;
	private HealthOrb[] pool;

	public HealthOrb CreateOrb(Vector3 origin)
	{
		HealthOrb obj = RetrieveInstance();
		
		if(obj != null)
		{
			obj.CreateOrb(origin);
		}
		
		return obj;
	}

	// Use this for initialization
	void Awake ()
	{
		// poolSize is read here, so changing it after Awake does not resize the pool.
		pool = new HealthOrb[poolSize];
	}
	
	void Start ()
	{
		prefab.gameObject.SetActive( false );
		for (int i = 0; i < poolSize; i ++)
		{
			pool[i] = Instantiate(prefab, this.transform.position, Quaternion.identity) as HealthOrb;
			// Names get an index suffix, such as "Orb (3)", to tell pool members apart.
			pool[i].gameObject.name = prefab.name+" ("+i+")";
			pool[i].gameObject.SetActive( false );
			pool[i].gameObject.transform.parent = this.gameObject.transform;
		}
	}
	
	public HealthOrb RetrieveInstance()
	{
		for (int i = 0; i < poolSize; i ++)
		{
			// The first inactive orb is handed out. Null means every orb is in use.
			if (!pool[i].gameObject.activeSelf)
			{
				pool[i].gameObject.SetActive( true );
				return pool[i];
			}
		}
		return null;
	}

	public void KillAllActiveInstances()
	{
		for (int i = 0; i < poolSize; i ++)
		{
			if (pool[i].gameObject.activeSelf)
			{
				ReleaseInstance( pool[i] );
			}
		}
	}
	
	public void ReleaseInstance( HealthOrb orb )
	{
		orb.gameObject.SetActive( false );
		// Reparenting puts the orb back under the manager in case a caller had moved it elsewhere.
		orb.gameObject.transform.parent = this.gameObject.transform;
	}

	public HealthOrb[] GetActiveOrbs()
	{
		List<HealthOrb> activeOrbs = new List<HealthOrb>();
		
		for (int i = 0; i < poolSize; i ++)
		{
			if (pool[i].gameObject.activeSelf)
			{
				activeOrbs.Add(pool[i]);
			}
		}
		
		return activeOrbs.ToArray();
	}
}
