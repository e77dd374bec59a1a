/*
 * Pairs a unit with a formation slot's 2D position and forward vector, both zeroed by the
 * constructor.
 */
using GOAP;
using UnityEngine;

public struct FormationPlaceholder
{
    public UnitModel unit;

    public Vector2 position;
    public Vector3 forward;

    public FormationPlaceholder(UnitModel unit)
    {
        this.unit = unit;

        position = Vector2.zero;
        forward = Vector3.zero;
    }
}
