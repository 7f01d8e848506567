using System.Collections.Generic;
using UnityEngine;

public class AreaLightProbeBuilder : MonoBehaviour {
    public float MinimumDistanceFromSurface = 0.2f;
    //Add probes at Nav nodes
    public bool BuildProbesAtTransformMarkers = true;
    public bool BuildProbesAtNavNodes = true;
    public bool HugFloorAtNavNode = true;
    public float ProbeFloorMaxCheckDistance = 1; //maximum height i should search downward for a floor probe.
    //Add probes near static point lights
    public bool BuildProbesAtStaticLights = true;

    //Add probes at spline nodes
    public bool BuildProbesAtSplinesNodes = true;
    public float SplineProbeDensity = 4; //Minimum distance between spline probes.

    public bool BuildProbesInBoxedAreas = true;
    public float targetNumProbes = 200; //approximates poisson target density , not exact or accurate.
    public float ProbeDensity = 1; //Distance between inital probes in boxed areas
    public bool HugFloor = true; // if true, probes will snap to the first solid surface below them.
    public float UpperProbeDistance = 2; //a new probe is added for each offline generated probe, this new probe is placed this upwards.
    public bool AllowJenkinsToRebuild = true;


    float ImportanceForcedValue = 0.4f;
    float ImportanceRemoveValue = 0.2f;


    class LightProbeTest {
        public Vector3 pos;
        public float light = 0; //1 if the main light direction is blocked from this probe, otherwise 0.
        public float importance = 0; //generated importance for the probe.
    }


    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public bool DropToFloor(ref Vector3 vStart, float MaxProbeDist, float floorDist ) {
        RaycastHit vHit = new RaycastHit();


        Vector3 vEnd = vStart + (Vector3.up * -MaxProbeDist);
        if (Physics.Linecast(vStart, vEnd, out vHit)) {
            // This moves down to floorDist above the hit. A hit closer than floorDist pushes the
            // point upward instead.
            vStart = vStart + (Vector3.down * (vHit.distance - floorDist));
            return true;
        }
        return false;
    }



    public bool PushToDirection(ref Vector3 vStart, Vector3 vDir, float MaxProbeDist, float Dist) {
        RaycastHit vHit = new RaycastHit();

        Vector3 vEnd = vStart + (vDir * MaxProbeDist);
        if (Physics.Linecast(vStart, vEnd, out vHit)) {
            vStart = vStart + ( vDir* (vHit.distance - Dist));
            return true;
        }
        // On a miss the point still moves the full MaxProbeDist. Callers that ignore the result
        // get the far end.
        vStart = vStart + (vDir * MaxProbeDist);
        return false;
    }

    public static List<GameObject> GetRootObjectsInScene() {
        // Objects that are not in a scene, such as assets, are skipped. Hidden scene objects are
        // still returned.
        GameObject[] rawObjects = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
        List<GameObject> rootObjects = new List<GameObject>();
        foreach(GameObject g in rawObjects) {
            if (g.transform.parent != null || !g.scene.IsValid()) {
                continue;
            }
            rootObjects.Add(g);
        }

        return rootObjects;
    }

    public void RebuildprobeAll() {

        print("AreaLightProbeBuilder.RebuildprobeAll() Start");

        List<GameObject> rootObjects = GetRootObjectsInScene();


        print("Finding Main Light Direction. Start");


        List<LightProbeTest> testprobes = new List<LightProbeTest>();
        //Find the main light , based off this, choose a position and use raycasts to determine it is illuminated.
        Vector3 LightPosition = Vector3.up;
        Light[] lights = FindObjectsOfType<Light >();
        foreach (Light l in lights) {
            if (l.type == LightType.Directional) {
                // The last directional light found wins. With none, the light is treated as
                // straight overhead.
                LightPosition = l.transform.forward * -1;
            } else if (BuildProbesAtStaticLights) {
                //else check the light's staticness;
                if (l.gameObject.isStatic ) {
                    if (l.type == LightType.Point) {
                        print("PointLight found");
                        Vector3[] dirs = new Vector3[5] { Vector3.down, Vector3.back, Vector3.forward, Vector3.right, Vector3.left };

                        for (int i = 0; i < 5; i++) {
                            LightProbeTest p = new LightProbeTest();
                            p.pos = l.transform.position;
                            // Each of the five probes moves up to the light's range in one
                            // direction and stops MinimumDistanceFromSurface short of any hit. Up
                            // is left out.
                            PushToDirection(ref p.pos, dirs[i], l.range, MinimumDistanceFromSurface);
                            p.light = 1;
                            p.importance = ImportanceForcedValue;
                            testprobes.Add(p);
                        }
                    }
                }
            }
        }
        print("Finding Main Light Direction. Done");




        if (BuildProbesAtNavNodes) {
            foreach (GameObject g in rootObjects) {
                NavigationNode[] navNodes = g.GetComponentsInChildren<NavigationNode>(true);
                if (navNodes.GetLength(0) > 0) {
                    print("Adding probes for nav nodes : " + navNodes.GetLength(0));
                }
                foreach (NavigationNode node in navNodes) {
                    //my trasform
                    LightProbeTest p = new LightProbeTest();
                    p.pos = node.transform.position;
                    if (HugFloorAtNavNode) {
                        p.pos = p.pos + (Vector3.up * 0.1f);//tiny offset up so we don't accidentally end up with a result at the same height.
                        //note: this could potentially cause an equally mixed probe to appear under a light slightly, that the node is hovering over, but considering the 
                        //probe budget is this small this should be fine.
                        DropToFloor(ref p.pos, ProbeFloorMaxCheckDistance, MinimumDistanceFromSurface);
                    }
                    // The ray is cast toward the light, so light is 1 when something blocks the
                    // light and the probe is in shadow.
                    p.light = Physics.Raycast(new Ray(p.pos, LightPosition)) ? 1 : 0;
                    p.importance = ImportanceForcedValue;
                    testprobes.Add(p);
                }
            }
        }

        
        if (BuildProbesAtTransformMarkers) {
            foreach (GameObject g in rootObjects) {
                TransformMarker[] navNodes = g.GetComponentsInChildren<TransformMarker>(true);
                if (navNodes.GetLength(0) > 0) {
                    Starship.Log("Adding probes for Markers nodes : " + navNodes.GetLength(0));
                }
                foreach (TransformMarker node in navNodes) {
                    LightProbeTest p = new LightProbeTest();
                    p.pos = node.transform.position;
                    if (HugFloorAtNavNode) {
                        p.pos = p.pos + (Vector3.up * 0.1f);//tiny offset up so we don't accidentally end up with a result at the same height.
                        //note: this could potentially cause an equally mixed probe to appear under a light slightly, that the node is hovering over, but considering the 
                        //probe budget is this small this should be fine.
                        DropToFloor(ref p.pos, ProbeFloorMaxCheckDistance, MinimumDistanceFromSurface);
                    }
                    p.light = Physics.Raycast(new Ray(p.pos, LightPosition)) ? 1 : 0;
                    p.importance = ImportanceForcedValue;
                    testprobes.Add(p);
                }
            }
        }


        //Add spline nodes to the probe list.
        if (BuildProbesAtSplinesNodes) {
            print("Adding probes at splide nodes");
            foreach (GameObject g in rootObjects) {
                Spline[] splines = g.GetComponentsInChildren<Spline>(true);
                foreach (Spline spline in splines) {
                    SplineProbeList probeList = spline.GetComponent<SplineProbeList>();
                    // Splines that carry a SplineProbeList are skipped and get no probes from
                    // their nodes.
                    if (null == probeList) {

                        SplineNode[] splineNodes = spline.GetComponentsInChildren<SplineNode>(true);
                        foreach (SplineNode node in splineNodes) {
                            //my trasform
                            LightProbeTest p = new LightProbeTest();
                            p.pos = node.transform.position;
                            p.light = Physics.Raycast(new Ray(p.pos, LightPosition)) ? 1 : 0;
                            p.importance = ImportanceForcedValue;
                            testprobes.Add(p);
                        }
                    }
                }
            }

            //Prune out spline nodes in the same region to reduce the amount of duplicate proves
            float SplineProbeDensitySq = SplineProbeDensity * SplineProbeDensity;
            // This prunes every probe added so far, not only spline probes. Nav node, marker and
            // static light probes within SplineProbeDensity of an earlier kept probe are dropped
            // too.
            for (int i = 0; i < testprobes.Count; i++) {
                // A probe already marked for removal does not suppress others. This keeps the
                // first probe of each cluster in list order.
                if (testprobes[i].importance == ImportanceRemoveValue) { continue; }
                for (int j = i + 1; j < testprobes.Count; j++) {
                    Vector3 diff = testprobes[j].pos - testprobes[i].pos;
                    if (diff.sqrMagnitude < SplineProbeDensitySq) {
                        // Marking with ImportanceRemoveValue works because no probe at this stage
                        // has that importance naturally. All of them are 0.4 here.
                        testprobes[j].importance = ImportanceRemoveValue;
                    }
                }
            }

            if (testprobes.Count > 0) {
                print("Spline light probes:" + testprobes.Count);
                testprobes.RemoveAll(lighttest => lighttest.importance == ImportanceRemoveValue);
                print("Spline light probes after density check:" + testprobes.Count);
            }


        }

        if (BuildProbesInBoxedAreas) {
            //build a grid based off the areas light probe bounds. based off ProbeDensity
            AreaLightProbe[] probes = FindObjectsOfType(typeof(AreaLightProbe)) as AreaLightProbe[];
            print("Area Light Probe shapes found :" + probes.GetLength(0));

            foreach (AreaLightProbe p in probes) {

                // The box is the marker's position plus or minus half its localScale. Rotation and
                // parent scale are ignored.
                Vector3 min = p.transform.position - (p.transform.localScale / 2);
                Vector3 max = p.transform.position + (p.transform.localScale / 2);


                float fSpacingX = ProbeDensity;
                float fSpacingZ = ProbeDensity;
                float fSpacingY = max.y - min.y;
                // A box 5 wide at density 1 gives 6 columns spanning both edges. The Max(…, 1)
                // below avoids dividing by zero when only one column fits.
                int numX = (int)((max.x - min.x) / fSpacingX) + 1;
                int numZ = (int)((max.z - min.z) / fSpacingZ) + 1;
                /**Alternatively you could add an extra +1 to NumX and NumZ, make a thin shell around the edge, such as if something lies over a large cap its darkerned***/
                for (int x = 0; x < numX; x++) {
                    float fx = min.x + (x * (max.x - min.x) / Mathf.Max(numX - 1, 1));

                    for (int z = 0; z < numZ; z++) {
                        float fz = min.z + (z * (max.z - min.z) / Mathf.Max(numZ - 1, 1));
                        //cast down
                        float fy = max.y;
                        LightProbeTest p2 = new LightProbeTest();
                        p2.importance = 0;

                        bool b;
                        if (HugFloor) {
                            p2.pos = new Vector3(fx, fy, fz);
                            // The cast starts at the box top and searches its full height. Cells
                            // with no floor inside the box are discarded.
                            b = DropToFloor(ref p2.pos, (max.y - min.y), MinimumDistanceFromSurface);
                        } else {
                            p2.pos = new Vector3(fx, fy, fz);
                            // A direction with zero height still reports a hit for any surface
                            // below at any distance, because the ray has no length limit.
                            b = Physics.Raycast(new Ray(p2.pos, new Vector3(0, -fSpacingY, 0)));
                        }

                        if (b) {
                            // my ray cast to use with the sun lights, or LightPosition
                            p2.light = Physics.Raycast(new Ray(p2.pos, LightPosition)) ? 1 : 0;
                            testprobes.Add(p2);
                        }

                    }
                }

            }
            print("Inital number of probes generated from Boxed areas: " + testprobes.Count);



        }




        //generate importances that represent if we think the probe may represent a boundary, as such we should force this to be part of the output mixed probe set.
        //since unlike the original algorithm we're not going to be scattering importance points at random.
        //here we're using the old importance sampling.
        //This could be done better with a raymarch or floodfill but it may be more complex and more expensive to process.
        List <LightProbeTest> finalOut = new List<LightProbeTest>();
        float importanceSum = 0;
        foreach (LightProbeTest p in testprobes) {
            // Only boxed-area probes start at 0 and get an importance here. Forced probes keep
            // 0.4, which also goes into importanceSum.
            if (p.importance == 0) {
                // This holds a squared distance. When no probe has a different light value, it
                // stays at 1e10, so the importance clamps to 0.5.
                float fSqDistToNearestAmbientProbe = 1e+10f;
                foreach (LightProbeTest q in testprobes) {
                    if (q.light != p.light) {
                        float fSqDist = Vector3.SqrMagnitude(q.pos - p.pos);
                        if (fSqDist < fSqDistToNearestAmbientProbe) {
                            fSqDistToNearestAmbientProbe = fSqDist;
                        }
                    }
                }


                float fDistToNearestAmbientProbe = Mathf.Sqrt(fSqDistToNearestAmbientProbe);
                // Importance falls from 100 for a probe within 1 unit of a probe with the opposite
                // light value down to 0.5 at 6 units or more. For example, a gap of 3.5 gives t =
                // 0.5 and an importance of about 50.25.
                p.importance = Mathf.Lerp(100.0f, 0.5f, Mathf.Clamp01((fDistToNearestAmbientProbe - 1.0f) / 5.0f));

            }
            importanceSum += p.importance;
        }



        // If testprobes is empty, importanceSum is 0 and this becomes infinity. No probe then
        // reaches the loop below, so the result is harmless.
        float targetSampleDensityFactor = targetNumProbes / importanceSum;

        foreach (LightProbeTest p in testprobes) {
            //ignore punching out the importance samples.
            if (p.importance == ImportanceForcedValue) {
                finalOut.Add(p);
                continue;
                //leave it alone.
            }
            float individualSampleDensity = p.importance * targetSampleDensityFactor;

            // The expected count per probe is importance * targetNumProbes / importanceSum. A
            // probe is kept whenever the draw is nonzero, so the total only approximates
            // targetNumProbes.
            int numSamples = Poisson.GetPoisson(individualSampleDensity);
            
            if (numSamples != 0) {
                finalOut.Add(p);
            }
        }

        Starship.Log("Of " + testprobes.Count + " initial samples, " + finalOut.Count + " selected by importance sampling");

        // Each kept probe produces two entries, the probe itself followed by its raised copy. So
        // the output length is always exactly twice finalOut.Count.
        Vector3[] outputlist = new Vector3[finalOut.Count * 2];



        int index = 0;
        foreach (LightProbeTest p in finalOut) {
            outputlist[index++] = p.pos;

            Vector3 pos = p.pos;
            PushToDirection(ref pos, Vector3.up, UpperProbeDistance, MinimumDistanceFromSurface);

            outputlist[index++] = pos;
        }

        // This needs a LightProbeGroup on the same object. The existing positions are replaced,
        // not appended.
        LightProbeGroup group = GetComponent<LightProbeGroup>();
        group.probePositions = outputlist;

        Starship.Log("Done probes");

    }



    public static void Automated_Bake() {
        // Only the first builder found is rebuilt.
        AreaLightProbeBuilder probebuilder = FindObjectOfType(typeof(AreaLightProbeBuilder)) as AreaLightProbeBuilder;
        if (probebuilder) {
            probebuilder.RebuildprobeAll();
        }
    }



}
