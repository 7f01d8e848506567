/*
 * A section whose begin, fade-to-next and end overrides only call the SectionBase versions, so it
 * behaves like the base class.
 */
using UnityEngine;

public class PlaceHolderSceneBase : SectionBase {

	// Use this for initialization
	public override void BeginSection() {
		base.BeginSection();
	}
	
	public override void FadeAndGoToNextSection () {
		base.FadeAndGoToNextSection();
	}

	public override void EndSection() {
		base.EndSection();
	}
}
