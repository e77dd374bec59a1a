/*
 * Level component holding a side's retreat box; AddBounds appends to the caller's list the parts
 * of that box lying outside the level's game bounds, one box per overhanging edge. Slabs beyond
 * the min and max x edges are added first. The z slabs then span only the x range clamped to the
 * game bounds, so corner regions are not covered twice. A box fully inside adds nothing.
 * LevelSettings must sit on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
    public class RetreatArea : MonoBehaviour
    {
        public ESide side;
        public Bounds bounds;

        public void AddBounds(List<Bounds> list)
        {
            // The list is appended to, never cleared, so several areas can add into one list.
            LevelSettings settings = GetComponent<LevelSettings>();
            
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;

            Vector3 minGameBounds = settings.gameBounds.min;
            Vector3 maxGameBounds = settings.gameBounds.max;

            float minX = min.x;
            if (min.x < minGameBounds.x)
            {
                // Example: a retreat box from x -200 to 100 with game min x 0 gives a slab 200
                // wide centred at -100, and minX becomes 0 for the z slabs.
                float sizeX = minGameBounds.x - min.x;
                minX = minGameBounds.x;
                float centerX = (minGameBounds.x + min.x) * 0.5f;
                // Every slab keeps the retreat box's own y centre and height, and the x slabs keep
                // its full z extent.
                list.Add(new Bounds(new Vector3(centerX, bounds.center.y, bounds.center.z),
                    new Vector3(sizeX, bounds.size.y, bounds.size.z)));
            }

            float maxX = max.x;
            if (max.x > maxGameBounds.x)
            {
                float sizeX = max.x - maxGameBounds.x;
                maxX = maxGameBounds.x;
                float centerX = (max.x + maxGameBounds.x) * 0.5f;
                list.Add(new Bounds(new Vector3(centerX, bounds.center.y, bounds.center.z),
                    new Vector3(sizeX, bounds.size.y, bounds.size.z)));
            }

            if (min.z < minGameBounds.z)
            {
                // Width comes from the clamped minX/maxX, so with the example above and max x
                // inside the game bounds, this slab runs from 0 to 100.
                float sizeX = maxX - minX;
                float centerX = (maxX + minX) * 0.5f;
                float sizeZ = minGameBounds.z - min.z;
                float centerZ = (minGameBounds.z + min.z) * 0.5f;
                list.Add(new Bounds(new Vector3(centerX, bounds.center.y, centerZ),
                    new Vector3(sizeX, bounds.size.y, sizeZ)));
            }
            if (max.z > maxGameBounds.z)
            {
                float sizeX = maxX - minX;
                float centerX = (maxX + minX) * 0.5f;
                float sizeZ = max.z - maxGameBounds.z;
                float centerZ = (max.z + maxGameBounds.z) * 0.5f;
                list.Add(new Bounds(new Vector3(centerX, bounds.center.y, centerZ),
                    new Vector3(sizeX, bounds.size.y, sizeZ)));
            }
        }
    }
}
