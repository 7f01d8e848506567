using UnityEngine;

namespace Treehouse
{
    /// <summary>
    /// Plays the animated suit-up: hides the hero, swaps kid meshes for suit meshes and blends
    /// screen saturation, all driven by animation events.
    /// </summary>
    public class TreehouseTransformationSequence : SectionBase
    {
        public ThoughtBubbleTouchControls thoughtBubble;

        public MyTonemap postFxControlTonemap;

        private float currentSaturation;              //  The current saturation is the value we're displaying... will change smoothly over time as we move saturation
        private float targetSaturation;               //  The target saturation is what we are trying to acquire.
        private float originalSaturation;
        public float saturationBlendSmoothing;     //  This is a value between 0 and 1 which represnets how smoothly we are going to make the transition

        private Animator m_anim;
        public float m_masterSpeedMultiplier = 1.0f;

        public GameObject[] suitBitsToActivate;
        public GameObject[] normalKidToHide;       //  Who are hidden behind all that normal kid stuff


        protected override void OnStart()
        {
            originalSaturation = currentSaturation = targetSaturation = postFxControlTonemap.Saturation;

            //  Start with the suit pieces hidden and the normal kid shown
            foreach (GameObject go in suitBitsToActivate)
            {
                go.SetActive(false);
            }

            foreach (GameObject go in normalKidToHide)
            {
                go.SetActive(true);
            }

            //  Force animation to sync
            m_anim = GetComponentInChildren<Animator>();
            if (m_anim)
            {
                m_anim.speed = m_masterSpeedMultiplier;
            }
        }

        public override void BeginSection()
        {
            base.BeginSection();

            Singleton<TheGame>.Instance.hero.gameObject.SetActive(false);
            thoughtBubble.gameObject.SetActive(false);

            // Captured again on every entry so EndSection restores whatever saturation was active
            // before this run.
            originalSaturation = currentSaturation = targetSaturation = postFxControlTonemap.Saturation;
        }

        public override void EndSection()
        {
            base.EndSection();

            postFxControlTonemap.Saturation = originalSaturation;
        }

        public void OnAnimationEvent(string ev)
        {
            switch (ev)
            {
                case "boost_saturation":
                    BoostSaturation();
                    break;

                case "switch_on_suit":
                    SwitchOnSuit();
                    break;

                case "fade_section":
                    // Falls back to loading a Unity scene with a white fade when no next section
                    // is set.
                    if (NextValidSection())
                    {
                        FadeAndGoToNextSection();
                    }
                    else if (nextUnityScene != LevelLoad.KnownScenes.None)
                    {
                        Singleton<CameraManager>.Instance.SetFadeColour(Color.white);
                        FadeAndLoadUnityScene();
                    }
                    else
                    {
                        Starship.LogError("Current section has no next section, amnd no next Unity scene.");
                    }
                    break;
            }
        }

        private void Update()
        {
            // Applied before the lerp, so what is shown lags one frame behind the blend.
            postFxControlTonemap.Saturation = currentSaturation;

            // Frame-rate independent easing. With smoothing 0.1 and deltaTime 0.5 the factor is
            // about 0.32, so a third of the gap stays. Smoothing 0 jumps at once; 1 never moves.
            currentSaturation = Mathf.Lerp(targetSaturation, currentSaturation,
                    Mathf.Pow(saturationBlendSmoothing, Time.deltaTime));

            //  Force animation to sync
            if (m_anim)
            {
                m_anim.speed = m_masterSpeedMultiplier;
            }
        }

        private void BoostSaturation()
        {
            targetSaturation = 1.0f;
        }

        private void SwitchOnSuit()
        {
            foreach (GameObject go in suitBitsToActivate)
            {
                go.SetActive(true);
            }

            foreach (GameObject go in normalKidToHide)
            {
                go.SetActive(false);
            }
        }
    }
}
