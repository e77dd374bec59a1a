/// <summary>
/// Figure rotation indices run 0 to 15 in 22.5 degree steps from facing the viewer; from
/// LastRight on, a figure's sprite offsets are mirrored.
/// </summary>
public enum ETexturedIndices
{
    LastRight = 8,
}
