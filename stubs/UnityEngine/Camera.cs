// Stand-in for the Unity engine: Camera (real view/projection math from its transform and the screen; rendering only holds its settings).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Nothing = 4 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		float? fixedAspect;
		Matrix4x4? customProjection;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public int pixelWidth => (int)(rect.width * ScreenW);
		public int pixelHeight => (int)(rect.height * ScreenH);
		public float aspect
		{
			get => fixedAspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight);
			set => fixedAspect = value;
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (customProjection.HasValue) return customProjection.Value;
				float n = nearClipPlane, f = farClipPlane;
				float t = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				var m = new Matrix4x4();
				m[0, 0] = t / aspect; m[1, 1] = t;
				m[2, 2] = -(f + n) / (f - n); m[2, 3] = -2f * f * n / (f - n); m[3, 2] = -1f;
				return m;
			}
			set => customProjection = value;
		}
		public void ResetProjectionMatrix() => customProjection = null;

		/// <summary>
		/// Render does nothing and RenderToCubemap returns true without drawing here; in Unity both
		/// draw the scene.
		/// </summary>
		public void Render() { }
		public bool RenderToCubemap(Cubemap cubemap) => true;

		// Half extents of the view at one unit in front of the camera.
		Vector2 HalfExtents()
		{
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtents();
			return new Vector3((p.x / (p.z * e.x) + 1f) * 0.5f, (p.y / (p.z * e.y) + 1f) * 0.5f, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 e = HalfExtents();
			float d = position.z;
			var p = new Vector3((position.x * 2f - 1f) * e.x * d, (position.y * 2f - 1f) * e.y * d, d);
			return transform.position + transform.rotation * p;
		}
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(rect.x * ScreenW + v.x * pixelWidth, rect.y * ScreenH + v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
			=> new Vector3((position.x - rect.x * ScreenW) / pixelWidth, (position.y - rect.y * ScreenH) / pixelHeight, position.z);
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
		int ScreenW => targetTexture != null ? targetTexture.width : Screen.width;
		int ScreenH => targetTexture != null ? targetTexture.height : Screen.height;
	}
}
