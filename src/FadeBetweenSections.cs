/*
 * A section that, once begun, calls FadeAndGoToNextSection right after the base setup.
 */
using UnityEngine;

public class FadeBetweenSections : SectionBase {

	public override void BeginSection() {
		base.BeginSection();
		FadeAndGoToNextSection();
	}
}
