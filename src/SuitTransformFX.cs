/*
 * Emits particles over a skinned mesh's surface as a horizontal level, set through
 * SetCurrentSweepWorldY, moves up or down, following the mesh's current pose. Start records each
 * vertex's bone influences in bind-pose bone space. The first Update scatters random samples over
 * the triangles, blends their corners' influences and sorts the samples by height above
 * skinningRoot. Each Update then moves sweepIndex through the sorted samples toward the level and
 * emits particles at every sample it passes. Needs a ParticleSystem on the same object.
 */
using UnityEngine;
using ArabicSupport;
using System;
using System.Collections.Generic;

public class SuitTransformFX : MonoBehaviour {
    public SkinnedMeshRenderer meshRenderer;
    /// <summary>
    /// Heights of the sweep level and of the samples are both measured from this transform's world
    /// y.
    /// </summary>
    public Transform skinningRoot;

    VertexSkinningInfo[] vertSkinInfo;

    Mesh mesh;
    Mesh baseMesh;

    ParticleSystem outputPsys;

    /// <summary>
    /// Sorted by ascending height; null until the first Update.
    /// </summary>
    VertexSkinningInfo[] surfaceSamplePoints;

    float previousSweepPositionY = -1.0f;
    /// <summary>
    /// Both start at -1, so the first frame with a level above that counts as rising.
    /// </summary>
    float currentSweepPositionY = -1.0f; // reset to negative when not 'on'

	bool firstSim = true;

    /// <summary>
    /// Index of the next sample to emit; starts at 0 and must stay inside the sample array.
    /// </summary>
    int sweepIndex;

    public float ptime = 0.5f;
    public float rezTimeOffset = 0.0f;
    public float outdist = 0.5f;
    public float psize = 0.02f;
    public float coneSize = 0.0f;
    /// <summary>
    /// Particles emitted per passed sample.
    /// </summary>
    public int numReps = 1;

    public void SetCurrentSweepWorldY(float y) {
        // Stores the level relative to skinningRoot, the same measure held in each sample's
        // effectAlpha.
        this.currentSweepPositionY = y - this.skinningRoot.position.y;
    }

    /// <summary>
    /// One bone influence: the vertex position and normal in that bone's local space and their
    /// weight.
    /// </summary>
    struct VertexBoneInfo {
        public Transform transform;
        public Vector3 localPos;
        public Vector3 localNormal;
        public float weight;
    }
    

    struct VertexSkinningInfo {
        public List<VertexBoneInfo> bones;
        public Vector2 sampleUV;
        /// <summary>
        /// Height above skinningRoot when the sample was generated; used only as the sort key and
        /// for comparison with the sweep level.
        /// </summary>
        public float effectAlpha;

        /// <summary>
        /// Linear blend skinning: each bone's current local-to-world matrix applied to its local
        /// position and normal, scaled by weight and summed.
        /// </summary>
        public void GetSkinnedVert(out Vector3 pos, out Vector3 normal) {
            pos = Vector3.zero;
            normal = Vector3.zero;
            foreach (var bone in bones) {
                pos += bone.transform.localToWorldMatrix.MultiplyPoint3x4(bone.localPos) * bone.weight;
                normal += bone.transform.localToWorldMatrix.MultiplyVector(bone.localNormal) * bone.weight;
            }
            normal.Normalize();
        }
    }


    void Start() {
        outputPsys = GetComponent<ParticleSystem>();
        outputPsys.Play();

        SkinnedMeshRenderer smr = this.meshRenderer;

        // Read in this verttable's skinning info.
        if (smr != null) 
        {
            Starship.Log("Reading skinned mesh...");
        
            this.baseMesh = smr.sharedMesh;
            // The new mesh copies vertices, UVs and triangles, and its triangles are read when
            // samples are generated.
            this.mesh = new Mesh();

            mesh.vertices = baseMesh.vertices;
            mesh.uv = baseMesh.uv;
            mesh.triangles = baseMesh.triangles;

            vertSkinInfo = new VertexSkinningInfo[this.baseMesh.vertices.Length];
            for (int vertIndex=0; vertIndex < this.baseMesh.vertices.Length; vertIndex++) {
                Vector3[] basePositions = this.baseMesh.vertices;
                Transform[] bones = smr.bones;
                Matrix4x4[] bindposes = this.baseMesh.bindposes;
                Vector3[] normals = this.baseMesh.normals;
                Vector2[] uv = this.baseMesh.uv;
                BoneWeight[] boneWeights = this.baseMesh.boneWeights;

                VertexSkinningInfo info = new VertexSkinningInfo();
                info.bones = new List<VertexBoneInfo>();

                // Each of the four weights adds an influence only when non-zero; the bind pose
                // maps the mesh-space vertex into bone space, so the bone's current matrix later
                // gives its posed world position.
                BoneWeight weight = boneWeights[vertIndex];

                if (weight.weight0 != 0 ) {
                    info.bones.Add(new VertexBoneInfo { transform = bones[weight.boneIndex0], localPos = bindposes[weight.boneIndex0].MultiplyPoint3x4(basePositions[vertIndex]), localNormal = bindposes[weight.boneIndex0].MultiplyVector(normals[vertIndex]), weight = weight.weight0 });
                }
                if (weight.weight1 != 0 ) {
                    info.bones.Add(new VertexBoneInfo { transform = bones[weight.boneIndex1], localPos = bindposes[weight.boneIndex1].MultiplyPoint3x4(basePositions[vertIndex]), localNormal = bindposes[weight.boneIndex1].MultiplyVector(normals[vertIndex]), weight = weight.weight1 });
                }
                if (weight.weight2 != 0 ) {
                    info.bones.Add(new VertexBoneInfo { transform = bones[weight.boneIndex2], localPos = bindposes[weight.boneIndex2].MultiplyPoint3x4(basePositions[vertIndex]), localNormal = bindposes[weight.boneIndex2].MultiplyVector(normals[vertIndex]), weight = weight.weight2 });
                }
                if (weight.weight3 != 0 ) {
                    info.bones.Add(new VertexBoneInfo { transform = bones[weight.boneIndex3], localPos = bindposes[weight.boneIndex3].MultiplyPoint3x4(basePositions[vertIndex]), localNormal = bindposes[weight.boneIndex3].MultiplyVector(normals[vertIndex]), weight = weight.weight3 });
                }
                info.sampleUV = uv[vertIndex];
                vertSkinInfo[vertIndex] = info;
            }
            UpdateSkinnedMesh();

            Starship.Log("Sampling surface skin...");
        
        }
        else
        {
            Starship.LogError(this.gameObject.name + ": SkinnedCollisionHelper: this object either has no SkinnedMeshRenderer!");
        }
    }


    void UpdateSkinnedMesh() {
    }

    static VertexBoneInfo ReweightBone(VertexBoneInfo bone, float weight) {
        // Scales an influence by a triangle corner's barycentric weight.
        return new VertexBoneInfo { transform = bone.transform, localPos = bone.localPos, localNormal = bone.localNormal, weight = bone.weight * weight };
    }

    /// <summary>
    /// Collapses influences that share a transform into one, with a weighted average of local
    /// position and normal and the summed weight. Example: weights 0.2 and 0.6 on one bone give
    /// lerp fraction 0.6 / 0.8 = 0.75 and weight 0.8; the running weight keeps later merges
    /// weighted correctly.
    /// </summary>
    static VertexSkinningInfo MergeDuplicateBones(VertexSkinningInfo vert) {

        VertexSkinningInfo newVert = new VertexSkinningInfo();
        newVert.bones = new List<VertexBoneInfo>();
        List<VertexBoneInfo> remaining = new List<VertexBoneInfo>(vert.bones);
        while (remaining.Count > 0) {
            VertexBoneInfo keyBone = remaining[0];
            remaining.RemoveAt(0);
            foreach (var bone in remaining) {
                if (bone.transform == keyBone.transform) {
                    keyBone.localPos = Vector3.Lerp(keyBone.localPos, bone.localPos, bone.weight / (keyBone.weight + bone.weight));
                    keyBone.localNormal = Vector3.Lerp(keyBone.localNormal, bone.localNormal, bone.weight / (keyBone.weight + bone.weight));
                    keyBone.weight += bone.weight;
                }
            }
            // Drops the entries just merged so each transform appears once.
            remaining.RemoveAll(boneInfo => boneInfo.transform == keyBone.transform);
            keyBone.localNormal.Normalize(); // fixup magnitude.
            newVert.bones.Add(keyBone);
        }
        return newVert;
    }

    /// <summary>
    /// Sample counts follow triangle area in bind-pose mesh space.
    /// </summary>
    void GenerateRezSurfaceSamples() {
        int[] indexTris = mesh.triangles;
        int numIndices = indexTris.Length;

        // For each triangle, determine convex surface area.
        // Generate a number of samples based on this surface area.
        // Write sample UV, initial rig positions & parent rig nodes.
        
        var outputSamples = new List<VertexSkinningInfo>();

        Vector3[] basePositions = this.baseMesh.vertices;
        Vector2[] uv = this.baseMesh.uv;

        for (int triIndex = 0; triIndex < numIndices; triIndex += 3) {
            int i1 = indexTris[triIndex];
            int i2 = indexTris[triIndex + 1];
            int i3 = indexTris[triIndex + 2];

            Vector3 b1 = basePositions[i1];
            Vector3 b2 = basePositions[i2];
            Vector3 b3 = basePositions[i3];

            float area = Vector3.Cross(b3 - b1, b2 - b1).magnitude * 0.5f;
			
			float areaMult = 2000.0f;
			// Poisson count with mean area × 2000; a triangle of area 0.001 averages 2 samples.
			int numSamples = Poisson.GetPoisson(area*areaMult);

            for (int sampleIndex = 0; sampleIndex < numSamples; sampleIndex++) {
                float w1 = UnityEngine.Random.value;
                float w2 = UnityEngine.Random.value;

                // Folding keeps the point inside the triangle: 0.7 and 0.6 become 0.3 and 0.4,
                // giving w3 0.3.
                if (w1 + w2 > 1.0f) {
                    w1 = 1 - w1;
                    w2 = 1 - w2;
                }
                float w3 = 1.0f - w1 - w2;


                VertexSkinningInfo sample = new VertexSkinningInfo();
                sample.bones = new List<VertexBoneInfo>();
                foreach (VertexBoneInfo info in this.vertSkinInfo[i1].bones) {
                    sample.bones.Add(ReweightBone(info, w1));
                }
                foreach (VertexBoneInfo info in this.vertSkinInfo[i2].bones) {
                    sample.bones.Add(ReweightBone(info, w2));
                }
                foreach (VertexBoneInfo info in this.vertSkinInfo[i3].bones) {
                    sample.bones.Add(ReweightBone(info, w3));
                }
                // Corners sharing a bone then contribute one influence whose weight is the sum of
                // theirs.
                sample = MergeDuplicateBones(sample);
                Vector3 worldPt, wNormal;
                sample.GetSkinnedVert(out worldPt, out wNormal);
				sample.effectAlpha = worldPt.y - this.skinningRoot.position.y;

                outputSamples.Add(sample);
            }
        }
        // Ascending by height; the comparer never returns 0, so equal heights keep no set order.
        outputSamples.Sort((s1, s2) => s1.effectAlpha > s2.effectAlpha ? 1 : -1);

        this.surfaceSamplePoints = outputSamples.ToArray();
        Starship.Log("Generated " + this.surfaceSamplePoints.Length + " surface skin samples from " + numIndices / 3 + " tris");
    }


    public static int Clamp(int value, int min, int max) {
        // Limits value to the range min to max.
        return value < min ? min : value > max ? max : value;
    }

    void Update() {
        if (this.surfaceSamplePoints == null) {
            // Generated lazily because it needs the skinning info built in Start and the current
            // pose.
            GenerateRezSurfaceSamples();
        }


        var worldPos = this.skinningRoot.transform.position;
        // White particles at about a quarter alpha.
        Color32 pc = new Color32(255, 255, 255, 64);

        int surfaceSampleCount = this.surfaceSamplePoints.Length;
        int desiredSweepIndex;
        // An unchanged level counts as falling.
        bool isNewLevelHigher = this.currentSweepPositionY > this.previousSweepPositionY;
        this.previousSweepPositionY = this.currentSweepPositionY;

        // Also taken on every frame when no samples were generated, since index 0 is not below a
        // count of 0.
        if (this.sweepIndex < 0 || this.sweepIndex >= surfaceSampleCount) {
            Starship.LogError("Transform effect sweep index has got out of range somehow : " + this.sweepIndex + " , " + surfaceSampleCount);
            return;
        }

        desiredSweepIndex = this.sweepIndex;

        // Reads as (sample height < level) == rising: rising advances past samples below the
        // level, falling steps back past samples at or above it, stopping at either end. Example:
        // heights 0.1, 0.3, 0.5, index 0, level rising to 0.4 gives desired index 2, and the next
        // loop emits at samples 0 and 1.
        while (this.surfaceSamplePoints[desiredSweepIndex].effectAlpha < this.currentSweepPositionY == isNewLevelHigher) {
            if (isNewLevelHigher) {
                desiredSweepIndex++;
                if (desiredSweepIndex == surfaceSampleCount) {
                    desiredSweepIndex--; // inefficient, but who's counting
                    break;
                }
            }
            else {
                desiredSweepIndex--;
                if (desiredSweepIndex == -1) {
                    desiredSweepIndex++;
                    break;
                }
            }
        }

        // Steps one sample per iteration, emitting at each sample before leaving it; the sample at
        // desiredSweepIndex itself is not emitted this frame.
        while (this.sweepIndex != desiredSweepIndex) {
            Vector3 pos, normal;
            this.surfaceSamplePoints[this.sweepIndex].GetSkinnedVert(out pos, out normal);
            float time = 0.15f;
            for (int i = 0; i < numReps; i++) {
                Vector3 ws = pos;
                Vector3 we = pos;
                // Rising particles start 0.025 to 0.075 out along the normal flattened to the
                // horizontal and travel to the surface; falling ones start on the surface and
                // travel outward.
                if (isNewLevelHigher) {
                    ws = pos + Vector3.Scale(normal, new Vector3(1.0f, 0.0f, 1.0f)).normalized * 0.05f * (UnityEngine.Random.value + 0.5f);
                }
                else {
                    we = pos + Vector3.Scale(normal, new Vector3(1.0f, 0.0f, 1.0f)).normalized * 0.05f * (UnityEngine.Random.value + 0.5f);
                }
                // Lifetime is 0.075 to 0.225 seconds, and the velocity covers the start-to-end
                // offset in exactly that lifetime.
                float laspedTime = time * (UnityEngine.Random.value + 0.5f);
                outputPsys.Emit(ws, (we - ws) / laspedTime, 0.0125f, laspedTime, pc);
            }


            this.sweepIndex += isNewLevelHigher ? 1 : -1;
        }
    }


}
