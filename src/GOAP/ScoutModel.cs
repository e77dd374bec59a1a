/*
 * Models a scout split off from a brigade or division. It keeps its owner's id, copies the officer
 * when the init data has one, and resolves army orders through its owner's id. MoveAfterPop sends
 * it forward out of the owner's footprint, limited by the NavMesh. A scout ignores officer damage
 * and may surrender only when no units are in melee range.
 */
using System;
using UnityEngine;

namespace GOAP
{
    public sealed class ScoutModel : UnitModel, IScoutDataProvider, IUnitDataProvider
    {
        public uint ownerUnitID;

        public ScoutModel(ScoutModelInitData initData) : base(initData)
        {
            ownerUnitID = initData.ownerUnitID;
            var temp = initData.Officer;

            if (temp != null)
            {
                // A new UnitOfficer is built from the init data's officer, so the scout has its
                // own officer object.
                officer = new UnitOfficer(initData.Officer);
            }
        }

        public Action.IAction MoveAfterPop(UnitModel popUnit)
        {
            CancelActions();

            // The forward distance is the largest of the owner's rect height, the scout's rect
            // height and 50. Heights of 30 and 20 give 50, and heights of 80 and 20 give 80.
            var tempAdditionalOffset = Mathf.Max(Mathf.Max(popUnit.rect.size.y, rect.size.y), 50f);
            var pos = position;
            // Only the raycast start is flattened to y = 0; posToMove is computed from the
            // unflattened position.
            pos.y = 0;
            var posToMove = position + dir * tempAdditionalOffset;
            UnityEngine.NavMeshHit navMeshPos;

            // NavMesh.Raycast returns true when the ray is blocked, and then the destination is
            // cut back to the hit point.
            if (NavMesh.Raycast(pos, posToMove, out navMeshPos, NavMeshArea.UnitAreaMask))
            {
                posToMove = navMeshPos.position;
            }

            var tempTarget = GOAP.Target.NavMeshPath.Create(this, posToMove, this.dir);

            // Pending actions are cancelled first, and the returned action is the planner's
            // move-with-fire toward the NavMesh path target.
            var tempAction = Planner.instance.MoveToTargetWithFire(
                this,
                tempTarget);

            return tempAction;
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
                return EUnitType.Scout;
            }
        }

        public override string GetTerrainHint(ETerrain terrain)
        {
            // Scouts always use the Skirmish terrain hint, whatever their kind is.
            return I2.Loc.ScriptLocalization.Get("Battle/TerrainDescription/" + terrain + EUnitKind.Skirmish);
        }

        public override UnitModelInitData CreateInitData()
        {
            return new ScoutModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedScout(this);
        }

        public override bool CanSurrender
        {
            get
            {
                return !HasUnitsInArea(ERange.InMeleeAttackArea, false);
            }
        }

        public override void ApplyOfficerDamage()
        {
        }

        public override void AssignArmyOrder()
        {
            if (IsCaptured)
            {
                corpsCtrl = null;
                divisionCtrl = null;
            }
            else
            {
                // The controllers are found with the owner's id instead of the scout's own id.
                ArmyOrderController.instance.AssignOrder(side, ownerUnitID, ref corpsCtrl, ref divisionCtrl);
            }
            base.AssignArmyOrder();
        }
    }
}
