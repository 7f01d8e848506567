/*
 * Unlocks once m_requiredCompletion reads as Completed. That item is also its only input for
 * dependency ordering.
 */
using UnityEngine;


public class ProgressItemFeatureUnlock : ProgressItem 
{
	public ProgressItem		m_requiredCompletion;

	public override bool RefreshProgress()
	{
		if (m_progressState == ProgressState.Locked && m_requiredCompletion.progressState == ProgressState.Completed)
		{
			m_progressState = ProgressState.Unlocked;
			return true;
		}

		return false;
	}

	public override ProgressItem[] GetInputs()
	{
		return new ProgressItem[] { m_requiredCompletion };
	}
}
