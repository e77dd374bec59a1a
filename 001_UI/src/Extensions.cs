using System.IO;
using Save;
using Save.Unit;
using UnityEngine;

/// <summary>
/// Ground-plane conversions (a map point (x, y) is the world point (x, 0, y)) and the save
/// format of engine values and of units, which are written with their EUnitType first.
/// </summary>
public static class Extensions
{
	public static Vector2 ConvertPos(this Vector3 position)
	{
		return new Vector2(position.x, position.z);
	}

	public static Vector3 ConvertPos(this Vector2 position)
	{
		return new Vector3(position.x, 0f, position.y);
	}

	public static Vector3 SnapYToZero(this Vector3 vector)
	{
		return new Vector3(vector.x, 0f, vector.z);
	}

	public static Vector3 NormalizedDirection(this Vector3 vector)
	{
		return vector.SnapYToZero().normalized;
	}

	public static void Write(this BinaryWriter w, Vector2 value)
	{
		w.Write(value.x);
		w.Write(value.y);
	}

	public static Vector2 ReadVector2(this BinaryReader r)
	{
		return new Vector2(r.ReadSingle(), r.ReadSingle());
	}

	public static void Write(this BinaryWriter w, Vector3 value)
	{
		w.Write(value.x);
		w.Write(value.y);
		w.Write(value.z);
	}

	public static Vector3 ReadVector3(this BinaryReader r)
	{
		return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}

	public static void Write(this BinaryWriter w, AnimationCurve curve)
	{
		var keys = curve.keys;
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
		var keys = new Keyframe[r.ReadInt32()];
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i] = new Keyframe(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		}
		return new AnimationCurve(keys);
	}

	public static void Write(this BinaryWriter w, UnitModelInitData unit)
	{
		w.Write((int)unit.Type);
		unit.Write(w);
	}

	public static UnitModelInitData ReadUnitModelInitData(this BinaryReader r)
	{
		var type = (EUnitType)r.ReadInt32();
		switch (type)
		{
			case EUnitType.Division: return new DivisionModelInitData(r);
			case EUnitType.Scout: return new ScoutModelInitData(r);
			case EUnitType.Ship: return new ShipModelInitData(r);
			case EUnitType.Supply: return new SupplyModelInitData(r);
			case EUnitType.General: return new GeneralModelInitData(r);
			case EUnitType.Train: return new TrainModelInitData(r);
			case EUnitType.Cavalry: return new CavalryModelInitData(r);
			case EUnitType.Artillery: return new ArtilleryModelInitData(r);
			case EUnitType.Infantry: return new InfantryModelInitData(r);
			case EUnitType.Skirmisher: return new SkirmisherModelInitData(r);
			default: throw new NotSupportedVersion("Not supported unit type " + type);
		}
	}

	public static BrigadeModelInitData ReadBrigadeModelInitData(this BinaryReader r)
	{
		return (BrigadeModelInitData)r.ReadUnitModelInitData();
	}

	public static void Write(this BinaryWriter w, SavedUnit unit)
	{
		w.Write((int)unit.Type);
		unit.Write(w);
	}

	public static SavedUnit ReadSavedUnit(this BinaryReader r)
	{
		var type = (EUnitType)r.ReadInt32();
		switch (type)
		{
			case EUnitType.Division: return new SavedDivision(r);
			case EUnitType.Scout: return new SavedScout(r);
			case EUnitType.Ship: return new SavedShip(r);
			case EUnitType.Supply: return new SavedSupply(r);
			case EUnitType.General: return new SavedGeneral(r);
			case EUnitType.Train: return new SavedTrain(r);
			case EUnitType.Cavalry: return new SavedCavalry(r);
			case EUnitType.Artillery: return new SavedArtillery(r);
			case EUnitType.Infantry: return new SavedInfantry(r);
			case EUnitType.Skirmisher: return new SavedSkirmisher(r);
			default: throw new NotSupportedVersion("Not supported unit type " + type);
		}
	}
}
