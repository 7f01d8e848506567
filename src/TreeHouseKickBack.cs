/*
 * Plays the kick-back when the player is thrown out of a level. BeginSection enables the portal
 * warp, records the kick-back camera's pose, teleports the hero, triggers the knock-down animation
 * and pushes that camera. Update drives animator speed from a curve while drifting the camera.
 * When the curve passes 0.99 it pops the camera, restores its pose, and schedules the portal
 * shrink at 0.7 s and docking at 8 s. Docking ends the section.
 */
using UnityEngine;


public class TreeHouseKickBack : SectionBase
{
	public Transform kickoutOfGameStartTransform;
	public ThoughtBubbleTouchControls thoughtBubble;
	public Transform thoughtBubbleFramingTransform;
    public Transform thoughtBubbleFramingTransformShrunk;
    public SuitTransformWipe wipeControl;
	
	/// <summary>
	/// Setting this replays the kick-back on the next Update.
	/// </summary>
	public bool triggerKickBack;
	public CameraBase kickBackCamera;
	
	float kickBackTime;
	
	bool doingKickBack;
	
	public AnimationCurve kickBackSpeedCurve;

    Vector3 kickBackCamStartPosition;

    Quaternion kickBackCamStartRotation;
	
	
	 public override void BeginSection()
    {
        wipeControl.SetEnablePortalClipAndWarp(true);
        // Captured before the first setup so every run starts from the same pose.
        kickBackCamStartPosition = kickBackCamera.transform.position;
        kickBackCamStartRotation = kickBackCamera.transform.rotation;
        base.BeginSection();
        SetupKickoutofGame();
	}

	void SetupKickoutofGame()
	{
	    HeroControlScript hero = Singleton<TheGame>.Instance.hero;
		thoughtBubble.ActivateCinematic(thoughtBubbleFramingTransform, true, 1, false);
		hero.TeleportToTransform(kickoutOfGameStartTransform);
		Animator animator = hero.GetComponent<Animator>();
		animator.SetTrigger("BeginKnockDown");
		
		doingKickBack = true;
		kickBackTime = 0;

        kickBackCamera.transform.position = kickBackCamStartPosition;
        kickBackCamera.transform.rotation = kickBackCamStartRotation;
        Singleton<CameraManager>.Instance.PushCamera(kickBackCamera);
	}

	public override void EndSection() 
	{
		GameGlobals ggg = GameGlobals.Get();

        wipeControl.SetEnablePortalClipAndWarp(false);
        (nextSection as TreeHouseWalkOutside).DontTeleportToStart();
		base.EndSection();

	}

	void ShrinkPortal()
	{
		thoughtBubble.ActivateCinematic(thoughtBubbleFramingTransformShrunk, false, 0.06f, false);
	}
	
	void DockPortal()
	{
		thoughtBubble.ResetToDocked(1);
		// Docking is what ends the section, eight seconds after the kick-back finishes.
		m_isActive = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (triggerKickBack)
		{
			triggerKickBack = false;
			SetupKickoutofGame();
		}
		
		if (doingKickBack)
		{
			HeroControlScript hero = Singleton<TheGame>.Instance.hero;
			Animator animator = hero.GetComponent<Animator>();
			float ft = kickBackSpeedCurve.Evaluate(kickBackTime);
			animator.speed = ft;
				
			// Rises 0.05 units and pitches by one degree per second for as long as the kick-back
			// runs.
			kickBackCamera.transform.position += Vector3.up * Time.deltaTime * (1f/20f);
			kickBackCamera.transform.rotation = Quaternion.Euler(-Time.deltaTime * 1f, 0, 0) * kickBackCamera.transform.rotation;
			
			// Finishing depends on the curve exceeding 0.99; if it never does, this branch keeps
			// running.
			if (ft > 0.99f)
			{
				doingKickBack = false;
				Invoke("ShrinkPortal", 0.7f);
				Invoke("DockPortal", 8);
                Singleton<CameraManager>.Instance.PopCamera();

                kickBackCamera.transform.position = kickBackCamStartPosition;
                kickBackCamera.transform.rotation = kickBackCamStartRotation;
			}

			kickBackTime += Time.deltaTime;
		}
	}
}
