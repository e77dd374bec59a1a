using System.IO;
using UnityEngine;

/// <summary>
/// Conversions between the ground plane (Vector2 x, y) and the world (Vector3 x, z), and the save
/// readers and writers of engine values.
/// </summary>
public static partial class Extensions
{
	public static Vector2 ConvertPos(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 ConvertPos(this Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	public static Vector3 ConvertPos(this Vector2 v, float height)
	{
		return new Vector3(v.x, height, v.y);
	}

	public static Vector3 SnapYToZero(this Vector3 v)
	{
		return new Vector3(v.x, 0f, v.z);
	}

	/// <summary>
	/// The direction on the ground plane: y dropped, then normalized.
	/// </summary>
	public static Vector3 NormalizedDirection(this Vector3 v)
	{
		return v.SnapYToZero().normalized;
	}

	/// <summary>
	/// Length on the ground plane of the path through the first count points.
	/// </summary>
	public static float Distance(this Vector3[] points, int count)
	{
		float dist = 0f;
		for (int i = 1; i < count; i++)
		{
			dist += Vector2.Distance(points[i - 1].ConvertPos(), points[i].ConvertPos());
		}
		return dist;
	}

	public static void Write(this BinaryWriter w, Vector2 v)
	{
		w.Write(v.x);
		w.Write(v.y);
	}

	public static Vector2 ReadVector2(this BinaryReader r)
	{
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		return new Vector2(x, y);
	}

	public static void Write(this BinaryWriter w, Vector3 v)
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
	}

	public static Vector3 ReadVector3(this BinaryReader r)
	{
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		float z = r.ReadSingle();
		return new Vector3(x, y, z);
	}

	public static void Write(this BinaryWriter w, AnimationCurve curve)
	{
		Keyframe[] keys = curve.keys;
		w.Write(keys.Length);
		for (int i = 0; i < keys.Length; i++)
		{
			w.Write(keys[i].time);
			w.Write(keys[i].value);
			w.Write(keys[i].inTangent);
			w.Write(keys[i].outTangent);
		}
	}

	public static AnimationCurve ReadAnimationCurve(this BinaryReader r)
	{
		Keyframe[] keys = new Keyframe[r.ReadInt32()];
		for (int i = 0; i < keys.Length; i++)
		{
			float time = r.ReadSingle();
			float value = r.ReadSingle();
			float inTangent = r.ReadSingle();
			float outTangent = r.ReadSingle();
			keys[i] = new Keyframe(time, value, inTangent, outTangent);
		}
		return new AnimationCurve(keys);
	}
}
