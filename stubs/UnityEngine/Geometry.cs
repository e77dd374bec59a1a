// Stand-in for the Unity engine's Rect, Bounds and Ray, written for this game's build.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Axis-aligned 2D rectangle given by its (x, y) corner and its width and height.</summary>
	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		/// <summary>Setting it keeps xMax where it is and changes the width.</summary>
		public float xMin
		{
			get { return x; }
			set
			{
				float oldXMax = xMax;
				x = value;
				width = oldXMax - x;
			}
		}

		/// <summary>Setting it keeps yMax where it is and changes the height.</summary>
		public float yMin
		{
			get { return y; }
			set
			{
				float oldYMax = yMax;
				y = value;
				height = oldYMax - y;
			}
		}

		public float xMax
		{
			get { return width + x; }
			set { width = value - x; }
		}

		public float yMax
		{
			get { return height + y; }
			set { height = value - y; }
		}

		public override string ToString()
		{
			IFormatProvider provider = CultureInfo.InvariantCulture.NumberFormat;
			return "(x:" + x.ToString("F2", provider) + ", y:" + y.ToString("F2", provider) + ", width:"
				+ width.ToString("F2", provider) + ", height:" + height.ToString("F2", provider) + ")";
		}
	}

	/// <summary>Axis-aligned box given by its center and its extents (half its size).</summary>
	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public Vector3 min
		{
			get { return center - extents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return center + extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		/// <summary>Grows the size by amount along every axis (amount / 2 on each side).</summary>
		public void Expand(float amount)
		{
			amount *= 0.5f;
			extents += new Vector3(amount, amount, amount);
		}

		/// <summary>Grows the size by amount per axis (amount / 2 on each side). It does not encapsulate a point.</summary>
		public void Expand(Vector3 amount)
		{
			extents += amount * 0.5f;
		}

		/// <summary>True when the point is inside or on the surface.</summary>
		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x
				&& point.y >= lo.y && point.y <= hi.y
				&& point.z >= lo.z && point.z <= hi.z;
		}

		/// <summary>True when the boxes overlap or touch.</summary>
		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			Vector3 otherLo = bounds.min;
			Vector3 otherHi = bounds.max;
			return lo.x <= otherHi.x && hi.x >= otherLo.x
				&& lo.y <= otherHi.y && hi.y >= otherLo.y
				&& lo.z <= otherHi.z && hi.z >= otherLo.z;
		}

		/// <summary>Squared distance from the point to the box; 0 inside.</summary>
		public float SqrDistance(Vector3 point)
		{
			Vector3 closest = ClosestPoint(point);
			return (point - closest).sqrMagnitude;
		}

		/// <summary>The point clamped to the box; a point inside is returned unchanged.</summary>
		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return new Vector3(
				Mathf.Clamp(point.x, lo.x, hi.x),
				Mathf.Clamp(point.y, lo.y, hi.y),
				Mathf.Clamp(point.z, lo.z, hi.z));
		}

		public override string ToString()
		{
			return "Center: " + center.ToString() + ", Extents: " + extents.ToString();
		}
	}

	/// <summary>Half-line from origin along a unit direction.</summary>
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		/// <summary>The direction is normalized.</summary>
		public Ray(Vector3 origin, Vector3 direction)
		{
			m_Origin = origin;
			m_Direction = direction.normalized;
		}

		public Vector3 origin
		{
			get { return m_Origin; }
		}

		public Vector3 direction
		{
			get { return m_Direction; }
		}

		public override string ToString()
		{
			return "Origin: " + m_Origin.ToString() + ", Dir: " + m_Direction.ToString();
		}
	}
}
