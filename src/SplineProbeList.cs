using UnityEngine;

/// <summary>
/// Per-spline probe data; it has no behaviour of its own and is only read elsewhere.
/// </summary>
public class SplineProbeList : MonoBehaviour 
{
	public	int	NumberOfLightProbeSamples;
	public	int NumberOfEnvMapProbeSamples;
	public	float	UpperWidth = 6.0f;
	public	float	LowerWidth = 3.0f;
	public	float	VerticalOffset = 0.0f;

    public  int[]       ProbeIndices;
    public  Vector3[]   m_positions;
   
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
