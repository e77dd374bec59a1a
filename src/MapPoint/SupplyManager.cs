/*
 * Passes the elapsed level time to each active supply point so it can refill units.
 */
using System;

namespace MapPoint
{
    public sealed class SupplyManager : Manager<SupplyManager, SupplyPoint, SupplyData>
    {
        public void UpdateStat(float dLevelTime)
        {
            for (int i = base.activePoints.Count, j = 0; j < i; j++)
            {
                base.activePoints[j].UpdateStat(dLevelTime);
            }
        }
    }
}
