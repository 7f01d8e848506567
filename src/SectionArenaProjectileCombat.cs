/*
 * Runs an arena fight in projectile combat against waves of bad guys. OnAwake gathers child bad
 * guys and paths, and when there is a first wave it keeps, as wave paths, those paths with no bad
 * guys assigned. BeginSection sets the hero's melee stats, facing and start node and starts
 * projectile combat. It then sets up the shooting-gallery camera, starts every path, reports the
 * wave count to the HUD and begins the first wave. Each update runs the paths and moves along the
 * linked waves as each one completes. OnAwake must run before BeginSection.
 */
using UnityEngine;
using System.Collections.Generic;

public class SectionArenaProjectileCombat : SectionBase
{
    BadGuy[]        m_badGuys;
    BadGuyPath[]    m_badGuyPaths;
    /// <summary>
    /// Paths with no bad guys assigned, which are given to each wave; left null when there is no
    /// first wave.
    /// </summary>
    BadGuyPath[]    m_wavePaths;
    public AttackWave m_firstWave;
    AttackWave      m_currentWave;
    
    public AttackWave currentWave {get{return m_currentWave;}}

    
    public BadGuy[] badGuys
    {
        get { return m_badGuys; }
    }

    public BadGuyPath[] badGuyPaths
    {
        get { return m_badGuyPaths; }
    }

    public Transform    m_cameraTarget;
    public Spline       m_cameraSplineMain;
    public Spline       m_cameraSplineCover;
    
    public NavigationNode    m_playerStartNavigationNode;
    
    public Transform m_arenaForwardsTransform;
    public SectionFightBox  m_fightBox;


    /// <summary>
    /// These four values are copied into the hero's melee controller by SetHeroMeleeCombatParams in
    /// BeginSection.
    /// </summary>
    [Group("MeleeParam")]
    public float heroHitPoints = 200f;
    [Group("MeleeParam")]
    public float heroAttackMultiplier =1f;
    [Group("MeleeParam")]
    public float heroDefenceMultiplier = 1f;
    [Group("MeleeParam")]
    public float heroBlockThreshold = 10000f;


    public Vector3 m_cameraOffset = new Vector3(0f, 0.5f, 2f);

    /// <summary>
    /// With an empty list the box keeps whatever bad guys it already had; the box is pushed even if
    /// it is already active.
    /// </summary>
    public override void ActivateFightBox(List<BadGuyInterface> badGuysToFight)
    {
        if (m_fightBox != null)
        {
            if (badGuysToFight.Count > 0)
            {
                m_fightBox.SetBadGuys(badGuysToFight);
            }
            Singleton<TheGame>.Instance.level.PushSection(m_fightBox);
        }
    }
    
    protected override void OnAwake ()
    {
        m_badGuys = GetComponentsInChildren<BadGuy>(true);
        m_badGuyPaths = GetComponentsInChildren<BadGuyPath>(true);

        List<BadGuyPath> temp = new List<BadGuyPath>();

        if (m_firstWave)
        {
            foreach (BadGuyPath path in m_badGuyPaths)
            {
                if (path.m_badGuys.Count == 0)
                {
                    temp.Add(path);
                }
            }
            m_wavePaths = temp.ToArray();

        }
    }

	private void SetHeroMeleeCombatParams(HeroControlScript hero)
	{
		MeleeCombat.HeroMeleeCombat meleeController = hero.GetHeroMeleeCombatController();
		meleeController.hitPoints = this.heroHitPoints;
		meleeController.attackMultiplier = this.heroAttackMultiplier;
		meleeController.defenseMultiplier = this.heroDefenceMultiplier;
		meleeController.blockThreshold = this.heroBlockThreshold;
	}

    public override void BeginSection()
    {
        SpawnEffect.doSpawnEffects = false;
        
        HeroControlScript           hero = Singleton<TheGame>.Instance.hero;
        ProjectileCombat.HeroProjectileCombat m_heroController = hero.GetHeroProjectileCombatController();

        hero.Enable(true);
        
        // m_badGuys is only non-null after OnAwake, and the hero's melee stats are set only in
        // that case.
        if (m_badGuys != null)
        {
            BadGuyInterface[] badGuyInterfaces = new BadGuyInterface[m_badGuys.Length];
            for (int i = 0; i < m_badGuys.Length; ++i)
            {
                badGuyInterfaces[i] = m_badGuys[i];
            }
			SetHeroMeleeCombatParams(hero);
        }
        else
        {
            Starship.LogError("BeginSection was probably called before the section Awoke...");
        }

        
        if (m_arenaForwardsTransform != null)
        {
            m_heroController.desiredOrientation = m_arenaForwardsTransform.rotation;
        }

        // With no node assigned, the child node nearest the hero controller is picked by squared
        // distance, the first one winning ties. With no child nodes it asserts and the null node
        // is passed on.
        if (m_playerStartNavigationNode == null)
        {
            NavigationNode[] playerNavNodes = GetComponentsInChildren<NavigationNode>(true);
            if (playerNavNodes.Length > 0)
            {
                float closestSqDist = float.MaxValue;
                foreach (NavigationNode node in playerNavNodes)
                {
                    Vector3 nodeDiff = node.transform.position - m_heroController.transform.position;
                    float sqDist = nodeDiff.sqrMagnitude;
                    if (sqDist < closestSqDist)
                    {
                        closestSqDist = sqDist;
                        m_playerStartNavigationNode = node;
                    }
                }
            }
            else
            {
                Starship.Assert(false, "this is probably a tutorial (" + name +") - it must have it's nav nodes as children");
            }
        }
        
        
        m_heroController.SetStartNavigationNode(m_playerStartNavigationNode);
        hero.BeginProjectileCombat();
        
        base.BeginSection();
        
        ShootingGalleryCamera shootingGalleryCamera = ShootingGalleryCamera.GetActiveInstance();
        if (shootingGalleryCamera)
        {
            if (m_arenaForwardsTransform != null)
            {
                // Arena forward in world space: the rotation applied to local +Z.
                shootingGalleryCamera.SetClosestPointRayDirection(m_arenaForwardsTransform.rotation*Vector3.forward);
            }
            
            if (m_cameraTarget)
            {
                shootingGalleryCamera.SetTarget(m_cameraTarget);
            }
            shootingGalleryCamera.SetSplines(m_cameraSplineMain, m_cameraSplineCover);
        }
        
        foreach (BadGuyPath path in m_badGuyPaths)
        {
            path.OnStart();
        }
        
   
        // Below phase 5, the wave chain is walked and each wave is checked, stopping at 20. A
        // chain of 3 gives 3, while a longer or looping chain gives 20. From phase 5 on, a total
        // of 1 is reported.
        int numWavesToContain = 0;
        if (HUDSettings.CurrentPhase < 5)
        {
            for (AttackWave wave = m_firstWave; wave != null && numWavesToContain < 20; wave = wave.m_nextWave)
            {
                wave.CheckIntegrity(m_wavePaths);
                numWavesToContain++;
            }
        }
        else
        {
            numWavesToContain = 1;
        }

        HUDSettings.SetWaveTotal(numWavesToContain);

        
        m_currentWave = m_firstWave;
        // Waves begin only when the arena has at least one path; OnUpdate uses the same guard.
        if (m_currentWave && m_badGuyPaths.Length > 0)
        {
            m_currentWave.BeginWave(m_wavePaths);
        }
    }
    
    protected override void OnUpdate ()
    {
        HeroControlScript   hero = Singleton<TheGame>.Instance.hero;
        
        ShootingGalleryCamera shootingGalleryCamera = ShootingGalleryCamera.GetActiveInstance();
        if (shootingGalleryCamera != null)
        {
            shootingGalleryCamera.inCover = hero.IsInCover();
        }
        else
        {
            // Without a shooting-gallery camera, the shoulder camera's offset is reapplied each
            // frame.
            ShoulderCam shoulderCam = Singleton<CameraManager>.Instance.GetCurrentCamera() as ShoulderCam;
            if (shoulderCam)
            {
                shoulderCam.targetOffset = m_cameraOffset;
            }
        }
        foreach (BadGuyPath path in m_badGuyPaths)
        {
            path.OnUpdate();
        }

        if (m_currentWave && m_badGuyPaths.Length > 0)
        {
            m_currentWave.OnUpdate();
            if (m_currentWave.IsWaveComplete())
            {
                // The finished wave ends before the next one begins. A null next wave ends the
                // chain, after which AreWavesComplete returns true.
                m_currentWave.EndWave();
                m_currentWave = m_currentWave.m_nextWave;
                if (m_currentWave)
                {
                    m_currentWave.BeginWave(m_wavePaths);
                }
            }
        }

        base.OnUpdate();
    }

    /// <summary>
    /// In the background only the paths update; waves do not advance.
    /// </summary>
    protected override void OnUpdateBackground()
    {
        foreach (BadGuyPath path in m_badGuyPaths)
        {
            path.OnBackgroundUpdate();
        }
    }

    public override void EndSection()
    {
        HeroControlScript   hero = Singleton<TheGame>.Instance.hero;
        
        hero.EndProjectileCombat();
        
        // This is recorded only when a phase is set and the hero is alive. For m_PhaseUnlock 2,
        // the key ends in "_Phase3", is stored as 1, and the level-complete display gets 3.
        if (m_PhaseUnlock > -1 && (!Singleton<TheGame>.Instance.hero.GetHealth().isDead))
        {
            HUDSettings.Instance.m_LevelStartEnd.ShowLevelComplete(m_PhaseUnlock + 1);

            SaveData.SetInt(LevelLoad.CurrentLevel.ToString() + "_Phase" + (m_PhaseUnlock + 1).ToString(),1);
        }

        // Entries that compare as null are skipped.
        for (int i = 0; i < m_badGuys.Length; ++i)
        {
            if (m_badGuys[i] != null)
            {
                m_badGuys[i].DestroyHeldMissile();
            }
        }

        ProjectileManager.ActiveInstance.DestroyActiveProjectiles(null);
        if (m_currentWave)
        {
            m_currentWave.EndWave();
        }
        
        base.EndSection();
    }

    /// <summary>
    /// True when no wave is left, or when the current wave is complete and is the last one. A
    /// complete wave that still has a next wave returns false until OnUpdate moves on.
    /// </summary>
    public bool AreWavesComplete()
    {
        if (m_currentWave == null)
        {
            return true;
        }

        if (m_currentWave.IsWaveComplete())
        {
            return m_currentWave.m_nextWave == null;
        }
        return false;
    }

    /// <summary>
    /// This clears held missiles and live projectiles as EndSection does, but leaves the current
    /// wave running.
    /// </summary>
    protected override void MovingToBackground()
    {
        for (int i = 0; i < m_badGuys.Length; ++i)
        {
            if (m_badGuys[i] != null)
            {
                m_badGuys[i].DestroyHeldMissile();
            }
        }

        ProjectileManager.ActiveInstance.DestroyActiveProjectiles(null);
    }

    /// <summary>
    /// Every gesture goes to the hero; the base handler is not called.
    /// </summary>
    public override void HandleGesture(Gesture gesture)
    {
        Singleton<TheGame>.Instance.hero.HandleGesture(gesture);
    }

    protected override void MovingToForeground(SectionBase previousSection)
    {
        // BeginSection reads this phase to choose how many waves to count.
        HUDSettings.CurrentPhase = m_PhaseUnlock;
    }

}
