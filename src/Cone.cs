using UnityEngine;

/// <summary>
/// Builds a cone or frustum mesh with its top ring at y=0, extending down to -Height.
/// </summary>
public class Cone : MonoBehaviour {
	public int NumPoints=16;
	public int Subdivision=4;
	public float TopRadius=0.25f;
	public float EndRadius=1.0f;
	public float Height=4;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void test()
	{
		print("test is ok");
	}
	//this function is for build a Cone Mesh, 
	//numPoints must >=3
	//subDivision is how many layers your original circle will be subdivided
	//TopRadius is the radius of the top circle
	//endRadius is the radius of the bottom circle
	//height is ... well... height?
	public void RebuildMesh(MeshFilter meshfilter)
	{
		//vertex is the array contains the points of a circle,
		//the last NumPoints items is the bottom point
		Vector3[] vertex=new Vector3[NumPoints*2*Subdivision];
		// The array holds NumPoints*(Subdivision+1) vertices. The 2*Subdivision size fills it when
		// Subdivision is 1 and leaves unused zero vertices when it is larger.
		Vector3[] normal=new Vector3[NumPoints*2*Subdivision];
		Vector2[] UVs=new Vector2[NumPoints*2*Subdivision];
		//2*PI/numpoints
		float pointAngleDelta=6.28f/NumPoints;
		//2*PI/numpoints/2
		float normalAngleDelta=pointAngleDelta/2;

		//make the first layer(top layer)
		for(int i=0;i<NumPoints;i++)
		{
			float x=Mathf.Sin(i*pointAngleDelta);
			float z=Mathf.Cos(i*pointAngleDelta);
			
			vertex[i].x=x*TopRadius;
			vertex[i].z=z*TopRadius;
			vertex[i].y=0;
			UVs[i].x=0.5f;
			UVs[i].y=0.5f;
			
			//make the upper layers
			//the top radius vertex will use the same code,
			//except the top layer is not comform with shared triangle,
			//so it will be draw as circle afterall
			
			//using circle equition(?) to calculate the angle of every point within the each layer
			float radiusDelta=EndRadius-TopRadius;
			
			for(int j=0;j<Subdivision;j++)
			{
				//enlarge the circle
				float angle=i*pointAngleDelta;
				float xx=Mathf.Sin(angle);
				float zz=Mathf.Cos(angle);
			
				// Layer j sits at (j+1)/Subdivision along the cone. With 4 layers, the radius goes
				// 0.4375, 0.625, 0.8125, 1.0 for the defaults.
				float percent=1.0f/Subdivision*(j+1);
				float radius=TopRadius+(radiusDelta)*percent;
				float yy=Height*percent;
				
				// The top ring takes indices 0..NumPoints-1, and layer j follows at
				// (j+1)*NumPoints.
				int vertexIndex=j*NumPoints+NumPoints+i;
				vertex[vertexIndex].x=xx*radius;
				vertex[vertexIndex].z=zz*radius;
				vertex[vertexIndex].y=-yy;
				// UVs are planar: the top ring sits at the centre and the last layer reaches the
				// rim at 0.5.
				UVs[vertexIndex].x=0.5f+0.5f*xx*percent;
				UVs[vertexIndex].y=0.5f+0.5f*zz*percent;
			}
		}

		int[] triangles=new int[NumPoints*6*Subdivision];
		int triangleIndex=0;
		for(int i=0;i<Subdivision;i++)
		{
			int startIndex=NumPoints*i;
			//make the first triangle
			for(int j=0;j<NumPoints-1;j++)
			{
				triangles[triangleIndex++]=startIndex+j;
				triangles[triangleIndex++]=startIndex+NumPoints+j;
				triangles[triangleIndex++]=startIndex+j+1;
				
				triangles[triangleIndex++]=startIndex+NumPoints+j;
				triangles[triangleIndex++]=startIndex+NumPoints+j+1;
				triangles[triangleIndex++]=startIndex+j+1;
			}
			// The closing quad joins the last point of the ring back to point 0.
			triangles[triangleIndex++]=startIndex+NumPoints-1;
			triangles[triangleIndex++]=startIndex+NumPoints*2-1;
			triangles[triangleIndex++]=startIndex+0;

			triangles[triangleIndex++]=startIndex+NumPoints;
			triangles[triangleIndex++]=startIndex+0;
			triangles[triangleIndex++]=startIndex+NumPoints*2-1;
		}

		//make one mesh, assign the points and triangles to this mesh
		Mesh shape=new Mesh();
		shape.vertices=vertex;
		shape.normals=normal;
		shape.uv=UVs;
		shape.triangles=triangles;
		shape.RecalculateBounds();
		// Normals are recomputed, so the zero normals assigned above have no effect.
		shape.RecalculateNormals();
		shape.Optimize();
		
		meshfilter.sharedMesh=shape;
	}
}
