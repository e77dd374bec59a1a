/*
 * Draws a 50-unit-tall gizmo cube for a RotatedRect. It briefly moves the unit to the rect centre
 * on the terrain and draws in the unit's local space, so the cube takes the unit's rotation, then
 * restores the original position.
 */
using UnityEngine;

public class UnitViewEditor : MonoBehaviour
{
    public GOAP.UnitModel unit;

    private void Drawrect(RotatedRect rect)
    {
        Vector3 prevPos = unit.transform.position;
        // Only the horizontal offset is kept; AdjustHeight then sets the height from the terrain.
        Vector3 newPos = unit.transform.position + (rect.center.ConvertPos() - unit.Position).SnapYToZero();
        TerrainController.instance.AdjustHeight(ref newPos, 0f);
        unit.transform.position = newPos;

        Gizmos.matrix = unit.transform.localToWorldMatrix;
        var size = rect.size.ConvertPos();
        size.y = 50f;
        Gizmos.DrawCube(Vector3.zero, size);

        unit.transform.position = prevPos;
    }   
}
