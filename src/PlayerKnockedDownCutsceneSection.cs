// The cutscene of the hero being knocked down; the hero takes no hits and no ragdoll while it runs.
public class PlayerKnockedDownCutsceneSection : CutsceneSection
{
}
