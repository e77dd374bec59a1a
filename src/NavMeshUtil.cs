/*
 * Snaps positions onto the navigation mesh within 1 unit after flattening height to 0. The two
 * methods share one scratch hit field.
 */
using UnityEngine;

public static class NavMeshUtil
{
    private const float accuracy = 1f;

    private static NavMeshHit tmpHit;

    public static bool SamplePosition(ref Vector3 position, int area)
    {
        position.y = 0f;
        if (NavMesh.SamplePosition(position, out tmpHit, accuracy, area))
        {
            position = tmpHit.position;
            return true;
        }
        return false;
    }

    public static bool IsWalkable(Vector3 position, int area = -1)
    {
        position.y = 0f;
        if (!NavMesh.SamplePosition(position, out tmpHit, accuracy, area))
        {
            return false;
        }
        // Walkable only if the sampled point equals the flattened input under Unity's approximate
        // Vector3 equality. Nearby mesh points are not enough.
        return tmpHit.position == position;
    }
}
