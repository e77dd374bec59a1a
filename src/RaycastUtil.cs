/*
 * Finds terrain heights and map positions by raycasting against the Terrain layer. Height probes
 * cast straight down from y=600 over 800 units, so they find terrain between -200 and 600. Mouse
 * and screen lookups fall back to a flat plane at y=13 when the camera ray misses terrain.
 */
using UnityEngine;

public static class RaycastUtil
{
    public const float RaycastDistance = 800;
    public const float RaycastStartY = 600;

    private static readonly Vector3 RaycastVector;

    static RaycastUtil()
    {
        RaycastVector = Vector3.down;
    }

    public static bool SamplePositionToTerrain(Vector3 pos, out RaycastHit hit)
    {
        pos.y = RaycastStartY;
        return Physics.Raycast(pos, RaycastVector, out hit, RaycastDistance, Layer.Terrain);
    }

    public static void AdjustHeight(ref Vector3 pos, float offset = 0)
    {
        pos.y = RaycastStartY;
        RaycastHit hit;
        if (Physics.Raycast(pos, RaycastVector, out hit, RaycastDistance, Layer.Terrain))
        {
            pos.y = hit.point.y + offset;
        }
        else
        {
            // A miss sets the height to -100. This value is then scaled below like a real hit.
            pos.y = -100f;
        }
        // The scale is applied after offset is added, so the offset is scaled too.
        if (TerrainController.instance != null)
        {
            pos.y = pos.y * TerrainController.instance.scaleY;
        }
    }

    public static bool ScreenPointToTerrain(Vector3 screenPoint, out RaycastHit hit)
    {
        return Physics.Raycast(RuntimeVars.sceneCamera.ScreenPointToRay(screenPoint), out hit, float.MaxValue, Layer.Terrain);
    }

    public static bool IsHit(this RaycastHit hit)
    {
        // A default RaycastHit has no collider, so this also tells whether an out hit was filled.
        return hit.collider != null;
    }

    public static bool MouseToTerrain(out RaycastHit hit)
    {
        return ScreenPointToTerrain(Input.mousePosition, out hit);
    }

    public static Vector2 GetPosFromMouse(bool clipToBounds = false)
    {
        var point = new Vector3();
        RaycastHit hit;
        if (MouseToTerrain(out hit))
        {
            point = hit.point;
        }
        else
        {
            var ray = RuntimeVars.sceneCamera.ScreenPointToRay(Input.mousePosition);

            // Intersects the camera ray with the horizontal plane y=13. Example: origin y=63,
            // direction y=-0.5 and direction x=0.5 give a distance of 100 along the ray, so x
            // moves 50.
            point.x = (13 - ray.origin.y) / ray.direction.y * ray.direction.x; //water level
            point.x += ray.origin.x;
            point.y = 0;
            point.z = (13 - ray.origin.y) / ray.direction.y * ray.direction.z; //water level
            point.z += ray.origin.z;
        }
        if (clipToBounds)
        {
            MonoBehaviourSingleton<TerrainModifiersManager>.instance.ClipWithBounds(ref point);    
        }
        
      
        return point.ConvertPos();
    }

    public static Vector2 ScreenToMap(Vector2 pos)
    {
        Vector2 point;
        RaycastHit hit;
        if (ScreenPointToTerrain(pos, out hit))
        {
            point = hit.point.ConvertPos();
        }
        else
        {
            var ray = RuntimeVars.sceneCamera.ScreenPointToRay(pos);

            point.x = (13 - ray.origin.y) / ray.direction.y * ray.direction.x; //water level
            point.x += ray.origin.x;
            // Same plane intersection, but the result's y holds the world z coordinate.
            point.y = (13 - ray.origin.y) / ray.direction.y * ray.direction.z; //water level
            point.y += ray.origin.z;
        }

        return point;
    }
}
