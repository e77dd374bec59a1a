// Stand-in for the Unity engine's AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey, written for this game's build.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>One key of an AnimationCurve. Tangents are slopes (value per unit of time).</summary>
	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		/// <summary>A key with flat (zero) tangents.</summary>
		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			this.inTangent = 0f;
			this.outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	/// <summary>
	/// Curve through keyframes, cubic Hermite between neighbouring keys using the left key's
	/// outTangent and the right key's inTangent. An infinite tangent holds the left key's value
	/// up to the next key. Before the first key and after the last one the curve stays at that
	/// key's value. An empty curve evaluates to 0.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve()
		{
			m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			SetKeysSorted(keys);
		}

		/// <summary>A copy of the keys, in time order. Setting it copies and sorts them.</summary>
		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set { SetKeysSorted(value); }
		}

		/// <summary>A straight line between the two points, flat outside them.</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
			{
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			}
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(
				new Keyframe(timeStart, valueStart, 0f, tangent),
				new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		/// <summary>
		/// Adds a key with smooth tangents computed from its neighbours (other keys keep theirs).
		/// Returns its index, or -1 when there already is a key at that time.
		/// </summary>
		public int AddKey(float time, float value)
		{
			int index = 0;
			while (index < m_Keys.Length && m_Keys[index].time < time)
			{
				index++;
			}
			if (index < m_Keys.Length && m_Keys[index].time == time)
			{
				return -1;
			}
			List<Keyframe> list = new List<Keyframe>(m_Keys);
			list.Insert(index, new Keyframe(time, value));
			m_Keys = list.ToArray();
			SmoothTangents(index);
			return index;
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = m_Keys;
			int count = k.Length;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || time <= k[0].time)
			{
				return k[0].value;
			}
			if (time >= k[count - 1].time)
			{
				return k[count - 1].value;
			}

			// Last key whose time is <= time.
			int lo = 0;
			int hi = count - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) >> 1;
				if (k[mid].time <= time)
				{
					lo = mid;
				}
				else
				{
					hi = mid;
				}
			}

			Keyframe lhs = k[lo];
			Keyframe rhs = k[hi];
			float dt = rhs.time - lhs.time;
			if (dt <= 0f)
			{
				return lhs.value;
			}
			if (float.IsInfinity(lhs.outTangent) || float.IsNaN(lhs.outTangent)
				|| float.IsInfinity(rhs.inTangent) || float.IsNaN(rhs.inTangent))
			{
				return lhs.value;
			}

			float t = (time - lhs.time) / dt;
			float m0 = lhs.outTangent * dt;
			float m1 = rhs.inTangent * dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * lhs.value + h10 * m0 + h01 * rhs.value + h11 * m1;
		}

		void SetKeysSorted(Keyframe[] keys)
		{
			if (keys == null)
			{
				m_Keys = new Keyframe[0];
				return;
			}
			// OrderBy is a stable sort, so keys with equal times keep their order.
			m_Keys = keys.OrderBy(k => k.time).ToArray();
		}

		/// <summary>
		/// An end key gets the slope of the line to its neighbour; an inner key gets the mean of
		/// the slopes to its two neighbours.
		/// </summary>
		void SmoothTangents(int index)
		{
			int count = m_Keys.Length;
			if (count < 2)
			{
				return;
			}
			float slope;
			if (index == 0)
			{
				slope = Slope(m_Keys[0], m_Keys[1]);
			}
			else if (index == count - 1)
			{
				slope = Slope(m_Keys[index - 1], m_Keys[index]);
			}
			else
			{
				slope = 0.5f * Slope(m_Keys[index - 1], m_Keys[index]) + 0.5f * Slope(m_Keys[index], m_Keys[index + 1]);
			}
			m_Keys[index].inTangent = slope;
			m_Keys[index].outTangent = slope;
		}

		static float Slope(Keyframe a, Keyframe b)
		{
			float dx = b.time - a.time;
			return dx != 0f ? (b.value - a.value) / dx : 0f;
		}
	}

	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			this.color = col;
			this.time = time;
		}
	}

	[Serializable]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	/// <summary>
	/// Colour ramp over 0..1. Colour (rgb) and alpha have separate keys and are each blended
	/// linearly between neighbouring keys, held flat outside them. A new gradient is opaque white.
	/// </summary>
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys =
		{
			new GradientColorKey(Color.white, 0f),
			new GradientColorKey(Color.white, 1f),
		};

		GradientAlphaKey[] m_AlphaKeys =
		{
			new GradientAlphaKey(1f, 0f),
			new GradientAlphaKey(1f, 1f),
		};

		/// <summary>A copy of the colour keys; their alpha is not used. Setting it copies and sorts them.</summary>
		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set
			{
				GradientColorKey[] keys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
				Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
				m_ColorKeys = keys;
			}
		}

		/// <summary>A copy of the alpha keys. Setting it copies and sorts them.</summary>
		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set
			{
				GradientAlphaKey[] keys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
				Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
				m_AlphaKeys = keys;
			}
		}

		public Color Evaluate(float time)
		{
			Color result = Color.white;
			GradientColorKey[] ck = m_ColorKeys;
			if (ck.Length > 0)
			{
				int i = 0;
				while (i < ck.Length && ck[i].time <= time)
				{
					i++;
				}
				Color c;
				if (i == 0)
				{
					c = ck[0].color;
				}
				else if (i == ck.Length)
				{
					c = ck[ck.Length - 1].color;
				}
				else
				{
					GradientColorKey lhs = ck[i - 1];
					GradientColorKey rhs = ck[i];
					float t = Blend(lhs.time, rhs.time, time);
					c = new Color(
						lhs.color.r + (rhs.color.r - lhs.color.r) * t,
						lhs.color.g + (rhs.color.g - lhs.color.g) * t,
						lhs.color.b + (rhs.color.b - lhs.color.b) * t);
				}
				result.r = c.r;
				result.g = c.g;
				result.b = c.b;
			}

			GradientAlphaKey[] ak = m_AlphaKeys;
			if (ak.Length > 0)
			{
				int i = 0;
				while (i < ak.Length && ak[i].time <= time)
				{
					i++;
				}
				if (i == 0)
				{
					result.a = ak[0].alpha;
				}
				else if (i == ak.Length)
				{
					result.a = ak[ak.Length - 1].alpha;
				}
				else
				{
					GradientAlphaKey lhs = ak[i - 1];
					GradientAlphaKey rhs = ak[i];
					result.a = lhs.alpha + (rhs.alpha - lhs.alpha) * Blend(lhs.time, rhs.time, time);
				}
			}
			return result;
		}

		static float Blend(float from, float to, float time)
		{
			float span = to - from;
			return span > 0f ? Mathf.Clamp01((time - from) / span) : 0f;
		}
	}
}
