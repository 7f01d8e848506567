using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/*
    This app takes the shaded materials and creates a ultra stripped down version, using the shader it has been given.
    It is used to profile the performance characteristics of its shader on the GPU.
*/

public class SimplifyShaders : MonoBehaviour
{
    public GameObject[] m_rootObjects;
    public Shader m_simpleShader;

    Material[] m_materials;
    Dictionary<Material, Shader> m_substitutions;
    
    /// <summary>
    /// Collects the materials once; the shader swap later acts only on materials found here, so
    /// renderers added afterwards are never swapped.
    /// </summary>
    private void Start()
    {
        List<Material> mats = new List<Material>();
        foreach (GameObject root in m_rootObjects)
        {
            // Passing true also gathers renderers on inactive children.
            MeshRenderer[] mr = root.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer m in mr)
                mats.AddRange(m.materials);

            SkinnedMeshRenderer[] smr = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach (SkinnedMeshRenderer m in smr)
                mats.AddRange(m.materials);
        }

        // Renderer.materials returns per-renderer instances, so Distinct only removes repeats from
        // renderers that share the same instance.
        m_materials = mats.Distinct().ToArray();
		Starship.Log ("Profile shader remapping active on " + m_materials.Length + " materials");
    }

    /// <summary>
    /// Disabling this component turns the profiling shader on, and enabling it restores the old
    /// shaders. The roles are reversed from what the names suggest.
    /// </summary>
    private void OnDisable()
    {
		// A fresh map on every disable means a second disable without an enable in between records
		// the simple shader as the "original".
		m_substitutions = new Dictionary<Material, Shader> ();
		foreach (Material m in m_materials)
		{
			m_substitutions.Add(m, m.shader);
			m.shader = m_simpleShader;
		}
    }

    private void OnEnable()
    {
        // The first OnEnable runs before Start and before any swap, so there is nothing to restore
        // yet.
        if (m_substitutions == null)
            return;

        foreach (Material m in m_materials)
            m.shader = m_substitutions[m];

        m_substitutions = null;
    }    
}
