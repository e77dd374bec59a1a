using UnityEngine;

/// <summary>
/// Marks the part of a mission's hierarchy that belongs to its opening cutscene, so that a mission
/// resumed from a save can remove it.
/// </summary>
public class CutSceneContent : MonoBehaviour
{
}
