/*
 * Drives a cutscene section whose animation events open, enlarge and close a thought bubble,
 * switch the hero's foot thrusters, and swap the material on a large screen. BeginSection switches
 * the thrusters off, docks the bubble, finds the large screen's UV animator and caches its default
 * controller and material. The "start_screen_override" event then hands the screen to this
 * object's own controller and a per-instance copy of the override material, and EndSection
 * restores the defaults. A lock timer set by the fullscreen event counts down in OnUpdate and then
 * calls GoFullscreen(0) once.
 */
using UnityEngine;

public class CraftedItemCutsceneSection : TreehouseSectionAnimationBase
{
	public ThoughtBubbleTouchControls m_thoughtBubble = null;
	public Transform m_thoughtBubbleFramingTransform = null;
	public MyTonemap m_tonemap = null;
	public TotemUnlocking m_totemUnlocker = null;
	
	public HeroFootThruster m_leftFootThruster = null;
	public HeroFootThruster m_rightFootThruster = null;
	
	/// <summary>
	/// Seconds left before OnUpdate calls GoFullscreen(0.0f); zero or less means nothing is
	/// pending. "fullscreen_playcloud" sets it to 0.6, and the other two bubble events clear it.
	/// </summary>
	private float m_fullscreenThoughtBubbleLockTimer = 0.0f;

    private UVAnimator m_bigScreenUVAnimator = null;
    private UVAnimatorController m_bigScreenUVAnimatorDefaultController = null;
    private UVAnimatorController m_bigScreenUVAnimatorOverrideController = null;
    private Material m_bigScreenUVAnimatorDefaultMaterial = null;
    public Material m_bigScreenUVAnimatorOverrideMaterial = null;
    /// <summary>
    /// When false, "early_end_marker" re-enters HandleAnimationEvent with "fade_section", which no
    /// case here handles, so it falls through to the base class.
    /// </summary>
    [HideInInspector]
    public bool m_wasFirstCrafting = false;

    protected override void OnAwake()
	{
        if (m_bigScreenUVAnimatorOverrideMaterial)
        {
            // Instantiate makes a copy of the material, so the screen override changes this
            // section's copy and not the shared asset.
            m_bigScreenUVAnimatorOverrideMaterial = Instantiate(m_bigScreenUVAnimatorOverrideMaterial) as Material;
        }

		base.OnAwake();
	}
	
	public override void HandleAnimationEvent (string ev)
	{
		switch(ev)
		{
		case "cinematic_playcloud":
                // The save slot screenshot is taken before the bubble opens in cinematic mode over
                // the framing transform that OnUpdate keeps in front of the camera.
                if (Singleton<SaveGameHUD>.Instance)
                    Singleton<SaveGameHUD>.Instance.TakeSlotScreenshot();
                m_thoughtBubble.ActivateCinematic(m_thoughtBubbleFramingTransform, false, 1.0f, true);
			m_fullscreenThoughtBubbleLockTimer = 0.0f;
			break;

		case "fullscreen_playcloud":
                m_thoughtBubble.GoFullscreen(0.97f);
                // The 0.97 transition gets 0.6 seconds before OnUpdate calls GoFullscreen again
                // with 0.
                m_fullscreenThoughtBubbleLockTimer = 0.6f;
			break;

		case "close_playcloud":
                m_thoughtBubble.ResetToDocked(0.0f);
                m_fullscreenThoughtBubbleLockTimer = 0.0f;
			break;
			
		case "early_end_marker":
			if (!m_wasFirstCrafting)
				HandleAnimationEvent("fade_section");
			break;
			
		case "left_thruster_start":
			if(m_leftFootThruster)
				m_leftFootThruster.ActivateThruster(true);
			break;
		case "right_thruster_start":
			if(m_rightFootThruster)
				m_rightFootThruster.ActivateThruster(true);
			break;
		case "thrusters_start":
			if(m_leftFootThruster)
				m_leftFootThruster.ActivateThruster(true);
			if(m_rightFootThruster)
				m_rightFootThruster.ActivateThruster(true);
			break;
		case "thrusters_stop":
			if(m_leftFootThruster)
				m_leftFootThruster.DeactivateThruster();
			if(m_rightFootThruster)
				m_rightFootThruster.DeactivateThruster();
			break;

        case "start_screen_override":
            StartScreenOverride();
            break;

        }
		
		
		// Every event, whether handled above or not, is also passed to the base class.
		base.HandleAnimationEvent (ev);
	}
	
	public override void BeginSection()
	{
	// Ensure the feet thrusters are disabled before the scene starts
		if(m_leftFootThruster)
			m_leftFootThruster.DeactivateThruster();
		if(m_rightFootThruster)
			m_rightFootThruster.DeactivateThruster();
	
		m_fullscreenThoughtBubbleLockTimer = 0;
		m_thoughtBubble.ResetToDocked(1.0f);

        // If no node is found, the screen fields keep their previous values, which are null on a
        // first start, so both override methods return early.
        NodeIdentifier bigScreenUVAnimator = NodeIdentifier.Find("large_screen_uv_animator");
        if (bigScreenUVAnimator)
        {
            GameObject largeScreenObject = bigScreenUVAnimator.gameObject;
            m_bigScreenUVAnimator = largeScreenObject.GetComponent<UVAnimator>();
            m_bigScreenUVAnimatorDefaultController = largeScreenObject.GetComponent<UVAnimatorController>();
            // The override controller sits on this section's own object. It is disabled here and
            // pointed at the screen's UV animator, so it drives the screen only after
            // StartScreenOverride enables it.
            m_bigScreenUVAnimatorOverrideController = GetComponent<UVAnimatorController>();
            if (m_bigScreenUVAnimatorOverrideController)
            {
                m_bigScreenUVAnimatorOverrideController.enabled = false;
                m_bigScreenUVAnimatorOverrideController.m_uvAnimator = m_bigScreenUVAnimator;
            }
            
            // Both overrides always replace binding 0. With any other binding count the default
            // material stays unset and EndScreenOverride returns without restoring anything.
            if (m_bigScreenUVAnimator.m_materialBindings.Length == 1)
            {
                m_bigScreenUVAnimatorDefaultMaterial = m_bigScreenUVAnimator.m_materialBindings[0].m_animatingMaterial;
            }
            else
            {
                Starship.LogError("Can't override the fanstasy-treehouse screen material");
            }
        }

        base.BeginSection();
	}
	
	public override void EndSection()
	{
		m_thoughtBubble.ResetToDocked(0.0f);
        EndScreenOverride();
        base.EndSection();
	}
	
	protected override void OnUpdate()
	{
		if(m_thoughtBubbleFramingTransform != null)
		{
			Quaternion cameraRotation = sectionCamera.GetCameraRotation();
			Vector3 cameraPosition = sectionCamera.GetCameraPosition();
			
			// This places the frame 0.65 units along the camera's view direction and facing the
			// same way. For example, a camera at the origin looking along +Z puts it at (0, 0,
			// 0.65).
			m_thoughtBubbleFramingTransform.position = cameraPosition + cameraRotation * (Vector3.forward * 0.65f);
			
			m_thoughtBubbleFramingTransform.rotation = cameraRotation;
		}
		
		// At 60 frames per second (about 0.0167 seconds each), a 0.6 timer reaches zero after
		// roughly 36 frames. It is then clamped to 0, so the call runs once.
		if(m_fullscreenThoughtBubbleLockTimer > 0.0f)
		{
			m_fullscreenThoughtBubbleLockTimer -= TimingManager.realDeltaTime;
			
			if(m_fullscreenThoughtBubbleLockTimer <= 0.0f)
			{
				m_fullscreenThoughtBubbleLockTimer = 0;
				m_thoughtBubble.GoFullscreen(0.0f);
			}
		}

		base.OnUpdate();
		
	}

    private void StartScreenOverride()
    {
        if (m_bigScreenUVAnimator == null || m_bigScreenUVAnimatorOverrideMaterial == null || m_bigScreenUVAnimatorOverrideController == null)
        {
            return;
        }

        m_bigScreenUVAnimatorDefaultController.enabled = false;
        // The binding and the renderer slot it names must both point at the new material.
        m_bigScreenUVAnimator.m_materialBindings[0].m_animatingMaterial = m_bigScreenUVAnimatorOverrideMaterial;

        // Renderer.materials returns an array copy, so the slot is changed in that copy and the
        // whole array is assigned back.
        Material[] renderMaterials = m_bigScreenUVAnimator.m_renderer.materials;
        renderMaterials[m_bigScreenUVAnimator.m_materialBindings[0].m_materialIndex] = m_bigScreenUVAnimatorOverrideMaterial;
        m_bigScreenUVAnimator.m_renderer.materials = renderMaterials;

        // The reset flag is set before the controller is enabled, so it is already in place when
        // the controller turns on.
        m_bigScreenUVAnimatorOverrideController.m_resetOnEnable = true;
        m_bigScreenUVAnimatorOverrideController.enabled = true;
    }

    private void EndScreenOverride()
    {
        // EndSection always calls this, even when no override was started; in that case it just
        // writes the default material back.
        if (m_bigScreenUVAnimator == null || m_bigScreenUVAnimatorDefaultMaterial == null || m_bigScreenUVAnimatorDefaultController == null || m_bigScreenUVAnimatorOverrideController == null)
        {
            return;
        }

        // This undoes StartScreenOverride in reverse order: the override controller goes off first
        // and the default controller comes back on last.
        m_bigScreenUVAnimatorOverrideController.enabled = false;
        m_bigScreenUVAnimator.m_materialBindings[0].m_animatingMaterial = m_bigScreenUVAnimatorDefaultMaterial;
        Material[] renderMaterials = m_bigScreenUVAnimator.m_renderer.materials;
        renderMaterials[m_bigScreenUVAnimator.m_materialBindings[0].m_materialIndex] = m_bigScreenUVAnimatorDefaultMaterial;
        m_bigScreenUVAnimator.m_renderer.materials = renderMaterials;
        m_bigScreenUVAnimatorDefaultController.enabled = true;
    }
}
