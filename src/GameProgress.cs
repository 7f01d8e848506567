/*
 * Tracks play points and the tags they unlock. Each named group of items is merged into one array
 * sorted by the points each item needs. Setting the points or adding a group rebuilds the tag list
 * from every item whose threshold is met, so progressTags stays null until one of those happens.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameProgress 
{
	[System.Serializable]
	public class ProgressItem
	{
		public string m_itemID;
		public int m_playPointsNeeded;
		public Object m_craftMaterialPrefab;
		public string[] m_tags;
	}

	/// <summary>
	/// Kept in ascending order of m_playPointsNeeded so the refresh loop can stop at the first item
	/// not yet reached.
	/// </summary>
	ProgressItem[] m_progressItems = new ProgressItem[0];
	HashSet<string> m_progressGroupNames = new HashSet<string>();

	string[] m_progressTags;

	int m_numPlaypoints;

	int m_currentPlaypointLevel;

	public int numPlaypoints
	{
		get { return m_numPlaypoints;}
		set {			
			m_numPlaypoints = value;
			RefreshProgressInternal ();
		}
	}

	public string[] progressTags
	{
    get { return m_progressTags;}
	}

	public bool HasProgressGroup(string name)
	{
		return m_progressGroupNames.Contains (name);
	}

	public void AddProgressGroup(string groupName, ProgressItem[] items)
	{
		// Group names are only a guard against adding the same group twice; a repeat is logged and
		// changes nothing.
		if (HasProgressGroup(groupName))
		{
			Starship.LogError("Attempting to re-add progress group " + groupName + ". Ignoring it.");
			return;
		}

		m_progressGroupNames.Add (groupName);
		var olditems = m_progressItems;

		m_progressItems = new ProgressItem[m_progressItems.Length + items.Length];
		olditems.CopyTo(m_progressItems, 0);
		items.CopyTo(m_progressItems, olditems.Length);
		// Merging keeps the sort order, for example existing thresholds 0 and 10 plus a new group
		// needing 5 gives 0, 5, 10.
		System.Array.Sort ( m_progressItems, 
			delegate (ProgressItem x, ProgressItem y) { return x.m_playPointsNeeded.CompareTo(y.m_playPointsNeeded); } );

		RefreshProgressInternal ();
	}

	void RefreshProgressInternal()
	{
		HashSet<string> tags = new HashSet<string>();

		for (int i = 0; i < m_progressItems.Length; ++i)
		{
			ProgressItem item = m_progressItems[i];

			// A threshold equal to the points counts as reached; with 7 points and thresholds 0,
			// 5, 10, tags come from the first two items only.
			if (m_numPlaypoints < item.m_playPointsNeeded) {
				break;
			}

			foreach (string tag in item.m_tags) {
			    tags.Add(tag);
			}
		}

    // The set merges tags shared by several items, so each tag appears once.
    m_progressTags = tags.ToArray();
  }
}
