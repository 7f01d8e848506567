/*
 * Keeps a shared list of live enemies and projectiles. Each one is wrapped in a RenderList that
 * caches its aim point, targeting state, camera distance and visibility. Add ignores objects
 * already listed, and Remove, Reset and EndOfScene_Destroy take entries out. The visibility
 * raycast is spread over frames: each entry holds one of five tokens and recasts only on the frame
 * whose counter, advanced in Update, matches its token.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LiveEnemies : Singleton<LiveEnemies>
{
	private const int numTokens = 5;

	public enum EnemyType
	{
		BadGuy,
		BadGuyArmed,
		Projectile,
	};

	public class RenderList
	{
		public GameObject m_obj;
		public EnemyType m_eType;
		public RailEnemyWave.EnemyData m_enemydata;
		public TargetingInfo m_targetingInfo;
		public ProjectileTarget m_aimTarget;
		public BadGuy m_badGuy;
		public bool m_bIsKamikaze;
		private bool m_bIsTargeted;
		public float m_fTargetTimer;
		public float m_fObcsuredTimer;
		private bool m_bAbleToFire;
		private bool m_isObscured;
		private float m_camDist = float.MaxValue;

		/// <summary>
		/// Tokens are handed out round robin, so the first five entries get 0 to 4 and the sixth
		/// gets 0 again.
		/// </summary>
		static private int ms_updateToken = 0;
		private int m_updateToken;

		static public int ms_updateCounter;


		public RenderList(GameObject obj, EnemyType enemytype, RailEnemyWave.EnemyData enemydata = null)
		{
			m_obj = obj;
			m_eType = enemytype;
			m_aimTarget = null;
			m_enemydata = enemydata;

			m_updateToken = ms_updateToken;
			ms_updateToken = (ms_updateToken + 1) % LiveEnemies.numTokens;

			ProjectileTarget[] componentsInChildren = obj.GetComponentsInChildren<ProjectileTarget> (true);
			if(componentsInChildren.Length > 0)
			{
				m_aimTarget = componentsInChildren[0];
			}

			m_targetingInfo = obj.GetComponent<TargetingInfo>();
			m_badGuy = obj.GetComponent<BadGuy>();

			// Forcing the cast gives the entry a real value before its first token frame.
			m_isObscured = IsObscured(true);
		}

		public float camDist
		{
			get { return m_camDist; }
		}

		public bool IsTargeted{
			get{
				return m_bIsTargeted;
			}
			set{
				// The target timer restarts only on a change from untargeted to targeted.
				if(value == true && m_bIsTargeted == false)
				{
					m_fTargetTimer = 0.0f;
				}
				m_bIsTargeted = value;
			}
		}


		public Transform GetTarget()
		{
			if(m_aimTarget != null)
			{
				return m_aimTarget.transform;
			}
			return m_obj.transform;
		}
		/// <summary>
		/// Clears the latch, then checks again at once, so a weapon whose next timer is already
		/// close latches again.
		/// </summary>
		public void HasFired(){
			m_bAbleToFire = false;
			WillFire();
		}

		/// <summary>
		/// Once true, the result stays latched until HasFired. Kamikazes always report true. Other
		/// enemies within m_minimumWeaponFireDistance report false. Beyond that distance, a weapon
		/// latches when its initial delay, or its repeat timer if repeats are left, lies from 0 up
		/// to but not including m_FireWarningTime; for example, 0.6 against 1.0 latches.
		/// </summary>
		public bool WillFire(){
			if(m_bAbleToFire == true)
			{
				return true;
			}

			if(m_obj != null)
			{
				Vector3 vDist = Singleton<TheGame>.instance.hero.transform.position - m_obj.transform.position;
				float fDistToPlayer = vDist.magnitude;
				
				if (fDistToPlayer < LiveEnemies.m_minimumWeaponFireDistance) {
					return m_bIsKamikaze;
				}

				if(m_enemydata != null && m_bIsKamikaze == false){
					foreach(RailEnemyWave.WeaponFireData wfd in m_enemydata.m_weaponFireData){

						if(wfd.m_initialDelayTimer >= 0.0f && wfd.m_initialDelayTimer < LiveEnemies.m_FireWarningTime)
						{
							m_bAbleToFire = true;
							return true;
						}

						if(wfd.m_repeatCount > 0 && wfd.m_repeatTimer >= 0.0f && wfd.m_repeatTimer < LiveEnemies.m_FireWarningTime)
						{
							m_bAbleToFire = true;
							return true;
						}

					}
				}
			}
			return m_bIsKamikaze;
		}

		public bool IsBehind()
		{
			Vector3 vDir = (m_obj.transform.position - Camera.main.transform.position);
			vDir.Normalize();
			float dot = Vector3.Dot(Camera.main.transform.forward, vDir);
			// A dot product of zero or less means the object is 90 degrees or more away from the
			// camera's forward direction.
			return dot <= 0.0f;
		}

		public bool IsActive(){
			if(m_obj == null || m_obj.activeInHierarchy == false)
			{
				return false;
			}
			return true;
		}

		public bool IsObscured(bool forceRaycast = false)
		{
			if(forceRaycast == false && ms_updateCounter != ms_updateToken)
			{
				return m_isObscured;
			}
			m_isObscured = false;
			if(m_obj != null && Camera.main != null)
			{
				RaycastHit hit;
				Vector3 vDir = (GetTarget().position - Camera.main.transform.position);
				// A sphere of radius 0.4 is swept from the camera to the aim point. It counts as
				// cover only when its first hit has SfAttributes with a non-zero SF_ObjectType.
				if (Physics.SphereCast(Camera.main.transform.position, 0.4f, vDir, out hit, vDir.magnitude))
				{
					if (hit.transform.gameObject != null)
					{
						SfAttributes sfa = hit.transform.gameObject.GetComponent<SfAttributes>();
						if (sfa != null && sfa.SF_ObjectType != 0)
						{
							m_isObscured = true;
						}
					}
				}
			}
			return m_isObscured;
		}

		public void Presort()
		{
			if (m_obj == null)
			{
				m_camDist = float.MaxValue;
				return;
			}

			// Squared distance is enough for ordering, and a missing object gets float.MaxValue so
			// it compares as farthest.
			m_camDist = (m_obj.transform.position - Camera.main.transform.position).sqrMagnitude;	
		}
	}

    public List<RenderList> m_LiveEnemies = new List<RenderList>();
	static public float m_FireWarningTime = 1.0f;
	static public float m_minimumWeaponFireDistance = 10.0f;
	public static bool AlreadyListed(GameObject obj)
	{
		if (Instance != null)
		{
			foreach(RenderList rl in Instance.m_LiveEnemies)
			{
				if(rl.m_obj == obj)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	public static void SetHasFired(GameObject obj)
	{
		if (Instance != null)
		{
			foreach(RenderList rl in Instance.m_LiveEnemies)
			{
				if(rl.m_obj == obj)
				{
					rl.HasFired();
				}
			}
		}
	}

    public static void Reset()
    {
        if (Instance != null)
        {
            Instance.m_LiveEnemies.Clear();
        }
    }

	public static void Add(GameObject enemy, EnemyType enemytype, RailEnemyWave.EnemyData enemydata = null)
	{
		if(Instance != null && !AlreadyListed(enemy))
		{
			var liveEnemy = new RenderList(enemy, enemytype, enemydata);
			// A name containing "Kamikaze" overrides the passed type with BadGuyArmed and sets the
			// kamikaze flag.
			if(enemy.name.Contains("Kamikaze"))
			{
				liveEnemy.m_bIsKamikaze = true;
				liveEnemy.m_eType = LiveEnemies.EnemyType.BadGuyArmed;
			}
			Instance.m_LiveEnemies.Add(liveEnemy);
		}
	}

	public static void Remove(GameObject enemy)
	{
		if (Instance != null)
		{
			foreach(RenderList rl in Instance.m_LiveEnemies)
			{
				if(rl.m_obj == enemy)
				{
					Instance.m_LiveEnemies.Remove(rl);
					// Leaving the loop right after Remove avoids enumerating a changed list, and
					// means only the first match is removed.
					break;
				}
			}
		}
	}

    protected void Update()
    {
		RenderList.ms_updateCounter = (RenderList.ms_updateCounter + 1) % numTokens;
    }

    protected override void OnDestroy()
    {
        Singleton<LiveEnemies>.instance = null;
        base.OnDestroy();
    }

    /// <summary>
    /// Drops the list and the static reference without destroying the component.
    /// </summary>
    public static void EndOfScene_Destroy()
    {
        if (Singleton<LiveEnemies>.instance != null)
        {
            Singleton<LiveEnemies>.instance.m_LiveEnemies.Clear();
            Singleton<LiveEnemies>.instance = null;
        }
    }
}
