/*
 * Presents a newly crafted suit piece. Beginning the section teleports the hero, and two seconds
 * later it locks the thought bubble onto the piece's first cardboard attachment node. Once that
 * lock holds, OnUpdate either shows the crafted message or, if totems can be unlocked, enables
 * them after 1.5 seconds. When the section returns to the foreground, it shows a dialog matching
 * the path taken, and confirming that dialog calls Finish.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class TreehouseShowNewSuitPiece : SectionBase
{
	public GameObject m_debugUIButton;
	public Transform m_playerTransform;
	public ThoughtBubbleTouchControls m_thoughtBubble;

	public TreehouseCutBadge m_craftingSection;
	public SuitCustomizer m_targetSuitCustomizer;

	public TotemUnlocking m_totemUnlocker;

	private ProgressItemSuitComponent m_suitComponent;

	private bool m_totemsShown = false;
	private bool m_bUnlockedTotem = false;

	private bool m_activateButtonOnMoveToForeground = false;

	public override void BeginSection()
	{
		base.BeginSection();

		m_totemsShown = false;
		m_activateButtonOnMoveToForeground = false;

		if(m_playerTransform != null)
		{
			Singleton<TheGame>.Instance.hero.TeleportToTransform(m_playerTransform);		
		}

		// The crafting section must be holding a suit component; otherwise the as cast leaves
		// m_suitComponent null.
		Starship.Assert(m_craftingSection.m_workingCraftableObject is ProgressItemSuitComponent, "Shouldn't be here without suit piece");
		m_suitComponent = m_craftingSection.m_workingCraftableObject as ProgressItemSuitComponent;

		//Wait 2 seconds before locking the suit piece
		Invoke("LockToTargetPiece", 2f);
	}

	void LockToTargetPiece()
	{
		Transform suitPieceTransform = GetSuitTransform(m_suitComponent);
		m_thoughtBubble.lockonTargets = new Transform[] { suitPieceTransform };
		m_thoughtBubble.LockToTarget(true);
	}

	Transform GetSuitTransform(ProgressItemSuitComponent suitPiece)
	{
		List<SuitCustomizer.PieceAttachment> attachList = new List<SuitCustomizer.PieceAttachment>();

		foreach (string suitPieceName in suitPiece.GetSuitPieceNamesIncludingBase())
		{
			attachList.AddRange(m_targetSuitCustomizer.GetCardboardAttachments(suitPieceName));
		}

		// Returns the node of the first attachment found across the piece's names, base included,
		// or null when there is none.
		foreach (SuitCustomizer.PieceAttachment attach in attachList)
		{
			return attach.attachNode;
		}

		return null;
	}

	protected override void OnUpdate()
	{
		// m_totemsShown makes this branch run only once per BeginSection.
		if (m_thoughtBubble.IsLockedOnTarget() && !m_totemsShown)
		{
			m_totemsShown = true;

			Starship.Assert(m_totemUnlocker != null, "Totem unlocker is requied");

			bool hasTotemsToUnlock = m_totemUnlocker.HasTotemsToUnlock();
			m_bUnlockedTotem = false;

			//Just show the confirmation dialog first to inform the user of assembling the suit piece
			if (!hasTotemsToUnlock)
			{
				InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, Finish);
			}
			else
			{		
				//Chance to see the new piece (It was spawned as the level loaded)
				Invoke("ShowTotems", 1.5f);
			}

		}
	}

	void ShowTotems()
	{
		m_bUnlockedTotem = true;

		//Present the Target Totem for activation
		m_activateButtonOnMoveToForeground = true;
		
		m_totemUnlocker.EnableUnlockedTotems(true);

	}

	protected override void MovingToForeground(SectionBase previousSection)
	{
		// m_bUnlockedTotem is true only after ShowTotems has run, so it selects the dialog for the
		// totem path.
		if (m_bUnlockedTotem)
		{
			InfoBox.Instance.ShowConfirmLocalised("SecretEntrance", Finish);
		}
		else
		{
			InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, Finish);
		}
		
		base.MovingToForeground(previousSection);
	}
	
	public override void EndSection()
	{
		if (m_debugUIButton != null)
		{
			m_debugUIButton.SetActive(false);
		}
		m_thoughtBubble.lockonTargets = null;
		m_thoughtBubble.UnlockFromTarget();
	}

	public void Finish()
	{
		m_isActive = false;
	}

	/// <summary>
	/// A UI button with id Finished calls Finish, the same callback the dialogs use.
	/// </summary>
	public override void UIButtonClicked(String id)
	{
		if (id == "Finished")
		{
			Finish();
		}
	}
};
