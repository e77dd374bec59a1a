// Stand-in for the Unity engine's Quaternion, written for this game's build.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Rotation in Unity's left-handed frame (x right, y up, z forward). Euler angles are in
	/// degrees and are applied z first, then x, then y, so Euler(x, y, z) = Y * X * Z.
	/// </summary>
	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Quaternion : IEquatable<Quaternion>
	{
		/// <summary>Rotations whose dot product is above this are the same rotation.</summary>
		const float same = 0.999999f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		/// <summary>
		/// The Euler angles of this rotation, each in 0..360 (a value a hair below 0 stays
		/// negative, and one a hair below 360 becomes a hair below 0, as in Unity).
		/// </summary>
		public Vector3 eulerAngles
		{
			get { return ToEulerDegrees(this); }
			set { this = Euler(value.x, value.y, value.z); }
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * (Math.PI / 180.0) * 0.5;
			double hy = y * (Math.PI / 180.0) * 0.5;
			double hz = z * (Math.PI / 180.0) * 0.5;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			// Y * X * Z.
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		/// <summary>
		/// The rotation whose forward (z) axis points along forward and whose up (y) axis is as
		/// close to upwards as possible. A zero forward gives identity.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			double fx = forward.x, fy = forward.y, fz = forward.z;
			double flen = Math.Sqrt(fx * fx + fy * fy + fz * fz);
			if (flen < 1e-20)
			{
				return identity;
			}
			fx /= flen;
			fy /= flen;
			fz /= flen;

			// right = upwards x forward
			double rx = upwards.y * fz - upwards.z * fy;
			double ry = upwards.z * fx - upwards.x * fz;
			double rz = upwards.x * fy - upwards.y * fx;
			double rlen = Math.Sqrt(rx * rx + ry * ry + rz * rz);
			if (rlen < 1e-12)
			{
				// upwards is parallel to forward: rotate from +z to forward along the shortest arc.
				return FromToRotationUnit(0.0, 0.0, 1.0, fx, fy, fz);
			}
			rx /= rlen;
			ry /= rlen;
			rz /= rlen;

			// up = forward x right
			double ux = fy * rz - fz * ry;
			double uy = fz * rx - fx * rz;
			double uz = fx * ry - fy * rx;

			return FromBasis(rx, ry, rz, ux, uy, uz, fx, fy, fz);
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return LookRotation(forward, Vector3.up);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			double half = angle * Math.PI / 360.0;
			float sin = (float)Math.Sin(half);
			return new Quaternion(n.x * sin, n.y * sin, n.z * sin, (float)Math.Cos(half));
		}

		/// <summary>The shortest rotation that turns fromDirection onto toDirection.</summary>
		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 axis = Vector3.Cross(fromDirection, toDirection);
			float angle = Vector3.Angle(fromDirection, toDirection);
			if (axis.sqrMagnitude < 1e-12f)
			{
				if (angle < 90f)
				{
					return identity;
				}
				axis = Vector3.Cross(fromDirection, Math.Abs(fromDirection.x) < 0.9f ? Vector3.right : Vector3.up);
			}
			return AngleAxis(angle, axis);
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
		}

		static float Dot(Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		/// <summary>The angle in degrees between two rotations, 0..180: twice the half angle whose cosine is their dot product.</summary>
		public static float Angle(Quaternion a, Quaternion b)
		{
			float cosine = Math.Abs(Dot(a, b));
			return cosine > same ? 0f : (float)(2.0 * Math.Acos(cosine) * (180.0 / Math.PI));
		}

		/// <summary>
		/// Turns from towards to by at most maxDegreesDelta degrees, reaching to exactly when it
		/// is close enough.
		/// </summary>
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Angle(from, to);
			if (angle == 0f)
			{
				return to;
			}
			return SlerpUnclampedInternal(from, to, Math.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f;
			float y2 = rotation.y * 2f;
			float z2 = rotation.z * 2f;
			float xx = rotation.x * x2;
			float yy = rotation.y * y2;
			float zz = rotation.z * z2;
			float xy = rotation.x * y2;
			float xz = rotation.x * z2;
			float yz = rotation.y * z2;
			float wx = rotation.w * x2;
			float wy = rotation.w * y2;
			float wz = rotation.w * z2;

			Vector3 res;
			res.x = (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
			res.y = (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z;
			res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z;
			return res;
		}

		public override bool Equals(object other)
		{
			return other is Quaternion q && Equals(q);
		}

		public bool Equals(Quaternion other)
		{
			return x == other.x && y == other.y && z == other.z && w == other.w;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			IFormatProvider provider = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString("F5", provider) + ", " + y.ToString("F5", provider) + ", "
				+ z.ToString("F5", provider) + ", " + w.ToString("F5", provider) + ")";
		}

		static Quaternion SlerpUnclampedInternal(Quaternion a, Quaternion b, float t)
		{
			double ax = a.x, ay = a.y, az = a.z, aw = a.w;
			double bx = b.x, by = b.y, bz = b.z, bw = b.w;
			double cos = ax * bx + ay * by + az * bz + aw * bw;
			if (cos < 0.0)
			{
				// Take the short way round.
				bx = -bx;
				by = -by;
				bz = -bz;
				bw = -bw;
				cos = -cos;
			}
			double ka, kb;
			if (cos > 0.9999)
			{
				ka = 1.0 - t;
				kb = t;
			}
			else
			{
				double theta = Math.Acos(Math.Min(cos, 1.0));
				double sin = Math.Sin(theta);
				ka = Math.Sin((1.0 - t) * theta) / sin;
				kb = Math.Sin(t * theta) / sin;
			}
			double rx = ka * ax + kb * bx;
			double ry = ka * ay + kb * by;
			double rz = ka * az + kb * bz;
			double rw = ka * aw + kb * bw;
			double len = Math.Sqrt(rx * rx + ry * ry + rz * rz + rw * rw);
			if (len < 1e-20)
			{
				return identity;
			}
			return new Quaternion((float)(rx / len), (float)(ry / len), (float)(rz / len), (float)(rw / len));
		}

		/// <summary>Quaternion of the rotation matrix whose columns are the given axes.</summary>
		static Quaternion FromBasis(double m00, double m10, double m20, double m01, double m11, double m21,
			double m02, double m12, double m22)
		{
			double qx, qy, qz, qw;
			double trace = m00 + m11 + m22;
			if (trace > 0.0)
			{
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				qw = 0.25 * s;
				qx = (m21 - m12) / s;
				qy = (m02 - m20) / s;
				qz = (m10 - m01) / s;
			}
			else if (m00 > m11 && m00 > m22)
			{
				double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
				qw = (m21 - m12) / s;
				qx = 0.25 * s;
				qy = (m01 + m10) / s;
				qz = (m02 + m20) / s;
			}
			else if (m11 > m22)
			{
				double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
				qw = (m02 - m20) / s;
				qx = (m01 + m10) / s;
				qy = 0.25 * s;
				qz = (m12 + m21) / s;
			}
			else
			{
				double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
				qw = (m10 - m01) / s;
				qx = (m02 + m20) / s;
				qy = (m12 + m21) / s;
				qz = 0.25 * s;
			}
			double len = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
			return new Quaternion((float)(qx / len), (float)(qy / len), (float)(qz / len), (float)(qw / len));
		}

		/// <summary>Shortest-arc rotation between two unit vectors.</summary>
		static Quaternion FromToRotationUnit(double ax, double ay, double az, double bx, double by, double bz)
		{
			double dot = ax * bx + ay * by + az * bz;
			if (dot < -0.999999)
			{
				// Opposite: half a turn about any axis perpendicular to a.
				double px = 0.0, py = az, pz = -ay;
				if (Math.Abs(ax) > Math.Abs(az))
				{
					px = -ay;
					py = ax;
					pz = 0.0;
				}
				double plen = Math.Sqrt(px * px + py * py + pz * pz);
				return new Quaternion((float)(px / plen), (float)(py / plen), (float)(pz / plen), 0f);
			}
			double cx = ay * bz - az * by;
			double cy = az * bx - ax * bz;
			double cz = ax * by - ay * bx;
			double w = 1.0 + dot;
			double len = Math.Sqrt(cx * cx + cy * cy + cz * cz + w * w);
			return new Quaternion((float)(cx / len), (float)(cy / len), (float)(cz / len), (float)(w / len));
		}

		static Vector3 ToEulerDegrees(Quaternion q)
		{
			double x = q.x, y = q.y, z = q.z, w = q.w;
			double lenSq = x * x + y * y + z * z + w * w;
			if (lenSq < 1e-20)
			{
				return Vector3.zero;
			}
			double s = 2.0 / lenSq;
			// Rotation matrix entries used by the Y * X * Z decomposition.
			double m00 = 1.0 - s * (y * y + z * z);
			double m02 = s * (x * z + w * y);
			double m10 = s * (x * y + w * z);
			double m11 = 1.0 - s * (x * x + z * z);
			double m12 = s * (y * z - w * x);
			double m20 = s * (x * z - w * y);
			double m22 = 1.0 - s * (x * x + y * y);

			double ex, ey, ez;
			double sinX = -m12;
			if (sinX >= 0.9999999)
			{
				ex = Math.PI * 0.5;
				ey = Math.Atan2(-m20, m00);
				ez = 0.0;
			}
			else if (sinX <= -0.9999999)
			{
				ex = -Math.PI * 0.5;
				ey = Math.Atan2(-m20, m00);
				ez = 0.0;
			}
			else
			{
				ex = Math.Asin(sinX);
				ey = Math.Atan2(m02, m22);
				ez = Math.Atan2(m10, m11);
			}
			const double toDeg = 180.0 / Math.PI;
			return new Vector3(MakePositive(ex * toDeg), MakePositive(ey * toDeg), MakePositive(ez * toDeg));
		}

		static float MakePositive(double degrees)
		{
			const double negativeFlip = -0.0001 * (180.0 / Math.PI);
			const double positiveFlip = 360.0 + negativeFlip;
			if (degrees < negativeFlip)
			{
				degrees += 360.0;
			}
			else if (degrees > positiveFlip)
			{
				degrees -= 360.0;
			}
			if (degrees == 0.0)
			{
				// No negative zero.
				degrees = 0.0;
			}
			return (float)degrees;
		}
	}
}
