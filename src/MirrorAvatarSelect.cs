/*
 * Opens avatar selection when the player taps the treehouse mirror. A tap handler is registered
 * only while enabled. It checks the tapped object against a specific collider name. The first use
 * stores a saved flag and shows a confirmation box before opening. Later taps open the avatar
 * select section directly. Both paths play the mirror sound and send an analytics event.
 */
using UnityEngine;

public class MirrorAvatarSelect : MonoBehaviour
{
    public AvatarSelect AvatarSelectSection;

    void Awake()
    {

    }

    void OnEnable()
    {
        FingerGestures.AddGestureEventHandler(OnGesture, this, 1);
    }

    void OnDisable()
    {
        FingerGestures.RemoveGestureEventHandler(OnGesture, this);
    }

    FingerGestures.HandlerResult OnGesture(Gesture gesture, bool isOwned)
    {
        if (gesture is TapGesture)
        {
            TapGesture tapG = gesture as TapGesture;
            CheckForMirror(tapG.Selection);
        }

        // Every gesture returns Ignore, including mirror taps.
        return FingerGestures.HandlerResult.Ignore;
    }

    void ShowAvatarSelectDelayed()
    {
        Invoke("ShowAvatarSelect", 0.5f);
    }

    void ShowAvatarSelect()
    {
        // The current-section check stops the section from being pushed on top of itself.
        if (AvatarSelectSection != null && Singleton<TheGame>.Instance.level.currentSection != AvatarSelectSection)
        {
            AvatarSelectSection.StartInTreehouse();
            Singleton<TheGame>.Instance.level.currentSection.FadeAndPushSection(AvatarSelectSection);
        }
    }

    private void CheckForMirror(GameObject hit)
    {
        // Taps are ignored while paused or while a cutaway is showing; the tapped collider must
        // have this exact name.
        if (!TimingManager.IsPaused && hit && !TreehouseShowTargetObject.IsShowingCutaway && hit.GetComponent<Collider>().name == "Merged_for_REFLECT_MirrorGlass_MergedCollision_1")
        {
            int hasUsedMirror = SaveData.GetInt("hasUsedMirror", 0);
            // The saved flag makes the confirmation appear only once per save; ShowAvatarSelect
            // runs as the callback after it is confirmed.
            if (hasUsedMirror == 0)
            {
                Singleton<SoundEffectManager>.Instance.PlayClip("Treehouse_Mirror", 1, false, null, false);
                SaveData.SetInt("hasUsedMirror", 1);
                InfoBox.Instance.ShowConfirmLocalised("FoundMirror", ShowAvatarSelect);
                analyticsSend.SendEvent(analytics_events.mirror_found);
                
            }
            else
            {
                Starship.Log("The mirror!");
                Singleton<SoundEffectManager>.Instance.PlayClip("Treehouse_Mirror", 1, false, null, false);
                analyticsSend.SendEvent(analytics_events.avatar_select);
                ShowAvatarSelect();
            }
        }
    }
}
