/*
 * Runs one radial shockwave at a time around a world point. At Start it pairs every loaded
 * material whose shader is listed in m_shaderReplacementPairs with a clone that uses the
 * replacement shader. TriggerShockwave gathers colliders near the origin and sorts them into
 * dynamic-environment objects and mesh renderers. It then either swaps the renderers' shared
 * materials for the clones or temporarily changes the shader on the original materials, depending
 * on m_methodSwapMaterialsOnMeshes. Each frame UpdateShockwave grows the radius, pushes shader
 * parameters and launches dynamic objects the front has reached. EndShockwave restores materials
 * or shaders when the duration runs out, when a new shockwave starts or when the manager is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentShockwaveManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy and EndOfScene_Destroy, so Get returns null before
	/// Awake and after either of those.
	/// </summary>
	private static EnvironmentShockwaveManager ms_instance = null;
	/// <summary>
	/// EndShockwave undoes changes with whichever branch this flag selects at that moment, so
	/// changing it while a shockwave is active leaves materials unrestored.
	/// </summary>
	public bool m_methodSwapMaterialsOnMeshes = true;

	[Serializable]
	public class ShaderReplacementPair
	{
		public Shader defaultShader;
		public Shader replacementShader;
	}

	private class MaterialReplacementPair
	{
		public Material originalMaterial;
		public Material replacementMaterial;
		/// <summary>
		/// Restored onto originalMaterial when the shader-swap mode ends.
		/// </summary>
		public Shader originalShader;
	}

	public ShaderReplacementPair[] m_shaderReplacementPairs;
	public ParticleSystem m_particleSystem;

	/// <summary>
	/// Built once in Start, which requires m_shaderReplacementPairs to be assigned.
	/// </summary>
	private List<MaterialReplacementPair> m_materialReplacementPairs = new List<MaterialReplacementPair>();
	/// <summary>
	/// The pairs touched by the current shockwave, each held at most once and cleared when it ends.
	/// </summary>
	private List<MaterialReplacementPair> m_activeReplacedMaterials = new List<MaterialReplacementPair>();
	private List<MeshRenderer> m_meshRenderers = new List<MeshRenderer>();
	/// <summary>
	/// Holds dynamic objects the front has not yet reached; each is removed once hit, and the list
	/// is cleared only on the next trigger.
	/// </summary>
	private List<GameObject> m_dynamicObjects = new List<GameObject>();


	private bool m_shockwaveActive = false;
	private float m_shockwaveActiveTime = 0;
	private Vector3 m_shockwaveOrigin;
	private float m_shockwaveDuration;
	private float m_initialRadius;
	private float m_targetRadius;
	private float m_shockwaveMagnitude;
	private float m_shockwaveWidth;

	public static EnvironmentShockwaveManager Get()
	{
		return ms_instance;
	}

	void Awake()
	{
		ms_instance = this;
	}

	void OnDestroy()
	{
		if(m_shockwaveActive)
		{
			// Puts the original materials or shaders back before the static reference is released.
			EndShockwave();
		}

		Starship.Log("destroy EnvironmentShockwaveManager");
		ms_instance = null;
	}

	public static void EndOfScene_Destroy()
	{
		// Only drops the static reference; an active shockwave is not ended here.
		ms_instance = null;
	}

	// Use this for initialization
	void Start()
	{
		// This returns loaded assets as well as scene materials, so a material not yet on any
		// renderer still gets a clone, named for example "Rock_SHOCKWAVE".
		var materials = Resources.FindObjectsOfTypeAll<Material>();

		foreach(Material material in materials)
		{
			for(int i = 0; i < m_shaderReplacementPairs.Length; i++)
			{
				ShaderReplacementPair srp = m_shaderReplacementPairs[i];
				if(material.shader == srp.defaultShader)
				{
					// Cloning keeps every property of the original, so only the shader differs.
					Material replacementMaterial = UnityEngine.Object.Instantiate(material) as Material;

					replacementMaterial.shader = srp.replacementShader;
					replacementMaterial.name = material.name + "_SHOCKWAVE";

					MaterialReplacementPair frp = new MaterialReplacementPair();
					frp.originalMaterial = material;
					frp.originalShader = material.shader;
					frp.replacementMaterial = replacementMaterial;
					m_materialReplacementPairs.Add(frp);
				}
			}
		}

	}

	public void TriggerShockwave(Vector3 origin, float shockwaveDuration = 0.85f, float initialRadius = 0.35f, float targetRadius = 30.0f, float shockwaveMagnitude = 1.33f, float shockwaveWidth = 1.85f)
	{
		// Restoring first means the previous shockwave's clones are never mistaken for originals.
		if(m_shockwaveActive)
		{
			EndShockwave();
		}

		m_shockwaveDuration = shockwaveDuration;
		m_initialRadius = initialRadius;
		m_targetRadius = targetRadius;
		m_shockwaveMagnitude = shockwaveMagnitude;
		m_shockwaveWidth = shockwaveWidth;

		// The 0.5 margin widens the query slightly, so a target radius of 30 searches 30.5.
		Collider[] colliders = Physics.OverlapSphere(origin, m_targetRadius + 0.5f);

		m_activeReplacedMaterials.Clear();
		m_meshRenderers.Clear();
		m_dynamicObjects.Clear();

		foreach(Collider collider in colliders)
		{
			GameObject go = collider.gameObject;
			MeshRenderer mr = go.GetComponent<MeshRenderer>();

			// Colliders on child objects fall back to the parent's MeshRenderer.
			if(!mr)
			{
				if(collider.gameObject.transform.parent)
				{
					go = collider.gameObject.transform.parent.gameObject;

					if(go)
					{
						mr = go.GetComponent<MeshRenderer>();
					}
				}
			}

			// The SfAttributes lookup restarts from the collider's own object, because go may have
			// moved to the parent above.
			go = collider.gameObject;
			SfAttributes sfAttributes = go.GetComponent<SfAttributes>();

			if(!sfAttributes)
			{
				if(collider.gameObject.transform.parent)
				{
					go = collider.gameObject.transform.parent.gameObject;
					sfAttributes = go.GetComponent<SfAttributes>();
				}
			}

			// Dynamic objects take priority over their renderer. They are deduplicated because
			// several child colliders can share one parent, while a renderer added twice does
			// nothing on its second pass.
			if(sfAttributes && sfAttributes.SF_ObjectType == SfAttributes.ObjectType.DynamicEnvironment)
			{
				if(!m_dynamicObjects.Contains(go))
				{
					m_dynamicObjects.Add(go);
				}
			}
			else if(mr)
			{
				m_meshRenderers.Add(mr);
			}
		}

		if(m_methodSwapMaterialsOnMeshes)
		{
			foreach(MeshRenderer mr in m_meshRenderers)
			{
				bool modifiedMesh = false;

				// Unity returns a copy of the array, so the changes take effect only when they are
				// assigned back below.
				Material[] materials = mr.sharedMaterials;

				for(int i = 0; i < materials.Length; i++)
				{
					Material m = materials[i];

					for(int j = 0; j < m_materialReplacementPairs.Count; j++)
					{
						MaterialReplacementPair mrp = m_materialReplacementPairs[j];

						if(mrp.originalMaterial == m)
						{
							// Matching by reference keeps each pair in the active list once,
							// however many renderers share its material.
							MaterialReplacementPair foundPair = m_activeReplacedMaterials.Find((MaterialReplacementPair o) => { return object.ReferenceEquals(o, mrp); });

							if(foundPair == null)
							{
								m_activeReplacedMaterials.Add(mrp);
							}

							materials[i] = mrp.replacementMaterial;

							modifiedMesh = true;
							break;
						}
					}
				}

				if(modifiedMesh)
				{
					mr.sharedMaterials = materials;
				}
			}
		}
		else
		{		
			foreach(MeshRenderer mr in m_meshRenderers)
			{
				Material[] materials = mr.sharedMaterials;		

				foreach(Material m in materials)
				{
					for(int i = 0; i < m_materialReplacementPairs.Count; i++)
					{
						MaterialReplacementPair mrp = m_materialReplacementPairs[i];

						if(mrp.originalMaterial == m)
						{
							MaterialReplacementPair foundPair = m_activeReplacedMaterials.Find((MaterialReplacementPair o) => { return object.ReferenceEquals(o, mrp); });

							if(foundPair == null)
							{
								m_activeReplacedMaterials.Add(mrp);

								// This changes the shared asset, so every renderer using it shows
								// the effect, including those outside the sphere.
								mrp.originalMaterial.shader = mrp.replacementMaterial.shader;
							}

							break;
						}
					}
				}
			}
		}
		
		m_shockwaveActive = true;

		m_shockwaveActiveTime = 0.0f;
		m_shockwaveOrigin = origin;

		if(m_methodSwapMaterialsOnMeshes)
		{
			foreach(MaterialReplacementPair mrp in m_activeReplacedMaterials)
			{
				mrp.replacementMaterial.SetVector("_ShockwaveOrigin", new Vector4(origin.x, origin.y, origin.z, 1.0f));
				mrp.replacementMaterial.SetFloat("_ShockwaveWidth", m_shockwaveWidth);
			}
		}
		else
		{
			foreach(MaterialReplacementPair mrp in m_activeReplacedMaterials)
			{
				mrp.originalMaterial.SetVector("_ShockwaveOrigin", new Vector4(origin.x, origin.y, origin.z, 1.0f));
				mrp.originalMaterial.SetFloat("_ShockwaveWidth", m_shockwaveWidth);
			}
		}

		// Runs immediately so the radius and magnitude are set before the first render, adding
		// this frame's deltaTime.
		UpdateShockwave();

		if(CameraShake.Get() != null)
		{
			CameraShake.Get().TriggerShake(0.5f, Vector3.zero, false);
		}
	}

	// Update is called once per frame
	void Update()
	{
		UpdateShockwave();
	}

	private void EndShockwave()
	{
		if(!m_shockwaveActive)
		{
			return;
		}

		if(m_methodSwapMaterialsOnMeshes)
		{
			foreach(MeshRenderer mr in m_meshRenderers)
			{
				// Skips renderers destroyed since the trigger.
				if(mr == null)
				{
					continue;
				}

				bool modifiedMesh = false;

				Material[] materials = mr.sharedMaterials;		

				for(int i = 0; i < materials.Length; i++)
				{
					Material m = materials[i];

					for(int j = 0; j < m_materialReplacementPairs.Count; j++)
					{
						MaterialReplacementPair mrp = m_materialReplacementPairs[j];

						// Looks up by clone to find the original again.
						if(mrp.replacementMaterial == m)
						{
							materials[i] = mrp.originalMaterial;
							modifiedMesh = true;
							break;
						}
					}
				}

				if(modifiedMesh)
				{
					mr.sharedMaterials = materials;
				}
			}
		}
		else
		{
			foreach(MaterialReplacementPair mrp in m_activeReplacedMaterials)
			{
				mrp.originalMaterial.shader = mrp.originalShader;
			}
		}

		m_shockwaveActive = false;
		m_meshRenderers.Clear();
		m_activeReplacedMaterials.Clear();
	}

	private void UpdateShockwave()
	{
		if(!m_shockwaveActive)
		{
			return;
		}

		m_shockwaveActiveTime += Time.deltaTime;

		// Ends on the frame the time exceeds the duration, without pushing any final parameters.
		if(m_shockwaveActiveTime > m_shockwaveDuration)
		{
			EndShockwave();
			return;
		}

		// pct lies in (0, 1]; with duration 0.85 and time 0.425, pct is 0.5 and the radius is 0.35
		// + 29.65 × 0.5 = 15.175.
		float pct = m_shockwaveActiveTime / m_shockwaveDuration;

		float radius = m_initialRadius + (m_targetRadius - m_initialRadius) * pct;
		float radius2 = radius * radius;

		// Removal waits until after the loop, because the list cannot change while foreach walks
		// it.
		List<GameObject> removalList = new List<GameObject>();
		
		foreach(GameObject dynamicObject in m_dynamicObjects)
		{
			Vector3 origin2Object = dynamicObject.transform.position - m_shockwaveOrigin;
			float sqrDistance = origin2Object.sqrMagnitude;

			if(sqrDistance < radius2)
			{
				removalList.Add(dynamicObject);

				// Static objects are logged but still removed, so the warning appears once per
				// object.
				if(dynamicObject.isStatic)
				{
					Starship.LogWarning("Dynamic Object is static! Needs to be made non-static BEFORE the game is run : " + dynamicObject.name);
				}
				else
				{
					dynamicObject.SetActive(true);

					Rigidbody rb = dynamicObject.GetComponent<Rigidbody>();
					if(rb == null)
					{
						rb = dynamicObject.AddComponent<Rigidbody>();
					}
					// Adding up tilts the push upward, and an object exactly at the origin goes
					// straight up. Scaling the impulse by mass gives a velocity change of 5
					// whatever the weight.
					Vector3 direction = (origin2Object.normalized + Vector3.up).normalized;
					rb.AddForce(direction * rb.mass * 5.0f, ForceMode.Impulse);

					Vector3 randomDirection = new Vector3(UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f), UnityEngine.Random.Range(-5.0f, 5.0f));
					rb.AddTorque(randomDirection.normalized * rb.mass, ForceMode.Impulse);
				}
			}
		}

		foreach(GameObject go in removalList)
		{
			m_dynamicObjects.Remove(go);
		}

		float magnitude = m_shockwaveMagnitude;
		const float fadeTime = 0.33f;

		// Magnitude stays full until pct 0.33 and then falls linearly to zero at pct 1; at pct
		// 0.67 it is 1.33 × 0.33 / 0.66 = 0.665.
		if(pct > fadeTime)
		{
			magnitude *= (1.0f - pct) / 0.66f;
		}

		if(m_methodSwapMaterialsOnMeshes)
		{
			foreach(MaterialReplacementPair mrp in m_activeReplacedMaterials)
			{
				mrp.replacementMaterial.SetFloat("_ShockwaveRadius", radius);
				mrp.replacementMaterial.SetFloat("_ShockwaveMagnitude", magnitude);
			}
		}
		else
		{
			foreach(MaterialReplacementPair mrp in m_activeReplacedMaterials)
			{
				mrp.originalMaterial.SetFloat("_ShockwaveRadius", radius);
				mrp.originalMaterial.SetFloat("_ShockwaveMagnitude", magnitude);
			}
		}
	}
}
