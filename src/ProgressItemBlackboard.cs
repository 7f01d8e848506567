/*
 * Progress item with no inputs that marks itself Completed on every refresh, writing the field
 * directly so nothing is saved.
 */
using UnityEngine;

public class ProgressItemBlackboard : ProgressItemCraftableBase
{
	public GameObject	m_blackboardObject;

	public override bool RefreshProgress()
	{
		m_progressState = ProgressState.Completed;

		return false;
	}

	public override ProgressItem[] GetInputs()
	{
		return new ProgressItem[0];
	}

}
