/*
 * Sets its state to m_stateOnTrue once all, or any one, of its listed requirements reach their
 * required state. The requirements' items serve as its inputs.
 */
using UnityEngine;

public class ProgressItemMulti : ProgressItem 
{
	[System.Serializable]
	public class Requirement
	{
		public ProgressItem		m_item;
		public ProgressState	m_requiredState = ProgressState.Completed;
	}

	public Requirement[]	m_requirements;
	public ProgressState	m_stateOnTrue;

	public enum Operation
	{
		RequireAll,
		RequireAny,
	};

	public Operation		m_operation;

	public override bool RefreshProgress()
	{
		if(m_progressState == m_stateOnTrue)
			return false;

		int subcount = 0;
		foreach (Requirement item in m_requirements)
		{
			// This compares enum order, so Completed also satisfies an Unlocked requirement.
			if (item.m_item.progressState >= item.m_requiredState)
			{
				++subcount;
			}
		}

		// For example, with 3 requirements and 2 met, RequireAll needs 3 and fails, while
		// RequireAny needs 1 and passes.
		int required = (m_operation == Operation.RequireAll) ? m_requirements.Length : 1;
		if (subcount >= required)
		{
			m_progressState = m_stateOnTrue;
			return true;
		}

		return false;
	}

	public override ProgressItem[] GetInputs()
	{
		ProgressItem[] res = new ProgressItem[m_requirements.Length];

		for (int i = 0; i < res.Length; i++)
		{
			res[i] = m_requirements[i].m_item;
		}

		return res;
	}

}
