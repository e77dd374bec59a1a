/*
 * Holds a cursor texture, hot spot and mode as an asset; Apply sets the system cursor, optionally
 * with another mode.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MouseCursor", menuName = "Mouse cursor")]
public class MouseCursor : ScriptableObject
{
    public Texture2D texture;
    public Vector2 hotSpot;
    public CursorMode mode;

    public void Apply()
    {
        Apply(mode);
    }

    public void Apply(CursorMode mode)
    {
        Cursor.SetCursor(texture, hotSpot, mode);
    }
}
