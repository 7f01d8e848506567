/*
 * Runs the chalkboard visit. BeginSection hides the mini HUD and thought bubble, shows the
 * chalkboard HUD, and starts crafting on the blackboard item with a pan-and-zoom camera. It also
 * records first visit or revisit in save data and analytics. Each frame, tonemap saturation eases
 * toward 1. OnFinished advances the crafting flow and leaves once it is idle. EndSection restores
 * saturation, marks the item completed, saves, and shows the mini HUD again.
 */
using UnityEngine;


public class TreeHouseChalkBoard : SectionBase
{
    public float UIStartTime;
    public float UIFadeTime = 2f;
    public float UIVisibleTime = 6f;

    float elapsedTime;

    public ThoughtBubbleTouchControls thoughtBubble;
    public ProgressItemBlackboard m_blackboardProgressItem;
    public GameObject m_chalkBoardHUD;

    float tonemapOriginalSaturation;
    float tonemapCurrentSaturation;
    float tonemapTargetSaturation;
    public MyTonemap tonemapObject;
    public float tonemapFadeSmoothing;

    CraftingSectionController crafting;

    bool m_endingSection;

    public override void BeginSection()
    {
        if (MiniHUD.Instance != null)
        {
            MiniHUD.Instance.Hide();
        }

        m_endingSection = false;

        // Remembers the starting saturation so EndSection can put it back.
        tonemapOriginalSaturation = tonemapCurrentSaturation = tonemapTargetSaturation = tonemapObject.Saturation;
        tonemapTargetSaturation = 1f;

        m_chalkBoardHUD.SetActive(true);

        // Looked up on every BeginSection; the BeginCrafting call below needs one to exist in the
        // scene.
        crafting = UnityEngine.Object.FindObjectOfType<CraftingSectionController>();

        thoughtBubble.gameObject.SetActive(false);

        crafting.BeginCrafting(m_blackboardProgressItem, CraftingCamera.CraftingCameraMode.PanAndZoom, true);

        bool playedOnce = SaveData.GetBool("BlackboardFound", false);
        if (playedOnce)
        {
            analyticsSend.SendEvent(analytics_events.blackboard_revisit);
        }
        else
        {
            analyticsSend.SendEvent(analytics_events.blackboard_found);
            SaveData.SetBool("BlackboardFound", true);
        }

        base.BeginSection();
    }

    public override void EndSection()
    {
        tonemapObject.Saturation = tonemapOriginalSaturation;
        // The thought bubble is only brought back once the player has a helmet.
        if (SuitCustomizer.HaveIGotAHelmet())
            thoughtBubble.gameObject.SetActive(true);
        m_chalkBoardHUD.SetActive(false);
        m_blackboardProgressItem.progressState = ProgressItem.ProgressState.Completed;
        // Cleared before base.EndSection runs.
        nextSection = null;
        base.EndSection();

        analyticsSend.SendEvent(analytics_events.blackboard_exit);

        SaveData.Save();

        MiniHUD.Show();
    }

    public override void UIButtonClicked(string id)
    {
        if (m_endingSection)
        {
            return;
        }
    }

    public void OnFinished()
    {
        if (m_endingSection == false)
        {
            crafting.OnButtonNext();
            Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_tick");

            // Leaves the section only once the crafting controller reports idle after stepping
            // forward.
            if (crafting.IsIdle())
            {
                FadeAndGoToNextSection();
            }
        }
    }

    protected override void OnUpdate()
    {
        // Shrinks the gap to the target by a factor of tonemapFadeSmoothing per second regardless
        // of frame rate; with 0.1, 10% of the gap remains after one second. A value of 0 snaps to
        // the target and 1 never moves.
        tonemapCurrentSaturation = Mathf.Lerp(tonemapTargetSaturation, tonemapCurrentSaturation, Mathf.Pow(tonemapFadeSmoothing, Time.deltaTime));
        tonemapObject.Saturation = tonemapCurrentSaturation;

        elapsedTime += Time.deltaTime;
    }
	
	public override void HandleGesture(Gesture gesture)
	{
	}
}
