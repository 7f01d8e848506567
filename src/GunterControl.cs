/*
 * Adds a charge-up phase to an enemy's shot. When FireAtTarget runs, it attaches a pooled effect
 * to the weapon muzzle and starts a random charge sound there, holding both in fields. One of
 * three points later releases them: the main animation layer entering Shot returns the effect
 * after a configurable delay, a "shoot" animation event returns it at once, and disabling the
 * object stops only the sound. Each point nulls what it releases, so later points skip it.
 */
using UnityEngine;

public class GunterControl : BadGuy {
    public GameObject m_chargeWeaponEffectsPrefab = null;
    public float m_chargeWeaponEffectDestroyDelay;
    public string[] m_chargeWeaponSoundIds = null;
    private GameObject m_chargeWeaponEffectsInstance = null;
    private SoundEffectManager.Emitter m_emitter = null;

    protected override void OnAwake() {
        base.OnAwake();
    }

    protected override void OnDisable() {
        if (this.m_emitter != null) {
            Singleton<SoundEffectManager>.Instance.StopClip(this.m_emitter, 0.0f);
            this.m_emitter = null;
        }
        base.OnDisable();
    }

    protected override void OnUpdate() {
        // This runs every update, so while the layer stays in Shot the checks repeat but find the
        // fields already null after the first pass.
        if (this.m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Shot) {
            if (this.m_emitter != null) {
                Singleton<SoundEffectManager>.Instance.StopClip(this.m_emitter, 0.0f);
                this.m_emitter = null;
            }
            if (this.m_chargeWeaponEffectsInstance != null) {
                Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(this.m_chargeWeaponEffectsInstance, this.m_chargeWeaponEffectDestroyDelay);
                this.m_chargeWeaponEffectsInstance = null;
            }
        }
        base.OnUpdate();
    }

    public override void FireAtTarget(Transform target) {
        base.FireAtTarget(target);
        // When no prefab is set, medium particles are off or the pool is absent, the whole charge
        // setup is skipped, including the sound.
        if (this.m_chargeWeaponEffectsPrefab != null && QualityDetection.enableMediumParticles && Singleton<EffectsPrefabPool>.Exists()) {
            this.m_chargeWeaponEffectsInstance = Singleton<EffectsPrefabPool>.Instance.GetInstance(this.m_chargeWeaponEffectsPrefab.gameObject);
            // Parenting the effect with a zeroed local pose keeps it on the muzzle as the weapon
            // moves.
            this.m_chargeWeaponEffectsInstance.transform.parent = this.m_weaponMuzzleTransform;
            this.m_chargeWeaponEffectsInstance.transform.localPosition = Vector3.zero;
            this.m_chargeWeaponEffectsInstance.transform.localRotation = Quaternion.identity;
            this.m_chargeWeaponEffectsInstance.SetActive(true);
            // This schedules a 5-second return right away, separate from the teardown paths, which
            // may hand the same instance back sooner.
            Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(this.m_chargeWeaponEffectsInstance, 5f);
            this.m_emitter = Singleton<SoundEffectManager>.Instance.PlayRandomClip(this.m_chargeWeaponSoundIds, 1f, false, this.m_weaponMuzzleTransform, true);
            // The emitter is locked only when a clip actually started.
            if (this.m_emitter != null)
                this.m_emitter.isLocked = true;
        }
    }

    protected override void HandleAnimationEvent(string ev) {
        base.HandleAnimationEvent(ev);
        if (ev != null) {
            // Only "shoot" releases the charge, and null or other events end after the base
            // handler.
            if (!(ev == "shoot"))
                return;
            if (this.m_chargeWeaponEffectsInstance != null) {
                Singleton<EffectsPrefabPool>.Instance.ReturnInstance(this.m_chargeWeaponEffectsInstance);
                this.m_chargeWeaponEffectsInstance = null;
            }
            if (this.m_emitter == null)
                return;
            Singleton<SoundEffectManager>.Instance.StopClip(this.m_emitter, 0.0f);
            this.m_emitter = null;
        }
    }

    protected override void Reset() {
        base.Reset();
    }
}
