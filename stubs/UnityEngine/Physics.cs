// Stand-in for the Unity engine's physics queries, layers and terrain. The game adds no colliders, so there is nothing
// for a ray to hit: raycasts report no hit. The terrain, when there is one, is flat at its own height.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public class Collider : Component
	{
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			return false;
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
