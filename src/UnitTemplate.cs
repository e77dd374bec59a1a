/*
 * Abstract base for unit template assets, letting a template serve as an IUnitDataProvider.
 * Subclasses supply the stats, the officer and the SaveInCamp, Contains and AddUnits steps. This
 * class adds naming, derived counts and fixed answers. Many battle-state members, such as
 * position, reload and ammunition, throw NotImplementedException, so a template can only be read
 * through the members that return a value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class UnitTemplate : ScriptableObject, IUnitDataProvider
{
	public Entity entity;
	public WeaponTemplate weapon;

	public abstract float HP
	{
		get;
	}

	public abstract float Efficiency
	{
		get;
	}

	public abstract float Morale
	{
		get;
	}

	public abstract float Melee
	{
		get;
	}

	public abstract float Firearms
	{
		get;
	}

	public abstract float Stamina
	{
		get;
	}

	public abstract float Priority
	{
		get;
	}

	/// <summary>
	/// The explicit interface Officer throws, while the public abstract Officer returns the
	/// template officer that UnitName uses.
	/// </summary>
	GOAP.UnitOfficer IUnitDataProvider.Officer
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	[SerializeField]
	string unitName;

	/// <summary>
	/// Name lookup order: the serialized unitName if set, then the localized entry "&lt;asset
	/// name&gt;_name" in the unit names file, then the officer's last name, then the key itself.
	/// For example, asset "A" with no entry and no officer shows "A_name".
	/// </summary>
	public string UnitName
	{
		get
		{
			if (string.IsNullOrEmpty(unitName) == false)
				return unitName;
			string key = name + "_name";
			if (Languages.HasValue(ELangFile.unitNames, key))
			{
				return Languages.GetValue(ELangFile.unitNames, key);
			}
			var commander = Officer;
			if (commander != null)
				return commander.lastname;
			return key;
		}
	}

	/// <summary>
	/// Always true, even when unitName is set.
	/// </summary>
	public bool IsNameAutomatic
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Rounds up, so HP 99.2 gives 100.
	/// </summary>
	public virtual int IntHP
	{
		get
		{
			return Mathf.CeilToInt(HP);
		}
	}

	/// <summary>
	/// Evaluates the entity's viewDependency curve at HP and rounds to the nearest whole soldier.
	/// </summary>
	public virtual int Soldiers
	{
		get
		{
			return Mathf.RoundToInt(entity.viewDependency.Evaluate(HP));
		}
	}

	/// <summary>
	/// Only infantry may split off a scout; a missing entity gives false instead of throwing.
	/// </summary>
	public bool CanCreateScout
	{
		get
		{
			return entity != null && entity.properties.kind == EUnitKind.Infantry;
		}
	}

	/// <summary>
	/// The asset's name is its string ID, so renaming the asset changes the ID passed to IDManager
	/// and compared in the historical corps search.
	/// </summary>
	public string StrId
	{
		get
		{
			return name;
		}
	}

	public virtual float CommandRadius
	{
		get
		{
			return 0;
		}
	}

	public Vector2 CalcSize(EFormation formation)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Delegates to the weapon; with cannonRequiredStaff 1, this equals HP rounded up.
	/// </summary>
	public int WeaponCount
	{
		get
		{
			return weapon.CountForHP(HP);
		}
	}

	public uint ID
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public int Stars
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public EUnitKind Kind
	{
		get
		{
			return entity.properties.kind;
		}
	}

	public ESide Side
	{
		get
		{
			return entity.properties.side;
		}
	}

	public WeaponTemplate Weapon
	{
		get
		{
			return weapon;
		}
	}

	/// <summary>
	/// A template holds no damage state, so max HP equals HP.
	/// </summary>
	public float MaxHP
	{
		get
		{
			return HP;
		}
	}

	public BaseUnitData StartData
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public BaseUnitData CurrentData
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public BaseUnitData ActualData
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public SkillData SkillData
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public Entity Entity
	{
		get
		{
			return entity;
		}
	}

	public CorpsController Corps
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public DivisionController Division
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float Condition
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Returns null instead of throwing, unlike most battle-state members here.
	/// </summary>
	public GOAP.GeneralModel NearGeneral
	{
		get
		{
			return null;
		}
	}

	public float TerrainCover
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float Cover
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public string Name
	{
		get
		{
			return UnitName;
		}
	}

	public float TotalInflictedDamage
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float ReloadTime
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float ReloadDuration
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float AmmunitionCurrentCost
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float AmmunitionTotalCost
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public ETerrain TerrainID
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public bool IsCaptured
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public int Level
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float Command
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public float MaxCommand
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public EUnitType Type
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public int SpawnSlotsCount
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public Entity.Sprites Sprites
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public Vector2 PositionV2
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public Vector3 Position
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public bool DisplayInUnitsList
	{
		get
		{
			throw new NotImplementedException();
		}
	}

	public abstract void SaveInCamp();

	public abstract bool Contains(string strId);

	public abstract void AddUnits(List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits);

	public abstract OfficerTemplate Officer
	{
		get;
	}
}
