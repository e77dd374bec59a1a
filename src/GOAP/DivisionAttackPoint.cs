/*
 * Creates a hidden mission objective point at a position, neutral at the start, kept between
 * missions and given the division attack priority. An attack-command marker is also created when
 * its prefab is configured. Enable shows or hides the marker. Destroy removes the marker and
 * unregisters and destroys the objective. GoalType is always Objective.
 */
using System;
using MapPoint;
using UnityEngine;

namespace GOAP
{
    public class DivisionAttackPoint
    {
        public DivisionAttackPoint(UnityEngine.Vector3 pos, string debugName)
        {
            // A new GameObject named debugName is placed at pos and carries the ObjectivePoint
            // component.
            var marker = new UnityEngine.GameObject(debugName);
            marker.transform.position = pos;
            ObjectivePoint = marker.AddComponent<ObjectivePoint>();
            ObjectivePoint.Init(EPointType.Mission);
            ObjectivePoint.name = debugName;
            ObjectivePoint.isHidden = true;
            ObjectivePoint.startSide = ESide.Neutral;
            ObjectivePoint.dontDestroyBetweenMissions = true;
            ObjectivePoint.priority = UnitPreference.instance.divisionAttackPriority;
            // The position field keeps the pos that was passed in. The height adjustment below
            // changes only the local copy used for the marker.
            position = pos;
            DebugName = debugName;

            // Without a configured prefab, hud stays null, and both Enable and Destroy skip the
            // marker.
            if (UnitPreference.instance.attackCommandMarker != null)
            {
                hud = UnityEngine.Object.Instantiate(UnitPreference.instance.attackCommandMarker);
                var treePlaceholder = hud.GetComponent<TreePlaceholder>();
                treePlaceholder.Validate();
                // The marker is moved to a height adjusted by raycast with a zero offset; the
                // objective keeps the unadjusted position.
                RaycastUtil.AdjustHeight(ref pos, 0f);
                hud.transform.position = pos;
            }
        }

        public ObjectivePoint ObjectivePoint { get; private set; }

        public void Destroy()
        {
            if (this.hud != null)
            {
                UnityEngine.Object.Destroy(hud);
                hud = null;
            }

            // The point is unregistered from ObjectivesManager before it is destroyed. Both
            // branches null their fields, so a second Destroy does nothing.
            if (ObjectivePoint != null)
            {
                ObjectivesManager.instance.RemoveObjectivePoint(ObjectivePoint);
                ObjectivePoint.Destroy();
                ObjectivePoint = null;
            }
        }

        public bool Enable
        {
            // There is only a setter; a missing marker is ignored.
            set
            {
                if (hud != null)
                {
                    hud.SetActive(value);
                }
            }
        }

        public string DebugName { get; private set; }

        public UnityEngine.Vector3 Position
        {
            get { return position; }
        }

        public EGoalType GoalType
        {
            get { return EGoalType.Objective; }
        }

        private UnityEngine.Vector3 position;
        private UnityEngine.GameObject hud;
    }
}
