using GOAP.AI;
using UnityEngine;

namespace GOAP.Target
{
    public interface ITarget
    {
        /// <summary>
        /// Return new point and updated direction
        /// </summary>
        Vector2 Advance(ref float deltaDist, ref Vector3 dir);

        float Distance { get; }

        float StartDistance { get; }

        void Release();

        EFormation ForcedFormation { get; }

        Vector3 StartDirection { get; }
    }
}
