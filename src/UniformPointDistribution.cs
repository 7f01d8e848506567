/*
 * Scatters random points over a mesh's surface. For each triangle it finds the area, in world
 * space when rootTransform is given and in mesh space otherwise. It then draws a Poisson count
 * with mean area times samplesPerSquareMetre and places that many points inside the triangle.
 */
using System.Collections.Generic;
using UnityEngine;
public class UniformPointDistribution
{

    public static List<Vector3> DistributePointsOnMesh(Transform rootTransform, Mesh mesh, float samplesPerSquareMetre = 8000f)
    {
        Vector3[] vertices = mesh.vertices;
        int[] triangles = mesh.triangles;
        int numTriangles = triangles.Length;
        List<Vector3> points = new List<Vector3>(512);
        for (int i = 0; i < numTriangles; i += 3)
        {
            // Points of current triangle
            Vector3[] p = null;
            if (rootTransform)
            {
                p = new Vector3[]{
                                    rootTransform.TransformPoint(vertices[triangles[i]]),
                                    rootTransform.TransformPoint(vertices[triangles[i+1]]),
                                    rootTransform.TransformPoint(vertices[triangles[i+2]])
                            };
            } else
            {
                p = new Vector3[]{
                                    vertices[triangles[i]],
                                    vertices[triangles[i+1]],
                                    vertices[triangles[i+2]]
                            };
            }
            // Area of triangle
            float area = Vector3.Cross(p[2] - p[0], p[1] - p[0]).magnitude * 0.5f;

            // Number of points for triangle
            int numPoints = Poisson.GetPoisson(area * samplesPerSquareMetre);
            // Grows capacity by 256 at most once per triangle; larger counts are handled by the
            // list's own growth on Add.
            if (points.Capacity - points.Count < numPoints)
            {
                points.Capacity += 256;
            }

            // Generate points
            for (int j = 0; j < numPoints; ++j)
            {
                // Parameters
                float u = UnityEngine.Random.Range(0f, 1f);
                // ab is a random point on edge p0 to p1, and abc moves from p2 toward it by
                // fraction v. Taking v as the square root of a uniform value matches the
                // triangle's widening toward that edge, so points spread evenly over the area. For
                // example, half the points land where v exceeds 0.707.
                Vector3 ab = p[0] * u + p[1] * (1f - u);
                float v = Mathf.Sqrt(UnityEngine.Random.Range(0.00001f, 1f));
                Vector3 abc = ab * v + p[2] * (1 - v);
                // Store point
                points.Add(abc);
            }
        }
        return points;
    }
}
