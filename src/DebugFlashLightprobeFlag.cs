/*
 * Every 0.25 seconds Flash toggles light probe use on all MeshRenderers and SkinnedMeshRenderers
 * under this object, including inactive ones, and then schedules itself again. On each switch to
 * probes on, it also swaps this object's own renderer between the original and the alternative
 * material.
 */
using UnityEngine;

public class DebugFlashLightprobeFlag : MonoBehaviour
{
    private MeshRenderer mr;
    private Material m_originalMat;
    public Material m_alternativeMat;
    private bool m_useLightprobes;
    private bool m_useAltMaterial;

    // Use this for initialization
    void Awake()
    {
        // Flash first runs a quarter second later, so mr has been fetched below by the time it is
        // used.
        Invoke("Flash", 0.25f);
        mr = GetComponent<MeshRenderer>();
        m_originalMat = mr.sharedMaterial;
    }

    void Flash()
    {
        m_useLightprobes = !m_useLightprobes;
        MeshRenderer[] normRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer r in normRenderers)
        {
            r.useLightProbes = m_useLightprobes;
        }
        SkinnedMeshRenderer[] skinRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer r in skinRenderers)
        {
            r.useLightProbes = m_useLightprobes;
        }

        if (m_useLightprobes)
        {
            // This flips only when probes turn on, so the material changes every 0.5 s:
            // alternative, kept, original, kept, and so on.
            m_useAltMaterial = !m_useAltMaterial;
            mr.sharedMaterial = m_useAltMaterial ? m_alternativeMat : m_originalMat;
        }
        
        Invoke("Flash", 0.25f);
    }
}
