// Stand-in for the Unity engine's navigation (NavMesh, paths, obstacles and off-mesh links), in the UnityEngine
// namespace where the game's files look for it. The nav mesh covers the whole ground plane except what enabled carving
// obstacles cut out (seen from above, on x and z). Paths are straight lines: a path that an obstacle blocks ends
// there (partial) unless an activated off-mesh link of an area in the mask exists to cross it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum NavMeshPathStatus
	{
		PathComplete,
		PathPartial,
		PathInvalid
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];

		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		public Vector3[] corners
		{
			get { return (Vector3[])m_Corners.Clone(); }
		}

		public int GetCornersNonAlloc(Vector3[] results)
		{
			int count = Math.Min(results.Length, m_Corners.Length);
			Array.Copy(m_Corners, results, count);
			return count;
		}

		public void ClearCorners()
		{
			m_Corners = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public static class NavMesh
	{
		static readonly List<string> areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

		/// <summary>Unity's built-in areas are 0 to 2; the project's own are not known here, so each other name gets the next free index when first asked for.</summary>
		public static int GetAreaFromName(string areaName)
		{
			return LayerMask.IndexOfName(areas, areaName);
		}

		static IEnumerable<NavMeshObstacle> Carving
		{
			get { return NavMeshObstacle.enabledObstacles.Where(o => o && o.carving); }
		}

		/// <summary>The position itself, or the nearest point outside a carving obstacle that contains it; hit when within maxDistance.</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 p = sourcePosition;
			foreach (NavMeshObstacle o in Carving)
			{
				if (o.Contains(p))
				{
					p = o.NearestOutside(p);
				}
			}
			float distance = Vector3.Distance(p, sourcePosition);
			if (distance > maxDistance)
			{
				hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
				return false;
			}
			hit = new NavMeshHit { position = p, normal = Vector3.up, distance = distance, mask = 1, hit = true };
			return true;
		}

		/// <summary>True when a carving obstacle stops the line before the target: the hit is where it enters the first one.</summary>
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			float best = float.PositiveInfinity;
			foreach (NavMeshObstacle o in Carving)
			{
				float t = o.Enter(sourcePosition, targetPosition);
				if (t < best)
				{
					best = t;
				}
			}
			if (best <= 1f)
			{
				Vector3 p = Vector3.Lerp(sourcePosition, targetPosition, best);
				hit = new NavMeshHit { position = p, normal = (sourcePosition - targetPosition).normalized, distance = Vector3.Distance(sourcePosition, p), mask = 1, hit = true };
				return true;
			}
			hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1, hit = false };
			return false;
		}

		/// <summary>A straight path [source, target]; false (and an invalid path) when the source is not on the nav mesh.</summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.ClearCorners();
			if (Carving.Any(o => o.Contains(sourcePosition)))
			{
				return false;
			}
			path.status = NavMeshPathStatus.PathComplete;
			path.m_Corners = new[] { sourcePosition, targetPosition };
			if (Raycast(sourcePosition, targetPosition, out NavMeshHit hit, areaMask) && !OffMeshLink.AnyCrossing(areaMask))
			{
				path.status = NavMeshPathStatus.PathPartial;
				path.m_Corners = new[] { sourcePosition, hit.position };
			}
			return true;
		}
	}

	public enum NavMeshObstacleShape
	{
		Capsule = 0,
		Box = 1
	}

	public class NavMeshObstacle : Behaviour
	{
		internal static readonly List<NavMeshObstacle> enabledObstacles = new List<NavMeshObstacle>();

		public NavMeshObstacleShape shape = NavMeshObstacleShape.Capsule;
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public float radius = 0.5f;
		public bool carving;
		public bool carveOnlyStationary = true;
		public float carvingMoveThreshold = 0.1f;

		internal override void OnActivated()
		{
			if (enabled && !enabledObstacles.Contains(this))
			{
				enabledObstacles.Add(this);
			}
		}

		internal override void OnDeactivated()
		{
			enabledObstacles.Remove(this);
		}

		internal override void OnDestroyed()
		{
			enabledObstacles.Remove(this);
		}

		/// <summary>A point in the obstacle's own space, relative to its center, on x and z.</summary>
		Vector2 Local(Vector3 world)
		{
			Vector3 p = transform.InverseTransformPoint(world) - center;
			return new Vector2(p.x, p.z);
		}

		Vector2 Half
		{
			get { return shape == NavMeshObstacleShape.Box ? new Vector2(size.x * 0.5f, size.z * 0.5f) : new Vector2(radius, radius); }
		}

		internal bool Contains(Vector3 world)
		{
			Vector2 p = Local(world);
			Vector2 h = Half;
			return shape == NavMeshObstacleShape.Box ? Math.Abs(p.x) < h.x && Math.Abs(p.y) < h.y : p.magnitude < h.x;
		}

		internal Vector3 NearestOutside(Vector3 world)
		{
			Vector2 p = Local(world);
			Vector2 h = Half;
			Vector2 q;
			if (shape == NavMeshObstacleShape.Box)
			{
				q = h.x - Math.Abs(p.x) < h.y - Math.Abs(p.y) ? new Vector2(Math.Sign(p.x) * h.x, p.y) : new Vector2(p.x, Math.Sign(p.y) * h.y);
			}
			else
			{
				q = p.magnitude > 0f ? p.normalized * h.x : new Vector2(h.x, 0f);
			}
			Vector3 moved = transform.TransformPoint(new Vector3(q.x + center.x, 0f, q.y + center.z));
			return new Vector3(moved.x, world.y, moved.z);
		}

		/// <summary>Where the segment from a to b first enters the obstacle, as a fraction of the way (0 to 1), or infinity.</summary>
		internal float Enter(Vector3 a, Vector3 b)
		{
			Vector2 p = Local(a);
			Vector2 d = Local(b) - p;
			Vector2 h = Half;
			if (shape == NavMeshObstacleShape.Box)
			{
				float tMin = 0f;
				float tMax = 1f;
				if (!Slab(p.x, d.x, h.x, ref tMin, ref tMax) || !Slab(p.y, d.y, h.y, ref tMin, ref tMax))
				{
					return float.PositiveInfinity;
				}
				return tMin;
			}
			float qa = Vector2.Dot(d, d);
			float qb = 2f * Vector2.Dot(p, d);
			float qc = Vector2.Dot(p, p) - h.x * h.x;
			if (qc < 0f)
			{
				return 0f;
			}
			float disc = qb * qb - 4f * qa * qc;
			if (qa == 0f || disc < 0f)
			{
				return float.PositiveInfinity;
			}
			float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
			return t >= 0f && t <= 1f ? t : float.PositiveInfinity;
		}

		static bool Slab(float start, float delta, float half, ref float tMin, ref float tMax)
		{
			if (delta == 0f)
			{
				return Math.Abs(start) < half;
			}
			float t1 = (-half - start) / delta;
			float t2 = (half - start) / delta;
			tMin = Math.Max(tMin, Math.Min(t1, t2));
			tMax = Math.Min(tMax, Math.Max(t1, t2));
			return tMin < tMax;
		}
	}

	/// <summary>A link between two points that a path may use to cross what lies between them.</summary>
	public class OffMeshLink : Behaviour
	{
		static readonly List<OffMeshLink> enabledLinks = new List<OffMeshLink>();

		public Transform startTransform;
		public Transform endTransform;
		public bool activated = true;
		public bool biDirectional = true;
		public bool autoUpdatePositions;
		public int area;

		internal override void OnActivated()
		{
			if (enabled && !enabledLinks.Contains(this))
			{
				enabledLinks.Add(this);
			}
		}

		internal override void OnDeactivated()
		{
			enabledLinks.Remove(this);
		}

		internal override void OnDestroyed()
		{
			enabledLinks.Remove(this);
		}

		public void UpdatePositions()
		{
		}

		internal static bool AnyCrossing(int areaMask)
		{
			return enabledLinks.Any(l => l && l.activated && l.startTransform != null && l.endTransform != null && (areaMask & (1 << l.area)) != 0);
		}
	}
}
