// Stand-in for the Unity engine: renderers (they hold their materials and settings; bounds come from the mesh and transform).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; }

		public Material sharedMaterial
		{
			get => mats.Length > 0 ? mats[0] : null;
			set { var a = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); a[0] = value; mats = a; }
		}
		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

		// As in the engine, material(s) gives this renderer its own copies of materials it does not own yet.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set { sharedMaterials = value; }
		}
		void Instance()
		{
			var a = (Material[])mats.Clone();
			for (int i = 0; i < a.Length; i++)
				if (a[i] != null && a[i].owner != this) a[i] = new Material(a[i]) { name = a[i].name + " (Instance)", owner = this };
			mats = a;
		}

		internal virtual Mesh LocalMesh => null;
		public Bounds bounds
		{
			get
			{
				Mesh m = LocalMesh;
				if (m == null) return new Bounds(transform.position, Vector3.zero);
				Bounds lb = m.bounds;
				Matrix4x4 w = transform.localToWorldMatrix;
				var b = new Bounds(w.MultiplyPoint3x4(lb.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(w.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? lb.max.x : lb.min.x, (i & 2) != 0 ? lb.max.y : lb.min.y, (i & 4) != 0 ? lb.max.z : lb.min.z)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Mesh LocalMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		internal override Mesh LocalMesh => sharedMesh;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class LineRenderer : Renderer
	{
		/// <summary>
		/// These three have empty bodies and store nothing, unlike Unity, where the vertex count,
		/// positions and widths are kept and shape the drawn line.
		/// </summary>
		public void SetVertexCount(int count) { }
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}
}
