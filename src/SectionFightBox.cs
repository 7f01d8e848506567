/*
 * Runs a melee encounter between the hero and a list of bad guys. BeginSection needs that list set
 * and non-empty. It puts the hero and each bad guy into melee mode, places the box at the hero,
 * turns the hero toward the first bad guy and points the fight camera at it. Each OnUpdate
 * retargets the camera and applies either the death slowdown or impact freeze recovery to every
 * combatant's animation speed. It then detects the end of combat and, after a countdown, clears
 * m_isActive. EndSection takes everyone out of melee mode and reports a win to the HUD.
 */
using System.Collections.Generic;
using UnityEngine;
using MeleeCombat;

/// /////////////////////////
/// SectionFightBox
/// Section implementation for setting up and running a FightBox
/// /////////////////////////

public class SectionFightBox : SectionBase
{
    /// <summary>
    /// Set through SetBadGuys or the inspector before BeginSection; every loop in the class walks
    /// this list.
    /// </summary>
    public List<BadGuyInterface> theBadGuys = null;
    private BadGuyInterface currentAttacker = null;
    public Vector3 initialRotation;
    [Range(0.0f, 0.02f)]
    public float m_impactFreezeRecoverySpeed = 0.005f;
    [Range(0.0f, 0.5f)]
    public float m_impactFreezeDuration = 0.15f;
    [Range(0.0f, 0.5f)]
    public float m_impactFreezeAnimSpeed = 0.0f;
    private float m_impactFreezeTimer = 0.0f;
    private float m_animFreezeSpeed;
    private bool endCombat = false;
    private float endCombatTime;
    private bool m_bWonFight = false;

    public void SetBadGuys(List<BadGuyInterface> BadGuys)
    {
        theBadGuys = BadGuys;
    }

	public void PauseCombat(bool pause)
	{
		if (theBadGuys != null && theBadGuys.Count > 0)
		{
			foreach (BadGuy badGuy in theBadGuys)
			{
				badGuy.GetMeleeCombat().PauseCombat(pause);
			}
		}
	}
	
    public BadGuyInterface GetCurrentCombatant()
    {
        return Singleton<TheGame>.Instance.hero.GetHeroMeleeCombatController().GetCurrentCombatant();
    }

    public void ShowHUD()
    {
        HUDSettings.ShowFightboxHUD();
    }

    public override void BeginSection()
    {
        endCombat = false;
        endCombatTime = 5.0f;

        // With no bad guys the method returns before base.BeginSection, so the section is not
        // started and no HUD or melee mode is set up.
        if (theBadGuys.Count == 0)
        {
            return;
        }
        Invoke("ShowHUD", 0.5f);
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        theHero.BeginMeleeCombat();
        theHero.GetHeroMeleeCombatController().SetCombatants(theBadGuys);

        // Place 'at' hero, then we apply rotation locally     
        gameObject.transform.position = theHero.transform.position;
        Starship.Log("SectionFightBox::BeginSection @ pos: "+ gameObject.transform.position.ToString());
        // The first bad guy is the one faced and followed by the camera; the look point takes the
        // hero's height, so the hero turns only around the vertical axis.
        currentAttacker = theBadGuys[0];
        Vector3 look = currentAttacker.GetTransform().position;
        look.y = theHero.transform.position.y;
        theHero.transform.LookAt(look);
        foreach (BadGuyInterface guy in theBadGuys)
        {
            guy.BeginMeleeCombat();
        }

        // This element of the fightbox alignment has to be hand set to make them work correctly
        // This is represented via the data fields in BadGuy, PlayerRootController, and SectionFightBox
        Quaternion baseRot = theHero.transform.rotation;
        Quaternion modTransformWorld = Quaternion.Euler(initialRotation);
        // The box takes the hero's facing, then initialRotation on top in its local frame.
        gameObject.transform.rotation = baseRot*modTransformWorld;
        theHero.rigidbody.isKinematic = true;
        MeleeCombat.FightCam FC = sectionCamera as MeleeCombat.FightCam;
        if (FC)
        {
            FC.SetTarget(currentAttacker.GetMeleeCombat().GetCameraTarget());
        }
        base.BeginSection();

        // reset flags for deaths
        m_impactFreezeTimer = 0.0f;
        m_bWonFight = false;
    }

    public override void EndSection()
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        
        theHero.EndMeleeCombat();

        foreach (BadGuyInterface guy in theBadGuys)
        {
            guy.EndMeleeCombat();
        }

        TimingManager.SetTimeScale(1.0f, 1.0f);
        HUDSettings.HideFightboxHUD(m_bWonFight);
        base.EndSection();
    }

    public void StartImpactFreeze()
    {
        m_impactFreezeTimer = m_impactFreezeDuration;
        m_animFreezeSpeed = m_impactFreezeAnimSpeed;
        foreach (BadGuyInterface guy in theBadGuys)
        {
            guy.GetMeleeCombat().SetAnimSpeed(m_animFreezeSpeed);
        }
        Singleton<TheGame>.Instance.hero.GetComponent<MeleeCombatBase>().SetAnimSpeed(m_animFreezeSpeed);
    }

    public void InsertAttack(int attackerIndex, CombatAttack attack)
    {
        // Indexes at or past the count are ignored.
        if (theBadGuys.Count > attackerIndex)
        {
            HeroMeleeCombat theHeroMeleeCombatController = Singleton<TheGame>.Instance.hero.GetHeroMeleeCombatController();
            BadGuyMeleeCombat enemy = theBadGuys[attackerIndex].GetMeleeCombat();
            enemy.DoAttack(attack, theHeroMeleeCombatController);
        }
    }

    protected override void OnUpdate()
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        HeroMeleeCombat combo = theHero.GetComponent<HeroMeleeCombat>();
        MeleeCombat.FightCam FC = Singleton<CameraManager>.Instance.GetCurrentCamera() as MeleeCombat.FightCam;
        if (FC)
        {
            if (combo.isDead)
            {
                FC.SetTarget(combo.GetCameraTarget());
            }
            else
            {
                FC.SetTarget(currentAttacker.GetMeleeCombat().GetCameraTarget());
            }
        }

        // Global implementation of death slowdown:
        // when the player is dead, then reduce the anim speed to zero over X frames
        if (combo.isDead)
        {
            // Drops 0.02 each frame to a floor of 0.1, so from full speed it takes 45 frames; the
            // rate counts frames, not time.
            float animSpeed = combo.GetAnimSpeed();
            animSpeed -= 0.02f;
            if (animSpeed < 0.1f)
            {
                animSpeed = 0.1f;
            }
            foreach (BadGuyInterface guy in theBadGuys)
            {
                guy.GetMeleeCombat().SetAnimSpeed(animSpeed);
            }
            combo.SetAnimSpeed(animSpeed);
        }
        else if (m_impactFreezeTimer > 0.0f)
        {
            m_impactFreezeTimer -= TimingManager.gameDeltaTime;

            if (m_impactFreezeTimer <= 0.0f)
            {
                m_impactFreezeTimer = 0.0f;
                m_animFreezeSpeed = 1.0f;
            }
            else
            {
                // Closes the gap to speed 1 by the recovery fraction each frame. Example: from
                // speed 0 with recovery 0.005 it goes 0.005, then 0.009975; over 0.15 seconds at
                // 60 frames per second it reaches about 0.044, then the timer ending snaps it to
                // 1.
                float t = 1.0f - m_animFreezeSpeed;
                t *= (1.0f - m_impactFreezeRecoverySpeed);
                m_animFreezeSpeed = 1.0f - t;
            }

            foreach (BadGuyInterface guy in theBadGuys)
            {
                guy.GetMeleeCombat().SetAnimSpeed(m_animFreezeSpeed);
            }
            combo.SetAnimSpeed(m_animFreezeSpeed);
        }

        if (!endCombat)
        {
            // Combat ends when the hero is dead or when every bad guy is dead; only the second
            // case counts as a win for the HUD.
            endCombat = combo.isDead;
            if (!endCombat)
            {
                endCombat = true;
                foreach (BadGuyInterface trainer in theBadGuys)
                {
                    endCombat &= trainer.GetMeleeCombat().isDead;
                }

                if (endCombat)
                {
                    m_bWonFight = true;
                }
            }
        }
        else
        {
            // Count down the end of the section to allow the death animation to play through (or just a victory dance)
            endCombatTime -= TimingManager.gameDeltaTime;

            // endCombatTime is set to 5 in BeginSection, so the section lingers five seconds of
            // game time after combat ends.
            if (endCombatTime < 0.0f)
            {
                m_isActive = false;
            }
        }
    }
}
