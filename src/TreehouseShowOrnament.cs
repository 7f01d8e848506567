/*
 * Shows the ornament named by m_ornamentProgressItem in its world attachment through
 * TreehouseShowTargetObject, then continues to m_sectionAfterShowOrnament. Without a cutaway
 * camera under the attachment the section ends at once; otherwise it ends when it regains the
 * foreground after the cutaway.
 */
using UnityEngine;

public class TreehouseShowOrnament : SectionBase
{
	public SectionBase m_sectionAfterShowOrnament;
	/// <summary>
	/// Not serialized, so code must set it before BeginSection.
	/// </summary>
	[System.NonSerialized]
	public ProgressItemCraftableOrnament m_ornamentProgressItem;

	public override void BeginSection()
	{
		base.BeginSection();

		CraftableOrnamentWorldAttachment craftableOrnamentAttachment = Singleton<CraftableOrnaments>.Instance.GetCraftableOrnament(m_ornamentProgressItem.name);

		CameraCutTargetObj targetObject = craftableOrnamentAttachment.gameObject.GetComponent<CameraCutTargetObj>();
		if (targetObject == null)
		{
			targetObject = craftableOrnamentAttachment.gameObject.AddComponent<CameraCutTargetObj>();
		}

		targetObject.m_cutawayCamera = craftableOrnamentAttachment.gameObject.GetComponentInChildren<CutawayCameraBase>(true);

		if (targetObject.m_cutawayCamera != null)
		{
			nextSection = m_sectionAfterShowOrnament;
			TreehouseShowTargetObject.ShowObject(targetObject);
		}
		else
		{
			nextSection = m_sectionAfterShowOrnament;
			m_isActive = false;
		}
	}
	
	protected override void MovingToForeground(SectionBase previousSection)
	{
		m_isActive = false;
		base.MovingToForeground(previousSection);
	}
};
