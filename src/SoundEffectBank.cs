/*
 * Holds a named list of sound clips keyed by string id and offers editing operations on it. Most
 * operations copy the array into a List, change it, sort by clipId with SortClips and store the
 * result back as a new array. AutoNameClipsWithNoName edits entries in place, and
 * CompactEmptyClips keeps the existing order without sorting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SoundEffectBank : MonoBehaviour
{
	public string	m_name;
	
	[SerializeField]
	public Clip[]	m_audioClips;

	[Serializable]
	public class Clip
	{
		public string					clipId = null;
		public AudioClip				clip = null;

		/// <summary>
		/// Private and not marked SerializeField, so Unity does not save it; it is set only through
		/// the parameters property.
		/// </summary>
		private SoundEffectMix.Parameters	m_parameters = null;

		public float					m_volume = 1.0f;
		public bool						m_pausable = true;

		public string					m_parametersName = string.Empty;

		public SoundEffectMix.Parameters parameters
		{
			get
			{
				return m_parameters;
			}

			set
			{
				m_parameters = value;
			}
		}
	}

	public void CopyClipsFromOtherBank(SoundEffectBank otherBank)
	{
		List<Clip> all = new List<Clip>(m_audioClips);
		// Entries are appended as they are, so ids present in both banks end up duplicated. The
		// Clip objects are shared with the other bank as references, not copied.
		all.AddRange(otherBank.m_audioClips);

		all.Sort(SortClips);

		m_audioClips = all.ToArray();
	}

	public void RemoveClipsAlreadyInAnotherBank(SoundEffectBank otherBank)
	{
		List<Clip> all = new List<Clip>(m_audioClips);

		foreach (Clip oc in otherBank.m_audioClips)
		{
			for (int i = 0; i < all.Count; ++i)
			{
				Clip mc = all[i];

				if (mc.clipId == oc.clipId)
				{
					all.RemoveAt(i);
					// Steps back so the entry that shifted into index i is checked too; every
					// entry with the id is removed, not just the first.
					i--;
				}
			}
		}

		all.Sort(SortClips);

		m_audioClips = all.ToArray();
	}

	public void AutoNameClipsWithNoName()
	{
		foreach (Clip ac in m_audioClips)
		{
			if (ac.clipId == null || ac.clipId.Length == 0)
			{
				// Any entry lacking an id must have a non-null AudioClip here.
				ac.clipId = ac.clip.name;
			}
		}
	}

	/// <summary>
	/// Uses string.CompareTo, which is culture-sensitive. c1's clipId must be non-null, so run
	/// AutoNameClipsWithNoName first when ids may be missing.
	/// </summary>
	private static int SortClips(Clip c1, Clip c2)
	{
		return c1.clipId.CompareTo(c2.clipId);
	}

	public void AddClip(AudioClip audioClip)
	{
		Clip clip = new Clip();
		clip.clip = audioClip;
		clip.clipId = audioClip.name;

		List<Clip> clips = new List<Clip>(m_audioClips);

		clips.Add(clip);

		clips.Sort(SortClips);

		m_audioClips = clips.ToArray();
	}

	public void AutoBuildClipList(AudioClip[] audioClips)
	{
		// Replaces the whole list, so volume, pausable and parameter settings on earlier entries
		// go back to their defaults.
		List<Clip> clips = new List<Clip>(audioClips.Length);

		foreach (AudioClip ac in audioClips)
		{
			Clip clip = new Clip();
			clip.clip = ac;
			clip.clipId = ac.name;
			clips.Add(clip);
		}

		clips.Sort(SortClips);

		m_audioClips = clips.ToArray();
	}

	public void AddUniqueFromClipList(AudioClip[] audioClips)
	{
		List<Clip> clips = new List<Clip>(m_audioClips);

		foreach (AudioClip ac in audioClips)
		{
			bool bDoAdd = true;
			foreach (Clip c in clips)
			{
				// Uniqueness is by AudioClip reference, not by id, so a different clip whose name
				// matches an existing id is still added.
				if (c.clip == ac)
				{
					bDoAdd = false;
					break;
				}
			}

			if (bDoAdd)
			{
				Clip clip = new Clip();
				clip.clip = ac;
				clip.clipId = ac.name;
				clips.Add(clip);
			}
		}

		clips.Sort(SortClips);
		
		m_audioClips = clips.ToArray();
	}

	public void SortList()
	{
		List<Clip> clips = new List<Clip>(m_audioClips);

		clips.Sort(SortClips);
	
		m_audioClips = clips.ToArray();
	}

	public void CompactEmptyClips()
	{
		List<Clip> clips = new List<Clip>(m_audioClips.Length);

		foreach (Clip c in m_audioClips)
		{
			// Unity's null check also treats destroyed AudioClip objects as null, so their entries
			// are dropped.
			if (c.clip != null)
			{
				clips.Add(c);
			}
		}
		
		m_audioClips = clips.ToArray();
	}
}
