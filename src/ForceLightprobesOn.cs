/*
 * At Start, publishes m_finalHeroSuitBrightnessMul as the global shader float FinalSuitMul. It
 * then turns light probes on for renderers under the listed roots, and afterwards for every
 * MeshRenderer and SkinnedMeshRenderer that Resources.FindObjectsOfTypeAll returns.
 */
using UnityEngine;

public class ForceLightprobesOn : MonoBehaviour
{
    public GameObject[] m_rendererSearchRoots;
    public float m_finalHeroSuitBrightnessMul = 1;
    // Use this for initialization
    void Start()
    {
        Shader.SetGlobalFloat("FinalSuitMul", m_finalHeroSuitBrightnessMul);

        GoForExplicitGameObjects();
        Go();
    }
    
    private void GoForExplicitGameObjects()
    {
        // A null root list skips straight to the global pass in Go; the true argument below makes
        // inactive children count too.
        if(m_rendererSearchRoots == null)
        {
            return;
        }

        foreach(GameObject go in m_rendererSearchRoots)
        {
            MeshRenderer[] normRenderers = go.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer r in normRenderers)
            {
                r.useLightProbes = true;
            }
            SkinnedMeshRenderer[] skinRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer r in skinRenderers)
            {
                r.useLightProbes = true;
            }
        }
    }

    /// <summary>
    /// Static, so it can run without an instance. FindObjectsOfTypeAll also returns renderers on
    /// inactive objects and on loaded assets. The pass is bracketed by GameMetrics start and end
    /// calls, with a GC.Collect just before the end mark.
    /// </summary>
    static public void Go()
    {
        GameMetrics.LogStart("ForceLightprobesOn.Go");

        MeshRenderer[] normRenderers = Resources.FindObjectsOfTypeAll<MeshRenderer>();
        foreach (MeshRenderer r in normRenderers)
        {
            r.useLightProbes = true;
        }
        SkinnedMeshRenderer[] skinRenderers = Resources.FindObjectsOfTypeAll<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer r in skinRenderers)
        {
            r.useLightProbes = true;
        }

        System.GC.Collect();
        
        GameMetrics.LogEnd("ForceLightprobesOn.Go");
    }
}
