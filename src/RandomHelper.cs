/*
 * Returns pseudo-random numbers from a table of 1024 values filled once by Init. A shared index
 * cycles through the table, so the sequence repeats every 1024 calls. Before Init every value is
 * 0.
 */
using UnityEngine;

public static class RandomHelper
{
	const int RandomPow = 10;
	const int RandomCount = 1 << RandomPow;
	const int RandomCountMask = RandomCount - 1;
	static int _randomInd = 0;
	private static readonly float[] RandomValues = new float[RandomCount];

	public static void Init()
	{
		for (int i = 0; i < RandomCount; i++)
		{
            RandomValues[i] = Random.value;
		}
	}

	public static float Value
	{
		get
		{
			var ind = (_randomInd & RandomCountMask);
			// Masking wraps the index from 1023 back to 0.
			_randomInd = (_randomInd + 1) & RandomCountMask;
			return RandomValues[ind];
		}
	}

    public static float Range(float min, float max)
	{
		var ind = (_randomInd & RandomCountMask);
    	_randomInd = (_randomInd + 1) & RandomCountMask;
		return min + RandomValues[ind] * (max - min);
	}

	public static int Range(int min, int max)
	{
		var ind = (_randomInd & RandomCountMask);
		_randomInd = (_randomInd + 1) & RandomCountMask;
        // Results fall between min and max-1. Example: min 0, max 10 maps a table value of 0..1 to
        // 0.5..9.5, which truncates to 0..9.
        return (int) (min + RandomValues[ind] * (max - min - 1) + 0.5f);
	}
}
