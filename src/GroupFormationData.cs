using GOAP;
using UnityEngine;

/// <summary>
/// Formation template authored on a prefab. GroupFormation.Create copies its rows.
/// </summary>
public class GroupFormationData : MonoBehaviour
{
    public Row[] rows;
    public float nextRowInterval = 20;
    public float nextUnitInterval = 20;
    public float emptyPlaceholderWidth = 20;

    public static GroupFormationData Load(string formationName)
    {
        // Returns null when the prefab or the component is missing.
        var savePrefab = Resources.Load<GameObject>($"Prefabs/Formation/{formationName}");
        return savePrefab == null ? null : savePrefab.GetComponent<GroupFormationData>();
    }

    [System.Serializable]
    public class Row
    {
        public Placeholder[] placeholders;
    }

    /// <summary>
    /// The NonSerialized fields are runtime state and are never saved with the prefab.
    /// </summary>
    [System.Serializable]
    public class Placeholder
    {
        // priority in first row while filling the formation
        public int fillPriority;
        // units that could be placed at this placeholder
        public EUnitKind[] kind;
        // unit that is assigned to this placeholder
        [System.NonSerialized]
        public UnitModel assignedUnit;
        // a relative offset of the placeholder
        [System.NonSerialized]
        public Vector2 assignedOffset;
    }
}
