/// <summary>
/// The cutscene of the hero being knocked down; the hero takes no hits and no ragdoll while it
/// runs.
/// </summary>
public class PlayerKnockedDownCutsceneSection : CutsceneSection
{
}
