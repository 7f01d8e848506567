/*
 * Scrolls and scales textures on a renderer's materials. Init binds each entry of
 * m_materialBindings to a per-renderer material instance by slot index, and the uvOffset and
 * uvScale setters write the new value to the named texture property of every bound material.
 * UVAnimatorController sets these properties every frame.
 */
using UnityEngine;

public class UVAnimator : MonoBehaviour {

    public Renderer m_renderer;

    private Vector2 m_uvOffset = Vector2.zero;
    private Vector2 m_uvScale = Vector2.one;

    public Vector2 uvOffset
    {
        get { return m_uvOffset; }
        set
        {
            m_uvOffset = value;

            for (int i = 0; i < m_materialBindings.Length; ++i)
            {
                MaterialBinding curMatBinding = m_materialBindings[i];

                // A binding that Init never gave a material is skipped.
                if (!curMatBinding.m_animatingMaterial)
                {
                    continue;
                }

                curMatBinding.m_animatingMaterial.SetTextureOffset(curMatBinding.m_shaderProperty, m_uvOffset);
            }
        }
    }

    public Vector2 uvScale
    {
        get { return m_uvScale; }
        set
        {
            m_uvScale = value;

            for (int i = 0; i < m_materialBindings.Length; ++i)
            {
                MaterialBinding curMatBinding = m_materialBindings[i];

                if (!curMatBinding.m_animatingMaterial)
                {
                    continue;
                }

                curMatBinding.m_animatingMaterial.SetTextureScale(curMatBinding.m_shaderProperty, m_uvScale);
            }
        }
    }

    [System.Serializable]
    public class MaterialBinding {

        public int m_materialIndex;
        [HideInInspector]
        public Material m_animatingMaterial;
        public string m_shaderProperty = "_MainTex";

        public MaterialBinding(int index, string name)
        {
            m_materialIndex = index;
            m_shaderProperty = name;
        }
    }

    /// <summary>
    /// Defaults to one binding: material slot 0 and property _MainTex.
    /// </summary>
    public MaterialBinding[] m_materialBindings = new MaterialBinding[] { 
        new MaterialBinding(0, "_MainTex")
    };

	// Use this for initialization
	void Awake () {

        // Falls back to the Renderer on the same object when none is assigned.
        if (m_renderer == null)
        {
            m_renderer = GetComponent<Renderer>();
        }

        Init();
	}
	
    public void Init()
    {
        if (m_renderer)
        {
            // Reading materials gives this renderer its own material instances, so the UV changes
            // do not reach other objects that share the same material.
            Material[] mats = m_renderer.materials;

            for (int mi = 0; mi < m_materialBindings.Length; ++mi)
            {
                MaterialBinding matBinding = m_materialBindings[mi];

                // An index outside the renderer's slot count leaves that binding unchanged.
                if (matBinding.m_materialIndex >= 0 && matBinding.m_materialIndex < m_renderer.sharedMaterials.Length)
                {
                    matBinding.m_animatingMaterial = mats[matBinding.m_materialIndex];
                }
            }
        }
    }
}
