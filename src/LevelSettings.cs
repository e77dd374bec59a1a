using UnityEngine;

/// <summary>
/// Level settings used by game.
/// </summary>
public class LevelSettings : MonoBehaviour
{
    /// <summary>
    /// Unity world-space box; LOS.SetBounds reads only x and z.
    /// </summary>
    public Bounds bounds;
    public Bounds gameBounds;
    
}
