/*
 * Holds a scene's projectile pools and routes creation and destruction requests to them by
 * ProjectileType or list index. The static Instances list finds every manager lazily. Enabling a
 * manager makes it the active one and disables the others, so one manager is active at a time.
 * Awake appends the pools found under the manager to its serialized list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ProjectileManager : MonoBehaviour
{
	public List<ProjectilePool> m_projectilePools;

    /// <summary>
    /// Cache of every manager in the scene. It is refilled on first access after being empty, and
    /// OnDestroy clears it.
    /// </summary>
    protected static ProjectileManager[] ms_instances = null;
    public static ProjectileManager[] Instances
    {
        get
        {
            if ((ms_instances == null) || (ms_instances.Length == 0))
            {
                ms_instances = FindObjectsOfType<ProjectileManager>();

                if ((ms_instances == null) || (ms_instances.Length == 0))
                {
                    Starship.LogError("At least one instance of ProjectileManager is needed in the scene, but there is none.");
                }
            }

            return ms_instances;
        }
    }

	protected static ProjectileManager ms_activeInstance = null;
	public static ProjectileManager ActiveInstance
	{
		get { return ms_activeInstance; }
	}

	/// <summary>
	/// The newest enabled manager wins: it becomes ActiveInstance and switches every other manager
	/// off.
	/// </summary>
	public void OnEnable()
	{
		ms_activeInstance = this;

		ProjectileManager[] pms = ProjectileManager.Instances;
		
		foreach (ProjectileManager pm in pms)
		{
			if (pm != this)
				pm.enabled = false;
		}
	}

	void OnDestroy()
	{
		ms_instances = null;
		if (ms_activeInstance == this)
		{
			ms_activeInstance = null;
		}
	}

	// Returns -1 if not found
	public int GetProjectileIndex(ProjectileType projectileType)
	{
		if( m_projectilePools != null 
		   && m_projectilePools.Count > 0 )
		{
			for (int i = 0; i < m_projectilePools.Count; i++)
			{
				if(m_projectilePools[ i ].projectileType == projectileType)
				{
					return i;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Appends, so a pool that is both assigned in the inspector and a child appears twice; lookups
	/// then hit its first entry.
	/// </summary>
	void Awake()
	{
		ProjectilePool[] pools = GetComponentsInChildren<ProjectilePool>();
		foreach (ProjectilePool pool in pools)
		{
			m_projectilePools.Add(pool);
		}
	}

	public void RebuildProjectilePools()
	{
		foreach (ProjectilePool pool in m_projectilePools)
		{
			pool.BuildPool();
		}
	}

	/// <summary>
	/// Returns false when the ID is past the end of the list.
	/// </summary>
	public bool CreateProjectile(int projectileID, GameObject attacker, Transform muzzle, Transform final, Collider[] ignoreColliders)
	{
		if (m_projectilePools != null && m_projectilePools.Count > projectileID)
		{
			return m_projectilePools[projectileID].CreateProjectile(attacker, muzzle, final, ignoreColliders);
		}
		return false;
	}

	/// <summary>
	/// Returns null when no pool has this type.
	/// </summary>
	public ProjectileBase CreateProjectile(ProjectileType type, GameObject attacker, Transform muzzle, Transform final, Collider[] ignoreColliders)
	{
		int projectileID = GetProjectileIndex(type);

		if( projectileID >= 0 )
		{
			return m_projectilePools[ projectileID ].CreateProjectile(attacker, muzzle, final, ignoreColliders);
		}

		return null;
	}

	// Given a projectile type, can any more be created?
	public bool CanCreateProjectile(ProjectileType type)
	{
		int projectileID = GetProjectileIndex(type);
		
		if( projectileID >= 0 )
		{
			return m_projectilePools[ projectileID ].CanCreateProjectile();
		}

		return false;
	}

	/// <summary>
	/// A null ignore list is treated as empty, so every pool is cleared.
	/// </summary>
	public void DestroyActiveProjectiles( ProjectileType[] ignoreTypes = null )
	{
		if( ignoreTypes == null )
		{
			ignoreTypes = new ProjectileType[ 0 ];
		}

		foreach (ProjectilePool pool in m_projectilePools)
		{
			bool destroy = true;

			foreach( ProjectileType type in ignoreTypes )
			{
				if( type == pool.projectileType )
				{
					destroy = false;
					break;
				}
			}

			if( !destroy )
			{
				continue;
			}

			pool.KillAllActiveInstances();
		}
	}

	public void DestroyActiveProjectilesInSphere( Vector3 origin, float radius, ProjectileType[] ignoreTypes = null )
	{
		if( ignoreTypes == null )
		{
			ignoreTypes = new ProjectileType[ 0 ];
		}

		foreach (ProjectilePool pool in m_projectilePools)
		{
			bool destroy = true;
			
			foreach( ProjectileType type in ignoreTypes )
			{
				if( type == pool.projectileType )
				{
					destroy = false;
					break;
				}
			}
			
			if( !destroy )
			{
				continue;
			}
			
			pool.DestroyActiveProjectilesInSphere( origin, radius );
		}
	}

	/// <summary>
	/// Uses the first pool of this type and returns a copy of its active projectiles, or an empty
	/// array if no pool matches.
	/// </summary>
	public ProjectileBase[] GetActiveProjectilesOfType(ProjectileType projectileType)
	{
        foreach ( ProjectilePool pool in m_projectilePools )
        {
            if ( pool.projectileType == projectileType )
            {
                return pool.GetActiveProjectiles().ToArray();
            }
        }

        return new ProjectileBase[ 0 ];
	}

}
