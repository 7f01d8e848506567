/*
 * Runs one enemy wave. BeginWave makes a disabled copy of each prefab under this object, registers
 * each copy with LiveEnemies and tells the HUD. Repeated OnUpdate calls then hand those copies, in
 * array order, to free paths through AddBadGuyToQueue on a random timer. The query methods all
 * scan the same m_badGuys array, which is null until BeginWave and again after EndWaveDeferred.
 * EndWave tells the HUD, and ten seconds later the wave is disabled and every copy is unregistered
 * and destroyed.
 */
using UnityEngine;

public class AttackWave : MonoBehaviour {

	/// <summary>
	/// Countdown to the next spawn; it is drawn between m_minTimeToSpawn and m_maxTimeToSpawn at
	/// wave start and again after each spawn.
	/// </summary>
	private float m_timeToSpawn;
	public BadGuy[] m_badGuyPrefabs;

	/// <summary>
	/// Cap on how many paths may be in use at once; BeginWave lowers it to the path count when
	/// there are fewer paths, and the lowered value stays on this component.
	/// </summary>
	public int m_maxVisible = 5;
	public float m_minTimeToSpawn = 2f;
	public float m_maxTimeToSpawn = 10f;
	/// <summary>
	/// Seconds of game time OnUpdate waits before any spawning; it is decremented in place and
	/// BeginWave does not reset it.
	/// </summary>
	public float m_initialDelay = 4f;
	private BadGuy[] m_badGuys;
	private BadGuyPath[] m_paths;
	/// <summary>
	/// Index of the next copy to hand to a path; once it reaches m_badGuys.Length, OnUpdate does
	/// nothing.
	/// </summary>
	private int m_badGuyIndex = 0;

	public AttackWave m_nextWave = null;

	/// <summary>
	/// Keeps the wave object disabled until BeginWave activates it.
	/// </summary>
	void Awake() {
		gameObject.SetActive( false );
	}

	void CreateBadGuys() {
		int badGuyIndex = 0;
		m_badGuys = new BadGuy[ m_badGuyPrefabs.Length ];
		foreach( BadGuy badGuyPrefab in m_badGuyPrefabs ) {
			// Each copy is placed at the wave's position, parented to it and left inactive; its
			// name gets the array index, so a prefab named X at index 2 becomes "X (2)".
			m_badGuys[ badGuyIndex ] = GameObject.Instantiate( badGuyPrefab, transform.position, Quaternion.identity ) as BadGuy;
			m_badGuys[ badGuyIndex ].gameObject.name = badGuyPrefab.name + " (" + badGuyIndex + ")";
			m_badGuys[ badGuyIndex ].gameObject.transform.parent = gameObject.transform;
			m_badGuys[ badGuyIndex ].gameObject.SetActive( false );
			badGuyIndex++;
		}
	}

	public void EndWave() {
		HUDSettings.WaveEnd();
		Invoke( "EndWaveDeferred", 10f );
	}

	public void EndWaveDeferred() {
		gameObject.SetActive( false );
		
		if( m_badGuys != null ) {
			for( int index = 0; index < m_badGuys.Length; ++index ) {
				// Removes the copy from LiveEnemies, matching the Add in BeginWave, before
				// destroying it.
				LiveEnemies.Remove( m_badGuys[ index ].gameObject );
				GameObject.Destroy(m_badGuys[ index ].gameObject );
			}
			// With the array null, IsWaveComplete returns true and the count methods return zero.
			m_badGuys = null;
		}
	}

	public void CheckIntegrity( BadGuyPath[] paths ) {
		foreach( BadGuy badGuyPrefab in m_badGuyPrefabs ) {
			bool badGuyHasValidPath = false;
			foreach( BadGuyPath path in paths ) {
				// A path accepts a bad guy when the path's exclusion mask shares no bits with the
				// bad guy's class bits; one accepting path is enough.
				if( (path.m_excludeBadGuys & badGuyPrefab.m_badGuyClass) == 0 ) {
					badGuyHasValidPath = true;
					break;
				}
			}
			Starship.Assert( badGuyHasValidPath, "Fatal: Attackwave; " + name + " is invalid. (Badguy: " + badGuyPrefab.name + " has no valid path." );
		}
	}

	public void BeginWave( BadGuyPath[] paths ) {
		gameObject.SetActive( true );

		// Makes fresh copies on every call, replacing m_badGuys.
		CreateBadGuys();

		m_badGuyIndex = 0;
		foreach( BadGuy badGuy in m_badGuys ) {
			badGuy.gameObject.SetActive( false );
			if( badGuy.badGuyType == BadGuy.BadGuyType.Gubble || badGuy.badGuyType == BadGuy.BadGuyType.Gunble) {
				LiveEnemies.Add(badGuy.gameObject, LiveEnemies.EnemyType.BadGuy, null);
			} else {
				LiveEnemies.Add(badGuy.gameObject, LiveEnemies.EnemyType.BadGuyArmed, null);
			}
		}
		m_paths = paths;

		m_timeToSpawn = Random.Range( m_minTimeToSpawn, m_maxTimeToSpawn );

		HUDSettings.WaveStart( this );

		if( paths.Length < m_maxVisible ) {
			m_maxVisible = paths.Length;
		}
	}

	public bool IsLastBadGuy()
	{
		// True only if no copy is both alive and not flagged willDie; copies still waiting to
		// spawn count as alive.
		foreach( BadGuy badGuy in m_badGuys)
		{
			CharacterHealth health = badGuy.GetHealth();
			if(!health.isDead && !health.willDie)
				return false;
		}
		return true;
	}

	public BadGuy GetRandomBadguy() {
		
		// Counts the live active copies, then walks the array counting down, so the result is the
		// last live active copy in array order. For example, with live active copies at indices 1
		// and 4 the count is 2 and index 4 is returned. The result is null when none are visible.
		int initialVisibleBadguys = NumVisibleBadguys();
		int visibleBadguys = initialVisibleBadguys;
		foreach( BadGuy badGuy in m_badGuys ) {
			if( badGuy.GetHealth().isDead == false && badGuy.gameObject.activeSelf ) {
				visibleBadguys--;
				if( visibleBadguys == 0) {
					return badGuy;
				}
			}
		}
		return null;
	}

	public BadGuy GetNearestBadguy( Vector3 worldPos ) {

		BadGuy closestBadguy = null;
		// Compares squared distances, which keeps the same order without a square root; the result
		// is null if no copy is both live and active.
		float closestDist2 = float.MaxValue;


		foreach( BadGuy badGuy in m_badGuys ) {
			if( badGuy.GetHealth().isDead == false && badGuy.gameObject.activeSelf ) {
				
				float dist2 = ( worldPos - badGuy.GetTransform().position ).sqrMagnitude;
				if( dist2 < closestDist2 ) {
					closestDist2 = dist2;
					closestBadguy = badGuy;
				}
			}
		}
		return closestBadguy;
	}

	public void OnUpdate() {
		// Does nothing before BeginWave, after EndWaveDeferred, or once every copy has been handed
		// out.
		if( m_badGuys == null || m_badGuyIndex >= m_badGuys.Length ) {
			return;
		}

		if( m_initialDelay > 0f) {
			m_initialDelay -= TimingManager.gameDeltaTime;
			return;
		}

		int numVisible = 0;
		int numConstrainedVisible = 0;

		BadGuy badGuyToSpawn = m_badGuys[m_badGuyIndex];

		// numVisible counts paths in use; numConstrainedVisible counts free paths that accept the
		// next copy's class.
		foreach( BadGuyPath path in m_paths )  {
			if( path.IsPathInUse() ) {
				numVisible++;
				continue;
			}
			else if( (path.m_excludeBadGuys & badGuyToSpawn.m_badGuyClass) == 0 ) {
				numConstrainedVisible++;
			}
		}

		// Spawning waits while the in-use cap is reached or while no free path accepts the next
		// copy.
		if( numVisible < m_maxVisible && numConstrainedVisible > 0) {

			m_timeToSpawn -= TimingManager.gameDeltaTime;

			// The timer is skipped when no path is in use, so the next copy spawns on the first
			// frame with an eligible path.
			if( m_timeToSpawn < 0f || numVisible == 0 ) {
				m_timeToSpawn = Random.Range( m_minTimeToSpawn, m_maxTimeToSpawn );

				// spawn bg
				int randomPath = Random.Range( 0, m_paths.Length );
				// Starts at a random index and steps forward, wrapping around, to the first free
				// path that accepts the copy; the check above guarantees one exists, so the loop
				// ends.
				while( m_paths[ randomPath ].IsPathInUse() || (m_paths[ randomPath ].m_excludeBadGuys & badGuyToSpawn.m_badGuyClass) != 0 ) {
					randomPath++;
					if( randomPath >= m_paths.Length ) {
						randomPath = 0;
					}
				}

				m_paths[ randomPath ].AddBadGuyToQueue( m_badGuys[ m_badGuyIndex ] );
				m_badGuyIndex++;
			}
		}
	}

	public int NumVisibleBadguys() {
		if( m_badGuys == null ) {
			return 0;
		}
		int visibleBadguys = 0;
		foreach( BadGuy badGuy in m_badGuys ) {
			if( badGuy.GetHealth().isDead == false && badGuy.gameObject.activeSelf ) {
				visibleBadguys += 1;
			}
		}
		return visibleBadguys;
	}

	/// <summary>
	/// Unlike NumVisibleBadguys, this also counts inactive copies that have not spawned yet, as
	/// long as they are not dead.
	/// </summary>
	public int NumLiveBadguys() {
		if( m_badGuys == null ) {
			return 0;
		}
		int visibleBadguys = 0;
		foreach( BadGuy badGuy in m_badGuys ) {
			if( badGuy.GetHealth().isDead == false ) {
				visibleBadguys += 1;
			}
		}
		return visibleBadguys;
	}

	public bool IsWaveComplete() {
		if( m_badGuys == null ) {
			return true;
		}
		foreach( BadGuy badGuy in m_badGuys ) {
			// The wave is complete only when every copy is both dead and flagged hasBeenRemoved.
			if( badGuy.GetHealth().isDead == false || badGuy.hasBeenRemoved == false ) {
				return false;
			}
		}
		return true;
	}

	public void RandomiseBadGuys() {
		int count = m_badGuyPrefabs.Length;
		// Swaps each slot with a random slot, possibly itself; this changes the order in which
		// copies are created and spawned only if it is called before BeginWave.
		for( int index = 0; index < count; index++ ) {
            int destIndex = Random.Range( 0, count );
			BadGuy saved = m_badGuyPrefabs[index];
			m_badGuyPrefabs[index] = m_badGuyPrefabs[destIndex];
			m_badGuyPrefabs[destIndex] = saved;
        }
	}
}
