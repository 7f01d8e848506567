/*
 * Keeps a fixed-size array of inactive copies of one projectile prefab, parented under this
 * object. Awake sizes the array and the active list, and Start fills the array through BuildPool.
 * After that, RetrieveInstance hands out the first inactive copy and ReleaseInstance deactivates
 * it and reparents it. Whether a copy is free is read from its activeSelf, while
 * m_activeProjectiles separately records the copies that have been retrieved. Subclasses hook in
 * through OnAwake and OnStart.
 */
using UnityEngine;
using System.Collections.Generic;
public class ProjectilePool : MonoBehaviour 
{
    public ProjectileBase prefab;
    public int poolSize;

    ProjectileBase[] pool;
    List<ProjectileBase> m_activeProjectiles;
    public ProjectileType projectileType;

    public virtual void OnAwake() { }
    public virtual void OnStart() { }

    /// <summary>
    /// Returns null when every copy is active; otherwise Create runs on a copy that
    /// RetrieveInstance has already activated.
    /// </summary>
    public ProjectileBase CreateProjectile(GameObject attacker, Transform muzzle, Transform target, Collider[] ignoreColliders)
    {
        ProjectileBase retval = RetrieveInstance();
        if (retval != null)
        {
            retval.Create(attacker, muzzle, target, ignoreColliders);
            retval.gameObject.SetActive(true);
        }
        return retval;
    }

    /// <summary>
    /// Uses the same free-slot test as RetrieveInstance, but without taking the projectile.
    /// </summary>
    public bool CanCreateProjectile()
    {
        bool canCreate = false;
        foreach (ProjectileBase proj in pool)
        {
            if (proj != null && proj.gameObject.activeSelf == false)
            {
                canCreate = true;
                break;
            }
        }
        return canCreate;
    }

	void Awake() 
    {
        pool = new ProjectileBase[poolSize];
        m_activeProjectiles = new List<ProjectileBase>(poolSize);
        OnAwake();
	}

    void Start()
    {
        BuildPool();
        OnStart();
    }

    /// <summary>
    /// Can be called again: existing entries are released and destroyed before being replaced. The
    /// prefab is deactivated first so that its clones start out inactive.
    /// </summary>
    public void BuildPool()
    {
        if (prefab != null)
        {		
                prefab.gameObject.SetActive(false);

                for (int i=0;i<poolSize;i++)
                {
                    if (pool[i] != null)
                    {
                        ReleaseInstance(pool[i]);
                        GameObject.Destroy(pool[i].gameObject);
                    }
                    pool[i] = (ProjectileBase) GameObject.Instantiate(prefab, transform.position, Quaternion.identity);
                    // Index 2, for example, gives the prefab's name followed by " (2)".
                    pool[i].gameObject.name = prefab.name + " (" + i + ")";
                    pool[i].gameObject.SetActive(false);
                    // Lets the projectile reach the pool that owns it.
                    pool[i].m_projectilePool = this;
                    pool[i].gameObject.transform.parent = this.gameObject.transform;
                }
        }
    }

    public ProjectileBase RetrieveInstance()
    {
        foreach (ProjectileBase proj in pool)
        {
            if (proj != null && proj.gameObject.activeSelf == false)
            {
                proj.gameObject.SetActive (true);
                m_activeProjectiles.Add(proj);
                return proj;
            }
        }
        return null;
    }

    public void KillAllActiveInstances()
    {
        foreach (ProjectileBase proj in pool)
        {
            if (proj.gameObject.activeSelf)
                proj.DestroyProjectile(false);
        }
    }

    /// <summary>
    /// Destroys active projectiles whose centre lies within radius plus their own m_radius of
    /// origin, comparing squared lengths. For example, radius 2 and m_radius 0.5 give a limit of
    /// 2.5, squared 6.25.
    /// </summary>
    public void DestroyActiveProjectilesInSphere(Vector3 origin, float radius)
    {
        foreach (ProjectileBase proj in pool)
        {
            if (proj.gameObject.activeSelf)
            {
                Vector3 sepVec = proj.transform.position - origin;
                float effRadius = radius + proj.m_radius;
                if (sepVec.sqrMagnitude < effRadius*effRadius)
                    proj.DestroyProjectile(false);
            }
        }
    }

    /// <summary>
    /// Reparenting under the pool undoes any parent given while in use. List.Remove does nothing if
    /// the projectile isn't in the list.
    /// </summary>
    public void ReleaseInstance(ProjectileBase projectile)
    {
        projectile.SetTouchSprite(false);
        projectile.gameObject.SetActive(false);
        projectile.transform.parent = this.gameObject.transform;
        m_activeProjectiles.Remove(projectile);
    }

    /// <summary>
    /// Returns the live list itself, so callers see later additions and removals.
    /// </summary>
    public List<ProjectileBase> GetActiveProjectiles()
    {
        return m_activeProjectiles;
    }



}
