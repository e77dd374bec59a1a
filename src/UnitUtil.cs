/*
 * Static helpers for unit combat geometry, movement paths, terrain line of sight and officer-based
 * stats. The friendly-fire and sector code turns rotated unit rectangles into angular sectors. The
 * path code combines a terrain raycast, a NavMesh query and a 12-sector danger map built from
 * nearby enemies and obstacles. Experience, level and command methods turn brigade and officer
 * stats into percentages and levels. The static scratch buffers (Sectors, danger, sortedDangerInd,
 * navMeshPath) are shared and overwritten by each call that uses them, so a Sectors object
 * returned by GetSectors changes on the next GetSectors or CalcFriendlyFire call.
 */
using System;
using System.Collections.Generic;
using GOAP;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public static class UnitUtil
{
    /// <summary>
    /// Spacing in world units between control points that AddLinePathMove inserts along a straight
    /// segment.
    /// </summary>
    private const float DistanceBetweenControlPoints = 15f;

    /// <summary>
    /// Divisor that turns the sum of five brigade stats plus officer experience into a percentage:
    /// 12 * 50 = 600, so a sum of 300 gives 50.
    /// </summary>
    private const float MAX_BRIGADE_EXPERIENCE = 12f * 50f;
    /// <summary>
    /// Twelve sectors of 30 degrees each cover the full 360 degrees around a unit in AvoidPath and
    /// EvasionDir.
    /// </summary>
    public const int SECTOR_CNT = 12;
    public const float SECTOR_DEGREE = 30f;
    /// <summary>
    /// AvoidPath counts enemies within the first path leg length plus MIN_ENEMY_DISTANCE, capped at
    /// MAX_ENEMY_DISTANCE; CalcFriendlyFire also uses the cap in its artillery threshold.
    /// </summary>
    private const float MIN_ENEMY_DISTANCE = 400f;
    private const float MAX_ENEMY_DISTANCE = 1000f;
    /// <summary>
    /// Sets how many sectors on each side of the heading AvoidPath may choose: RoundToInt(75 / 30)
    /// rounds 2.5 to the even value 2, so sectors 0, 1, 10 and 11 are the candidates.
    /// </summary>
    private const float MAX_AVOID_ANGLE = 75f;
    /// <summary>
    /// Multiplier for the extra danger an obstacle hit adds to a sector in AvoidPath; the extra is
    /// proportional to the danger the sector already has.
    /// </summary>
    private const float OBSTACLE_DANGER_BONUS = 1f;
    /// <summary>
    /// Negative, so the sectors nearest the heading get their danger scaled down slightly; with
    /// front = 2, sectors 0 and 11 are multiplied by 0.975 and sectors 1 and 10 by 1.
    /// </summary>
    private const float FRONT_DANGER_BONUS = -0.05f;

    /// <summary>
    /// Reused by UpdatePath for each NavMesh query, so no new path object is created per call.
    /// </summary>
    private static NavMeshPath navMeshPath = new NavMeshPath();

    /// <summary>
    /// Shared sector set that CalcFriendlyFire and GetSectors reset to zero sectors before
    /// refilling; GetSectors returns this same instance.
    /// </summary>
    private static readonly Sectors Sectors = new Sectors();

    /// <summary>
    /// Per-sector danger scratch array shared by AvoidPath, EvasionDir and AddDanger; each public
    /// caller zeroes it before use.
    /// </summary>
    private static readonly float[] danger = new float[SECTOR_CNT];

    /// <summary>
    /// Sector indices sorted by rising danger, filled by EvasionDir.
    /// </summary>
    private static readonly int[] sortedDangerInd = new int[SECTOR_CNT];

    /// <summary>
    /// Weight of an enemy's danger in a sector, indexed by the plain index difference 0..11 between
    /// that sector and the enemy's sector. The table is symmetric around index 6, so a difference
    /// of 11 weighs the same as 1 and the weights follow circular closeness: the enemy's own sector
    /// gets 1, neighbours 0.3, the opposite sector 0.
    /// </summary>
    private static readonly float[] sectorFactors = { 1f, 0.3f, 0.05f, 0.01f, 0.001f, 0.0001f, 0f, 0.0001f, 0.001f, 0.01f, 0.05f, 0.3f };


    /// <summary>
    /// Returns the fraction of the shot sector toward target that no friendly unit covers: 1 means
    /// a free line of fire, lower values mean friends block part of it. The sector is the wedge
    /// formed by lines from the unit's rect points 0 and 1 to the target corners that lie furthest
    /// toward each side. Friends are cut out of it as angular sectors seen from the wedge apex. For
    /// artillery, targets beyond a distance threshold return 1 with no friend check.
    /// </summary>
    public static void CalcFriendlyFire(UnitModel unit, UnitModel target, Vector3 direction, out float friendlyFireModifier)
    {
        Vector3 p = unit.Position;
        float targetRange = unit.effectiveRange;
        Vector2 v11, v12;
        Vector2 v1 = unit.rect.points[0];
        Vector2 v2 = unit.rect.points[1];
        Vector2 v21 = target.rect.points[0];
        Vector2 v22 = target.rect.points[1];
        Vector2 v23 = target.rect.points[2];
        Vector2 v24 = target.rect.points[3];
        //Right vector of shoothing direction
        Vector3 right;
        right.x = direction.z;
        right.y = 0f;
        right.z = -direction.x;

        Vector2 r;
        r.x = right.x;
        r.y = right.z;
        // Finds the target corner whose direction from v1 is closest to the left of the shot
        // direction (-r); v11 becomes the left edge of the shot wedge.
        float l1 = Vector2.Angle(-r, v21 - v1);
        float l2 = Vector2.Angle(-r, v22 - v1);
        float l3 = Vector2.Angle(-r, v23 - v1);
        float l4 = Vector2.Angle(-r, v24 - v1);
        float t = (l1 < l2) ? l1 : l2;
        float f = (l3 < l4) ? l3 : l4;
        float g = (t < f) ? t : f;
        if (g == l1)
        {
            v11 = v21;
        }
        else if (g == l2)
        {
            v11 = v22;
        }
        else if (g == l3)
        {
            v11 = v23;
        }
        else
        {
            v11 = v24;
        }

        // Same search from v2 toward the right (r), giving v12, the right edge of the wedge.
        l1 = Vector2.Angle(r, v21 - v2);
        l2 = Vector2.Angle(r, v22 - v2);
        l3 = Vector2.Angle(r, v23 - v2);
        l4 = Vector2.Angle(r, v24 - v2);
        t = (l1 < l2) ? l1 : l2;
        f = (l3 < l4) ? l3 : l4;
        g = (t < f) ? t : f;
        if (g == l1)
        {
            v12 = v21;
        }
        else if (g == l2)
        {
            v12 = v22;
        }
        else if (g == l3)
        {
            v12 = v23;
        }
        else
        {
            v12 = v24;
        }

        //Shot area sector angle
        Vector2 startP0 = v1;
        Vector2 endP0 = v11;
        Vector2 startP1 = v12;
        Vector2 endP1 = v2;
        // line0 runs from v1 to v11 and line1 from v12 to v2; their intersection is the apex from
        // which all sector angles are measured.
        Line2D line0 = Line2D.TwoPoints(startP0, endP0);
        Line2D line1 = Line2D.TwoPoints(startP1, endP1);
        bool parrallel = Line2D.IsParallel(line0, line1);
        // Parallel edges would have no intersection, so v1 and v2 are pushed one unit of r
        // outward. This changes the slope of both lines while their target-side ends stay put.
        if (parrallel)
        {
            v1.x -= r.x;
            v1.y -= r.y;
            v2.x += r.x;
            v2.y += r.y;
            startP0 = v1;
            endP1 = v2;

            line0 = Line2D.TwoPoints(startP0, endP0);
            line1 = Line2D.TwoPoints(startP1, endP1);
        }

        Vector2 p5;
        // p5 is the apex of the shot wedge; friend corners are measured from it.
        MathHelper.LineIntersection(startP0, endP0, startP1, endP1, out p5);
        // Angles are taken against the right-vector line, so both wedge edges and friend corners
        // share one reference; the two edge angles are then ordered so sector0 <= sector1.
        Line2D l = Line2D.TwoPoints(Vector2.zero, r);
        float sector0 = Line2D.Angle(l, line1);
        float sector1 = Line2D.Angle(l, line0);

        if (sector0 > sector1)
        {
            float tmp = sector0;
            sector0 = sector1;
            sector1 = tmp;
        }

        // Clears the shared sector set and seeds it with the full shot wedge; friends are then
        // removed from it.
        Sectors.sectorsCount = 0;
        Sectors.AddSector(new Sectors.Sector(sector0, sector1));

        float dx = direction.z;
        float dy = direction.x;
        float tx = target.Position.x - p.x;
        float ty = target.Position.z - p.z;
        // dx/dy hold the direction's z/x, so this is the dot product of the offset with the shot
        // direction: the target's distance along the line of fire.
        float targetDistance = tx * dy + ty * dx;

        // Artillery aiming past threshold * MAX_ENEMY_DISTANCE / effectiveRange along the line of
        // fire ignores friendly fire and gets 1.
        if (unit.kind == EUnitKind.Artillery && targetDistance > (MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryMaxFriendlyFireThreshold * MAX_ENEMY_DISTANCE) / targetRange)
        {
            friendlyFireModifier = 1f;
            return;
        }

        // The neighbour array is null-terminated; the loop stops at the first null entry.
        Neighbor[] friends = unit.FriendlyFireNeighbors(target);
        int i = 0;
        while (friends[i] != null)
        {
            Neighbor n = friends[i++];
            UnitModel friend = n.unit;
            float friendlyThreshold = (unit.kind != EUnitKind.Artillery) ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.unitMinFriendlyFireThreshold : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryMinFriendlyFireThreshold;
            float fx = friend.Position.x - p.x;
            float fy = friend.Position.z - p.z;
            float distanceToFriend = fx * dy + fy * dx;
            // Friends nearer along the line of fire than effectiveRange times the per-kind minimum
            // threshold are skipped, so troops close to the shooter do not block.
            if (distanceToFriend < (targetRange * friendlyThreshold))
            {
                continue;
            }

            // Friends further along the line of fire than the target are skipped as well.
            if (distanceToFriend > targetDistance)
            {
                continue;
            }

            // The friend's angular span seen from p5 is the min and max of the four corner angles,
            // so the corner order does not matter.
            Vector2[] friendRectPoints = friend.rect.points;
            Vector2 v31 = friendRectPoints[0];
            Vector2 v32 = friendRectPoints[1];
            Vector2 v33 = friendRectPoints[3];
            Vector2 v34 = friendRectPoints[2];

            //Angle for friend's rect sides
            l1 = Line2D.Angle(l, v31 - p5);
            l2 = Line2D.Angle(l, v32 - p5);
            l3 = Line2D.Angle(l, v33 - p5);
            l4 = Line2D.Angle(l, v34 - p5);
            t = (l1 < l2) ? l1 : l2;
            f = (l3 < l4) ? l3 : l4;
            g = (t < f) ? t : f;
            t = (l1 > l2) ? l1 : l2;
            f = (l3 > l4) ? l3 : l4;
            float max = ((t > f) ? t : f);
            Sectors.Sector secto = new Sectors.Sector(g, max);
            if (Sectors.RemoveSector(secto))
            {
                continue;
            }
        }

        // Ratio of the angle left by GetTotalAngle to the full wedge; for example, 15 degrees left
        // of a 20-degree wedge gives 0.75.
        float shotSectorAngle = sector1 - sector0;
        float activeShotSector = Sectors.GetTotalAngle();
        friendlyFireModifier = activeShotSector / shotSectorAngle;
    }

    /// <summary>
    /// Adds the shorter arc between two angles in [0, 360], splitting it in two when it wraps
    /// through 0. For example, start 350 and end 10 differ by 340, which is more than 180, so [350,
    /// 360] and [0, 10] are added. Start 10 and end 40 add [10, 40].
    /// </summary>
    private static void AddSector(Sectors sectors, float startAngle, float endAngle)
    {
        if (startAngle > endAngle)
        {
            if (startAngle - endAngle > 180)
            {
                sectors.AddSector(new Sectors.Sector(startAngle, 360));
                sectors.AddSector(new Sectors.Sector(0, endAngle));
            }
            else
            {
                sectors.AddSector(new Sectors.Sector(endAngle, startAngle));
            }
        }
        else
        {
            if (endAngle - startAngle > 180)
            {
                sectors.AddSector(new Sectors.Sector(0, startAngle));
                sectors.AddSector(new Sectors.Sector(endAngle, 360));
            }
            else
            {
                sectors.AddSector(new Sectors.Sector(startAngle, endAngle));
            }
        }
    }

    /// <summary>
    /// Resets the shared Sectors and fills it with the angular span of target's rectangle as seen
    /// from unit, in the unit's own frame. Returns that shared instance, so its contents last only
    /// until the next call that resets it.
    /// </summary>
    public static Sectors GetSectors(UnitModel unit, UnitModel target)
    {
        Sectors.sectorsCount = 0;
        Vector2[] pointsB = target.rect.points;
        var p = unit.Position;
        var dir = unit.dir;
        float dx = dir.x, dy = dir.z;

        Vector2 pb1, pb2, pb3, pb4;
        // Each target corner is moved into the unit's frame: y becomes the distance along unit.dir
        // and x the sideways offset. rect.points store the x/z plane as a Vector2, which is why .y
        // is paired with Position.z.
        float x = pointsB[0].x - p.x;
        float y = pointsB[0].y - p.z;
        pb1.x = x * dy - y * dx;
        pb1.y = x * dx + y * dy;

        x = pointsB[1].x - p.x;
        y = pointsB[1].y - p.z;
        pb2.x = x * dy - y * dx;
        pb2.y = x * dx + y * dy;

        x = pointsB[2].x - p.x;
        y = pointsB[2].y - p.z;
        pb3.x = x * dy - y * dx;
        pb3.y = x * dx + y * dy;

        x = pointsB[3].x - p.x;
        y = pointsB[3].y - p.z;
        pb4.x = x * dy - y * dx;
        pb4.y = x * dx + y * dy;


        // Angles are measured from local forward (0, 1) and mapped to [0, 360): a corner straight
        // ahead gives 0, and a corner with positive x gives 360 minus its angle, so 90 degrees to
        // that side becomes 270.
        Vector2 comp;
        comp.x = 0;
        comp.y = 1;
        float angle = Vector2.Angle(pb1, comp);
        if (pb1.x > 0)
        {
            angle = 360f - angle;
        }

        float angle2 = Vector2.Angle(pb2, comp);
        if (pb2.x > 0)
        {
            angle2 = 360 - angle2;
        }

        float angle3 = Vector2.Angle(pb3, comp);
        if (pb3.x > 0)
        {
            angle3 = 360 - angle3;
        }

        float angle4 = Vector2.Angle(pb4, comp);
        if (pb4.x > 0)
        {
            angle4 = 360 - angle4;
        }


        // Each rectangle edge adds the arc between its two corner angles, so the set covers every
        // direction the outline passes through.
        AddSector(Sectors, angle, angle2);
        AddSector(Sectors, angle2, angle3);
        AddSector(Sectors, angle3, angle4);
        AddSector(Sectors, angle4, angle);

        return Sectors;
    }

    /// <summary>
    /// Returns how many degrees of target fall inside the unit's fire arc, or 0 when none does. The
    /// arc's apex is at local (0, d), and its edges run through the unit's two front corners.
    /// targetSector receives the target's full angular width seen from that apex; on early returns
    /// it keeps its initial degrees-per-radian value.
    /// </summary>
    public static float GetAttackSectorAngle(UnitModel unit, UnitModel target, out float targetSector)
    {
        // Set first because every exit must assign the out parameter.
        targetSector = 180 / Mathf.PI;

        Vector2[] b = target.rect.points;

        var p = unit.Position;
        var dir = unit.dir;
        float dx = dir.x;
        float dy = dir.z;

        Vector2 b1, b2, b3, b4;
        // Same move into the unit frame as in GetSectors: y is forward along unit.dir, x is
        // sideways.
        float x = b[0].x - p.x;
        float y = b[0].y - p.z;
        b1.x = x * dy - y * dx;
        b1.y = x * dx + y * dy;

        x = b[1].x - p.x;
        y = b[1].y - p.z;
        b2.x = x * dy - y * dx;
        b2.y = x * dx + y * dy;

        x = b[2].x - p.x;
        y = b[2].y - p.z;
        b3.x = x * dy - y * dx;
        b3.y = x * dx + y * dy;

        x = b[3].x - p.x;
        y = b[3].y - p.z;
        b4.x = x * dy - y * dx;
        b4.y = x * dx + y * dy;

        // turretL + (0, d) equals (size.x / 2, size.y / 2), a front corner of the unit rect, so
        // turretL and turretR are the arc edge directions from the apex. Both have the same length
        // because they mirror each other.
        Vector2 size = unit.rect.size;
        float d = -size.x * unit.invFireArcTan + size.y * 0.5f;
        Vector2 turretL = new Vector2(size.x * 0.5f, size.y * 0.5f - d);
        Vector2 turretR = new Vector2(-turretL.x, turretL.y);


        // A target with every corner at or behind the unit's centre line is out of the arc.
        if (b1.y <= 0f && b2.y <= 0f && b3.y <= 0f && b4.y <= 0f)
        {
            return 0f;
        }

        Vector2 b1Y = b1;
        b1Y.y -= d;
        Vector2 b2Y = b2;
        b2Y.y -= d;
        Vector2 b3Y = b3;
        b3Y.y -= d;
        Vector2 b4Y = b4;
        b4Y.y -= d;

        // Corners are shifted so the apex is the origin. Cross-product sign tests then keep l as
        // the most counter-clockwise corner and r as the most clockwise one.
        Vector2 l = b1Y;
        Vector2 r = b1Y;
        if (l.x * b2Y.y - l.y * b2Y.x > 0f)
        {
            l = b2Y;
        }

        if (l.x * b3Y.y - l.y * b3Y.x > 0f)
        {
            l = b3Y;
        }

        if (l.x * b4Y.y - l.y * b4Y.x > 0f)
        {
            l = b4Y;
        }

        if (r.x * b2Y.y - r.y * b2Y.x < 0f)
        {
            r = b2Y;
        }

        if (r.x * b3Y.y - r.y * b3Y.x < 0f)
        {
            r = b3Y;
        }

        if (r.x * b4Y.y - r.y * b4Y.x < 0f)
        {
            r = b4Y;
        }

        // If even the most counter-clockwise corner is clockwise of the turretL edge, or the most
        // clockwise corner is counter-clockwise of the turretR edge, the whole target lies outside
        // the arc.
        if (turretL.x * l.y - turretL.y * l.x < 0f)
        {
            return 0f;
        }

        if (turretR.x * r.y - turretR.y * r.x > 0f)
        {
            return 0f;
        }

        // A corner that lies between the two arc edges but at or behind the unit's centre line
        // makes the whole result 0.
        if (turretR.x * b1Y.y - turretR.y * b1Y.x <= 0f && turretL.x * b1Y.y - turretL.y * b1Y.x >= 0f && b1.y <= 0f)
        {
            return 0f;
        }

        if (turretR.x * b2Y.y - turretR.y * b2Y.x <= 0f && turretL.x * b2Y.y - turretL.y * b2Y.x >= 0f && b2.y <= 0f)
        {
            return 0f;
        }

        if (turretR.x * b3Y.y - turretR.y * b3Y.x <= 0f && turretL.x * b3Y.y - turretL.y * b3Y.x >= 0f && b3.y <= 0f)
        {
            return 0f;
        }

        if (turretR.x * b4Y.y - turretR.y * b4Y.x <= 0f && turretL.x * b4Y.y - turretL.y * b4Y.x >= 0f && b4.y <= 0f)
        {
            return 0f;
        }

        float length1 = Mathf.Sqrt(l.x * l.x + l.y * l.y);
        float length2 = Mathf.Sqrt(r.x * r.x + r.y * r.y);
        // Full angular width between l and r, in degrees, from the dot product of the two vectors.
        targetSector = Mathf.Acos((l.x * r.x + l.y * r.y) / (length1 * length2)) * (180 / Mathf.PI);
        bool calculated = false;
        // Clips each side of the target's span to the arc edge it passes. For example, a 40-degree
        // target with 10 degrees outside one edge returns 30, and targetSector stays 40.
        if (turretR.x * l.y - turretR.y * l.x > 0f)
        {
            l = turretR;
            length1 = Mathf.Sqrt(l.x * l.x + l.y * l.y);
            calculated = true;
        }

        if (turretL.x * r.y - turretL.y * r.x < 0f)
        {
            r = turretL;
            if (!calculated)
            {
                length2 = Mathf.Sqrt(r.x * r.x + r.y * r.y);
            }
            else
            {
                // turretL and turretR mirror each other, so when both ends are clipped the second
                // length equals the first.
                length2 = length1;
            }

            calculated = true;
        }

        // When neither end needed clipping the target lies fully inside the arc and its full width
        // is the answer.
        if (!calculated)
        {
            return targetSector;
        }

        float cos = (l.x * r.x + l.y * r.y) / (length1 * length2);
        float angle = Mathf.Acos(cos) * 180 / Mathf.PI;
        return angle;
    }

    /// <summary>
    /// Returns true when a ranged attack on target should stop. Checks run in order and the first
    /// match cancels: invalid target, AI unit with enemies in melee range, holding fire, target not
    /// visible, surrendered or same side. Further checks cover AI artillery range and friendly
    /// fire, blocked approach paths, and skirmishers crowded by other enemies.
    /// </summary>
    public static bool PlayerRangeAttackCancel(UnitModel unit, UnitModel target, bool handleRetreatAndWavering = false, bool checkVisibilityDelay = false)
    {
        if (!target.IsValid)
        {
            return true;
        }

        // AI-controlled units drop a ranged attack as soon as anything is inside their melee
        // attack area.
        if (unit.IsUnderAIControl)
        {
            bool targetInMeleeAttackArea = unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true);
            if (targetInMeleeAttackArea)
            {
                return true;
            }
        }

        if (unit.flags[(int)EUnitState.HoldingFire])
        {
            return true;
        }

        // An invisible target cancels at once, unless checkVisibilityDelay is set and less than
        // the skirmisher delay has passed since the target's invisibleTime.
        if (!target.State(EUnitState.VisibleToEnemy))
        {
            if (!checkVisibilityDelay || target.invisibleTime + MonoBehaviourSingleton<UnitPreference>.instance.skirmishersInvisibleTargetDelay < RuntimeVars.time)
            {
                return true;
            }
        }

        if (target.flags[(int)EUnitState.Surrendered])
        {
            return true;
        }

        if (target.side == unit.side)
        {
            return true;
        }

        // AI artillery cancels when the target is outside range-attack area or friendly fire
        // blocks the shot.
        if (unit.IsUnderAIControl && unit.kind == EUnitKind.Artillery)
        {
            if (!unit.InArea(target, ERange.InRangeAttackArea))
            {
                return true;
            }
            else if (unit.IsBlockedFriendlyFire(target))
            {
                return true;
            }
        }

        // AI non-artillery units that are not falling back and are out of range cancel if enemies
        // stand in their approach corridor.
        if (unit.IsUnderAIControl && !unit.flags[(int)EUnitState.Fallback] && unit.kind != EUnitKind.Artillery && !unit.InArea(target, ERange.InRangeAttackArea))
        {
            if (HasEnemiesOnPathToTarget(unit, target, false))
            {
                return true;
            }
        }

        if (handleRetreatAndWavering && target.IsRetreatingWavering)
        {
            if (HasEnemiesOnPathToTarget(unit, target, false))
            {
                return true;
            }
        }

        // Skirmishers, once attackCancelTime has passed, add up how far each other enemy intrudes
        // into threatRange. For example, with threatRange 100 and enemies at 70 and 90 the sum is
        // 30 + 10 = 40. The attack cancels when the sum exceeds playerAttackCancelDistance.
        if (unit.attackCancelTime < RuntimeVars.time && unit.abilProps.skirmish)
        {
            var n = unit.EnemiesInArea(ERange.InThreatArea);
            int i = 0;
            float p = 0.0f;
            float threatRange = unit.threatRange;
            while (n[i] != null)
            {
                var neighbor = n[i++];
                if (neighbor.unit == target)
                {
                    continue;
                }

                if (neighbor.minDistance >= threatRange)
                {
                    continue;
                }

                p += threatRange - neighbor.minDistance;
            }

            return p > unit.entProps.playerAttackCancelDistance;
        }
        return false;
    }

    /// <summary>
    /// Sums efficiency, stamina, morale, firearms and melee, plus historical officer experience
    /// when present, as a percentage of 600. Nothing caps the result at 100.
    /// </summary>
    public static float CalcBrigadeExperience(BrigadeTemplate brigade)
    {
        float res = brigade.efficiency + brigade.stamina + brigade.morale + brigade.firearms + brigade.melee;
        if (brigade.historicalOfficer != null)
        {
            res += brigade.historicalOfficer.experience;
        }

        res = res / MAX_BRIGADE_EXPERIENCE * 100f;
        return res;
    }

    /// <summary>
    /// Same formula as CalcBrigadeExperience, but from the clamped current stats and the provider's
    /// Officer.
    /// </summary>
    public static float CalcUnitExperience(IUnitDataProvider brigade)
    {
        BaseUnitData data = brigade.CurrentData;
        float res = data.EfficiencyClamped + data.StaminaClamped + data.MoraleClamped + data.FirearmsClamped + data.MeleeClamped;
        if (brigade.Officer != null)
        {
            res += brigade.Officer.Experience;
        }

        res = res / MAX_BRIGADE_EXPERIENCE * 100f;
        return res;
    }

    /// <summary>
    /// Fraction of the way through the current 25-point level: experience 60 gives 60 % 25 = 10, so
    /// 0.4. At 100 or more it returns 1.
    /// </summary>
    public static float CalcBrigadeProgress(BrigadeModelInitData brigade)
    {
        float experience = CalcUnitExperience(brigade);
        if (experience >= 100f)
        {
            return 1;
        }

        float remainder = experience % 25f;
        return remainder / 25f;
    }

    public static int CalcBrigadeLevel(BrigadeModelInitData brigade)
    {
        return CalcBrigadeLevel(CalcUnitExperience(brigade));
    }

    /// <summary>
    /// Level is floor(experience / 25) clamped to 0..3: 60 gives 2, and 130 gives 5, clamped to 3.
    /// </summary>
    public static int CalcBrigadeLevel(float experience)
    {
        return Mathf.Clamp(Mathf.FloorToInt(experience / 25f), 0, 3);
    }

    /// <summary>
    /// Appends points every 15 units from the last point in pointsPathMove toward finishPoint, then
    /// finishPoint itself. The list must not be empty. For example, last (0, 0) and finish (40, 0)
    /// add (15, 0), (30, 0) and (40, 0).
    /// </summary>
    public static void AddLinePathMove(Vector2 finishPoint, List<Vector2> pointsPathMove)
    {
        Vector2 cathet = Vector2.ClampMagnitude(finishPoint - pointsPathMove[pointsPathMove.Count - 1], DistanceBetweenControlPoints);
        float distance = Vector2.Distance(finishPoint, pointsPathMove[pointsPathMove.Count - 1]);
        int clicks = (int)(distance / DistanceBetweenControlPoints);
        // The list is capped at 250 points; when it is already full, clicks becomes zero or
        // negative and no steps are added.
        if (pointsPathMove.Count + clicks > 250) clicks = 250 - pointsPathMove.Count;
        while (clicks > 0)
        {
            pointsPathMove.Add(pointsPathMove[pointsPathMove.Count - 1] + cathet);
            clicks--;
        }

        // finishPoint is skipped if the last step already lands on it or the cap is reached.
        if (finishPoint != pointsPathMove[pointsPathMove.Count - 1] && pointsPathMove.Count < 250)
            pointsPathMove.Add(finishPoint);
    }

    /// <summary>
    /// Fills pathCorners with a path to dstPos on the ground plane and sets pathCornersLength. A
    /// direct two-point line is used when the terrain raycast reports no hit; otherwise the NavMesh
    /// path is used. Returns false with length 0 when no NavMesh path exists. pathCorners needs
    /// room for at least two entries.
    /// </summary>
    public static bool UpdatePath(UnitModel unit, Vector3 dstPos, Vector3[] pathCorners, out int pathCornersLength)
    {
        Vector3 position = unit.Position;
        bool success = true;
        position.y = 0.0f;
        dstPos.y = 0.0f;
        // Walkable and building areas are always allowed; border areas only for units in the
        // CanCrossBorder state.
        int areaMask = NavMeshArea.WalkableMask | NavMeshArea.BuildingsMask;
        if (unit.State(EUnitState.CanCrossBorder))
        {
            areaMask |= NavMeshArea.BorderMask;
        }

        // The direct-line test leaves river areas out of its mask, while the computed path below
        // may use them.
        if (!TerrainController.instance.Raycast(position, dstPos, out _, areaMask))
        {
            pathCorners[0] = position;
            pathCorners[1] = dstPos;
            pathCornersLength = 2;
        }
        else
        {
            areaMask |= NavMeshArea.RiverMask;
            if (NavMesh.CalculatePath(position, dstPos, areaMask, navMeshPath))
            {
                pathCornersLength = navMeshPath.GetCornersNonAlloc(pathCorners);
            }
            else
            {
                pathCornersLength = 0;
                success = false;
            }
        }

        // Corner heights are zeroed so later distance and angle maths works in the ground plane.
        for (int i = 0; i < pathCornersLength; i++)
        {
            pathCorners[i].y = 0.0f;
        }

        return success;
    }

    /// <summary>
    /// Builds a path to targetPoint and, when enemies are near, replaces it with one short leg
    /// toward the safest front sector. Returns the number of valid corners in pathCorners. With no
    /// enemy inside the search radius the NavMesh path is returned unchanged. A failed or
    /// one-corner path becomes a straight two-point path.
    /// </summary>
    public static int AvoidPath(UnitModel unit, Vector3[] pathCorners, Vector3 targetPoint)
    {
        targetPoint.y = 0.0f;
        Vector3 unitPosition = unit.Position;
        unitPosition.y = 0.0f;

        // Falls back to a direct unit-to-target line whenever UpdatePath fails or returns fewer
        // than two corners.
        if (!UpdatePath(unit, targetPoint, pathCorners, out int pathCornersLength) || pathCornersLength < 2)
        {
            pathCorners[0] = unitPosition;
            pathCorners[1] = targetPoint;
            return 2;
        }

        // The heading follows the first leg, or reaches to the third corner when that is within 10
        // degrees of it, so small bends do not shorten the look-ahead.
        Vector3 heading = pathCorners[1] - pathCorners[0];
        if (pathCornersLength >= 3)
        {
            var pathDir = pathCorners[2] - pathCorners[0];
            float dAngle = Vector3.Angle(heading, pathDir);
            if (dAngle < 10)
            {
                heading = pathDir;
            }
        }

        float headingDistance = heading.magnitude;
        // Search radius is the leg length plus 400, at most 1000: a 300-unit leg gives 700, and an
        // 800-unit leg gives 1000.
        float maxDistEnemy = Mathf.Min(headingDistance + MIN_ENEMY_DISTANCE, MAX_ENEMY_DISTANCE);
        heading.Normalize();
        heading *= maxDistEnemy;
        UnitModel[] units = MonoBehaviourSingleton<GOAP.UnitManager>.instance.units;
        int unitsCount = MonoBehaviourSingleton<GOAP.UnitManager>.instance.unitsCount;
        int j;
        for (j = 0; j < SECTOR_CNT; ++j)
        {
            danger[j] = 0.0f;
        }

        bool dangerExists = false;
        // Every valid enemy inside the radius is binned into a 30-degree sector relative to
        // heading, and its danger is spread over all 12 sectors by AddDanger.
        for (int n = 0; n < unitsCount; ++n)
        {
            UnitModel enemy = units[n];
            if (enemy.Side == unit.Side || !enemy.IsValid)
            {
                continue;
            }

            Vector3 enemyPos = enemy.Position;
            enemyPos.y = 0.0f;
            Vector3 dirFromCurToEnemy = enemyPos - unitPosition;
            float curEnemyDist = dirFromCurToEnemy.magnitude;
            if (curEnemyDist > maxDistEnemy)
            {
                continue;
            }

            dangerExists = true;
            float g = Vector3.Angle(heading, dirFromCurToEnemy);
            // z is the y component of the cross product and gives the enemy's side of the heading.
            // With z < 0 the sector is floor(g / 30), so 45 degrees gives 1; with z > 0 it is 11 -
            // floor(g / 30), so 45 degrees gives 10. An enemy exactly on the line goes to 11 if
            // ahead and 6 if behind.
            float z = heading.x * dirFromCurToEnemy.z - dirFromCurToEnemy.x * heading.z;
            int i;
            if (z > 0f)
            {
                i = 11 - Mathf.FloorToInt(g / SECTOR_DEGREE);
            }
            else if (z < 0f)
            {
                i = Mathf.FloorToInt(g / SECTOR_DEGREE);
            }
            else
            {
                i = (g > 90f) ? 6 : 11;
            }

            // Enemies nearer than 200 have half the radius subtracted from their distance, which
            // pushes their danger above 1.
            if (curEnemyDist < 200f)
            {
                curEnemyDist -= maxDistEnemy * 0.5f;
            }

            // Danger falls linearly with distance. With radius 1000, an enemy at 300 gives 0.7,
            // and one at 100 becomes -400 and gives 1.4.
            float d = 1f - curEnemyDist / maxDistEnemy;
            AddDanger(i, d);
        }

        // Obstacle checks and re-steering run only when at least one enemy counted.
        if (dangerExists)
        {
            int areaMask = NavMeshArea.UnitAreaMask;
            if (unit.State(EUnitState.CanCrossBorder))
            {
                areaMask |= NavMeshArea.BorderMask;
            }

            int m;
            for (m = 0; m < SECTOR_CNT; ++m)
            {
                // Each sector is probed along its centre direction, (m + 0.5) * 30 degrees from
                // heading, for the full radius. A hit closer than 5 units blocks the sector
                // outright; a farther hit raises its danger by up to OBSTACLE_DANGER_BONUS times
                // its current value. A sector with zero danger stays at zero.
                Vector3 hd = Quaternion.Euler(0f, (0.5f + m) * SECTOR_DEGREE, 0f) * heading;
                bool h = TerrainController.instance.Raycast(unitPosition, unitPosition + hd, out var rh, areaMask);
                if (h)
                {
                    float influence = rh.distance;
                    if (influence < 5f)
                    {
                        danger[m] = float.MaxValue;
                    }
                    else
                    {
                        danger[m] += danger[m] * OBSTACLE_DANGER_BONUS * (1f - influence / maxDistEnemy);
                    }
                }
            }

            // front is the number of sectors on each side of the heading that may be chosen;
            // MAX_AVOID_ANGLE gives 2.
            int front = Mathf.RoundToInt((MAX_AVOID_ANGLE / SECTOR_DEGREE));
            if (front < 1)
            {
                front = 1;
            }

            // Sectors nearer the heading get a larger reduction: with front 2, p = 0 gives factor
            // 1 - 0.05 * 0.5 = 0.975 for sectors 0 and 11, and p = 1 gives 1 for sectors 1 and 10.
            for (int p = front - 1; p >= 0; --p)
            {
                var baseDelta = (p + 1f) / front;
                float factor = 1 + FRONT_DANGER_BONUS * (1f - baseDelta);
                danger[p] *= factor;
                danger[11 - p] *= factor;
            }

            // Picks the lowest-danger candidate among sectors 0..front-1 and 11-front+1..11; on a
            // tie the sector found first is kept.
            int safestSector = 0;
            for (int q = front - 1; q >= 0; --q)
            {
                if (danger[safestSector] > danger[q])
                {
                    safestSector = q;
                }

                if (danger[safestSector] > danger[11 - q])
                {
                    safestSector = 11 - q;
                }
            }

            heading = Quaternion.Euler(0f, (0.5f + safestSector) * SECTOR_DEGREE, 0f) * heading;
            // The new leg points along the chosen sector's centre. Its length is the original leg
            // length up to 50 units and half of it beyond that.
            heading = headingDistance <= 50f ? heading.normalized * headingDistance : heading.normalized * (headingDistance * 0.5f);
            if (TerrainController.instance.Raycast(unitPosition, unitPosition + heading, out var hitInfo, areaMask))
            {
                heading = Vector3.ClampMagnitude(heading, hitInfo.distance * 0.8f);
            }

            // A new leg of 6 units or less is dropped; the original first leg is kept in direction
            // and, if longer than 6, shortened to under 6 units.
            if (heading.sqrMagnitude > 36)
            {
                pathCorners[1] = unitPosition + heading;
            }
            else
            {
                Vector3 sourceDir = pathCorners[1] - pathCorners[0];
                float sourceSqrMag = sourceDir.sqrMagnitude;
                if (sourceSqrMag > 36)
                {
                    pathCorners[1] = pathCorners[0] + sourceDir * (36f / sourceSqrMag);
                }
            }

            // Only the start point and the new first leg are valid after re-steering, so the path
            // length is 2.
            return 2;
        }

        // No enemy within the radius: the NavMesh path is returned untouched.
        return pathCornersLength;
    }

    /// <summary>
    /// Returns the world direction of the lowest-danger 30-degree sector around unit. Fills
    /// sortedAngles (at least 12 entries) with sector angles in degrees, ordered from least to most
    /// dangerous. When no enemy counts, returns unit.dir and leaves sortedAngles unchanged.
    /// </summary>
    public static Vector3 EvasionDir(UnitModel unit, float[] sortedAngles)
    {
        Vector3 position = unit.Position;
        position.y = 0.0f;
        UnitModel[] units = MonoBehaviourSingleton<GOAP.UnitManager>.instance.units;
        int unitsCount = MonoBehaviourSingleton<GOAP.UnitManager>.instance.unitsCount;
        int sectorInd;
        for (sectorInd = 0; sectorInd < SECTOR_CNT; ++sectorInd)
        {
            danger[sectorInd] = 0.0f;
            sortedDangerInd[sectorInd] = 0;
        }

        bool dangerExists = false;
        // Sectors here are measured from world +x, not from the unit's heading.
        Vector3 hd = Vector3.right;
        for (int i = 0; i < unitsCount; ++i)
        {
            UnitModel enemy = units[i];
            if (enemy.side == unit.side || !enemy.IsValid || enemy.kind == EUnitKind.Supply)
            {
                continue;
            }

            // Supply units and enemies already inside the unit's melee attack area add no danger.
            if (unit.InArea(enemy, ERange.InMeleeAttackArea))
            {
                continue;
            }

            Vector3 enemyPos = enemy.Position;
            enemyPos.y = 0.0f;
            Vector3 dirFromCurToEnemy = enemyPos - position;
            float sqrMagDir = dirFromCurToEnemy.magnitude;
            dangerExists = true;
            float g = Vector3.Angle(hd, dirFromCurToEnemy);
            int i2;
            // The side of the +x axis is given by the sign of z: positive z uses 11 - floor(g /
            // 30), negative z uses floor(g / 30), and z = 0 falls back to sector 6 or 11.
            if (dirFromCurToEnemy.z > 0f)
            {
                i2 = 11 - Mathf.FloorToInt(g / SECTOR_DEGREE);
            }
            else if (dirFromCurToEnemy.z < 0f)
            {
                i2 = Mathf.FloorToInt(g / SECTOR_DEGREE);
            }
            else
            {
                i2 = (g > 90f) ? 6 : 11;
            }

            // Danger is enemy strength times the distance curve, evaluated at the plain distance
            // held in sqrMagDir, scaled down by 1e6.
            float d = enemy.Strength * MonoBehaviourSingleton<UnitPreference>.instance.enemyEvasionDistFunc.Evaluate(sqrMagDir) / 1000000f;
            // Spreads the enemy's danger over all sectors through sectorFactors. An enemy in
            // sector 0 adds full danger to sector 0, 0.3 of it to sectors 1 and 11, and nothing to
            // sector 6.
            for (int d2 = 0; d2 < 12; ++d2)
            {
                int airuIntoSector = Mathf.Abs(i2 - d2);
                danger[d2] += d * sectorFactors[airuIntoSector];
            }
        }

        if (dangerExists)
        {
            // Each sector direction, i3 * 30 degrees, is probed 700 units out. If ClampLine
            // shortens the line below 700 (squared 490000), the obstacle curve at the clamped
            // length scales that sector's danger up.
            for (int i3 = 0; i3 < 12; ++i3)
            {
                Vector3 hd1 = Quaternion.Euler(0f, i3 * 30f, 0f) * hd * 700f;
                Vector3 p4 = position + hd1;
                Vector2 osIn = position.ConvertPos();
                Vector2 osOut = TerrainController.instance.ClampLine(osIn, p4.ConvertPos());
                float sqrMag = (osIn - osOut).SqrMagnitude();
                if (sqrMag < 490000f)
                {
                    float influence = MonoBehaviourSingleton<UnitPreference>.instance.obstacleEvasionDistFunc.Evaluate(Mathf.Sqrt(sqrMag));
                    danger[i3] += danger[i3] * 1f * influence;
                }
            }

            // Selection sort: each pass takes the lowest-danger sector not yet chosen, with ties
            // going to the lower index.
            for (int i4 = 0; i4 < SECTOR_CNT; ++i4)
            {
                int index = -1;
                for (int j3 = 0; j3 < SECTOR_CNT; ++j3)
                {
                    if (index < 0 || danger[j3] < danger[index])
                    {
                        bool airuIntoSector = false;
                        for (int j5 = 0; j5 < i4; ++j5)
                        {
                            if (sortedDangerInd[j5] == j3)
                            {
                                airuIntoSector = true;
                                break;
                            }
                        }

                        if (!airuIntoSector)
                        {
                            index = j3;
                        }
                    }
                }

                sortedDangerInd[i4] = index;
            }

            // Sector indices become angles of 0, 30, ..., 330 degrees; the first one is turned
            // into the returned direction.
            for (int i4 = 0; i4 < SECTOR_CNT; ++i4)
            {
                sortedAngles[i4] = sortedDangerInd[i4] * SECTOR_DEGREE;
            }

            Vector3 lookRotation = Quaternion.Euler(0f, sortedAngles[0], 0f) * hd;
            return lookRotation;
        }

        return unit.dir;
    }


    /// <summary>
    /// Adds enemyDanger times a weight of 12 minus the circular sector distance to every sector.
    /// For sectorIndex 0, sector 0 gets weight 12, sectors 1 and 11 get 11, and sector 6 gets 6.
    /// </summary>
    private static void AddDanger(int sectorIndex, float enemyDanger)
    {
        for (int i = 0; i < SECTOR_CNT; ++i)
        {
            int airuIntoSector = Mathf.Abs(sectorIndex - i);
            if (airuIntoSector < SECTOR_CNT / 2)
            {
                airuIntoSector = SECTOR_CNT - airuIntoSector;
            }

            danger[i] += enemyDanger * airuIntoSector;
        }
    }

    /// <summary>
    /// Walks the terrain grid line from srcPos toward targetPos and returns the ground distance to
    /// targetPos from the first cell, counted from the source end, whose terrain point can see the
    /// target by IsVisible. Returns 0 when the endpoints are fewer than two cells apart along the
    /// major axis or no cell sees the target.
    /// </summary>
    public static float VisibleDistanceTo(Vector3 srcPos, Vector3 targetPos)
    {
        float cell = 1f / TerrainController.CELL_SIZE;

        var p1 = srcPos;
        var p2 = targetPos;

        // World x/z are converted to cell indices by subtracting the terrain origin and dividing
        // by CELL_SIZE, truncating toward zero.
        int x1 = (int)((p1.x - TerrainController.instance.zeroOffset.x) * cell);
        int y1 = (int)((p1.z - TerrainController.instance.zeroOffset.y) * cell);
        int x2 = (int)((p2.x - TerrainController.instance.zeroOffset.x) * cell);
        int y2 = (int)((p2.z - TerrainController.instance.zeroOffset.y) * cell);

        // A steep line swaps the axes so the loop always steps along the longer axis, one cell per
        // step.
        bool steep = (Math.Abs(y2 - y1) > Math.Abs(x2 - x1));
        if (steep)
        {
            MathHelper.Swap(ref x1, ref y1);
            MathHelper.Swap(ref x2, ref y2);
        }

        int ostep = 1;
        int start = x1 + 1;
        int end = x2 - 1;
        int den = x2 - x1;
        if (x1 > x2)
        {
            den = -den;
            ostep = -1;
            start = x1 - 1;
            end = x2 + 1;
        }

        // den is the cell count along the major axis. The loop visits cells from x1 + 1 up to but
        // not including x2 - 1; for example, x1 3 and x2 10 visit 4 to 8.
        if (den < 2)
        {
            return 0;
        }

        int dx = x2 - x1;
        int dy = y2 - y1;
        float gradient = (float)dy / (float)dx * ostep;
        float intery = y1 + gradient;
        // intery tracks the minor-axis coordinate and is truncated to a cell index at each step.
        for (int x = start; x != end; x += ostep)
        {
            int xx = steep ? (int)intery : x;
            int yy = steep ? x : (int)intery;
            intery = intery + gradient;

            float height = TerrainController.instance.cells[xx, yy].height * TerrainController.instance.scaleY;

            Vector3 pos = new Vector3(xx * TerrainController.CELL_SIZE + TerrainController.instance.zeroOffset.x, height,
                yy * TerrainController.CELL_SIZE + TerrainController.instance.zeroOffset.y);

            // The sample point is the cell's corner on the terrain surface, and the distance is
            // measured from that same corner to the target in x/z.
            if (IsVisible(pos, targetPos))
            {
                float dx1 = (xx * TerrainController.CELL_SIZE + TerrainController.instance.zeroOffset.x - p2.x);
                float dy1 = (yy * TerrainController.CELL_SIZE + TerrainController.instance.zeroOffset.y - p2.z);
                return Mathf.Sqrt(dx1 * dx1 + dy1 * dy1);
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns false when an intermediate terrain cell rises above the straight line between the
    /// two endpoint cells' ground heights by more than convexityThreshold, or when the walk leaves
    /// the grid. Only the x and z of the inputs are used; both heights come from the terrain cells.
    /// Endpoints fewer than two cells apart are always visible.
    /// </summary>
    public static bool IsVisible(Vector3 srcPos, Vector3 dstPos)
    {
        float cell = 1f / TerrainController.CELL_SIZE;

        var p1 = srcPos;
        var p2 = dstPos;

        int x1 = (int)((p1.x - TerrainController.instance.zeroOffset.x) * cell);
        int y1 = (int)((p1.z - TerrainController.instance.zeroOffset.y) * cell);
        int x2 = (int)((p2.x - TerrainController.instance.zeroOffset.x) * cell);
        int y2 = (int)((p2.z - TerrainController.instance.zeroOffset.y) * cell);

        // The sight line runs between ground heights at the two endpoint cells, not the y of
        // srcPos or dstPos.
        float height1 = TerrainController.instance.cells[x1, y1].height * TerrainController.instance.scaleY;
        float height2 = TerrainController.instance.cells[x2, y2].height * TerrainController.instance.scaleY;

        bool steep = (Math.Abs(y2 - y1) > Math.Abs(x2 - x1));
        if (steep)
        {
            MathHelper.Swap(ref x1, ref y1);
            MathHelper.Swap(ref x2, ref y2);
        }

        int ostep = 1;
        int start = x1 + 1;
        int end = x2 - 1;
        int den = x2 - x1;
        if (x1 > x2)
        {
            den = -den;
            ostep = -1;
            start = x1 - 1;
            end = x2 + 1;
        }

        if (den < 2)
        {
            return true;
        }

        int dx = x2 - x1;
        int dy = y2 - y1;
        float gradient = (float)dy / (float)dx * ostep;
        float intery = y1 + gradient;
        // hgr is the height change per major-axis step, so hint follows the sight line in step
        // with intery.
        float hgr = (height2 - height1) / dx * ostep;
        float hint = height1 + hgr;
        for (int x = start; x != end; x += ostep)
        {
            int xx = steep ? (int)intery : x;
            int yy = steep ? x : (int)intery;
            // Leaving the grid counts as blocked.
            if (xx < 0 || yy < 0 || xx >= TerrainController.instance.xSize || yy >= TerrainController.instance.ySize)
            {
                return false;
            }

            float height = TerrainController.instance.cells[xx, yy].height * TerrainController.instance.scaleY;
            intery = intery + gradient;
            // For example, with a threshold of 1, a cell 1.5 above the interpolated line blocks
            // sight and one 0.8 above does not.
            if (height > hint + MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.convexityThreshold)
            {
                return false;
            }

            hint = hint + hgr;
        }

        return true;
    }

    /// <summary>
    /// Returns true when the nearest point of the unit's rotated rectangle is strictly closer than
    /// range to center, in the x/z plane.
    /// </summary>
    public static bool InRange(UnitModel unit, Vector3 center, float range)
    {
        Vector3 position = unit.Position;
        float a = position.x - center.x;
        float b = position.z - center.z;
        float distSqr = a * a + b * b;
        Vector2 b2 = unit.rect.size;
        // Beyond range plus half the rect diagonal the rect cannot reach center, so the exact
        // test is skipped.
        float reach = range + 0.5f * Mathf.Sqrt(b2.x * b2.x + b2.y * b2.y);
        if (distSqr > reach * reach)
        {
            return false;
        }

        // Exact squared distance from center to the rotated rectangle, compared strictly with
        // range squared.
        float distRect = RotatedRect.SqrDistancePointRect(center, unit.rect);
        return distRect < range * range;
    }

    /// <summary>
    /// Returns true when an opposing unit, other than enemy itself, stands in the corridor from
    /// unit toward enemy. The corridor starts at the unit's rect width and ends, indent short of
    /// the enemy, at width times the side's raycast multiplier. Generals, supply, and retreating or
    /// Shutter units never block; units already in melee range with the unit do not count. Returns
    /// false when indent reaches or passes the distance.
    /// </summary>
    public static bool HasEnemiesOnPathToTarget(UnitModel unit, UnitModel enemy, bool checkAttackRange = false, float indent = 0f)
    {
        // Minimum relative melee power for melee-only units to treat a unit as a blocker; cavalry
        // use their own factor.
        float enemyPower = unit.kind == EUnitKind.Cavalry
            ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.cavalryRelativeMeleeFactor
            : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.commonRelativeMeleeFactor;

        Vector3 args = enemy.Position - unit.Position;
        float dist = args.magnitude;
        dist -= indent;
        if (dist <= 0.0f)
        {
            return false;
        }

        args.Normalize();
        float raycastWidthMultiplyer = unit.side != RuntimeVars.playerSide
            ? MonoBehaviourSingleton<UnitPreference>.instance.aiRaycastWidthMultiplyer
            : MonoBehaviourSingleton<UnitPreference>.instance.playerRaycastWidthMultiplyer;
        // Corridor corners: vs[0] and vs[1] sit at the unit's rect centre offset sideways by half
        // its width; vs[2] and vs[3] sit dist ahead, offset sideways by maxDistanceBlocked. The
        // world direction's z is paired with the rect's y because rects live in the x/z plane.
        float maxDistanceBlocked = unit.rect.size.x * 0.5f * raycastWidthMultiplyer;
        Vector2[] vs = new Vector2[4];
        Vector2 position = unit.rect.center;
        float offset = unit.rect.size.x * 0.5f;
        float dx = args.x;
        float dy = args.z;
        vs[0].x = position.x - dy * offset;
        vs[1].x = position.x + dy * offset;
        vs[0].y = position.y + dx * offset;
        vs[1].y = position.y - dx * offset;
        position.x = position.x + dx * dist;
        position.y = position.y + dy * dist;
        vs[2].x = position.x - dy * maxDistanceBlocked;
        vs[3].x = position.x + dy * maxDistanceBlocked;
        vs[2].y = position.y + dx * maxDistanceBlocked;
        vs[3].y = position.y - dx * maxDistanceBlocked;
        int unitsCount = MonoBehaviourSingleton<GOAP.UnitManager>.instance.unitsCount;
        for (int i = 0; i < unitsCount; ++i)
        {
            UnitModel u = MonoBehaviourSingleton<GOAP.UnitManager>.instance.units[i];
            // Units on the unit's own side, the target, generals and supply units are never
            // counted.
            if (u.side == unit.side || (u == enemy) || u.kind == EUnitKind.General || u.kind == EUnitKind.Supply)
                continue;
            if (u.flags[(int)EUnitState.Retreating] || u.flags[(int)EUnitState.Shutter])
                continue;

            if (unit.isMeleeOnly)
            {
                // Melee-only units ignore artillery, units falling back or wavering, and units too
                // weak relative to them. With enemyPower 0.5, MeleePower 40 against 100 gives 41 /
                // 101 = 0.41, so that unit is ignored.
                if (u.kind == EUnitKind.Artillery || u.flags[(int)EUnitState.WaveringFallback] || u.flags[(int)EUnitState.Fallback] || (u.MeleePower + 1f) / (unit.MeleePower + 1f) < enemyPower)
                    continue;
            }
            else if (checkAttackRange && !unit.InArea(u, ERange.InRangeAttackArea))
            {
                continue;
            }

            float dxEnemy = u.rect.center.x - unit.rect.center.x;
            float dyEnemy = u.rect.center.y - unit.rect.center.y;
            // Units whose centre lies behind the unit relative to the travel direction are
            // ignored.
            if (dxEnemy * dx + dyEnemy * dy < 0)
                continue;
            if (RotatedRect.IsIntersecting(vs, u.rect.points) && !unit.InArea(u, ERange.InMeleeAttackArea))
            {
                // When both this unit and the enemy hold fortifications and the enemy is within
                // this unit's melee area, it does not count as a blocker.
                if (u.Fortification != null && enemy.Fortification != null)
                {
                    if (enemy.InArea(u, ERange.InMeleeAttackArea))
                        continue;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the brigade officer's experience, counting an officer who is missing, wounded or
    /// dead as 0. With a division, the result is a weighted average with the division officer's
    /// experience under the same rule. For example, weights 2 and 1 with 60 and 30 give (120 + 30)
    /// / 3 = 50.
    /// </summary>
    public static float CalcCommand(IBrigadeDataProvider brigade)
    {
        UnitOfficer brigadeOfficer = brigade.Officer;
        float brigadeExp = brigadeOfficer != null && !brigadeOfficer.wounded && !brigadeOfficer.dead ? brigadeOfficer.Experience : 0;
        DivisionController div = brigade.Division;
        float result;
        if (div == null)
        {
            result = brigadeExp;
        }
        else
        {
            UnitOfficer divOfficer = div?.officer;
            float divExp = divOfficer != null && !divOfficer.wounded && !divOfficer.dead ? divOfficer.Experience : 0;

            // A division without an officer still enters the average with 0, so weights 2 and 1
            // with brigade 60 give 40.
            result = brigadeExp * Config.gameSettings.officer.brigadeOfficerCommand + divExp * Config.gameSettings.officer.divisionOfficerCommand;
            result /= Config.gameSettings.officer.brigadeOfficerCommand + Config.gameSettings.officer.divisionOfficerCommand;
        }

        return result;
    }

    /// <summary>
    /// Same weighted average as CalcCommand, but wounded or dead officers still count. A division
    /// without an officer falls back to the brigade value alone, so weights 2 and 1 with brigade 60
    /// give 60, not 40.
    /// </summary>
    public static float CalcMaxCommand(IBrigadeDataProvider brigade)
    {
        UnitOfficer brigadeOfficer = brigade.Officer;
        float brigadeExp = brigadeOfficer != null ? brigadeOfficer.Experience : 0;
        DivisionController div = brigade.Division;
        float result;
        if (div == null || div.officer == null)
        {
            result = brigadeExp;
        }
        else
        {
            float divExp = div.officer.Experience;
            result = brigadeExp * Config.gameSettings.officer.brigadeOfficerCommand + divExp * Config.gameSettings.officer.divisionOfficerCommand;
            result /= Config.gameSettings.officer.brigadeOfficerCommand + Config.gameSettings.officer.divisionOfficerCommand;
        }

        return result;
    }

    /// <summary>
    /// Trains and ships always get command 100, whatever the provider holds.
    /// </summary>
    public static float CalcCommand(ITrainDataProvider train)
    {
        return 100f;
    }
    
    public static float CalcMaxCommand(ITrainDataProvider train)
    {
        return 100f;
    }

    public static float CalcCommand(IShipDataProvider ship)
    {
        return 100f;
    }

    public static float CalcMaxCommand(IShipDataProvider ship)
    {
        return 100f;
    }
    
    /// <summary>
    /// A scout's command is its officer's experience, or 0 when the officer is missing, wounded or
    /// dead.
    /// </summary>
    public static float CalcCommand(IScoutDataProvider scout)
    {
        UnitOfficer scoutOfficer = scout.Officer;
        return scoutOfficer != null && !scoutOfficer.wounded && !scoutOfficer.dead ? scoutOfficer.Experience : 0;
    }

    /// <summary>
    /// Maximum command ignores wounds and death; it is 0 only without an officer.
    /// </summary>
    public static float CalcMaxCommand(IScoutDataProvider scout)
    {
        UnitOfficer scoutOfficer = scout.Officer;
        return scoutOfficer != null ? scoutOfficer.Experience : 0;
    }

    /// <summary>
    /// A division's command is its officer's experience, or 0 when the officer is missing, wounded
    /// or dead; the maximum below ignores wounds and death.
    /// </summary>
    public static float CalcCommand(IDivisionDataProvider division)
    {
        UnitOfficer divOfficer = division.Officer;
        return divOfficer != null && !divOfficer.wounded && !divOfficer.dead ? divOfficer.Experience : 0;
    }

    public static float CalcMaxCommand(IDivisionDataProvider division)
    {
        UnitOfficer divOfficer = division.Officer;
        return divOfficer != null ? divOfficer.Experience : 0;
    }
    
    /// <summary>
    /// Extension method that applies the general officer's corps skills to unit; it does nothing
    /// when the general has no officer.
    /// </summary>
    public static void ApplyCorpsSkillsTo(this IGeneralDataProvider general, IUnitDataProvider unit)
    {
        UnitOfficer officer = general.Officer;
        if (officer == null)
        {
            return;
        }

        // The loop starts at index 1, so the skill at index 0 is never applied here, and a list of
        // one or no skills applies nothing.
        for (int i = 1; i < officer.corpsSkills.Count; ++i)
        {
            officer.corpsSkills[i].Apply(unit);
        }
    }
}
