/*
 * Captures each bind-pose vertex's bone influences at start, then scatters random sample points
 * over the mesh triangles. Each sample carries blended bone weights, a UV and an effect threshold
 * taken from the material's "EffectMap" texture. The samples are sorted by that threshold so that
 * Update can sweep through them in order. Each frame it reads "RezAlpha2", advances a static
 * cursor past every sample whose threshold has been reached, poses those samples on the current
 * bones and emits particles that converge on them. The sweep cursor and the timer start are
 * static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GetSkinnedMeshVerts : MonoBehaviour
{
	/// <summary>
	/// One entry per vertex of baseMesh, indexed the same way as baseMesh.vertices;
	/// GenerateRezSurfaceSamples looks entries up by triangle vertex index.
	/// </summary>
	private GetSkinnedMeshVerts.VertexSkinningInfo[] vertSkinInfo;
	private bool firstSim = true;
	private Mesh mesh;
	private Mesh baseMesh;
	private ParticleSystem outputPsys;
	private ParticleSystem.Particle[] particles;
	private Texture2D rezTexture;
	private Material rezMaterial;
	/// <summary>
	/// Particle lifetime, and also the flight time used to derive each particle's velocity in
	/// Update.
	/// </summary>
	public float ptime = 0.5f;
	public float outdist = 0.5f;
	public float psize = 0.02f;
	public int numReps = 1;

	/// <summary>
	/// Sorted ascending by effectAlpha; stays null until the first Update builds it.
	/// </summary>
	private GetSkinnedMeshVerts.VertexSkinningInfo[] surfaceSamplePoints;
	/// <summary>
	/// Threshold of the last emitted sample; sweepIndex is the next sample to emit.
	/// </summary>
	private static float sweepAlpha;
	private static int sweepIndex;
	public float rezTimeOffset;
	/// <summary>
	/// Radius of the random offset around each particle's start point.
	/// </summary>
	public float coneSize;

	private static float startTime = 0;

	/// <summary>
	/// StartTimer and EndTimer share one static start time, so a nested StartTimer call overwrites
	/// the outer one.
	/// </summary>
	public static void StartTimer(){startTime = Time.realtimeSinceStartup;}

	public static void EndTimer(string name)
	{
		var endTime = Time.realtimeSinceStartup;
		var duration = endTime - startTime;
		Starship.Log("Timer " + name + " : " + duration + " seconds");
	}

	private void Start()
	{
		this.outputPsys = base.GetComponent<ParticleSystem>();
		this.particles = new ParticleSystem.Particle[50000];
		int num = this.particles.Length;
		for (int i = 0; i < num; i++)
		{
			ParticleSystem.Particle particle = new ParticleSystem.Particle();
			particle.size = 0.04f;
			particle.position = Vector3.zero;
			particle.angularVelocity = 0f;
			particle.color = new Color32(byte.MaxValue, byte.MaxValue, 0, byte.MaxValue);
			particle.lifetime = 10000f;
			particle.startLifetime = 10000f;
			particle.randomSeed = 234u;
			particle.velocity = Vector3.zero;
			particle.rotation = 0f;
			this.particles[i] = particle;
		}

		SkinnedMeshRenderer skinnedMeshRenderer = base.GetComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
		if (skinnedMeshRenderer != null)
		{
			StartTimer();
			Starship.Log("Reading skinned mesh...");
			this.baseMesh = skinnedMeshRenderer.sharedMesh;
			this.mesh = new Mesh();
			this.mesh.vertices = this.baseMesh.vertices;
			this.mesh.uv = this.baseMesh.uv;
			this.mesh.triangles = this.baseMesh.triangles;
			this.vertSkinInfo = new GetSkinnedMeshVerts.VertexSkinningInfo[this.baseMesh.vertices.Length];
			int j = 0;
			Vector3[] vertices = this.baseMesh.vertices;
			Transform[] bones = skinnedMeshRenderer.bones;
			Matrix4x4[] bindposes = this.baseMesh.bindposes;
			Vector3[] normals = this.baseMesh.normals;
			Vector2[] uv = this.baseMesh.uv;
			BoneWeight[] boneWeights = this.baseMesh.boneWeights;
			while (j < this.baseMesh.vertices.Length)
			{
				Vector2 uv2 = uv[j];
				GetSkinnedMeshVerts.VertexSkinningInfo vertexSkinningInfo = default(GetSkinnedMeshVerts.VertexSkinningInfo);
				vertexSkinningInfo.bones = new List<GetSkinnedMeshVerts.VertexBoneInfo>();
				var boneWeight = boneWeights[j];
				// Each nonzero influence becomes one entry whose localPos and localNormal are
				// taken into that bone's space through its bind pose. Multiplying by the bone's
				// current localToWorld later yields the posed value. Zero weights are skipped, so
				// a vertex may end up with fewer than four entries.
				if (boneWeight.weight0 != 0f)
				{
					vertexSkinningInfo.bones.Add(new GetSkinnedMeshVerts.VertexBoneInfo
					{
						transform = bones[boneWeight.boneIndex0],
						localPos = bindposes[boneWeight.boneIndex0].MultiplyPoint3x4(vertices[j]),
						localNormal = bindposes[boneWeight.boneIndex0].MultiplyVector(normals[j]),
						weight = boneWeight.weight0
					});
				}

				if (boneWeight.weight1 != 0f)
				{
					vertexSkinningInfo.bones.Add(new GetSkinnedMeshVerts.VertexBoneInfo
					{
						transform = bones[boneWeight.boneIndex1],
						localPos = bindposes[boneWeight.boneIndex1].MultiplyPoint3x4(vertices[j]),
						localNormal = bindposes[boneWeight.boneIndex1].MultiplyVector(normals[j]),
						weight = boneWeight.weight1
					});
				}

				if (boneWeight.weight2 != 0f)
				{
					vertexSkinningInfo.bones.Add(new GetSkinnedMeshVerts.VertexBoneInfo
					{
						transform = bones[boneWeight.boneIndex2],
						localPos = bindposes[boneWeight.boneIndex2].MultiplyPoint3x4(vertices[j]),
						localNormal = bindposes[boneWeight.boneIndex2].MultiplyVector(normals[j]),
						weight = boneWeight.weight2
					});
				}

				if (boneWeight.weight3 != 0f)
				{
					vertexSkinningInfo.bones.Add(new GetSkinnedMeshVerts.VertexBoneInfo
					{
						transform = bones[boneWeight.boneIndex3],
						localPos = bindposes[boneWeight.boneIndex3].MultiplyPoint3x4(vertices[j]),
						localNormal = bindposes[boneWeight.boneIndex3].MultiplyVector(normals[j]),
						weight = boneWeight.weight3
					});
				}

				vertexSkinningInfo.sampleUV = uv[j];
				this.vertSkinInfo[j] = vertexSkinningInfo;
				j++;
			}

			UpdateSkinnedMesh();
			EndTimer("Grab mesh skinning info");
			Starship.Log("Sampling surface skin...");
		}
		else
		{
			Starship.LogError(base.gameObject.name + ": SkinnedCollisionHelper: this object either has no SkinnedMeshRenderer!");
		}
	}

	private void UpdateSkinnedMesh()
	{
	}

	/// <summary>
	/// Scales the influence by a barycentric factor; for example, weight 0.5 with r1 = 0.3 gives
	/// 0.15.
	/// </summary>
	private static GetSkinnedMeshVerts.VertexBoneInfo ReweightBone(GetSkinnedMeshVerts.VertexBoneInfo bone, float weight)
	{
		return new GetSkinnedMeshVerts.VertexBoneInfo
		{
			transform = bone.transform,
			localPos = bone.localPos,
			localNormal = bone.localNormal,
			weight = bone.weight * weight
		};
	}

	/// <summary>
	/// Folds entries that share a transform into one. The first entry absorbs every later match by
	/// a weight-proportional lerp, and the weights are summed. For example, weights 0.2 and 0.6
	/// lerp by 0.6/0.8 = 0.75 to give weight 0.8. Because the running weight is the divisor, three
	/// or more matches still average correctly. The output keeps first-occurrence order.
	/// </summary>
	private static GetSkinnedMeshVerts.VertexSkinningInfo MergeDuplicateBones(GetSkinnedMeshVerts.VertexSkinningInfo vert)
	{
		var GetSkinnedMeshVerts_VertexSkinningInfo = new GetSkinnedMeshVerts.VertexSkinningInfo();
		GetSkinnedMeshVerts_VertexSkinningInfo.bones = new List<GetSkinnedMeshVerts.VertexBoneInfo>();
		List<GetSkinnedMeshVerts.VertexBoneInfo> list = new List<GetSkinnedMeshVerts.VertexBoneInfo>(vert.bones);
		while (list.Count > 0)
		{
			GetSkinnedMeshVerts.VertexBoneInfo keyBone = list[0];
			list.RemoveAt(0);
			foreach (GetSkinnedMeshVerts.VertexBoneInfo boneInfo in list)
			{
				if (boneInfo.transform == keyBone.transform)
				{
					keyBone.localPos = Vector3.Lerp(keyBone.localPos, boneInfo.localPos, boneInfo.weight / (keyBone.weight + boneInfo.weight));
					keyBone.localNormal = Vector3.Lerp(keyBone.localNormal, boneInfo.localNormal, boneInfo.weight / (keyBone.weight + boneInfo.weight));
					keyBone.weight += boneInfo.weight;
				}
			}
			// The lambda reads keyBone's transform, which the merge loop never changes.
			list.RemoveAll((GetSkinnedMeshVerts.VertexBoneInfo boneInfo) => boneInfo.transform == keyBone.transform);
			keyBone.localNormal.Normalize();
			GetSkinnedMeshVerts_VertexSkinningInfo.bones.Add(keyBone);
		}
		return GetSkinnedMeshVerts_VertexSkinningInfo;
	}

	private void GenerateRezSurfaceSamples()
	{
		rezMaterial = GetComponent<SkinnedMeshRenderer>().materials[0];
		// GetPixel below requires this texture to have CPU read access enabled.
		rezTexture = rezMaterial.GetTexture("EffectMap") as Texture2D;
		int[] tris = mesh.triangles;
		int numTris = tris.Length;

		int triIndex, sampleCount;
		int texWidth = rezTexture.width; int texHeight = rezTexture.height;
		float uvWidth = rezTexture.width; float uvHeight = rezTexture.height;

		// The expected number of samples per unit of bind-pose area; for example, a triangle of
		// area 0.001 passes 8 to Poisson.GetPoisson.
		float triNumSamplePerArea = 8000;
		var allSamples = new List<VertexSkinningInfo>();

		var bindPoseVerts = baseMesh.vertices;
		var bindPoseUVs = baseMesh.uv;
		for (triIndex = 0; triIndex < numTris; triIndex += 3)
		{
			var vert0 = tris[triIndex+0];
			var vert1 = tris[triIndex+1];
			var vert2 = tris[triIndex+2];

			var bpVert0 = bindPoseVerts[vert0];
			var bpVert1 = bindPoseVerts[vert1];
			var bpVert2 = bindPoseVerts[vert2];

			// Half the cross product's magnitude is the triangle's area in mesh units.
			var triArea = Vector3.Cross(bpVert2 - bpVert0, bpVert1 - bpVert0).magnitude * 0.5f;
			int n = Poisson.GetPoisson(triArea * triNumSamplePerArea);
			for (sampleCount = 0; sampleCount < n; sampleCount++)
			{
				float r1 = Random.value;
				float r2 = Random.value;
				// Reflecting the pair maps points from the far half of the unit square back inside
				// the triangle while keeping them uniform. For example, 0.7 and 0.6 become 0.3 and
				// 0.4, so r3 = 0.3 and is never negative.
				if (r1 + r2 > 1)
				{
					r1 = 1 - r1;
					r2 = 1 - r2;
				}

				var r3 = 1 - r1 - r2;

				var sampleInfo = new VertexSkinningInfo
				{
					bones = new List<VertexBoneInfo>(),
				};

				// Scaling each corner's weights by its barycentric factor keeps the blended total
				// equal to the vertices' weight sums.
				foreach (var bone in vertSkinInfo[vert0].bones)
					sampleInfo.bones.Add(ReweightBone(bone, r1));

				foreach (var bone in vertSkinInfo[vert1].bones)
					sampleInfo.bones.Add(ReweightBone(bone, r2));

				foreach (var bone in vertSkinInfo[vert2].bones)
					sampleInfo.bones.Add(ReweightBone(bone, r3));

				sampleInfo = MergeDuplicateBones(sampleInfo);

				// The UV is interpolated with the same barycentrics as the bones.
				sampleInfo.sampleUV = bindPoseUVs[vert0] * r1  + bindPoseUVs[vert1] * r2  + bindPoseUVs[vert2] * r3;

				var u = sampleInfo.sampleUV.x;
				var v = sampleInfo.sampleUV.y;

				// Clamping keeps the lookup in range; u = 1.0 on a 256-wide texture gives 256,
				// which clamps to 255, and UVs outside 0..1 take edge pixels.
				var tx = Clamp((int)(u * uvWidth), 0, texWidth - 1);
				var ty = Clamp((int)(v * uvHeight), 0, texHeight - 1);
				var sampleRGB = rezTexture.GetPixel(tx, ty);

				// Darker red reaches the threshold sooner; the small jitter spreads samples that
				// read the same pixel.
				sampleInfo.effectAlpha = 1 - sampleRGB.r;
				sampleInfo.effectAlpha += Random.Range(-0.01f, 0.01f);
				allSamples.Add(sampleInfo);
			}
		}

		// Ascending order by effectAlpha is what lets Update stop at the first sample above the
		// current threshold.
		allSamples.Sort(delegate(VertexSkinningInfo s1, VertexSkinningInfo s2) { return s1.effectAlpha > s2.effectAlpha ? 1 : -1; });

		surfaceSamplePoints = allSamples.ToArray();

		Starship.Log("Generated " + surfaceSamplePoints.Length + " surface skin samples from " + numTris/3 + " tris");
	}

	public static int Clamp(int value, int min, int max)
	{
		return (value < min) ? min : ((value > max) ? max : value);
	}

	private void Update()
	{
		// Generation runs lazily on the first frame, after Start has filled mesh, baseMesh and
		// vertSkinInfo.
		if (this.surfaceSamplePoints == null)
		{
			StartTimer();
			GenerateRezSurfaceSamples();
			EndTimer("GenerateRezSurfaceSamples");
		}

		int numSurfaceSamples = surfaceSamplePoints.Length;
		// A sample becomes due once its effectAlpha is no greater than this value; rezTimeOffset
		// shifts the whole sweep.
		var rezAlpha = 1 - rezMaterial.GetFloat("RezAlpha2");

		rezAlpha += rezTimeOffset;

		// If the threshold falls back below the last emitted sample, the sweep restarts from the
		// beginning. Because the state is static, this resets it for every instance.
		if (rezAlpha < sweepAlpha)
		{
			sweepAlpha = 0;
			sweepIndex = 0;
		}

		var color32 = new Color32(255, 255, 255, 255);

		int numSamples = 0;
		var selfPos = base.transform.position;

		// Each sample is emitted at most once per sweep, and emission resumes next frame where it
		// stopped.
		while (sweepIndex != numSurfaceSamples)
		{
			var i = sweepIndex;
			var effectAlpha = surfaceSamplePoints[i].effectAlpha;
			if (effectAlpha > rezAlpha)
				break;
			sweepIndex += 1;
			sweepAlpha = effectAlpha;
			numSamples += 1;
			Vector3 vertPos, vertNormal;
			surfaceSamplePoints[i].GetSkinnedVert(out vertPos, out vertNormal);

			Vector3 a = vertPos;
			// Particles start outdist along the posed normal, flattened to this object's height.
			Vector3 v = vertPos + vertNormal * outdist;
			v.y = selfPos.y;
			v += this.transform.forward * 0.0f;
			for (int j = 0; j < this.numReps; j++)
			{
				Vector3 b = Random.onUnitSphere;
				Vector3 position = v + b.normalized * coneSize;
				// With velocity (a - position) / ptime and lifetime ptime, each particle reaches
				// its surface point just as it expires.
				this.outputPsys.Emit(position, (a - position) * (1f / this.ptime), this.psize, this.ptime, color32);
			}
		}

		Starship.Log("ns=" + numSamples + " Sweep= " + sweepAlpha + "idx= " + sweepIndex);
	}

	/// <summary>
	/// Holds a List reference, so copies of this struct share the same bone list.
	/// </summary>
	private struct VertexSkinningInfo
	{
		public List<GetSkinnedMeshVerts.VertexBoneInfo> bones;
		public Vector2 sampleUV;
		public float effectAlpha;

		/// <summary>
		/// Linear blend skinning sums each bone's current transform of its bind-space point,
		/// weighted. Position is not divided by the total weight, so the weights are expected to
		/// sum to about 1; only the normal is renormalized.
		/// </summary>
		public void GetSkinnedVert(out Vector3 pos, out Vector3 normal)
		{
			pos = Vector3.zero;
			normal = Vector3.zero;
			foreach (var vertexBoneInfo in bones)
			{
				pos += vertexBoneInfo.transform.localToWorldMatrix.MultiplyPoint3x4(vertexBoneInfo.localPos) * vertexBoneInfo.weight;
				normal += vertexBoneInfo.transform.localToWorldMatrix.MultiplyVector(vertexBoneInfo.localNormal) * vertexBoneInfo.weight;
			}
			normal.Normalize();
		}
	}

	private struct VertexBoneInfo
	{
		public Transform transform;
		public Vector3 localPos;
		public Vector3 localNormal;
		public float weight;
	}

}
