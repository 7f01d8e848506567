using UnityEngine;
using System.Collections.Generic;

public class ProgressItemSuitComponent : ProgressItemCraftableBase {
	public ProgressItemCraftMaterial[]	m_requiredCraftMaterials;
	
	public enum BodyLocation
	{
		Head,
		LeftArm,
		RightArm,
		Chest,
		Belt,
		LeftLeg,
		RightLeg,
		ChestBadge
	}
	
	public BodyLocation m_BodyLocation;

	public Achievements.Achieved m_Achievement = Achievements.Achieved.NONE;

	public string m_craftedMessage;

	public string[]                m_suitPieceNames;

	public string CraftedMessage {
		get { return m_craftedMessage; }
	}

	public string[] GetSuitPieceNamesIncludingBase()
	{
		List<string> suitnames = new List<string>(m_suitPieceNames);
		ProgressItemSuitComponent baseSuitComp = m_baseSuitPiece;
		int helpSafety = 0;
		// Walks the base chain collecting names; the assert stops runaway loops from a cycle after
		// 100 steps.
		while(baseSuitComp != null)
		{
			suitnames.AddRange(baseSuitComp.m_suitPieceNames);
			baseSuitComp = baseSuitComp.m_baseSuitPiece;
			Starship.Assert(helpSafety++ < 100, "Base piece recursion depth exceeded");
		}
		return suitnames.ToArray();
	}

	public bool					m_onlyUseColouringKit;				// If true, build mode will only allow colour changes - other modes like sticking on stickers are not allowed

	public override bool RefreshProgress()
	{
		if (m_progressState == ProgressState.Locked)
		{
			foreach(ProgressItemCraftMaterial mat in m_requiredCraftMaterials)
			{
				// Every material must be Completed, not merely Unlocked, and an empty list unlocks
				// immediately.
				if(mat.progressState != ProgressState.Completed)
					return false;
			}
			// Unlike the other items this goes through the setter, which triggers a dependency
			// refresh and a save from within a refresh.
			progressState = ProgressState.Unlocked;
			return true;
		}

		return false;
	}

	public override int GetLocalOrder()
	{
		int maxOrderNum = 0;
		foreach (ProgressItemCraftMaterial mat in m_requiredCraftMaterials)
		{
			// Note that most of the items on a piece will have the same order, but it's possible that one of them will be set off 
			maxOrderNum = Mathf.Max(maxOrderNum, mat.GetLocalOrder());
		}
		return maxOrderNum;
	}

	public override ProgressItem[] GetInputs()
	{
		return System.Array.ConvertAll(m_requiredCraftMaterials, (ProgressItemCraftMaterial item) => (ProgressItem)item);
	}

	/// <summary>
	/// Once completed, returns the first completed multi item that lists this piece, or this piece
	/// when there is none.
	/// </summary>
	public ProgressItem GetCompletedItem_ReadTheComments()
	{
		if (m_progressState != ProgressState.Completed)
		{
			return this;
		}

		ProgressItemMulti[] multis = GameData.Get().GetAllProgressItems<ProgressItemMulti>();
		foreach (ProgressItemMulti m in multis)
		{
			if (m.progressState != ProgressState.Completed)
			{
				continue;
			}

			foreach (ProgressItemMulti.Requirement req in m.m_requirements)
			{
				if (req.m_item == this)
				{
					return m;
				}
			}
		}

		return this;
	}

	public ProgressItemSuitComponent m_baseSuitPiece;			// If set, this is a variation on another piece, and will have the same unlock status. e.g. OnePocket and TwoPocket
}
