/*
 * Caches a transform's matrices, its normalised forward and right axes and its origin in static
 * fields, then answers queries against that transform's unit square; Init must run before Contains
 * or FindAvailablePosition.
 */
using UnityEngine;

namespace Formation
{
	internal static class FormationUtils
	{
		#region Matrices

		public static Matrix4x4 localToWorldMatrix;
		public static Matrix4x4 worldToLocalMatrix;

		#endregion
		
		#region Directions and Position

		public static Vector3 forward;
		public static Vector3 right;
		public static Vector3 position;

		#endregion

		#region Init Methods
		public static void Init(Transform transform)
		{
			localToWorldMatrix = transform.localToWorldMatrix;
			worldToLocalMatrix = transform.worldToLocalMatrix;
			InitInternal();
		}

		private static void InitInternal()
		{
			var forward3 = localToWorldMatrix.MultiplyVector(Vector3.forward);
			forward = forward3.normalized;
			right = localToWorldMatrix.MultiplyVector(Vector3.right).normalized;
			position = localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
		}
		#endregion

		/// <summary>
		/// True when the point, in local space, lies within ±0.5 on x and z; height is ignored.
		/// </summary>
		public static bool Contains(Vector3 pos)
		{
			pos = worldToLocalMatrix.MultiplyPoint3x4(pos);
			return pos.x <= .5f && pos.z <= .5f && pos.x >= -.5f && pos.z >= -.5f;
		}

		/// <summary>
		/// Flattens the point, then walks it by step until the navmesh within 1 unit offers a point
		/// inside the area; returns false once the walk leaves the area.
		/// </summary>
		public static bool FindAvailablePosition(ref Vector3 position, Vector3 step)
		{
			position.y = 0f;
			step.y = 0f;
			while (true)
			{
				if (!Contains(position))
				{
					return false;
				}

				NavMeshHit hit;
				if (NavMesh.SamplePosition(position, out hit, 1f, NavMeshArea.UnitAreaMask) && Contains(hit.position))
				{
					position = hit.position;
					return true;
				}

				position += step;
			}
		}
	}
}
