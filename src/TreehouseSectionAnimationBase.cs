/*
 * Moves the hero's cardboard parts under the section root when the section begins and back under
 * the normal root when it ends, each step only if that root is set.
 */
using UnityEngine;

public class TreehouseSectionAnimationBase : CutsceneSection
{
	public GameObject m_heroCardRootSection;
	public GameObject m_heroCardRootNormal;

	public override void BeginSection()
	{
		base.BeginSection();

		if( m_heroCardRootSection != null)
		{
			//Hide the normal characters
			MoveCardPartsBetweenHierarchies.TeleportCardboardParts(m_heroCardRootSection);
		}
	}

	public override void EndSection()
	{
		base.EndSection();

		if( m_heroCardRootNormal != null)
		{
			MoveCardPartsBetweenHierarchies.TeleportCardboardParts(m_heroCardRootNormal);
		}
	}
}
