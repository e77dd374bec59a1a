/*
 * Extension helpers for game enums and transforms: wildcard matching where Any matches every
 * value, comparison by condition, difficulty labels, side flipping, unit-kind mask tests, and
 * containment in a transform's unit square.
 */
using System;
using UnityEngine;

public static class EBattleResultUtil
{
 	public static bool Contains(this EBattleResult result, EBattleResult leResult)
 	{
 		return result == EBattleResult.Any || result == leResult;
 	} 
}

public static class EConditionUtil
{
    /// <summary>
    /// Maps left.CompareTo(right) onto the condition; e.g. More with 5 and 3 gets a positive result
    /// and returns true. An unlisted condition logs an error and returns false.
    /// </summary>
    public static bool Compare<T>(this ECondition condition, T left, T right)
        where T : IComparable
    {
        var res = left.CompareTo(right);

        switch (condition)
        {
            case ECondition.MoreOrEquals:
                return res >= 0;

            case ECondition.LessOrEquals:
                return res <= 0;

            case ECondition.More:
                return res > 0;

            case ECondition.Less:
                return res < 0;

            case ECondition.Equals:
                return res == 0;

            case ECondition.NotEqual:
                return res != 0;
        }

        Debug.LogError("Unknown condition " + condition);
        return false;
    }
}

public static class EDifficultyUtil
{
	/// <summary>
	/// Easy and NoAdaptation share one rank label, as do Hard and Ultimate; any other value falls
	/// back to the enum name.
	/// </summary>
	public static string LocalizedString(this EDifficulty difficulty)
	{
		switch (difficulty)
		{
			case EDifficulty.Easy:
			case EDifficulty.NoAdaptation:
				return I2.Loc.StaticKey.OfficerRank(EOfficerRank.Colonel);
			case EDifficulty.Normal:
				return I2.Loc.StaticKey.OfficerRank(EOfficerRank.BrigadierGeneral);
			case EDifficulty.Hard:
			case EDifficulty.Ultimate:
				return I2.Loc.StaticKey.OfficerRank(EOfficerRank.MajorGeneral);
			default:
				return difficulty.ToString();
		}
	}
}

public static class ESideUtil
{
	/// <summary>
	/// Only North and South swap; every other side is returned unchanged.
	/// </summary>
	public static ESide Opposite(this ESide side)
	{
		switch (side)
		{
			case ESide.North:
				return ESide.South;
			case ESide.South:
				return ESide.North;
			default:
				return side;
		}
	}
	
	public static bool Contains(this ESide side, ESide leSide)
	{
		return side == ESide.Any || side == leSide;
	} 
}

public static class EUnitKindUtil
{
	public static bool Contains(this EUnitKind kind, EUnitKind leKind)
	{
		return kind == EUnitKind.Any || kind == leKind;
	}

	/// <summary>
	/// True when any entry is Any or equals the kind; an empty array gives false.
	/// </summary>
	public static bool Contains(this EUnitKind[] kind, EUnitKind leKind)
	{
		for (var i = kind.Length - 1; i >= 0; --i)
		{
			if (kind[i].Contains(leKind))
			{
				return true;
			}
		}

		return false;
	}
}

public static class UnitKindMaskHelper
{
	public static bool Contains(this EUnitKindMask mask, EUnitKind kind)
	{
		// Skirmish and General trade bit positions before the test, so Skirmish is checked against
		// General's bit and General against Skirmish's.
		switch (kind)
		{
			case EUnitKind.Skirmish:
				kind = EUnitKind.General;
				break;

			case EUnitKind.General:
				kind = EUnitKind.Skirmish;
				break;
		}

		var compare = (EUnitKindMask)(1 << (int) kind);
		return (mask & compare) != 0;
	}
}

public static class TransformExtension
{
	/// <summary>
	/// Contains allows a 0.01 margin past the ±0.5 local square on x and z.
	/// </summary>
	const float Epsilon = .01f;
	const float Min = -.5f - Epsilon;
	const float Max = .5f + Epsilon;
	private static Bounds oneBounds = new Bounds(Vector3.zero, Vector3.one);

	public static bool Contains(this Transform transform, Vector3 point)
	{
		var local = transform.InverseTransformPoint(point);
		return local.x <= Max && local.x >= Min && local.z <= Max && local.z >= Min;
	}

	/// <summary>
	/// Clamps the point into the local unit cube, height included, and maps it back to world space.
	/// </summary>
	public static Vector3 ClosestPoint(this Transform transform, Vector3 point)
	{
		return transform.TransformPoint(oneBounds.ClosestPoint(transform.InverseTransformPoint(point)));
	}
}
