using System;
using UnityEngine;

// subclasses MonoBehaviour for serialisation information
public class MeshTriangleNeighbours : MonoBehaviour
{
    // per triangle list of neighbour indices per triangle
    [Serializable]
    public class Neighbours
    {
        /// <summary>
        /// Triangle indices (index into triangles divided by 3) of neighbours. Null when none were
        /// found, and duplicates are kept.
        /// </summary>
        public int[] neighbours;
    }

    // list of neighbours per triangle, index depends on face). Null if not initialised
    // marked as SerializeField just to ensure it's visible to the serialiser when encapsulated in a "regular" MonoBehaviour
    [SerializeField]
    public Neighbours[] m_neighbours = null;

    // for the mesh of our MeshCollider, find the neighbours of every triangle
    public void Run()
    {
        // Without a MeshCollider that has a shared mesh with triangles, m_neighbours is left as it
        // was.
        MeshCollider collider = GetComponent(typeof(MeshCollider)) as MeshCollider;
        if (collider == null)
        {
            return;
        }

        Mesh mesh = collider.sharedMesh;
        if (!mesh)
        {
            return;
        }

        if (mesh.triangles == null || mesh.triangles.Length == 0)
        {
            return;
        }
        // At most 24 entries are stored per triangle. Any further neighbours are dropped without
        // notice.
        int maxNeighboursPerTriangle = 24; // max amount of neighbours we search for. needs to be enough to find all the neighbours associated with porking geometry.
        // presumed that each array entry corresponds to a face (triangle)
        int[] triangles = mesh.triangles;

        // Fetched once before the loops, since mesh.vertices returns a new array on every call.
        var verts = mesh.vertices;

        // pre-allocate neighbours work memoryper triangle
        m_neighbours = new Neighbours[triangles.Length / 3];

        // This counts indices, not triangles: three per triangle.
        int argTriangleCount = triangles.Length;
        // Shared buffer, trimmed into each triangle's own array at the end of its pass.
        int[] workNeighbours = new int[maxNeighboursPerTriangle]; // used as working memory during the calculations below to store the neighbours of the triangle being investigated. re-used per loop iteration.

        // A mesh consists of an array of vertices, and an array of triangles list vertex index positions.
        // Triangles are basically the actual geometry for a mesh, and the vertices are meta information that identify postitions within space.
        // A single vertex in real space can be thought of as potentially representing three triangle vertices (one per triangle its a neighbour of)

        // this is O(n^2)
        // Check what other faces refer to vertices at this location
        // Consider that there may be more than one value in mesh.triangles that references the same position in space (eg represents the three points of a triangle). 
        // At any given point:
        // - none of the three vertices will be touching another
        // - each pair of vertices will touch
        // - one of the three vertices will touch



        // loop around for each triangle
        // incremented by amount of indices per triangle, which is 3.
        for (int argLoopCounter = 0; argLoopCounter < argTriangleCount; argLoopCounter += 3)
        {
            // For example, argLoopCounter 6 gives triangle 2.
            int triangleIndex = argLoopCounter / 3; // our triangle Index is the last value of argLoopCounter divided by the number of indices per triangle.
            m_neighbours[triangleIndex] = new Neighbours();

            // Counts entries across all three vertex passes. One neighbour may be recorded once
            // per shared vertex.
            int neighborCounter = 0; // a working counter

            // for the second triangle we are investigating:
            // look at the points of poly 1 that we are investigating themselves, and see where each appears in the list of triangles.. 
            // each vertex in triangle one can only exist once in each of polys 1 and 2 (ie comparing poly 1 with poly 2), therefore the neighbour for this poly can only appear maximum three times. 
            // we dont want to really use these bruteforce loops, though.

            // ok say now we have all the triangles that share an edge at any point in space, so they reference at least one of the verts that are investigated in our outer loop
            // Say there are 24.

            for (int argVertexCounter = argLoopCounter; argVertexCounter < (argLoopCounter + 3); argVertexCounter++)         // for the triangle being investigated
            {
                for (int seekTriangles = 0; seekTriangles < argTriangleCount; seekTriangles += 3)         // iterate through possible neighbours to the current triangle
                {
                    int seekTriangleIndex = seekTriangles / 3;
                    // A triangle is never its own neighbour.
                    if (seekTriangleIndex == triangleIndex) { continue; }          // dont find ourselves
                    else if (seekTriangleIndex < triangleIndex)           // if we've already determined the neighbours for the other triangle, look up the results used for those calls.. 
                    {
                        // Earlier triangles already have final lists, so adjacency is read from
                        // those. This test ignores the current vertex, so it is only made on the
                        // first vertex pass.
                        if (argVertexCounter != argLoopCounter) { continue; }
                        int numNeighbours = m_neighbours[seekTriangleIndex].neighbours != null ? m_neighbours[seekTriangleIndex].neighbours.Length : 0;
                        for (int neighbourCounter = 0; neighbourCounter < numNeighbours; neighbourCounter++)
                        {
                            if (m_neighbours[seekTriangleIndex].neighbours[neighbourCounter] == triangleIndex)   //  and if the neighbours we've already determined for that triangle contains the current triangle..
                            {
                                // Once the cap is reached the break is skipped as well, and
                                // further matches are simply not stored.
                                if (neighborCounter < maxNeighboursPerTriangle)
                                {
                                    workNeighbours[neighborCounter] = seekTriangleIndex;      // theres a neighbour! record that we found it at the current position in our list, and move it along
                                    neighborCounter++;
                                    break;                      // we've found it, we can stop looking across this candidate triangle
                                }
                            }

                        } // for neighbours of the other triangle

                    } // if we've already considered that triangle before
                    else
                    {
                        // from the point of the poly we're searching, move through the indices one by one
                        for (int possibleNeighbourCounter = seekTriangles; possibleNeighbourCounter < (seekTriangles + 3); possibleNeighbourCounter++)         // for the triangle that could be a neighbour
                        {
                            bool areNeighbours = false;
                            // A shared index means adjacency. Otherwise separate vertices at
                            // almost the same position also connect the triangles.
                            if (triangles[argVertexCounter] == triangles[possibleNeighbourCounter])
                            {
                                areNeighbours = true;
                            }
                            else
                            {
                                // else test if you're in the same location as the two, with a little fudge
                                float sqrDist = (verts[triangles[argVertexCounter]] - verts[triangles[possibleNeighbourCounter]]).sqrMagnitude;
                                // A squared distance below 1e-3 means positions closer than about
                                // 0.032 units count as the same.
                                if (sqrDist < 1e-3f)
                                {
                                    areNeighbours = true;
                                }
                            }

                            if (areNeighbours)
                            {
                                // huzzah, its someone's neighbour!
                                // record that we've found
                                if (neighborCounter < maxNeighboursPerTriangle)
                                {
                                    workNeighbours[neighborCounter] = seekTriangleIndex;
                                    neighborCounter++;
                                    // One matching vertex is enough, so stop checking this
                                    // candidate for the current vertex.
                                    break;
                                }
                                // limit met, just ignore
                            }

                        } // for each neighbouring trimangle
                    }



                } //for each triangle                 

            }// for each vertex in the triangle being observed




            // Triangles with no neighbours store null rather than an empty array.
            if (neighborCounter > 0)
            {
                m_neighbours[triangleIndex].neighbours = new int[neighborCounter];
                Array.Copy(workNeighbours, m_neighbours[triangleIndex].neighbours, neighborCounter);
            }
            else
            {
                m_neighbours[triangleIndex].neighbours = null;
            }

        }   // for each triangle      

    }

    // get a list of this triangles neighbours
    public int[] GetNeighboursForTriangle(int triangleIndex)
    {
        // m_neighbours stays null until Run has completed.
        if (m_neighbours == null)
        {
            Starship.Log("**********************");
            Starship.Log("WARNING! " + gameObject.name + " has a MeshTriangleNeighbourScript that has not been initialised!");
            Starship.Log("Run Sawfly->CalculateMeshNeighbourTriangles in the Editor menu for this GameObject");
            Starship.Log("**********************");
            return null;
        }

        // There is no bounds check. triangleIndex must be below the triangle count, and the result
        // may be null.
        return m_neighbours[triangleIndex].neighbours;
    }

    // check that we are initialised and report to console errors if not
    void Start()
    {
        // This only warns. Run is not called from here.
        if (m_neighbours == null)
        {
            Starship.Log("**********************");
            Starship.Log("WARNING! " + gameObject.name + " has a MeshTriangleNeighbourScript that has not been initialised!");
            Starship.Log("Run Sawfly->CalculateMeshNeighbourTriangles in the Editor menu for this GameObject");
            Starship.Log("**********************");
        }

        // make one pass per scene startup, no need to run "persistently"
        this.enabled = false;
    }
}
