/*
 * Logs the camera's projection matrix and recovers the near and far clip distances from its [2,3]
 * and [2,2] entries. For example, near 1 and far 3 give a = -3 and b = -2; GetF returns -1 and
 * GetN returns -3, which are logged negated as n= 1 f= 3.
 */
using UnityEngine;

public class GetProjectionMatrix : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		Matrix4x4 m = GetComponent<Camera>().projectionMatrix;
		Starship.Log( "CamProj= "+m );

		float a = m[2, 3];
		float b = m[2, 2];
		SolveNF(a, b);

	}
	
	private float GetF(float a, float b)
	{
		return 0.5f * (a - a * (1.0f + b) / (b - 1.0f));
	}
	
	float GetN(float a, float b, float f)
	{
		return (a * f) / (a - 2.0f * f);
	}
	
	void SolveNF(float a, float b)
	{
        Starship.Log("a= " + a + "  b= " + b);

		float n = GetF(a, b);
		float f = GetN(a, b, n);

        Starship.Log( "n= "+-n + "  f= "+-f );
	}
}
