/*
 * Pairs a renderer with a shared material. On first use of instanceMaterial it finds the
 * renderer's per-object copy of that material and caches it.
 */
using UnityEngine;

[System.Serializable]
public class InstanceMaterialReference
{
    public Renderer renderer;
    public Material material;
    private Material cachedInstanceMaterial =null;

    public InstanceMaterialReference()
    { }

    public InstanceMaterialReference(Renderer renderer, Material material)
    {
        this.renderer = renderer;
        this.material = material;
    }

    public Material instanceMaterial
    {
        get
        {
            if (cachedInstanceMaterial == null)
            {
                cachedInstanceMaterial = LookupInstanceMaterial();
            }
            return cachedInstanceMaterial;
        }
    }

    /// <summary>
    /// Reading renderer.materials gives the renderer its own material instances, named after the
    /// source plus " (Instance)". The search matches either the same reference or that name, and
    /// the last match wins. If nothing matches it returns null, which stays uncached, so the getter
    /// searches again on the next call.
    /// </summary>
    private Material LookupInstanceMaterial()
    {
        Material[] materials = renderer.materials;

        Material result = null;
        string expectedinstancename = material.name + " (Instance)";
        foreach (Material m in materials)
        {
            if (m == material || m.name == expectedinstancename)
            {
                result = m;
            }
        }
        return result;
    }
}
