// Stand-in for the Unity engine's physics queries, layers and terrain. A ray hits the triangles of the mesh colliders
// that a scene holds (the game adds none), on the layers asked for; nothing else. The terrain, when there is one, is
// flat at its own height.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
		public float distance;
	}

	public class Collider : Component
	{
	}

	/// <summary>The triangles of its mesh, where its transform puts them.</summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>The nearest hit within maxDistance on a triangle of an active mesh collider whose layer is in the mask.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			direction = direction.normalized;
			foreach (MeshCollider c in Object.FindObjectsOfType<MeshCollider>())
			{
				if (c.sharedMesh == null || (layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				Vector3[] v = c.sharedMesh.vertices;
				int[] t = c.sharedMesh.triangles;
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 a = c.transform.TransformPoint(v[t[i]]);
					Vector3 e1 = c.transform.TransformPoint(v[t[i + 1]]) - a;
					Vector3 e2 = c.transform.TransformPoint(v[t[i + 2]]) - a;
					Vector3 p = Vector3.Cross(direction, e2);
					float det = Vector3.Dot(e1, p);
					if (Mathf.Abs(det) < 1e-8f)
					{
						continue;
					}
					Vector3 s = origin - a;
					float u = Vector3.Dot(s, p) / det;
					Vector3 q = Vector3.Cross(s, e1);
					float w = Vector3.Dot(direction, q) / det;
					float d = Vector3.Dot(e2, q) / det;
					if (u < 0f || w < 0f || u + w > 1f || d < 0f || d > maxDistance || (hitInfo.collider != null && d >= hitInfo.distance))
					{
						continue;
					}
					hitInfo = new RaycastHit { point = origin + direction * d, collider = c, distance = d };
				}
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}
	}

	/// <summary>
	/// Layers by name: Unity's built-in ones (Default 0, TransparentFX 1, Ignore Raycast 2, Water 4, UI 5); the project's
	/// own layers are not known here, so each other name gets the next free user layer (8 to 31) when first asked for.
	/// </summary>
	public struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			return new LayerMask { m_Mask = intVal };
		}

		public static int NameToLayer(string layerName)
		{
			return IndexOfName(layers, layerName);
		}

		/// <summary>The index of a name in a list of at most 32, adding it at the next free index when first asked for; -1 for none.</summary>
		internal static int IndexOfName(List<string> names, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return -1;
			}
			int index = names.IndexOf(name);
			if (index < 0 && names.Count < 32)
			{
				index = names.Count;
				names.Add(name);
			}
			return index;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}

	/// <summary>A flat terrain at the height of its transform.</summary>
	public class Terrain : Behaviour
	{
		static readonly List<Terrain> enabledTerrains = new List<Terrain>();

		/// <summary>The first enabled terrain, or null when there is none.</summary>
		public static Terrain activeTerrain
		{
			get { return enabledTerrains.Count > 0 ? enabledTerrains[0] : null; }
		}

		internal override void OnActivated()
		{
			if (enabled && !enabledTerrains.Contains(this))
			{
				enabledTerrains.Add(this);
			}
		}

		internal override void OnDeactivated()
		{
			enabledTerrains.Remove(this);
		}

		internal override void OnDestroyed()
		{
			enabledTerrains.Remove(this);
		}

		/// <summary>The height at the point, relative to the terrain's own position: 0 on a flat terrain.</summary>
		public float SampleHeight(Vector3 worldPosition)
		{
			return 0f;
		}
	}
}
