/*
 * Extends the crafted-item cutscene so that "fire_primary_weapon" fires one player projectile from
 * the muzzle toward a target and spawns a muzzle effect. Both are moved to the
 * "WorldThroughPortalAndRealWorld" layer. The level 2 projectile is chosen when that upgrade is
 * completed. BeginSection rebuilds the projectile pools before running the base setup.
 */
using UnityEngine;

public class CraftedPrimaryFireItemCutsceneSection : CraftedItemCutsceneSection
{
    public Transform m_primaryWeaponMuzzle = null;
    public Transform m_weaponTarget = null;
    public GameObject m_weaponFireEffectsPrefab = null;

    public override void HandleAnimationEvent(string ev)
    {
        switch (ev)
        {
            case "fire_primary_weapon":
                // An empty array means no colliders are excluded for this projectile.
                Collider[] ignoreColliders = new Collider[0];
                GameData gameData = GameData.Get();
                ProjectileType projectileType = ProjectileType.PlayerProjectile;
                // Only the Completed state selects PlayerProjectileLvl2; any other state keeps
                // PlayerProjectile.
                ProgressItem primaryFire = gameData.GetProgressItem<ProgressItem>("Upgrade_PrimaryFire_Lvl2");
                if (primaryFire.progressState == ProgressItem.ProgressState.Completed)
                {
                    projectileType = ProjectileType.PlayerProjectileLvl2;
                }

                ProjectileBase projectile = Singleton<TheGame>.Instance.projectileManager.CreateProjectile(projectileType, m_anim.gameObject, m_primaryWeaponMuzzle, m_weaponTarget, ignoreColliders);

                // Passing true includes inactive children, so every object under the projectile
                // gets the layer.
                Transform[] trans = projectile.GetComponentsInChildren<Transform>(true);
                int uiLayer = LayerMask.NameToLayer("WorldThroughPortalAndRealWorld");
                foreach (Transform t in trans)
                {
                    t.gameObject.layer = uiLayer;
                }

                GameObject fireEffects = Instantiate(m_weaponFireEffectsPrefab, m_primaryWeaponMuzzle.position, m_primaryWeaponMuzzle.rotation) as GameObject;
                trans = fireEffects.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in trans)
                {
                    t.gameObject.layer = uiLayer;
                }
                // The effect is parented to the runtime root instead of the muzzle, so it does not
                // follow the animation, and it is destroyed after 4 seconds.
                fireEffects.transform.parent = RuntimeObjects.GetRootObject().transform;
                Destroy(fireEffects, 4.0f);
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
        // Adds nothing to the base class; the screen override is restored there.
        base.EndSection();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }
}
