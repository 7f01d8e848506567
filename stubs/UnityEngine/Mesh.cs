// Stand-in for the Unity engine: Mesh with its real arrays, normals and bounds; MeshFilter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0 }

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public class Mesh : Object
	{
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		Vector4[] tan = new Vector4[0];
		Vector2[] uv0 = new Vector2[0], uv20 = new Vector2[0];
		Color[] col = new Color[0];
		BoneWeight[] bw = new BoneWeight[0];
		Matrix4x4[] bind = new Matrix4x4[0];
		List<int[]> subs = new List<int[]> { new int[0] };

		// The arrays at the engine's sizes: 12-byte positions and normals, 16-byte tangents, 8-byte uvs, 4-byte colours, 2-byte indices.
		internal int DataSize
		{
			get
			{
				int size = (v.Length + n.Length) * 12 + tan.Length * 16 + (uv0.Length + uv20.Length) * 8 + col.Length * 4 + bw.Length * 32 + bind.Length * 64;
				foreach (int[] s in subs) size += s.Length * 2;
				return size;
			}
		}

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public Vector3[] vertices { get => Copy(v); set => v = Copy(value); }
		public Vector3[] normals { get => Copy(n); set => n = Copy(value); }
		public Vector4[] tangents { get => Copy(tan); set => tan = Copy(value); }
		public Vector2[] uv { get => Copy(uv0); set => uv0 = Copy(value); }
		public Vector2[] uv2 { get => Copy(uv20); set => uv20 = Copy(value); }
		public Vector2[] uv1 { get => uv2; set => uv2 = value; }
		public Color[] colors { get => Copy(col); set => col = Copy(value); }
		public Color32[] colors32
		{
			get => Array.ConvertAll(col, c => (Color32)c);
			set => col = Array.ConvertAll(Copy(value), c => (Color)c);
		}
		public BoneWeight[] boneWeights { get => Copy(bw); set => bw = Copy(value); }
		public Matrix4x4[] bindposes { get => Copy(bind); set => bind = Copy(value); }
		public int vertexCount => v.Length;
		/// <summary>
		/// Always true in this stub, unlike Unity, where a mesh imported without read/write enabled
		/// reports false.
		/// </summary>
		public bool isReadable => true;
		public Bounds bounds { get; set; }

		public int[] triangles
		{
			get { var all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); return all.ToArray(); }
			set { subs = new List<int[]> { Copy(value) }; RecalculateBounds(); }
		}
		public int subMeshCount
		{
			get => subs.Count;
			set { while (subs.Count < value) subs.Add(new int[0]); if (subs.Count > value) subs.RemoveRange(value, subs.Count - value); }
		}
		/// <summary>
		/// The topology argument is ignored and bounds are left as they were, unlike Unity, whose
		/// SetIndices recalculates bounds by default.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) => subs[submesh] = Copy(indices);
		public int[] GetTriangles(int submesh) => Copy(subs[submesh]);
		public void SetTriangles(int[] triangles, int submesh) { subs[submesh] = Copy(triangles); RecalculateBounds(); }

		public void Clear(bool keepVertexLayout = true)
		{
			v = new Vector3[0]; n = new Vector3[0]; tan = new Vector4[0]; uv0 = new Vector2[0]; uv20 = new Vector2[0];
			col = new Color[0]; bw = new BoneWeight[0];
			for (int i = 0; i < subs.Count; i++) subs[i] = new int[0];
		}
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which marks the mesh for frequent updates.
		/// </summary>
		public void MarkDynamic() { }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which reorders the mesh data for rendering.
		/// </summary>
		public void Optimize() { }

		public void RecalculateBounds()
		{
			if (v.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = v[0], max = v[0];
			foreach (Vector3 p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted face normals summed at each vertex.
		public void RecalculateNormals()
		{
			var sum = new Vector3[v.Length];
			foreach (int[] s in subs)
				for (int i = 0; i + 2 < s.Length; i += 3)
				{
					Vector3 f = Vector3.Cross(v[s[i + 1]] - v[s[i]], v[s[i + 2]] - v[s[i]]);
					sum[s[i]] += f; sum[s[i + 1]] += f; sum[s[i + 2]] += f;
				}
			for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
			n = sum;
		}

		internal Mesh Duplicate()
		{
			return new Mesh { v = v, n = n, tan = tan, uv0 = uv0, uv20 = uv20, col = col, bw = bw, bind = bind,
				subs = new List<int[]>(subs), bounds = bounds, name = name + " Instance" };
		}
	}

	public class MeshFilter : Component
	{
		bool owned;
		public Mesh sharedMesh { get; set; }
		public Mesh mesh
		{
			get
			{
				if (!owned && sharedMesh != null) { sharedMesh = sharedMesh.Duplicate(); owned = true; }
				return sharedMesh;
			}
			set { sharedMesh = value; owned = true; }
		}
	}
}
