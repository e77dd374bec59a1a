// Stand-in for the Unity engine's cameras, lights, renderers and drawing calls. Nothing is drawn: cameras project
// points with real math from their transform and the screen, "render" each frame by sending their scripts
// OnPreCull, OnPreRender and OnPostRender, and the drawing calls do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	/// <summary>
	/// Looks along its transform's forward axis. Screen points are in pixels from the bottom left of the camera's
	/// pixel rectangle (the screen, or the target texture), with z the distance in front of the camera along forward.
	/// </summary>
	public class Camera : Behaviour
	{
		static readonly List<Camera> enabledCameras = new List<Camera>();

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		[NonSerialized] float fixedAspect = -1f;

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera tagged = enabledCameras.FirstOrDefault(c => c && c.tag == "MainCamera");
				return tagged ?? enabledCameras.FirstOrDefault(c => c);
			}
		}

		internal override void OnActivated()
		{
			if (enabled && !enabledCameras.Contains(this))
			{
				enabledCameras.Add(this);
			}
		}

		internal override void OnDeactivated()
		{
			enabledCameras.Remove(this);
		}

		internal override void OnDestroyed()
		{
			enabledCameras.Remove(this);
		}

		/// <summary>Width over height: the pixel rectangle's unless set.</summary>
		public float aspect
		{
			get { return fixedAspect > 0f ? fixedAspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
			set { fixedAspect = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		/// <summary>Half the view's width and height at distance 1 (perspective) or in world units (orthographic).</summary>
		Vector2 HalfExtents
		{
			get
			{
				float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				return new Vector2(halfHeight * aspect, halfHeight);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents;
			float scale = orthographic ? 1f : d.z;
			float nx = scale == 0f ? 0f : d.x / (scale * half.x);
			float ny = scale == 0f ? 0f : d.y / (scale * half.y);
			return new Vector3(nx * 0.5f + 0.5f, ny * 0.5f + 0.5f, d.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtents;
			float scale = orthographic ? 1f : position.z;
			Vector3 d = new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z);
			return transform.position + transform.rotation * d;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		/// <summary>From the near plane through the point: along forward when orthographic, away from the camera otherwise.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		/// <summary>Renders now: the camera's scripts get the render messages; nothing is drawn.</summary>
		public void Render()
		{
			foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
			{
				foreach (MonoBehaviour b in gameObject.GetComponents<MonoBehaviour>())
				{
					if (b.isActiveAndEnabled)
					{
						Messages.Call(b, message);
					}
				}
			}
		}

		/// <summary>Renders every enabled camera, the lowest depth first; the frame loop calls it after LateUpdate.</summary>
		internal static void RenderAll()
		{
			foreach (Camera c in enabledCameras.ToArray().OrderBy(c => c.depth))
			{
				if (c && c.isActiveAndEnabled)
				{
					c.Render();
				}
			}
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	/// <summary>A renderer keeps its material and settings; bounds are its mesh's or sprite's, in world space.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public Material sharedMaterial;

		internal virtual Bounds LocalBounds
		{
			get { return default(Bounds); }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 e = local.extents;
				Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0f, 0f));
				Vector3 ay = m.MultiplyVector(new Vector3(0f, e.y, 0f));
				Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, e.z));
				Vector3 extents = new Vector3(
					Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
					Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
					Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
				return new Bounds(m.MultiplyPoint3x4(local.center), extents * 2f);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default(Bounds);
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds LocalBounds
		{
			get { return sprite != null ? sprite.bounds : default(Bounds); }
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	/// <summary>Immediate drawing: nothing is drawn.</summary>
	public static class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
		}
	}

	/// <summary>Low-level drawing: nothing is drawn.</summary>
	public static class GL
	{
		public const int LINES = 1;

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Vertex(Vector3 v)
		{
		}
	}

	/// <summary>Editor drawing: the colour and matrix are kept, nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}

	public static class QualitySettings
	{
		static int level = 3;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = index;
		}
	}

	public static class RenderSettings
	{
		public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}

	public enum AmbientMode
	{
		Skybox = 0,
		Trilight = 1,
		Flat = 3,
		Custom = 4
	}
}
