/*
 * Extends the crafted-item cutscene so that "spawn_secondary_weapon" creates a mortar projectile
 * at 0.75 scale, attached to the weapon anchor, with spawn particles as its child, all on the
 * "WorldThroughPortal" layer. The level 2 mortar is chosen when that upgrade is completed. Both
 * objects are kept in fields so that "destroy_secondary_weapon" or EndSection can remove them.
 * BeginSection rebuilds the projectile pools first.
 */
using UnityEngine;

public class CraftedSecondaryFireItemCutsceneSection : CraftedItemCutsceneSection {
    public Transform m_secondaryWeaponAnchor = null;
    public GameObject m_spawnEffectsPrefab = null;
    private ProjectileBase m_projectile = null;
    private GameObject m_particles = null;

    public override void HandleAnimationEvent(string ev)
    {
        switch (ev)
        {
            case "spawn_secondary_weapon":
                Collider[] ignoreColliders = new Collider[] { };
                GameData gameData = GameData.Get();
                // Only the Completed state selects PlayerMortarLvl2; otherwise the level 1 mortar
                // is used.
                ProjectileType projectileType = ProjectileType.PlayerMortarLvl1;
                ProgressItem primaryFire2 = gameData.GetProgressItem<ProgressItem>("Upgrade_SecondaryFire_Lvl2");
                if (primaryFire2.progressState == ProgressItem.ProgressState.Completed)
                {
                    projectileType = ProjectileType.PlayerMortarLvl2;
                }

                // The projectile is created with no target, then shrunk and parented to the anchor
                // so it moves with the animated anchor.
                ProjectileBase projectile = Singleton<TheGame>.Instance.projectileManager.CreateProjectile(projectileType, m_anim.gameObject, m_secondaryWeaponAnchor, null, ignoreColliders);
                projectile.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                projectile.transform.parent = m_secondaryWeaponAnchor.transform;
                m_projectile = projectile;
                projectile.m_detonateParticlesPrefab = null;

                // Passing true includes inactive children, so the whole projectile hierarchy is
                // moved to the portal layer.
                Transform[] trans = projectile.GetComponentsInChildren<Transform>(true);
                int uiLayer = LayerMask.NameToLayer("WorldThroughPortal");
                foreach (Transform t in trans)
                {
                    t.gameObject.layer = uiLayer;
                }

                GameObject particles = Instantiate(m_spawnEffectsPrefab, m_secondaryWeaponAnchor.position, m_secondaryWeaponAnchor.rotation) as GameObject;
                trans = particles.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in trans)
                {
                    t.gameObject.layer = uiLayer;
                }
                // The particles become a child of the projectile, but they are also stored in
                // their own field so they can be destroyed separately.
                particles.transform.parent = projectile.transform;
                m_particles = particles;
                break;

            case "destroy_secondary_weapon":
                if(m_projectile != null)
                {
                    m_projectile.DestroyProjectile(false);
                    // Clearing the reference stops EndSection from destroying the same projectile
                    // a second time.
                    m_projectile = null;
                }
                if(m_particles != null)
                {
                    Destroy(m_particles);
                }
                break;

        }

        base.HandleAnimationEvent(ev);
    }

    public override void BeginSection()
    {
        // The lifetime of structs allocated in the memory pool is limited to the scene,
        // so renew the projectile memory pool whenever a cutscene starts.
        
        Singleton<TheGame>.Instance.projectileManager.RebuildProjectilePools();

        base.BeginSection();
        
    }

    public override void EndSection()
    {
        // This handles a section that ends before "destroy_secondary_weapon" fires, so the
        // attached weapon and its particles do not outlive the cutscene.
        if (m_projectile != null)
        {
            m_projectile.DestroyProjectile(false);
            m_projectile = null;
        }
        if (m_particles != null)
        {
            Destroy(m_particles);
        }

        base.EndSection();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
