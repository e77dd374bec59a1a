/*
 * Keeps a record of unit orders issued during play, so that a save file can hold them and a loaded
 * game can issue them again. Orders sit in seven lists, one per order kind, and each entry names
 * its unit by id plus the few values needed to reissue the order: a fortification name, a
 * position, a direction or a target id. The Create and Cancel methods add entries and remove them
 * while orders are given and withdrawn. Write and the BinaryReader constructor turn the lists into
 * a versioned binary record and back again. Apply or TryToRestore then hand the stored orders back
 * to the planner and input controller, and Add and Clear merge or reset whole sets.
 */
using GOAP;
using System.IO;
using UnityEngine;

namespace Save
{
    /// <summary>
    /// Every constructor either fills all seven lists or throws, so the methods below never meet a
    /// null list on an object built here.
    /// </summary>
    public class Actions
    {
		/// <summary>
		/// Written first by Write and compared exactly by the reader constructor, so a stream whose
		/// leading ushort is anything other than 3 is rejected; each nested entry type carries its
		/// own separate version.
		/// </summary>
		const ushort VERSION = 3;

        /// <summary>
        /// Each list holds one kind of order; nothing stops a unit from having several entries in
        /// the same list or entries in several lists at once.
        /// </summary>
        public System.Collections.Generic.List<TakeFortification> takeFortification;
        public System.Collections.Generic.List<MoveToRetreatArea> moveToRetreatArea;
        public System.Collections.Generic.List<PointMove> pointMove;
        public System.Collections.Generic.List<ChaseTarget> chaseTarget;
        public System.Collections.Generic.List<Charge> charge;
        public System.Collections.Generic.List<PlayerRangeAttack> playerRangeAttack;
        public System.Collections.Generic.List<HoldPosition> holdPosition;

        public Actions()
        {
            this.takeFortification  = new System.Collections.Generic.List<TakeFortification>();
            this.moveToRetreatArea  = new System.Collections.Generic.List<MoveToRetreatArea>();
            this.pointMove          = new System.Collections.Generic.List<PointMove>();
            this.chaseTarget        = new System.Collections.Generic.List<ChaseTarget>();
            this.charge             = new System.Collections.Generic.List<Charge>();
            this.playerRangeAttack  = new System.Collections.Generic.List<PlayerRangeAttack>();
            this.holdPosition       = new System.Collections.Generic.List<HoldPosition>();
        }

        /// <summary>
        /// Deep copy in which every entry goes through its own copy constructor, so the clone and
        /// the source share no entry objects and later edits to one leave the other untouched; each
        /// list of cloneObject must be non-null.
        /// </summary>
        public Actions(Actions cloneObject)
        {
            // Allocating with the exact count avoids regrowth; the same variable is reused for
            // each of the seven lists.
            var listCount = cloneObject.takeFortification.Count;
            takeFortification = new System.Collections.Generic.List<TakeFortification>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                takeFortification.Add(new TakeFortification(cloneObject.takeFortification[i]));
            }

            listCount = cloneObject.moveToRetreatArea.Count;
            moveToRetreatArea = new System.Collections.Generic.List<MoveToRetreatArea>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                moveToRetreatArea.Add(new MoveToRetreatArea(cloneObject.moveToRetreatArea[i]));
            }

            listCount = cloneObject.pointMove.Count;
            pointMove = new System.Collections.Generic.List<PointMove>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                pointMove.Add(new PointMove(cloneObject.pointMove[i]));
            }

            listCount = cloneObject.chaseTarget.Count;
            chaseTarget = new System.Collections.Generic.List<ChaseTarget>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                chaseTarget.Add(new ChaseTarget(cloneObject.chaseTarget[i]));
            }

            listCount = cloneObject.charge.Count;
            charge = new System.Collections.Generic.List<Charge>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                charge.Add(new Charge(cloneObject.charge[i]));
            }

            listCount = cloneObject.playerRangeAttack.Count;
            playerRangeAttack = new System.Collections.Generic.List<PlayerRangeAttack>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                playerRangeAttack.Add(new PlayerRangeAttack(cloneObject.playerRangeAttack[i]));
            }

            listCount = cloneObject.holdPosition.Count;
            holdPosition = new System.Collections.Generic.List<HoldPosition>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                holdPosition.Add(new HoldPosition(cloneObject.holdPosition[i]));
            }
        }

        /// <summary>
        /// Reads the leading version and fills the lists only on an exact match, so on a mismatch
        /// the exception leaves no half-built object behind.
        /// </summary>
        public Actions(BinaryReader r)
        {
			var version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					// The message carries the runtime type name and the version number that was
					// read, which helps locate the failing record when loading breaks.
					throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
			}
        }
        /// <summary>
        /// The seven lists must be read in exactly the order Write emits them (fortification,
        /// retreat, point move, chase, charge, range attack, hold), because the stream has no tags
        /// and a mismatch would misread every later field.
        /// </summary>
        void LoadCurrent(BinaryReader r)
        {
            // Each list starts with an Int32 count; a negative value from a damaged stream makes
            // the List capacity constructor throw ArgumentOutOfRangeException.
            var listCount = r.ReadInt32();

            takeFortification = new System.Collections.Generic.List<TakeFortification>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                // Each entry constructor consumes its own ushort version and then its fields, so
                // the entry records follow one another with no separator.
                takeFortification.Add(new TakeFortification(r));
            }

            listCount = r.ReadInt32();
            moveToRetreatArea = new System.Collections.Generic.List<MoveToRetreatArea>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                moveToRetreatArea.Add(new MoveToRetreatArea(r));
            }

            listCount = r.ReadInt32();
            pointMove = new System.Collections.Generic.List<PointMove>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                pointMove.Add(new PointMove(r));
            }

            listCount = r.ReadInt32();
            chaseTarget = new System.Collections.Generic.List<ChaseTarget>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                chaseTarget.Add(new ChaseTarget(r));
            }

            listCount = r.ReadInt32();
            charge = new System.Collections.Generic.List<Charge>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                charge.Add(new Charge(r));
            }

            listCount = r.ReadInt32();
            playerRangeAttack = new System.Collections.Generic.List<PlayerRangeAttack>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                playerRangeAttack.Add(new PlayerRangeAttack(r));
            }

            listCount = r.ReadInt32();
            holdPosition = new System.Collections.Generic.List<HoldPosition>(listCount);
            for (var i = 0; i < listCount; i++)
            {
                holdPosition.Add(new HoldPosition(r));
            }
        }

        /// <summary>
        /// Layout: ushort version 3, then for each of the seven lists an Int32 count followed by
        /// that many entry records; for example, one HoldPosition and nothing else gives 2 bytes
        /// for the version, six zero counts, one count of 1, then the entry's 2-byte version and
        /// 4-byte unit id.
        /// </summary>
        public void Write(BinaryWriter w)
        {
			// VERSION is typed ushort, so this calls the two-byte overload, which pairs with
			// ReadUInt16 in the reader constructor.
			w.Write(VERSION);
			int listCount = takeFortification.Count;
			// The count is written before the entries so the reader knows how many records to
			// consume before it moves on to the next list.
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				takeFortification[i].Write(w);
			}

			listCount = moveToRetreatArea.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				moveToRetreatArea[i].Write(w);
			}

			listCount = pointMove.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				pointMove[i].Write(w);
			}

			listCount = chaseTarget.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				chaseTarget[i].Write(w);
			}

			listCount = charge.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				charge[i].Write(w);
			}

			listCount = playerRangeAttack.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				playerRangeAttack[i].Write(w);
			}

			listCount = holdPosition.Count;
			w.Write(listCount);
			for (var i = 0; i < listCount; i++)
			{
				holdPosition[i].Write(w);
			}
        }


        /// <summary>
        /// Order for a unit to occupy a fortification, stored by the fortification's name rather
        /// than by reference so that it can be saved and looked up again after loading.
        /// </summary>
        public class TakeFortification
        {
			/// <summary>
			/// Versioned apart from the outer Actions record, so this entry layout can change
			/// without touching the version of the enclosing record.
			/// </summary>
			const ushort VERSION = 0;
            public uint unitId;
            public string fortificationStrId;

            public TakeFortification(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }

            /// <summary>
            /// Used by the Create methods, which fill the fields right after construction.
            /// </summary>
            public TakeFortification() {}
            public TakeFortification(TakeFortification cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.fortificationStrId = cloneObject.fortificationStrId;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                // BinaryWriter writes strings with a length prefix, which ReadString expects; a
                // null fortificationStrId makes this call throw ArgumentNullException.
                w.Write(fortificationStrId);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                fortificationStrId = r.ReadString();
            }
        }

        /// <summary>
        /// Order to move a unit to a world position inside a retreat area.
        /// </summary>
        public class MoveToRetreatArea
        {
			const ushort VERSION = 0;
            public uint unitId;
            public Vector3 targetPosition;

            public MoveToRetreatArea(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }

            public MoveToRetreatArea() {}
            public MoveToRetreatArea(MoveToRetreatArea cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.targetPosition = cloneObject.targetPosition;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                // Relies on a Vector3 write overload that must produce exactly what ReadVector3
                // consumes in LoadCurrent.
                w.Write(targetPosition);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                targetPosition = r.ReadVector3();
            }
        }

        /// <summary>
        /// Order to move a unit to a point with a facing direction.
        /// </summary>
        public class PointMove
        {
			const ushort VERSION = 0;
            public uint unitId;
            /// <summary>
            /// The target is two-dimensional while the direction is three-dimensional, so Write and
            /// LoadCurrent must agree on both the order and the vector type of each field.
            /// </summary>
            public Vector2 targetPosition;
            public Vector3 direction;

            public PointMove(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }

            public PointMove() {}
            public PointMove(PointMove cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.targetPosition = cloneObject.targetPosition;
                this.direction = cloneObject.direction;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                w.Write(targetPosition);
                w.Write(direction);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                targetPosition = r.ReadVector2();
                direction = r.ReadVector3();
            }
        }

        /// <summary>
        /// Order for a unit to chase another unit, both given by id and resolved again through
        /// UnitManager when the order is reissued.
        /// </summary>
        public class ChaseTarget
        {
			const ushort VERSION = 0;
            public uint unitId;
            public uint targetId;

            public ChaseTarget(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }

            public ChaseTarget() {}
            public ChaseTarget(ChaseTarget cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.targetId = cloneObject.targetId;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                w.Write(targetId);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                targetId = r.ReadUInt32();
            }
        }

        /// <summary>
        /// Same layout as ChaseTarget and PlayerRangeAttack; keeping them as separate types gives
        /// each its own list, version and reissue rules.
        /// </summary>
        public class Charge
        {
			const ushort VERSION = 0;
            public uint unitId;
            public uint targetId;

            public Charge(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }

            public Charge() {}
            public Charge(Charge cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.targetId = cloneObject.targetId;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                w.Write(targetId);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                targetId = r.ReadUInt32();
            }
        }

        /// <summary>
        /// Ranged-attack order from one unit against a target unit, both given by id.
        /// </summary>
        public class PlayerRangeAttack
        {
			const ushort VERSION = 0;
            public uint unitId;
            public uint targetId;

            public PlayerRangeAttack(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }
            public PlayerRangeAttack() {}
            public PlayerRangeAttack(PlayerRangeAttack cloneObject)
            {
                this.unitId = cloneObject.unitId;
                this.targetId = cloneObject.targetId;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
                w.Write(targetId);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
                targetId = r.ReadUInt32();
            }
        }

        /// <summary>
        /// Order that only names the unit, so its record after the version is a single UInt32.
        /// </summary>
        public class HoldPosition
        {
			const ushort VERSION = 0;
            public uint unitId;

            public HoldPosition(BinaryReader r)
            {
				var version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
				}
            }
            public HoldPosition() {}
            public HoldPosition(HoldPosition cloneObject)
            {
                this.unitId = cloneObject.unitId;
            }

            public void Write(BinaryWriter w)
            {
				w.Write(VERSION);
                w.Write(unitId);
            }

            void LoadCurrent(BinaryReader r)
            {
                unitId = r.ReadUInt32();
            }
        }

        /// <summary>
        ///  Take fortification.
        /// </summary>
        public void TakeFortificationCreate(UnitModel unit, Fortification fortification)
        {
            // Appends without checking for an existing entry, so issuing the same order twice for
            // one unit leaves two entries.
            var newInfo = new TakeFortification();
            newInfo.unitId = unit.ID;
            newInfo.fortificationStrId = fortification.name;
            takeFortification.Add(newInfo);
        }

        /// <summary>
        /// Removes at most one entry, the most recently added for this unit, and returns false when
        /// the unit has none.
        /// </summary>
        public bool TakeFortificationCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            // Scanning from the end finds the latest entry first; for example, with two entries
            // for unit 5, the first call removes the later one, the second removes the earlier one
            // and the third returns false.
            for (int i = takeFortification.Count - 1; i >=0; i--)
            {
                var item = takeFortification[i];
                if (item.unitId == unitId)
                {
                    takeFortification.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Move to retreat.
        /// </summary>
        public void MoveToRetreatAreaCreate(UnitModel unit, Vector3 targetPosition)
        {
            var newInfo = new MoveToRetreatArea();
            newInfo.unitId = unit.ID;
            newInfo.targetPosition = targetPosition;
            moveToRetreatArea.Add(newInfo);
        }

        /// <summary>
        /// Same rule as TakeFortificationCancel: removes only the unit's latest retreat entry.
        /// </summary>
        public bool MoveToRetreatAreaCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = moveToRetreatArea.Count - 1; i >= 0; i--)
            {
                var item = moveToRetreatArea[i];
                if (item.unitId == unitId)
                {
                    moveToRetreatArea.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Move to a point.
        /// </summary>
        public void PointMoveCreate(UnitModel unit, Vector2 targetPosition, Vector3 direction)
        {
            var newInfo = new PointMove();
            newInfo.unitId = unit.ID;
            newInfo.targetPosition = targetPosition;
            newInfo.direction = direction;
            pointMove.Add(newInfo);
        }

        /// <summary>
        /// Removes only the unit's latest point-move entry; any earlier ones stay in place.
        /// </summary>
        public bool PointMoveCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = pointMove.Count - 1; i >= 0; i--)
            {
                var item = pointMove[i];
                if (item.unitId == unitId)
                {
                    pointMove.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chase agroTarget.
        /// </summary>
        public void ChaseTargetCreate(UnitModel unit, UnitModel tagret)
        {
            // Only the target's id is kept, so the order outlives the UnitModel reference and is
            // matched to a unit again by id when reissued.
            var newInfo = new ChaseTarget();
            newInfo.unitId = unit.ID;
            newInfo.targetId = tagret.ID;
            chaseTarget.Add(newInfo);
        }

        /// <summary>
        /// Matches only on the ordering unit's id, never on the target, so this removes the unit's
        /// latest chase entry whatever it was chasing.
        /// </summary>
        public bool ChaseTargetCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = chaseTarget.Count - 1; i >= 0; i--)
            {
                var item = chaseTarget[i];
                if (item.unitId == unitId)
                {
                    chaseTarget.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Charge.
        /// </summary>
        public void ChargeCreate(UnitModel unit, UnitModel tagret)
        {
            var newInfo = new Charge();
            newInfo.unitId = unit.ID;
            newInfo.targetId = tagret.ID;
            charge.Add(newInfo);
        }

        /// <summary>
        /// Removes only the unit's latest charge entry, whatever its target.
        /// </summary>
        public bool ChargeCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = charge.Count - 1; i >= 0; i--)
            {
                var item = charge[i];
                if (item.unitId == unitId)
                {
                    charge.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///  Player range attack.
        /// </summary>
        public void PlayerRangeAttackCreate(UnitModel unit, UnitModel tagret)
        {
            var newInfo = new PlayerRangeAttack();
            newInfo.unitId = unit.ID;
            newInfo.targetId = tagret.ID;
            playerRangeAttack.Add(newInfo);
        }

        /// <summary>
        /// Removes only the unit's latest range-attack entry.
        /// </summary>
        public bool PlayerRangeAttackCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = playerRangeAttack.Count - 1; i >= 0; i--)
            {
                var item = playerRangeAttack[i];
                if (item.unitId == unitId)
                {
                    playerRangeAttack.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hold position.
        /// </summary>
        public void HoldPositionCreate(UnitModel unit)
        {
            var newInfo = new HoldPosition();
            newInfo.unitId = unit.ID;
            holdPosition.Add(newInfo);
        }

        /// <summary>
        /// Removes only the unit's latest hold entry.
        /// </summary>
        public bool HoldPositionCancel(UnitModel unit)
        {
            var unitId = unit.ID;
            for (int i = holdPosition.Count - 1; i >= 0 ; i--)
            {
                var item = holdPosition[i];
                if (item.unitId == unitId)
                {
                    holdPosition.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reissues every stored order with restoreOnLoad false. Lists are walked from the end, so
        /// within each type orders are issued in reverse of insertion order, and types are issued
        /// in the fixed order fortification, retreat, point move, chase, charge, range attack,
        /// hold.
        /// </summary>
        public void Apply()
        {
            // Take fortification.
            for (int i = takeFortification.Count - 1; i >= 0; i--)
            {
                var action = takeFortification[i];
                // Units and fortifications are looked up fresh by their stored ids, because the
                // saved entries hold no object references.
                var unit = UnitManager.instance.GetUnit(action.unitId);
                var fortification = FortificationsManager.instance.GetFortification(action.fortificationStrId);
                // A fortification name that no longer resolves cannot be reissued, so its entry is
                // logged and dropped from the list for good.
                if (fortification == null)
                {
                    Debug.LogWarning("Fortification with id=<color=yellow>" + action.fortificationStrId + "</color> not found. Saved action for unit id=<color=yellow>" + unit.id + "</color> removed");
                    // Removing at i is safe here because the loop runs backwards: the indices
                    // still to be visited are all below i and do not shift.
                    takeFortification.RemoveAt(i);
                    continue;
                }
                Planner.instance.TakeFortification(fortification, unit, restoreOnLoad: false);
            }

            // Move to retreat area.
            for (int i = moveToRetreatArea.Count - 1; i >= 0; i--)
            {
                var action = moveToRetreatArea[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                Planner.instance.MoveToRetreatArea(unit, action.targetPosition, restoreOnLoad: false);
            }

            // Move on point.
            for (int i = pointMove.Count - 1; i >= 0; i--)
            {
                var action = pointMove[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                // Point moves go through the input controller rather than the planner, and they
                // pass the unit's OnMoveCompleted as the completion callback.
                GameInputController.instance.MoveUnitWithFire(unit, action.targetPosition, action.direction, restoreOnLoad: false, d: unit.OnMoveCompleted);
            }

            // Chase agroTarget.
            for (int i = chaseTarget.Count - 1; i >= 0; i--)
            {
                var action = chaseTarget[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                // The target is resolved by id on its own, apart from the ordering unit.
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                Planner.instance.ManualChaseTarget(unit, tagret, restoreOnLoad: false);
            }

            // Charge.
            for (int i = charge.Count - 1; i >= 0; i--)
            {
                var action = charge[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                Planner.instance.ManualCharge(unit, tagret, restoreOnLoad: false);
            }

            // Player range attack
            for (int i = playerRangeAttack.Count - 1; i >= 0; i--)
            {
                var action = playerRangeAttack[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                Planner.instance.PlayerRangeAttack(unit, tagret, restoreOnLoad: false);
            }

            // Hold position.
            for (int i = holdPosition.Count - 1; i >= 0; i--)
            {
                var action = holdPosition[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                Planner.instance.HoldPosition(unit, restoreOnLoad: false);
            }
        }

        /// <summary>
        /// Reissues orders with restoreOnLoad true, checking each order's preconditions (unit
        /// present, fortification active, target alive, point in bounds, charge available) first.
        /// Entries are also pruned from the lists as described below.
        /// </summary>
        public void TryToRestore()
        {
            // Take fortification.
            for (int i = takeFortification.Count - 1; i >= 0; i--)
            {
                // Each list below goes through the same three steps: prune the entry, skip it if
                // the unit is not in play, then check the order-specific condition before
                // reissuing.
                var action = takeFortification[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                // The entry is removed whenever any of the three lookups returns non-null and kept
                // only when all three return null; for example, a unit that GetUnit finds has its
                // entry removed here and is then reissued below, while an id unknown to all three
                // stays in the list and is skipped by the next check.
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    takeFortification.RemoveAt(i);
                }

                // A null unit means the order cannot be issued right now, whether or not its entry
                // was removed above.
                if (unit == null)
                {
                    continue;
                }
                var fortification = FortificationsManager.instance.GetFortification(action.fortificationStrId);
                // The order is not issued when the fortification found by name is not active, and
                // no warning is logged here, unlike in Apply.
                if (!FortificationsManager.instance.IsActive(fortification))
                {
                    continue;
                }
                Planner.instance.TakeFortification(fortification, unit, restoreOnLoad: true);
            }

            // Move to retreat area.
            for (int i = moveToRetreatArea.Count - 1; i >= 0; i--)
            {
                var action = moveToRetreatArea[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    moveToRetreatArea.RemoveAt(i);
                }
                if (unit == null)
                {
                    continue;
                }
                // When the saved point is no longer a retreat area for the unit's side, a new
                // target is chosen for the unit instead of dropping the order.
                if (!TerrainModifiersManager.instance.IsRetreatArea(unit.Side, action.targetPosition))
                {
                    // The entry is a class, so this assignment changes the stored object itself,
                    // not a copy.
                    action.targetPosition = TerrainModifiersManager.instance.RetreatAreaTarget(unit);
                }
                Planner.instance.MoveToRetreatArea(unit, action.targetPosition, restoreOnLoad: true);
            }

            // Move on point.
            for (int i = pointMove.Count - 1; i >= 0; i--)
            {
                var action = pointMove[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);

                // Same pruning rule as for fortification entries: removed unless all three lookups
                // return null.
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    pointMove.RemoveAt(i);
                }
                if (unit == null)
                {
                    continue;
                }

                // Skip points which are out of bounds.
                if (!TerrainController.instance.InGameFieldBounds(action.targetPosition))
                {
                    continue;
                }

                GameInputController.instance.MoveUnitWithFire(unit, action.targetPosition, action.direction, restoreOnLoad: true, d: unit.OnMoveCompleted);
            }

            // Chase agroTarget.
            for (int i = chaseTarget.Count - 1; i >= 0; i--)
            {
                var action = chaseTarget[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                // Same pruning rule as above; the target is checked only after the unit.
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    chaseTarget.RemoveAt(i);
                }

                if (unit == null)
                {
                    continue;
                }
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                // A missing target means the order is skipped; whether the entry was removed
                // depends only on the ordering unit.
                if (tagret == null)
                {
                    continue;
                }
                Planner.instance.ManualChaseTarget(unit, tagret, restoreOnLoad: true);
            }

            // Charge.
            for (int i = charge.Count - 1; i >= 0; i--)
            {
                var action = charge[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    charge.RemoveAt(i);
                }
                if (unit == null)
                {
                    continue;
                }
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                // The charge is reissued only if the target exists and the unit reports a charge
                // against it as available; otherwise it is skipped silently.
                if (tagret == null || !unit.IsChargeAvailable(tagret))
                {
                    continue;
                }
                Planner.instance.ManualCharge(unit, tagret, restoreOnLoad: true);
            }

            // Player range attack
            for (int i = playerRangeAttack.Count - 1; i >= 0; i--)
            {
                var action = playerRangeAttack[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    playerRangeAttack.RemoveAt(i);
                }
                if (unit == null)
                {
                    continue;
                }
                var tagret = UnitManager.instance.GetUnit(action.targetId);
                // A range attack with no resolvable target is skipped rather than reissued.
                if (tagret == null)
                {
                    continue;
                }
                Planner.instance.PlayerRangeAttack(unit, tagret, restoreOnLoad: true);
            }

            // Hold position.
            for (int i = holdPosition.Count - 1; i >= 0; i--)
            {
                var action = holdPosition[i];
                var unit = UnitManager.instance.GetUnit(action.unitId);
                // Hold has no extra condition, so any unit that passes the null check gets its
                // hold order again.
                if (!(unit == null && UnitManager.instance.GetContainsUnit(action.unitId) == null && ReinforcementsController.instance.GetContainsUnit(action.unitId) == null))
                {
                    holdPosition.RemoveAt(i);
                }
                if (unit == null)
                {
                    continue;
                }
                Planner.instance.HoldPosition(unit, restoreOnLoad: true);
            }
        }

        /// <summary>
        /// Appends copies of every entry from actions to the end of the matching lists; each source
        /// list is walked from the end, so its entries arrive reversed, for example source [A, B,
        /// C] is appended as C', B', A'.
        /// </summary>
        public void Add(Actions actions)
        {
            // No duplicates are filtered, so adding the same set twice doubles every entry.
            for (int i = actions.takeFortification.Count - 1; i >= 0; i--)
            {
                takeFortification.Add(new TakeFortification(actions.takeFortification[i]));
            }
            for (int i = actions.moveToRetreatArea.Count - 1; i >= 0; i--)
            {
                moveToRetreatArea.Add(new MoveToRetreatArea(actions.moveToRetreatArea[i]));
            }
            for (int i = actions.pointMove.Count - 1; i >= 0; i--)
            {
                pointMove.Add(new PointMove(actions.pointMove[i]));
            }
            for (int i = actions.chaseTarget.Count - 1; i >= 0; i--)
            {
                chaseTarget.Add(new ChaseTarget(actions.chaseTarget[i]));
            }
            for (int i = actions.charge.Count - 1; i >= 0; i--)
            {
                charge.Add(new Charge(actions.charge[i]));
            }
            for (int i = actions.playerRangeAttack.Count - 1; i >= 0; i--)
            {
                playerRangeAttack.Add(new PlayerRangeAttack(actions.playerRangeAttack[i]));
            }
            for (int i = actions.holdPosition.Count - 1; i >= 0; i--)
            {
                holdPosition.Add(new HoldPosition(actions.holdPosition[i]));
            }
        }

        /// <summary>
        /// Empties every list but keeps the same list instances, so any other code holding a
        /// reference to one of them sees it become empty.
        /// </summary>
        public void Clear()
        {
            takeFortification.Clear();
            moveToRetreatArea.Clear();
            pointMove.Clear();
            chaseTarget.Clear();
            charge.Clear();
            playerRangeAttack.Clear();
            holdPosition.Clear();
        }
    }
}
