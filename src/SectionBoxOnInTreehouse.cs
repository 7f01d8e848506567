/*
 * Runs a cutscene section driven by its Animation component. Animation events call
 * DoEvent_HideBoysHead to hide renderers and move the box root, and DoEvent_TriggerSkyboxWipe to
 * start a skybox blend. While the animation plays, Update forces the camera's clip planes and
 * moves the material's interpolation toward its target. LateUpdate pulls the camera back along its
 * facing. Once the animation stops, Update clears m_isActive, ending the section.
 */
using UnityEngine;

public class SectionBoxOnInTreehouse : SectionAnimationBase
{
    public SkinnedMeshRenderer[] m_renderersToHideWhilstInsideHelmet;
    public GameObject[] m_objectsToKeepVisibleAtTransformationStart;
    public float m_nearClipPlane = 0.01f;
    public float m_farClipPlane = 500.0f;
    public GameObject m_boxPositionRoot;
    public Vector3 boxPosWhenInside;
    public Material m_skyboxMaterial;
    public float m_cameraPositionPullback = 1.0f;
    private float m_skyboxInterpolation = 0.0f;
    private float m_targetSkyboxInterpolation = 0.0f;
    private Animation animationComponent;

    public void DoEvent_HideBoysHead()
    {
        foreach (SkinnedMeshRenderer renderer in m_renderersToHideWhilstInsideHelmet)
        {
            // sanity to protect against bugs causing loss of data
            if (renderer == null)
            {
                Starship.Log("YOU HAVE BROKEN THE GAME - Game objects have been removed that are using by SectionTransformation");
                // A missing renderer logs and pauses the editor with Debug.Break; the other
                // renderers are still hidden.
                UnityEngine.Debug.Break();
            }
            else
            {
                renderer.enabled = false;
            }
        }

        m_boxPositionRoot.transform.localPosition = boxPosWhenInside;
    }

    public void DoEvent_TriggerSkyboxWipe()
    {
        m_targetSkyboxInterpolation = 1.0f;
    }

    void Awake()
    {
        // Resets the wipe on the material each time the section wakes, so a run does not start
        // from a value left behind earlier.
        m_skyboxMaterial.SetFloat("_TexInterpolation", 0.0f);
        m_skyboxInterpolation = m_targetSkyboxInterpolation = 0.0f;
    }

    void Start()
    {
        animationComponent = GetComponent<Animation>();
    }

    void LateUpdate()
    {
        if (animationComponent.isPlaying)
        {
            if (CameraManager.Instance.GetCurrentCamera())
            {
                Transform currentCameraTransform = CameraManager.Instance.GetCurrentCamera().transform;

                // Runs in LateUpdate so the offset comes after camera movement made during Update.
                currentCameraTransform.position = currentCameraTransform.position + (-currentCameraTransform.forward * m_cameraPositionPullback);
            }
        }
    }

    void Update()
    {
        if (animationComponent.isPlaying)
        {
            if(CameraManager.Instance.GetCurrentCamera())
            {
                CameraManager.Instance.GetCurrentCamera().nearClip = m_nearClipPlane;
                CameraManager.Instance.GetCurrentCamera().farClip = m_farClipPlane;
            }
            if (m_skyboxInterpolation < m_targetSkyboxInterpolation)
            {
                // Rises a quarter unit per second of unscaled-by-game delta, so a wipe from 0 to 1
                // takes four seconds, clamped at the target.
                m_skyboxInterpolation = Mathf.Min(m_targetSkyboxInterpolation, m_skyboxInterpolation + (Time.deltaTime / 4.0f));
            }

            if(m_skyboxMaterial)
            {
                m_skyboxMaterial.SetFloat("_TexInterpolation", m_skyboxInterpolation);
            }
        }
        else
        {
            m_isActive = false;
        }
    }

    public override void BeginSection()
    {
        // There seems no way to get the section camera to fade the screen in at the start, so it just looks to be jumping to the treehouse cutscene start
        sectionCamera.SetFadeTo(1.0f);
        sectionCamera.FadeIn();

        base.BeginSection();
        Soundmanager.PlayTreehouseIntro();
    }

    public override void EndSection()
    {
        base.EndSection();
    }
}
