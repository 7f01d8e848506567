using UnityEngine;

public class ProgressItemCraftMaterial : ProgressItem 
{
	public ProgressItemPlaypoints	m_playpoints;
	public int						m_playPointsRequired;	// Required to unlock.
	public ProgressItem				m_forcedUnlockRequirement;
	public int						m_unlockOrderPointsOffset = 0;		// For unlocking purpose, we will subtract (or add) this amount from the playpoints when looking for a match, e.g. to have certain materials unlock at the same time.
	public bool						m_isPieceBase = false;
	public CraftPieceRootMarker		m_rawObjectPrefab;

	public int playPointsRequired
	{
		get
		{
			return m_playPointsRequired;
		}
	}

	public override bool RefreshProgress()
	{
		// A forced requirement overrides play points entirely: the material then unlocks only once
		// that item is Completed.
		if (m_forcedUnlockRequirement != null)		// If we have forced requirements, they alone dictate the unlock
		{
			if (m_progressState == ProgressState.Locked && m_forcedUnlockRequirement.progressState == ProgressState.Completed)
			{
				m_progressState = ProgressState.Unlocked;
				return true;
			}
			return false;
		}

		// Unlocking only moves Locked to Unlocked; a later drop in play points never re-locks.
		if (m_progressState == ProgressState.Locked && m_playpoints.m_numPlaypoints >= playPointsRequired)
		{
			m_progressState = ProgressState.Unlocked;
			return true;
		}

		return false;
	}

	public override ProgressItem[] GetInputs()
	{
		return new ProgressItem[] { m_playpoints };
	}

	public override int GetLocalOrder()
	{
		// Sort key, not the unlock threshold: with 30 required and an offset of -10 it sorts
		// alongside materials needing 20.
		return playPointsRequired + m_unlockOrderPointsOffset;
	}
}
