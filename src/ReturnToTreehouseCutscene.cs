/*
 * Sets up and plays the cutscene for returning to the treehouse, placed at the anchor of the totem
 * whose name matches GameGlobals' current totem name. BeginSection copies that totem's anchor and
 * effect-locator poses before the base call, which moves the animator to the anchor. It then
 * switches the animator off again and fades the screen out at once. After five updates, OnUpdate
 * turns the animator back on, fades the screen in and starts the streaming sound. Two animation
 * events open and close the thought bubble; EndSection docks the bubble and returns to the default
 * music.
 */
using UnityEngine;

public class ReturnToTreehouseCutscene : TreehouseSectionAnimationBase
{
    public LevelTotemInfo[] m_totemInfo;
    public ThoughtBubbleTouchControls m_thoughtBubble;
    private Transform m_thoughtBubbleTransform;
    public Transform m_returnFxLocator;
    public Transform m_teleportFxLocator;
    private int m_frameDelay;

    public override void BeginSection()
    {
        foreach (LevelTotemInfo info in m_totemInfo)
        {
            if (info.m_totemName == GameGlobals.Get().m_totemName)
            {
                // A one-element array, so the base class places the animator here whichever
                // start-transform mode is set: both modes can only pick index 0.
                m_animStartTransforms = new Transform[] { info.m_cutsceneAnchor };
                m_thoughtBubbleTransform = info.m_playcloudTransform;

                if (m_returnFxLocator != null && info.m_returnFxLocator != null)
                {
                    m_returnFxLocator.position = info.m_returnFxLocator.position;
                    m_returnFxLocator.rotation = info.m_returnFxLocator.rotation;
                    m_returnFxLocator.localScale = info.m_returnFxLocator.localScale;
                }

                if (m_teleportFxLocator != null && info.m_teleportFxLocator != null)
                {
                    m_teleportFxLocator.position = info.m_teleportFxLocator.position;
                    m_teleportFxLocator.rotation = info.m_teleportFxLocator.rotation;
                    m_teleportFxLocator.localScale = info.m_teleportFxLocator.localScale;
                }

                break;
            }
        }

        // Still null when no entry's name matched, or when the match had no playcloud transform;
        // the first entry is then used for both anchor and bubble.
        if (m_thoughtBubbleTransform == null)
        {
            m_animStartTransforms = new Transform[] { m_totemInfo[0].m_cutsceneAnchor };
            m_thoughtBubbleTransform = m_totemInfo[0].m_playcloudTransform;
        }

        m_thoughtBubble.GoFullscreen(0f);

        // Cleared before base.BeginSection runs, because this class starts the streaming sound
        // itself in OnUpdate once the frame delay has run out.
        m_autoStartSound = false;
        base.BeginSection();

        // base.BeginSection has just enabled the animator, so it is switched off again until the
        // delay below ends.
        anim.enabled = false;
        // OnUpdate counts down 5, 4, 3, 2, 1, 0, so the animator restarts on the fifth update
        // after this call.
        m_frameDelay = 5;

        Singleton<CameraManager>.Instance.SetFadeTo(1f, 0f);
    }

    public override void EndSection()
    {
        m_thoughtBubble.ResetToDocked(1f);
        Singleton<MusicManager>.Instance.PlayDefault();

        base.EndSection();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (m_frameDelay > 0)
        {
            --m_frameDelay;
            if (m_frameDelay == 0)
            {
                anim.enabled = true;
                Singleton<CameraManager>.Instance.SetFadeTo(0f, 0.35f);

                // The sound plays only when a sound id is set, and the lock is applied only if
                // PlayClip returned an emitter.
                if (m_streamingSoundId.Length > 0)
                {
                    m_streamingSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip(m_streamingSoundId, 1f, false, null, false);
                    if (m_streamingSoundEmitter != null)
                    {
                        m_streamingSoundEmitter.isLocked = true;
                    }
                }
            }
        }
    }


    public override void HandleAnimationEvent(string ev)
    {
        if (ev == "cinematic_playcloud")
        {
            m_thoughtBubble.ActivateCinematic(m_thoughtBubbleTransform, false, 1f, false);
        }
        else if (ev == "close_playcloud")
        {
            m_thoughtBubble.ResetToDocked(0f);
        }
        else
        {
            base.HandleAnimationEvent(ev);
        }
    }


}
