/*
 * Returns a double-sided copy of a mesh. The triangle list doubles in length: the first half keeps
 * the original triangles, and the second half repeats each one with reversed winding, all on the
 * same vertices.
 */
using UnityEngine;

public static class CreateMeshBackFaces
{
    public static Mesh Go(Mesh sourceMesh)
    {
        Mesh newMesh = Object.Instantiate(sourceMesh) as Mesh;
        newMesh.name = "Backfaced";

        int[] t = newMesh.triangles;
        int tlength = t.Length;
        
        int[] newTriangleArray = new int[tlength * 2];
        
        for(int i=0; i<tlength; i+=3)
        {
            newTriangleArray[i+0] = t[i + 0];
            newTriangleArray[i+1] = t[i + 1];
            newTriangleArray[i+2] = t[i + 2];

            newTriangleArray[i + tlength + 0] = t[i + 0];
            // Swapping the second and third slots reverses the winding, so (0,1,2) becomes (0,2,1)
            // and faces the other way; the source mesh itself is left as it was.
            newTriangleArray[i + tlength + 2] = t[i + 1];
            newTriangleArray[i + tlength + 1] = t[i + 2];
        }

        newMesh.triangles = newTriangleArray;      
        return newMesh;
    }
}
