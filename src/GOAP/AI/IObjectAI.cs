using UnityEngine;

namespace GOAP.AI
{
    /// <summary>
    /// Object the GOAP AI plans around. UserData and ShowDebugAI are writable so tracing code can
    /// mark objects at run time.
    /// </summary>
    public interface IObjectAI
    {
        float Priority { get; }

        /// <summary>
        /// Which side unit can capture this object
        /// </summary>
        ESide Side { get; }

        /// <summary>
        /// Radius where unit from targetAI side can detect AI
        /// </summary>
        float ResponseAreaRadius { get; }

        /// <summary>
        /// Is the position of the unit in the AI response area
        /// </summary>
        bool IsUnitInAIResponseArea(UnitModel unit);

        /// <summary>
        /// Is the position of the unit in the AI capture area
        /// </summary>
        bool IsUnitInAICaptureArea(UnitModel unit);

        /// <summary>
        /// Name of object for GOAP debug needs
        /// </summary>
        string DebugName { get; }

        /// <summary>
        /// Custom data for user for trace function use-unuse
        /// </summary>
        float UserData { get; set; }

        Vector3 Position { get; }

        /// <summary>
        /// Indicates wheter man should trace object or not
        /// </summary>
        bool ShowDebugAI { get; set; }

        EGoalType GoalType { get; }
    }
}
