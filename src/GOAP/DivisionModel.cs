/*
 * Models a division as a single unit that stands in for a group of brigade init-data records. The
 * division's own hp, stats, ammunition, morale and position are the group totals. UpdateBrigades
 * pushes these back into the records, and it runs before the records are handed out or used
 * (AddBrigadesTo, AttachScout, CreateScout, CreateInitData). Contains checks the division and then
 * each record. Shutter asks UnitManager to split the division and shutters each resulting brigade.
 * Officer wounds and kills go through the division controller.
 */
using System;
using System.Collections.Generic;

namespace GOAP
{
    public sealed class DivisionModel : UnitModel, IDivisionDataProvider, IUnitDataProvider
    {
        /// <summary>
        /// These are init-data records, not live brigade models, and they are only current right
        /// after UpdateBrigades.
        /// </summary>
        public List<BrigadeModelInitData> brigades;

        public DivisionModel(DivisionModelInitData initData) : base(initData)
        {
            brigades = initData.brigades;
            // The officer comes from the ArmyOrderController division that matches this side and
            // id.
            officer = ArmyOrderController.instance.GetDivision(initData.side, id).officer;
        }

        public override string GetTerrainHint(ETerrain terrain)
        {
            return I2.Loc.ScriptLocalization.Get("Battle/TerrainDescription/" + terrain + "Division");
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            UpdateBrigades();
            // The records are refreshed first, and then the same record objects are added to the
            // caller's list.
            brigades.AddRange(this.brigades);
        }

        public override void AddContainsId(List<uint> ids)
        {
            base.AddContainsId(ids);

            int tempBrigadesCount = brigades.Count;

            for (int i = 0; i < tempBrigadesCount; i++)
            {
                brigades[i].AddContainsId(ids);
            }
        }

        public override void AttachScout(ScoutModel scout)
        {
            // The division attaches the scout first, and then the record named by the scout's
            // ownerUnitID gets a copy of the scout's init data.
            UpdateBrigades();
            base.AttachScout(scout);
            var tempBrigade = GetBrigade(scout.ownerUnitID);
            tempBrigade.AttachScout(new ScoutModelInitData(scout));
        }

        public override void CreateScout()
        {
            UpdateBrigades();
            BrigadeModelInitData tempScoutInit = null;

            // The search runs from the last record backwards, so the last record that can create a
            // scout is chosen.
            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                if (brigades[i].canCreateScout)
                {
                    tempScoutInit = brigades[i];
                    break;
                }
            }

            if (tempScoutInit == null)
            {
                // This is thrown when no record has canCreateScout set.
                throw new ArgumentException("Division already has scouts");
            }

            var scoutInit = new ScoutModelInitData(tempScoutInit);
            SubScout(scoutInit);

            var scout = (ScoutModel)UnitManager.instance.CreateUnit(scoutInit);
            // The scout starts with the division's reload progress as a fraction; for example, 3
            // of 6 gives 0.5.
            scout.StartReload(reloadTime / reloadDuration);
            scout.MoveAfterPop(this);

            // The division can create a scout again only if some record still has canCreateScout
            // set after this scout was split off.
            canCreateScout = false;

            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                if (brigades[i].canCreateScout)
                {
                    canCreateScout = true;
                    break;
                }
            }
        }

        public override UnitModelInitData CreateInitData()
        {
            UpdateBrigades();
            return new DivisionModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedDivision(this);
        }

        public override bool Contains(string strID)
        {
            if (base.Contains(strID))
            {
                return true;
            }
            else
            {
                for (int i = this.brigades.Count - 1; i >= 0; --i)
                {
                    if (this.brigades[i].Contains(strID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Contains(uint brigadeID)
        {
            if (base.Contains(brigadeID))
            {
                return true;
            }
            else
            {
                for (int i = this.brigades.Count - 1; i >= 0; --i)
                {
                    if (this.brigades[i].Contains(brigadeID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void KillOfficer()
        {
            divisionCtrl.KillOfficer(this);
        }

        public override void WoundOfficer()
        {
            divisionCtrl.WoundOfficer(this);
        }

        public override bool CanSurrender
        {
            get
            {
                return false;
            }
        }

        public override void Shutter()
        {
            // The division does not call base.Shutter; each brigade returned by the split shuts
            // down on its own.
            var tempBrigades = UnitManager.instance.SplitDivision(this);

            for (int i = tempBrigades.Count - 1; i >= 0; --i)
            {
                tempBrigades[i].Shutter();
            }
        }

        public override void AssignArmyOrder()
        {
            // Unlike brigades, the division looks up its controllers by its own id, the corps
            // first and then the division within it.
            corpsCtrl = ArmyOrderController.instance.GetDivisionCorps(id);
            divisionCtrl = corpsCtrl.GetDivision(id);
            base.AssignArmyOrder();
        }

        public override string HudSpriteName
        {
            get
            {
                return "Division" + side;
            }
        }

        public override float Command
        {
            get { return UnitUtil.CalcCommand(this); }
        }

        public override float MaxCommand
        {
            get { return UnitUtil.CalcMaxCommand(this); }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Division;
            }
        }

        public override int SpawnSlotsCount
        {
            get
            {
                // Each brigade record gives one spawn slot.
                return brigades.Count;
            }
        }

        public BrigadeModelInitData GetBrigade(uint brigadeID)
        {
            // This is a linear search that returns null when no record has the id.
            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                if (brigades[i].id == brigadeID)
                {
                    return brigades[i];
                }
            }
            return null;
        }

        public void UpdateBrigades()
        {
            float tempSumHp = 0f;
            BaseUnitData sumData = new BaseUnitData();
            float tempInflictedDamage = totalInflictedDamage;

            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                var tempBrigade = brigades[i];
                // Each record's currentData is folded into sumData, together with the hp summed so
                // far and the record's hp. The records' inflicted damage is subtracted to find the
                // division damage not yet given to any record.
                sumData.Sum(tempSumHp, tempBrigade.currentData, tempBrigade.hp);
                tempSumHp += tempBrigade.hp;
                tempInflictedDamage -= tempBrigade.totalInflictedDamage;
            }

            // This scales each record's hp to the division total. Records with 300 and 200 hp
            // under a division with 400 hp give 0.8, and they become 240 and 160.
            float tempFraction = hp / tempSumHp;
            // This turns the unassigned damage into an amount per point of record hp.
            tempInflictedDamage /= tempSumHp;
            // The difference between the division stats and the summed record stats is added to
            // every record.
            BaseUnitData otherData = currentData - sumData;

            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                var tempBrigade = brigades[i];
                tempBrigade.currentData += otherData;
            }

            int tempCount = 0;
            int sumDots = 0;
            // Each record keeps the division's ammunition ratio. A division with 60 of 120 gives
            // 0.5, so a record with a total of 40 gets 20.
            float tempAmmunitionFraction = ammunitionCurrentCost / ammunitionTotalCost;

            for (int i = brigades.Count - 1; i >= 0; --i)
            {
                var tempBrigade = brigades[i];
                // Unassigned damage is shared out by each record's hp before that hp is scaled.
                // With 50 unassigned over 500 hp, a record with 300 hp gains 30.
                tempBrigade.totalInflictedDamage += tempInflictedDamage * tempBrigade.hp;
                tempBrigade.hp *= tempFraction;
                sumDots += tempBrigade.aliveDots;
                tempBrigade.aliveDots = UnityEngine.Mathf.FloorToInt(tempBrigade.aliveDots * tempFraction);
                tempCount += tempBrigade.aliveDots;
                // Position, rotation, condition and morale are copied from the division to every
                // record.
                tempBrigade.position = this.Position;
                tempBrigade.rotation = this.rotation;
                tempBrigade.condition = this.condition;
                tempBrigade.morale = this.morale;
                tempBrigade.ammunitionCurrentCost = tempBrigade.ammunitionTotalCost * tempAmmunitionFraction;
            }

            // Flooring each record can lose dots, and delta is how many were lost. Dots of 7 and 5
            // at 0.5 floor to 3 and 2, while floor(12 × 0.5) is 6, so brigades[0] gets one more
            // dot. Each floor loses less than one, so delta stays below the record count.
            int tempDelta = UnityEngine.Mathf.FloorToInt(sumDots * tempFraction) - tempCount;

            for (int i = 0; i < tempDelta; i++)
            {
                BrigadeModelInitData brigade = brigades[i];
                ++brigade.aliveDots;
            }
        }
    }
}
