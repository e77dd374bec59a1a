/*
 * Pairs each writer with a reader that switches over the ten unit types to the BinaryReader
 * constructor of the matching class. That constructor reads back exactly the fields the record's
 * own Write wrote. Init data and saved units follow this one scheme, so a new unit type needs a
 * case in both switches and a reader that matches its writer field for field.
 */
using System;
using System.IO;
using Save.Unit;

/// <summary>
/// Save readers and writers of unit records. A record is written with its EUnitType in front, so
/// the reader knows which class to build.
/// </summary>
public static partial class Extensions
{
	public static void Write(this BinaryWriter w, UnitModelInitData data)
	{
		// The tag is the enum's integer value, so renumbering EUnitType changes which class an
		// existing stream dispatches to.
		w.Write((int)data.Type);
		data.Write(w);
	}

	public static UnitModelInitData ReadUnitModelInitData(this BinaryReader r)
	{
		EUnitType type = (EUnitType)r.ReadInt32();
		switch (type)
		{
		case EUnitType.Division:	return new DivisionModelInitData(r);
		case EUnitType.Scout:		return new ScoutModelInitData(r);
		case EUnitType.Ship:		return new ShipModelInitData(r);
		case EUnitType.Supply:		return new SupplyModelInitData(r);
		case EUnitType.General:		return new GeneralModelInitData(r);
		case EUnitType.Train:		return new TrainModelInitData(r);
		case EUnitType.Cavalry:		return new CavalryModelInitData(r);
		case EUnitType.Artillery:	return new ArtilleryModelInitData(r);
		case EUnitType.Infantry:	return new InfantryModelInitData(r);
		case EUnitType.Skirmisher:	return new SkirmisherModelInitData(r);
		// An unknown tag throws, because without the class the record's length is unknown and the
		// rest of the stream can't be read.
		default: throw new Exception("Unknown unit type " + type);
		}
	}

	public static BrigadeModelInitData ReadBrigadeModelInitData(this BinaryReader r)
	{
		// The cast throws InvalidCastException when the tag gives a class that is not a
		// BrigadeModelInitData, and by then the record has already been read from the stream.
		return (BrigadeModelInitData)r.ReadUnitModelInitData();
	}

	public static void Write(this BinaryWriter w, SavedUnit unit)
	{
		w.Write((int)unit.Type);
		unit.Write(w);
	}

	public static SavedUnit ReadSavedUnit(this BinaryReader r)
	{
		EUnitType type = (EUnitType)r.ReadInt32();
		switch (type)
		{
		case EUnitType.Division:	return new SavedDivision(r);
		case EUnitType.Scout:		return new SavedScout(r);
		case EUnitType.Ship:		return new SavedShip(r);
		case EUnitType.Supply:		return new SavedSupply(r);
		case EUnitType.General:		return new SavedGeneral(r);
		case EUnitType.Train:		return new SavedTrain(r);
		case EUnitType.Cavalry:		return new SavedCavalry(r);
		case EUnitType.Artillery:	return new SavedArtillery(r);
		case EUnitType.Infantry:	return new SavedInfantry(r);
		case EUnitType.Skirmisher:	return new SavedSkirmisher(r);
		default: throw new Exception("Unknown unit type " + type);
		}
	}
}
