/*
 * Fires projectiles of one type through the game's projectile manager and, while auto-firing,
 * refires on a timer with optional bursts. Fire stores the owner, muzzle, target and ignored
 * colliders so that Update can fire again with the same arguments. Each shot counts the burst
 * down; after the last shot the weapon waits m_interBurstTime, or stops for single-burst weapons.
 * The owner gets OnWeaponFired with a FireData, and an optional muzzle flash emits one particle at
 * the muzzle.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {

    public class FireData
    {
        public Weapon   m_weapon;
        public ProjectileBase m_projectile;

        public FireData(Weapon weapon, ProjectileBase projectile)
        {
            m_weapon = weapon;
            m_projectile = projectile;
        }
    }

	public string m_name;
	public ProjectileType m_projectileType;
	public float m_repeatTime = 0.0f;
	public int m_burstLength = 0;
	public float m_interBurstTime = 0.5f;
    public bool m_fireSingleBurstOnly = false;
	
	private bool m_autoFiring;
	private float m_shotTime;
	
	bool m_burstRecharge;
	int m_burstNumber;

    public bool autoFiring
    {
        get { return m_autoFiring; }
    }

	GameObject m_weaponOwner;
	Transform m_muzzle;
	Transform m_target;
    Collider[] m_ignoreColliders;
    public ParticleSystem m_muzzleFlash;
    ParticleSystem m_muzzleFlashInstance = null;
	
	
	public void Start()
	{
		// The flash clone is made only at medium particle quality and is parented under the
		// runtime root rather than the weapon, so OnDestroy removes it by hand.
		if ( m_muzzleFlash &&
			 m_muzzleFlashInstance == null &&
			 QualityDetection.enableMediumParticles )
		{
			GameObject clone = Instantiate(m_muzzleFlash.gameObject) as GameObject;
			m_muzzleFlashInstance = clone.GetComponent<ParticleSystem>();
			m_muzzleFlashInstance.gameObject.SetActive(true);
			clone.transform.parent = RuntimeObjects.GetRootObject().transform;
		}
	}
	
	public void OnDestroy()
	{
		if ( m_muzzleFlashInstance != null )
		{
			Destroy(m_muzzleFlashInstance.gameObject);
			m_muzzleFlashInstance = null;
		}
	}

    /// <summary>
    /// Resets the timer and refills the burst but stores no target, so Update refires with whatever
    /// the last Fire call stored.
    /// </summary>
    public void SetAutoFire(bool auto)
    {
        m_autoFiring = auto;
        m_shotTime = 0;
        m_burstRecharge = false;
        m_burstNumber = m_burstLength;
    }
	
	public ProjectileBase Fire(GameObject weaponOwner, Transform muzzle, Transform target, bool autoRepeat, Collider[] ignoreColliders)
	{	
        m_autoFiring = autoRepeat;
        // Fire zeroes the timer, so when Update calls it, any time past m_repeatTime is dropped
        // and the next shot comes a full m_repeatTime later.
        m_shotTime = 0;
        m_muzzle = muzzle;
        m_target = target;
        m_weaponOwner = weaponOwner;
        m_ignoreColliders = ignoreColliders;

        ProjectileBase projectile = Singleton<TheGame>.Instance.projectileManager.CreateProjectile(m_projectileType, weaponOwner, muzzle, target, ignoreColliders);
        if (projectile == null)
        {
            Starship.LogError("Weapon.Fire failed to fire projectile");
            Debug.DebugBreak();
            return null;
        }

        // Projectiles fired by anyone but the hero are registered as live enemies.
        if (weaponOwner != Singleton<TheGame>.Instance.hero.gameObject)
        {
            LiveEnemies.Add (projectile.gameObject, LiveEnemies.EnemyType.Projectile, null);
        }

        // For a burst length of 3 after SetAutoFire, the shots leave 2, 1 and 0, and the third
        // shot starts the recharge or the stop. A length of 0 never triggers a burst.
        m_burstNumber--;
        if (m_burstNumber <= 0 && m_burstLength > 0)
        {
            if (m_fireSingleBurstOnly)
            {
                m_autoFiring = false;
            }
            else
            {
                m_burstRecharge = true;
            }
        }

		// No receiver is required. m_weaponOwner was set from weaponOwner above.
		m_weaponOwner.SendMessage("OnWeaponFired", new FireData(this, projectile), SendMessageOptions.DontRequireReceiver);
        if ( m_muzzleFlashInstance )
        {
	        m_muzzleFlashInstance.transform.position = m_muzzle.position;
	        m_muzzleFlashInstance.transform.rotation = m_muzzle.rotation;
			m_muzzleFlashInstance.Emit(1);
        }
        return projectile;
	}
	
	// Update is called once per frame
	void Update () 
	{
	    // Does nothing until Fire or SetAutoFire turns auto-firing on.
	    if (m_autoFiring)
	    {
	        m_shotTime += TimingManager.gameDeltaTime ;
  	        if (m_burstRecharge)
  	        {
  	            // After the recharge, the time left over carries into the timer and the burst
  	            // refills, so the next shot still waits for m_repeatTime: with 0.5 and 0.1, the
  	            // gap is about 0.6 s.
  	            if (m_shotTime > m_interBurstTime)
                {
                    m_burstRecharge = false;
                    m_shotTime -= m_interBurstTime;
                    m_burstNumber = m_burstLength;                    
                }
  	        }
	        else if (m_shotTime > m_repeatTime)
	        {
	            m_shotTime -= m_repeatTime;
	            Fire(m_weaponOwner, m_muzzle,m_target, true, m_ignoreColliders);
	        }
        }
    }

}
