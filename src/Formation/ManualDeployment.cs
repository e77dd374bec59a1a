/*
 * Places a list of units on a ManualSpawnArea as parallel rows, kind by kind, and returns the
 * units that found no spot. Apply fills the rows in a fixed order. Generals go on the main line at
 * the area origin, and infantry and skirmishers go in rows ahead of it. Artillery, cavalry and
 * supply go in rows behind, and then fallback passes move overflow into neighbouring rows. Each
 * row is a Line that grows outward from its start point, asking FormationUtils for a free spot at
 * its left or right end. FormationUtils.Init must run first, since its position, forward and right
 * vectors set every row's origin and axes.
 */
using System.Collections.Generic;
using GOAP;
using UnityEngine;

namespace Formation {
    static public class ManualDeployment {
        /// <summary>
        /// Extra gap kept along a row between neighbouring units, on top of half of each unit's
        /// width.
        /// </summary>
        private const float X_INTERVAL = 37f;
        /// <summary>
        /// Extra gap between rows, added to the tallest unit's rect height in Apply.
        /// </summary>
        private const float Y_INTERVAL = 25f;

        /// <summary>
        /// One row of units kept in left-to-right order: units[0] is the leftmost and the last
        /// entry the rightmost, which TryAddUnit relies on when it measures the next slot.
        /// </summary>
        private class Line {
            private Vector3 startPosition = new Vector3();
            public List<UnitModel> units = new List<UnitModel>();

            public Line (Vector3 startPosition) {
                this.startPosition = startPosition;
            }

            /// <summary>
            /// Tries to place a unit at either end of the row and returns false if neither end
            /// yields a free spot; on success the unit's position is set and its dot positions are
            /// reset to the idle layout.
            /// </summary>
            public bool TryAddUnit(UnitModel unit) {
                Vector3 leftPosition, rightPosition;
                if (units.Count > 0) {
                    UnitModel left = units[0];
                    UnitModel right = units[units.Count - 1];
                    // The next slot sits one centre-to-centre step beyond the outermost unit: half
                    // of both widths plus X_INTERVAL. For a 40-wide edge unit and a 20-wide
                    // newcomer that is 30 + 37 = 67 units along the row.
                    leftPosition = left.Position - ((left.rect.size.x + unit.rect.size.x) / 2 + X_INTERVAL) * FormationUtils.right;
                    rightPosition = right.Position + ((right.rect.size.x + unit.rect.size.x) / 2 + X_INTERVAL) * FormationUtils.right;
                } else {
                    // An empty row offers its start point on both sides, so the two searches below
                    // run from the same point in opposite directions.
                    leftPosition = startPosition;
                    rightPosition = startPosition;
                }

                // Each candidate goes to FindAvailablePosition with a 5-unit step pointing away
                // from the row, and may come back moved.
                bool foundLeft = FormationUtils.FindAvailablePosition(ref leftPosition, FormationUtils.right * -5f);
                bool foundRight = FormationUtils.FindAvailablePosition(ref rightPosition, FormationUtils.right * 5f);

                if (!foundLeft && !foundRight) return false;
                
                bool useRight;
                if (!foundLeft || !foundRight) {
                    useRight = foundRight;
                } else {
                    // With both ends open, the unit takes the end closer to where it currently
                    // stands; a tie goes to the right.
                    useRight = unit.Distance(leftPosition) >= unit.Distance(rightPosition);
                }

                Vector3 newPositon;
                if (useRight) {
                    newPositon = rightPosition;
                    // Appending on the right and inserting at index 0 on the left keeps the
                    // left-to-right order that the width measurement above depends on.
                    units.Add(unit);
                } else {
                    newPositon = leftPosition;
                    units.Insert(0, unit);
                }
                unit.Position = newPositon;
                unit.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);

                return true;
            }

            public Vector3 StartPosition {
                get {return startPosition;}
            }
        }

        static public List<UnitModel> Apply(ManualSpawnArea area, List<UnitModel> units) {
            FormationUtils.Init(area.transform);
            // Working on a copy leaves the caller's list untouched; units are removed from the
            // copy as they are placed, so whatever is left at the end is the unplaced remainder.
            List<UnitModel> unitsCopy = new List<UnitModel>(units);

            // find the max y size from all units
            float size_z = 0f;
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                var spriteSizeZ = unitsCopy[i].rect.size.y;
                if (spriteSizeZ > size_z) {
                    size_z = spriteSizeZ;
                }
            }

            // Row spacing is the tallest unit plus Y_INTERVAL, the same for every row: with a
            // tallest rect of 30, rows stand 55 apart along forward.
            var y_interval_vector = FormationUtils.forward * (size_z + Y_INTERVAL);
            Vector3 startPosition = FormationUtils.position;
            Line mainLine = new Line(startPosition);

            // Every pass runs backwards so that RemoveAt(i) never shifts an entry that is still to
            // be visited.
            for (int i = unitsCopy.Count - 1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.General) continue;

                if (mainLine.TryAddUnit(unit)) {
                    unitsCopy.RemoveAt(i);
                    continue;
                }
            }

            startPosition = mainLine.StartPosition + y_interval_vector;
            Line infantryLine = new Line(startPosition);
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.Infantry) continue;

                // Infantry is balanced against the main line: while the infantry row is shorter
                // than the main line it is tried first, otherwise the main line is tried first and
                // the infantry row is the fallback.
                if (infantryLine.units.Count < mainLine.units.Count) {
                    if (infantryLine.TryAddUnit(unit) || mainLine.TryAddUnit(unit)) {
                        unitsCopy.RemoveAt(i);
                        continue;
                    }

                } else {
                    if (mainLine.TryAddUnit(unit) || infantryLine.TryAddUnit(unit)) {
                        unitsCopy.RemoveAt(i);
                        continue;
                    }
                }
            }
            
            Line firstSkirmishLine;
            // Skirmishers get their own row ahead of the infantry only if some infantry was
            // placed; otherwise they share the infantry row object, one step ahead of the main
            // line.
            if (infantryLine.units.Count > 0) {
                startPosition = infantryLine.StartPosition + y_interval_vector;
                firstSkirmishLine = new Line(startPosition);
            } else {
                firstSkirmishLine = infantryLine;
            }

            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.Skirmish) continue;

                // Once the skirmish row holds three or more units while the main line has fewer
                // than three, skirmishers try the main line first.
                if (firstSkirmishLine.units.Count >= 3 && mainLine.units.Count < 3) {
                    if (mainLine.TryAddUnit(unit) || firstSkirmishLine.TryAddUnit(unit)) {
                        unitsCopy.RemoveAt(i);
                        continue;
                    }
                } else {
                    if (firstSkirmishLine.TryAddUnit(unit)) {
                        unitsCopy.RemoveAt(i);
                        continue;
                    }
                }
            }

            // Rows behind the main line step back by the same spacing, and each one opens as a
            // separate row only after the row before it received units, as with the skirmish row.
            startPosition = mainLine.StartPosition - y_interval_vector;
            Line artilleryLine = new Line(startPosition);
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.Artillery) continue;

                if (artilleryLine.TryAddUnit(unit)) {
                    unitsCopy.RemoveAt(i);
                    continue;
                }
            }

            Line firstCavalryLine;
            if (artilleryLine.units.Count > 0) {
                startPosition = artilleryLine.StartPosition - y_interval_vector;
                firstCavalryLine = new Line(startPosition);
            } else {
                firstCavalryLine = artilleryLine;
            }
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.Cavalry) continue;

                if (firstCavalryLine.TryAddUnit(unit)) {
                    unitsCopy.RemoveAt(i);
                    continue;
                }
            }

            Line firstSupplyLine;
            if (firstCavalryLine.units.Count > 0) {
                startPosition = firstCavalryLine.StartPosition - y_interval_vector;
                firstSupplyLine = new Line(startPosition);
            } else {
                firstSupplyLine = firstCavalryLine;
            }
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (unit.kind != EUnitKind.Supply) continue;

                if (firstSupplyLine.TryAddUnit(unit)) {
                    unitsCopy.RemoveAt(i);
                    continue;
                }
            }

            // If skirmishers shared the infantry row, a separate row ahead of it is opened now, so
            // the crossover pass below has a distinct row for leftover infantry.
            if (infantryLine == firstSkirmishLine) {
                startPosition = infantryLine.StartPosition + y_interval_vector;
                firstSkirmishLine = new Line(startPosition);
            }

            // Crossover pass for units still unplaced: skirmishers try the infantry and main
            // lines, infantry the skirmish row, cavalry the artillery row and artillery the
            // cavalry row. Other kinds wait for the passes after.
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                switch (unit.kind) {
                    case EUnitKind.Skirmish:
                        if (infantryLine.TryAddUnit(unit) || mainLine.TryAddUnit(unit)) {
                            unitsCopy.RemoveAt(i);
                        }
                        break;
                    
                    case EUnitKind.Infantry:
                        if (firstSkirmishLine.TryAddUnit(unit)) {
                            unitsCopy.RemoveAt(i);
                        }
                        break;
                    
                    case EUnitKind.Cavalry:
                        if (artilleryLine.TryAddUnit(unit)) {
                            unitsCopy.RemoveAt(i);
                        }
                        break;
                    
                    case EUnitKind.Artillery:
                        if (firstCavalryLine.TryAddUnit(unit)) {
                            unitsCopy.RemoveAt(i);
                        }
                        break;
                }
            }

            // Shared rear rows are split apart the same way: supply gets a row behind the cavalry
            // row, and cavalry that shared the artillery row gets one behind the supply row.
            if (firstSupplyLine == firstCavalryLine) {
                startPosition = firstCavalryLine.StartPosition - y_interval_vector;
                firstSupplyLine = new Line(startPosition);
            }

            if (firstCavalryLine == artilleryLine) {
                startPosition = firstSupplyLine.StartPosition - y_interval_vector;
                firstCavalryLine = new Line(startPosition);
            }

            // Every remaining unit, of any kind, tries the supply, cavalry and artillery rows in
            // that order; the first success ends the chain.
            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                if (!firstSupplyLine.TryAddUnit(unit) &&
                    !firstCavalryLine.TryAddUnit(unit) &&
                    !artilleryLine.TryAddUnit(unit))
                {
                    continue;
                }

                unitsCopy.RemoveAt(i);
            }

            for (int i = unitsCopy.Count -1; i >= 0; --i) {
                UnitModel unit = unitsCopy[i];
                // Because && binds tighter than ||, this skips any non-cavalry unit. Cavalry tries
                // the infantry, skirmish and main rows in turn and is skipped only when all three
                // refuse.
                if (unit.kind != EUnitKind.Cavalry ||
                    !infantryLine.TryAddUnit(unit) &&
                    !firstSkirmishLine.TryAddUnit(unit) &&
                    !mainLine.TryAddUnit(unit))
                {
                    continue;
                }

                unitsCopy.RemoveAt(i);
            }

            // Units still here found no free spot in any row they were offered.
            return unitsCopy;
        }
    }
}
