/*
 * Stores a snapshot of the units at the end of a battle and works out losses, captures, kills and
 * HP ratios from it, filtered by side and unit kind. The per-query methods share one filter
 * pattern and each walks the whole unit list. SendGAEvents and CalcRewardAdaptation are built on
 * them. The snapshot can be cloned and saved; only version 2 can be loaded.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Campaign
{
	public class BattleStats
	{
		const ushort VERSION = 2;
		public List<UnitModelInitData> units;

		public BattleStats(List<BattleUnit> units)
		{
			int count = units.Count;
			this.units = new List<UnitModelInitData>(count);
			for (int i = 0; i < count; ++i)
			{
				// Each unit's init data is cloned, so later changes to the live units do not
				// affect the snapshot.
				var initData = units[i].initData.CloneUnit();
				BrigadeModelInitData bd = PlayerController.instance.GetBrigade(initData.id);
				// Subtracts the damage total already recorded on the player's brigade with the
				// same id. Units with no matching brigade keep their full total.
				if (bd != null)
					initData.totalInflictedDamage -= bd.totalInflictedDamage;
				this.units.Add(initData);
			}
		}

		public BattleStats(BattleStats cloneObject)
		{
			int count = cloneObject.units.Count;
			units = new List<UnitModelInitData>(count);
			for (int i = 0; i < count; ++i)
			{
				units.Add(cloneObject.units[i].CloneUnit());
			}
		}


		public BattleStats(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case 2:
					LoadCurrent(r);
					break;
				default:
					throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
			}
		}

		public int HpLosses(ESide side, EUnitKind kind)
		{
			int losses = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					losses += Mathf.CeilToInt(u.MaxHP) - u.IntHP;
			}
			return losses;
		}

		public int WeaponLosses(ESide side, EUnitKind kind)
		{
			int losses = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					losses += u.Weapon.CountForHP(u.MaxHP) - u.WeaponCount;								
			}
			return losses;
		}

		public int MaxHp(ESide side, EUnitKind kind)
		{
			int losses = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					losses += Mathf.CeilToInt(u.MaxHP);
			}
			return losses;
		}

		public int MaxWeapon(ESide side, EUnitKind kind)
		{
			int losses = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					losses += u.weaponTemplate.CountForHP(u.MaxHP);
			}
			return losses;
		}

		public int HpCaptured(ESide side, EUnitKind kind)
		{
			int count = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				// Only captured units count, and their remaining HP is summed as soldiers
				// captured.
				if (!u.IsCaptured)
					continue;
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					count += u.IntHP;
			}			
			return count;
		}

		public int WeaponCaptured(ESide side, EUnitKind kind)
		{
			int count = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				if (!u.IsCaptured)
					continue;
				var p = u.Entity.properties;
				if (side.Contains(p.side) && kind.Contains(u.Kind))
					count += u.WeaponCount;
			}
			return count;
		}

		public float HpRatio(ESide side, EUnitKind kind)
		{
			float currentHp = 0;
			float maxHp = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				if (!side.Contains(u.Entity.properties.side) || !kind.Contains(u.Kind))
					continue;
				maxHp += u.maxHP;
				currentHp += u.hp;
			}
			// Returns 1 when no unit matches, so an empty filter reads as full health.
			return maxHp > 0 ? currentHp / maxHp : 1f;
		}

		public int Kills(ESide side, EUnitKind kind)
		{
			int kills = 0;
			for (int i = units.Count - 1; i >= 0; --i)
			{
				var u = units[i];
				if (!side.Contains(u.Entity.properties.side) || !kind.Contains(u.Kind))
					continue;
				// Each unit's inflicted damage is rounded down before it is added.
				kills += Mathf.FloorToInt(u.totalInflictedDamage);
			}
			return kills;
		}

		public UnitModelInitData GetUnit(uint id)
		{
			// Searches from the end, so if ids repeat it returns the last matching unit; returns
			// null when none match.
			for (int i = units.Count - 1; i >= 0; --i)
			{
				if (units[i].id == id)
					return units[i];
			}
			return null;
		}

		public void SendGAEvents()
		{
			// The event category combines start mode, level data name and difficulty, so results
			// can be grouped per battle and difficulty.
			string event01 = RuntimeVars.startMode.ToString() + '_' + CampaignController.instance.CurrentBattle.battleSettings.levelDataName + '_' + RuntimeVars.difficultyLevel;
			const string event02 = "Finish";
			GAUtil.LogEvent(event01, event02, "PlayerInfantryHpLost", HpLosses(RuntimeVars.playerSide, EUnitKind.Infantry));
			GAUtil.LogEvent(event01, event02, "PlayerSkirmishHpLost", HpLosses(RuntimeVars.playerSide, EUnitKind.Skirmish));
			GAUtil.LogEvent(event01, event02, "PlayerCavalryHpLost", HpLosses(RuntimeVars.playerSide, EUnitKind.Cavalry));
			GAUtil.LogEvent(event01, event02, "PlayerArtilleryHpLost", HpLosses(RuntimeVars.playerSide, EUnitKind.Artillery));
			GAUtil.LogEvent(event01, event02, "PlayerArtilleryGunsLost", WeaponLosses(RuntimeVars.playerSide, EUnitKind.Artillery));
			GAUtil.LogEvent(event01, event02, "EnemyInfantryHpLost", HpLosses(RuntimeVars.playerSide.Opposite(), EUnitKind.Infantry));
			GAUtil.LogEvent(event01, event02, "EnemySkirmishHpLost", HpLosses(RuntimeVars.playerSide.Opposite(), EUnitKind.Skirmish));
			GAUtil.LogEvent(event01, event02, "EnemyCavalryHpLost", HpLosses(RuntimeVars.playerSide.Opposite(), EUnitKind.Cavalry));
			GAUtil.LogEvent(event01, event02, "EnemyArtilleryHpLost", HpLosses(RuntimeVars.playerSide.Opposite(), EUnitKind.Artillery));
			GAUtil.LogEvent(event01, event02, "EnemyArtilleryGunsLost", WeaponLosses(RuntimeVars.playerSide.Opposite(), EUnitKind.Artillery));
			GAUtil.LogEvent(event01, event02, "PlayerCaptureSoldiers", HpCaptured(RuntimeVars.playerSide, EUnitKind.Any));
			GAUtil.LogEvent(event01, event02, "EnemyCaptureSoldiers", HpCaptured(RuntimeVars.playerSide.Opposite(), EUnitKind.Any));
		}

		/// <summary>
		/// Adds to the caller's running totals instead of overwriting them, so totals can add up
		/// over several battles. Each of the four kinds is queried and summed separately.
		/// </summary>
		public void CalcRewardAdaptation(ref float initial, ref float casualties, ref float missing, ESide side)
		{
			initial +=  MaxHp(side, EUnitKind.Infantry) + MaxHp(side, EUnitKind.Cavalry) +
						MaxHp(side, EUnitKind.Artillery) + MaxHp(side, EUnitKind.Skirmish);
			casualties += HpLosses(side, EUnitKind.Infantry) + HpLosses(side, EUnitKind.Cavalry) +
							HpLosses(side, EUnitKind.Skirmish) + HpLosses(side, EUnitKind.Artillery);
			missing += HpCaptured(side, EUnitKind.Infantry) + HpCaptured(side, EUnitKind.Cavalry) +
						HpCaptured(side, EUnitKind.Artillery) + HpCaptured(side, EUnitKind.Skirmish);
		}

		#region Save/Load
		void LoadCurrent(BinaryReader r)
		{
			int count = r.ReadInt32();
			units = new List<UnitModelInitData>(count);
			for (int i = 0; i < count; ++i)
			{
				// The count comes first; Write below produces the matching layout.
				units.Add(r.ReadUnitModelInitData());
			}
		}

		public void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			int count = units.Count;
			w.Write(count);
			for (int i = 0; i < count; ++i)
			{
				w.Write(units[i]);
			}
		}
		#endregion Save/Load
	}
}
