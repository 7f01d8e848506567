/*
 * Keeps two fixed pools of orbs, regular and bonus, built once in Start as inactive children, and
 * hands them out on request. An orb counts as free whenever its GameObject is inactive, so orbs
 * return by being deactivated, either by themselves or through ReleaseInstance. A release spawns
 * orbs at once, or one after each delay through a coroutine. Each spawned orb gets a value, a
 * sound and a destination; in an arena combat section the destination is a random point on the
 * hero's navigation graph. The total value handed out is tallied until ResetOrbTotal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.SimpleAudioSystem;

// Pool for incoming orbs

public class OrbManager : Singleton<OrbManager> {

	public Orb	prefab;
    public Orb bonusPrefab;

	public bool m_showBonus;
	public int	m_orbPoolSize = 32;
    public int m_bonusPoolSize = 8;
	private Orb[]	m_orbPool;
    private Orb[] m_bonusPool;

    private OrbsAwarded m_orbsAwarded;
	int m_ReleasedOrbTotal = 0;

	public Vector2 m_finalScreenNormalised = new Vector2( 0.1f, 0.9f );

    /// <summary>
    /// Nothing spawns unless a bonus pool exists, which requires bonusPrefab to be set.
    /// </summary>
    public void OrbBonus(Vector3 origin, int value) {
        if (m_bonusPool != null && m_bonusPool.Length > 0) {
            CreateOrb(origin, value, 1, true);
        }
    }

    /// <summary>
    /// With a positive delay, the coroutine creates the orbs, so this returns before they exist.
    /// Each orb is worth 1.
    /// </summary>
    public void ReleaseTheOrbs( Vector3 origin, int quantity, float delayBetweenOrbs = 0f )
	{
		if (delayBetweenOrbs > 0f) {
			StartCoroutine(ReleaseDelayed(origin, quantity, delayBetweenOrbs));
			return;
		}

		for (int i = 0; i < quantity; i++) {
			CreateOrb(origin, 1, i);
		}
	}

	private IEnumerator ReleaseDelayed( Vector3 origin, int quantity, float delayBetweenOrbs )
	{
		for( int i = 0; i < quantity; i++ )
		{
			CreateOrb( origin, 1, i );
			yield return new WaitForSeconds( delayBetweenOrbs );
		}
	}

	/// <summary>
	/// The transform's position is read at each spawn, so delayed orbs follow a moving source. The
	/// transform has to stay alive for the whole run.
	/// </summary>
	public void ReleaseTheOrbs( Transform trackingTransform, int quantity, float delayBetweenOrbs = 0f )
	{
		if( delayBetweenOrbs > 0f )
		{
			StartCoroutine( ReleaseDelayed( trackingTransform, quantity, delayBetweenOrbs ) );
			return;
		}

		for( int i = 0; i < quantity; i++ )
		{
			CreateOrb( trackingTransform.position, 1, i );
		}
	}

	private IEnumerator ReleaseDelayed( Transform trackingTransform, int quantity, float delayBetweenOrbs )
	{
		for( int i = 0; i < quantity; i++ )
		{
			CreateOrb( trackingTransform.position, 1, i );
			yield return new WaitForSeconds( delayBetweenOrbs );
		}
	}

    public int GetOrbTotal() {
        return m_ReleasedOrbTotal;
    }

    public void ResetOrbTotal() {
        m_ReleasedOrbTotal = 0;
    }

    /// <summary>
    /// Returns null when the chosen pool has no inactive orb; in that case nothing is counted and
    /// no sound plays.
    /// </summary>
    Orb CreateOrb( Vector3 origin, int value, int index, bool bonus = false ) 
    {
		bool arena = Singleton<TheGame>.Instance.level.currentSection as ArenaCombat != null;
        Orb orb = bonus ? RetrieveBonusInstance() : RetrieveInstance();
        if ( orb != null )
        {
            Vector3 newOrigin = origin;
            // The orb spawns half a unit above the source.
            newOrigin.y += 0.5f;
			if(!arena)
				orb.CreateOrb(newOrigin, Vector3.zero, value, false);
			else
				orb.CreateOrb(newOrigin, GetDestination(), value, true);

			// The total counts value handed out, not value collected, so decayed orbs stay in it.
			m_ReleasedOrbTotal += value;
			string[] names = new string[]{"gem_move_1", "gem_move_2", "gem_move_3", "gem_move_4"};
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(names, 1.0f, false,orb.transform,true);
		}
		return orb;
	}

	/// <summary>
	/// Picks a random node under the root that owns the hero's current node, then a random point on
	/// the edge to one of that node's connections; a weight of 0.25 lands a quarter of the way
	/// along. With no root it returns the hero's node position, and with no connection it returns
	/// the random node's position.
	/// </summary>
	Vector3 GetDestination()
	{
		ProjectileCombat.HeroProjectileCombat heroController = Singleton <TheGame>.instance.hero.GetHeroProjectileCombatController();
		NavigationNode currentNode = heroController.GetCurrentNavigationNode();
        NavigationNodeRoot currentNodeRoot = currentNode.gameObject.GetComponentInParent<NavigationNodeRoot>();
		Vector3 loc = currentNode.transform.position;
        if (!currentNodeRoot) { return loc; }
		int nodeCount = currentNodeRoot.GetNodes().Length;
		currentNode = currentNodeRoot.GetNodes()[ Random.Range(0, nodeCount)];
		NavigationNode anotherNode = currentNode.GetRandomConnection();
		if( anotherNode )
		{
			Transform toTransform = anotherNode.transform;
			float weight = Random.Range( 0f, 1f );
			loc = Vector3.Lerp( currentNode.transform.position, toTransform.position, weight );
        }
		return loc;
	}

	public void ShowOrbCount( Vector3 worldPosition, int number )
	{
		if( m_orbsAwarded && m_showBonus )
			m_orbsAwarded.Show( worldPosition, number );
	}

	void Awake()
	{
		m_orbPool = new Orb[ m_orbPoolSize ];
		// Without bonusPrefab the bonus pool has zero length. OrbBonus then skips, and the loops
		// over it do nothing.
		m_bonusPool = new Orb[ bonusPrefab ? m_bonusPoolSize : 0 ];
		GameObject go = GameObject.Find( "OrbsAwarded" );
		if( go )
			m_orbsAwarded = go.GetComponentInChildren<OrbsAwarded>();
	}

	void Start() 
    {
        // The prefab is deactivated first so that copies are created inactive and run no Update
        // until they are handed out.
        prefab.gameObject.SetActive(false);
        for (int i = 0; i < m_orbPoolSize; i++) {
            m_orbPool[i] = Instantiate(prefab, transform.position, Quaternion.identity) as Orb;
            m_orbPool[i].gameObject.name = prefab.name + " (" + i + ")";
            m_orbPool[i].gameObject.SetActive(false);
            m_orbPool[i].gameObject.transform.parent = gameObject.transform;
            m_orbPool[i].isBonus = false;
        }
        if (bonusPrefab) {
            bonusPrefab.gameObject.SetActive(false);
            for (int i = 0; i < m_bonusPoolSize; i++) {
                m_bonusPool[i] = Instantiate(bonusPrefab, transform.position, Quaternion.identity) as Orb;
                m_bonusPool[i].gameObject.name = bonusPrefab.name + " (" + i + ")";
                m_bonusPool[i].gameObject.SetActive(false);
                m_bonusPool[i].gameObject.transform.parent = gameObject.transform;
                m_bonusPool[i].isBonus = true;
            }
        }
	}

	Orb RetrieveInstance()
	{
		foreach( Orb instance in m_orbPool )
		{
			if( instance.gameObject.activeSelf == false )
			{
				// Activating the orb here marks it as taken before CreateOrb sets it up. The first
				// inactive slot wins, so null means every pooled orb is live.
				instance.gameObject.SetActive( true );
				return instance;
			}
		}
		return null;
	}

    Orb RetrieveBonusInstance() {
        foreach (Orb instance in m_bonusPool) {
            if (instance.gameObject.activeSelf == false) {
                instance.gameObject.SetActive(true);
                return instance;
            }
        }
        return null;
    }

	public void KillAllActiveInstances()
	{
		foreach( Orb instance in m_orbPool )
		{
			if( instance.gameObject.activeSelf == true )
			{
				ReleaseInstance( instance );
			}
		}
        foreach (Orb instance in m_bonusPool) {
            if (instance.gameObject.activeSelf == true) {
                ReleaseInstance(instance);
            }
        }
	}

    /// <summary>
    /// Clears the trails before deactivating, so the next use starts without an old streak. The orb
    /// is also put back under the manager.
    /// </summary>
    public void ReleaseInstance(Orb orb) {
        orb.ResetTrails();
        orb.gameObject.SetActive(false);
        orb.transform.parent = gameObject.transform;
    }

    /// <summary>
    /// Only the regular pool is scanned, so bonus orbs never count here or in HaveActiveOrbs.
    /// </summary>
    public Orb[] GetActiveOrbs() {
        List<Orb> activeOrbs = new List<Orb>();
        foreach (Orb orb in m_orbPool) {
            if (orb.gameObject.activeSelf)
                activeOrbs.Add(orb);
        }
        return activeOrbs.ToArray();
    }

    public bool HaveActiveOrbs() {
        foreach (Orb orb in m_orbPool) {
            if (orb.gameObject.activeSelf)
                return true;
        }
        return false;
    }
}
