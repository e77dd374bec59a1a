// Stand-in for the Unity engine's Random, written for this game's build.
namespace UnityEngine
{
	/// <summary>
	/// Global random source. It starts from a time-based seed, or from the one InitState gives. The sequence is
	/// System.Random's, not Unity's.
	/// </summary>
	public static class Random
	{
		static readonly object sync = new object();
		static System.Random generator = new System.Random();

		/// <summary>Starts the sequence anew from the seed: the same seed gives the same numbers.</summary>
		public static void InitState(int seed)
		{
			lock (sync)
			{
				generator = new System.Random(seed);
			}
		}

		/// <summary>A float in 0..1, both ends included.</summary>
		public static float value
		{
			get
			{
				int n;
				lock (sync)
				{
					n = generator.Next();
				}
				// Next() gives 0..int.MaxValue - 1, so this reaches both 0 and 1.
				return (float)(n / (double)(int.MaxValue - 1));
			}
		}

		/// <summary>A float in min..max, both ends included.</summary>
		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		/// <summary>
		/// An int from min up to but not including max. When max is below min the result is in
		/// max + 1..min, and when they are equal it is min.
		/// </summary>
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive)
			{
				return minInclusive;
			}
			long dif = minInclusive < maxExclusive
				? (long)maxExclusive - minInclusive
				: (long)minInclusive - maxExclusive;
			long t;
			lock (sync)
			{
				t = (long)(generator.NextDouble() * dif);
			}
			if (t >= dif)
			{
				t = dif - 1;
			}
			return minInclusive < maxExclusive
				? (int)(minInclusive + t)
				: (int)(minInclusive - t);
		}
	}
}
