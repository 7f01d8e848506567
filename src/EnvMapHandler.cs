/*
 * Picks the environment-map cubemap blending for the renderers under this object. Start gathers
 * the materials that have a "_Cube1" property and splits them into two arrays. Start also looks up
 * the area blender, the rail blender and a spline probe list in the scene. Each LateUpdate passes
 * both arrays and this object's position to one blender. SetSplineFollower can change which probe
 * list the rail blender uses.
 */
using UnityEngine;
using System.Collections.Generic;


public class EnvMapHandler : MonoBehaviour 
{
	/// <summary>
	/// Materials that have "_Cube1" and are not "Undersuit" ones; they are rebuilt by
	/// CollectMaterials and destroyed in OnDestroy.
	/// </summary>
	Material[] 			m_materials;
	/// <summary>
	/// "Undersuit" materials; the blenders get these separately from m_materials.
	/// </summary>
	Material[]			m_materialsConv;
	BlendEnvMapProbes 	RailEnvmapSystem;
	public	BlendAreaEnvMap 	AreaEnvmapSystem;

	public	SplineProbeList	m_CurrentSplineProbeList;

	Transform			Probetransform;

    // Don't really do this at runtime!
	public void CollectMaterials()
	{
		List<Material> materials = new List<Material>();
        // Collects the "Undersuit" materials so that they can be kept out of the main list.
        List<Material> materialconv = new List<Material>(); // conveyor

		MeshRenderer[] renderers;
		SkinnedMeshRenderer[] SkinnedRenderers;

		renderers = GetComponentsInChildren<MeshRenderer>();
		for( int i=0; i < renderers.Length; i++ )
		{
			// Renderer.materials returns per-renderer material instances, which is why OnDestroy
			// destroys every entry.
			materials.AddRange( renderers[i].materials );
		}

		SkinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

		for( int i=0; i < SkinnedRenderers.Length; i++ )
		{
			materials.AddRange( SkinnedRenderers[i].materials );
		}

		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		for( int i=materials.Count-1; i >= 0; i-- )
		{
			if( !materials[i].HasProperty( "_Cube1" ))
			{
				materials.RemoveAt( i );
				continue;
			}

			// A material counts as "Undersuit" if its own name or its main texture's name contains
			// that word; a null main texture is checked before its name is read.
			if( materials[i].name.Contains("Undersuit") || ( materials[i].mainTexture != null && materials[i].mainTexture.name.Contains("Undersuit") ) )
            {
                materialconv.Add(materials[i]);
                materials.RemoveAt( i );
				continue;
			}
		}
		m_materials = materials.ToArray();
        m_materialsConv = materialconv.ToArray();
    }

	void Start () 
	{
		GameMetrics.LogStart ("EnvapHandler.Start");

		CollectMaterials();

		Probetransform = transform;

        AreaEnvmapSystem = FindObjectOfType( typeof( BlendAreaEnvMap )) as BlendAreaEnvMap;

        if (AreaEnvmapSystem)
        {
            print("EnvMapHandler: AreaEnvmapSystem was found for object");            
        }
        else
        {
            print("EnvMapHandler: AreaEnvmapSystem NOT FOUND for object"); 
        }

        // RailEnvmapSystem is private and has no initializer, so this scene search is how it gets
        // a value.
        if( (null == RailEnvmapSystem) )
		{
			RailEnvmapSystem = FindObjectOfType( typeof(BlendEnvMapProbes) ) as BlendEnvMapProbes;
		}

        if( (null != RailEnvmapSystem) )
        {
            print("EnvMapHandler: RailEnvmapSystem was found for object");
        }
        else
        {
            print("EnvMapHandler: RailEnvmapSystem NOT FOUND for object"); 
        }

        // This starts as the first probe list found in the scene; SetSplineFollower can replace it
        // or clear it later.
        m_CurrentSplineProbeList = FindObjectOfType( typeof(SplineProbeList)) as SplineProbeList;

        System.GC.Collect();

		GameMetrics.LogEnd ("EnvapHandler.Start");
	}

	void OnDestroy()
	{
		for( int i=0; i<m_materials.Length; i++ )
		{
			DestroyImmediate( m_materials[i] );
		}

		for( int i=0; i<m_materialsConv.Length; i++ )
		{
			DestroyImmediate( m_materialsConv[i] );
		}
	}

	void LateUpdate()
	{
		// The rail blender needs a probe list, so with no list the area system is used, even when
		// a rail system exists.
		if( RailEnvmapSystem && m_CurrentSplineProbeList )
		{
			RailEnvmapSystem.AssignCubeMaps( ref m_materials, ref m_materialsConv, Probetransform.position, m_CurrentSplineProbeList );
		}
		// otherwise use area-based system
		else if( AreaEnvmapSystem )
		{
            AreaEnvmapSystem.AssignCubeMaps( ref m_materials, ref m_materialsConv, Probetransform.position );
		}

	}

	public	void	SetSplineFollower( SplineFollower follower )
	{
		// A null follower clears the probe list, so LateUpdate switches to the area system.
		if( null == follower )
		{
			m_CurrentSplineProbeList = null;
			return;
		}

		// Looks first among the spline's own children.
		SplineProbeList	probelist = follower.m_spline.GetComponentInChildren<SplineProbeList>();

		if( null == probelist )
		{
			Starship.Log("Finding SplineProbeList from Follower: "+follower.name);
			
			Transform	objtransform = follower.transform;
			
			SplineFollower	probeFollower = null;
			
			// Climbs the parents and stops at the first one that has a SplineFollower, even if
			// that follower's spline has no SplineProbeList.
			while( objtransform && !probeFollower )
			{
				objtransform = objtransform.parent;
				if( !objtransform )
				{
					break;
				}
				Starship.Log("Checking object "+objtransform.name);
				
				probeFollower = objtransform.GetComponent<SplineFollower>();
				
				if( probeFollower && probeFollower.m_spline )
				{
					Starship.Log("Found spline follower , with spline "+probeFollower.m_spline.transform.name);
										
					// Here only the spline object itself is searched, not its children.
					probelist = probeFollower.m_spline.GetComponent<SplineProbeList>();
				}
				if( probelist )
				{
					Starship.Log("Found spline ProbeList");
					break;
				}
			}
			if( null == probelist )
			{
				Starship.Log("Could not find ProbeList");
			}
		}
		m_CurrentSplineProbeList = probelist;
	}
}
