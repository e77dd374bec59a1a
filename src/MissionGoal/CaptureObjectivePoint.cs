/*
 * Tracks a named objective point and completes once the player's side has held it for holdTime
 * seconds without a break. Activate looks up the point, binds a TextMessage HUD if one exists and
 * subscribes to side changes. Each side change either restarts or cancels the hold countdown in
 * OnSideChanged, and the per-frame Update turns an expired countdown into completion. The
 * countdown end, holdDelay, is stored as mission time, so a save only needs that value and the
 * capture state.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
    public sealed class CaptureObjectivePoint : Base, IContestedGoal
    {
        const ushort VERSION = 0;

        [ObjectivePoint]
        public string objectivePointName;
        [Tooltip("In seconds")]
        public float holdTime;

        public RectTransform goalUI;

        /// <summary>
        /// Resolved from objectivePointName on activation; every other member dereferences it, so
        /// activation must run first.
        /// </summary>
        MapPoint.ObjectivePoint objectivePoint;
        /// <summary>
        /// Remaining minutes as last shown, so Update redraws only when the rounded-up minute count
        /// changes.
        /// </summary>
        int printedTime;
        TextMessage goalText;
        /// <summary>
        /// Mission time, in seconds since start, at which the hold completes.
        /// </summary>
        float holdDelay;
        ECaptureState currentState = ECaptureState.False;

        public override void Activate()
        {
            base.Activate();

            objectivePoint = MapPoint.ObjectivesManager.instance.GetActivePoint(objectivePointName);
            InitUI(goalUI);
            if(hud != null)
            {
                goalText = hud as TextMessage;
            }

            objectivePoint.OnSideChanged += OnSideChanged;
            OnSideChanged();
        }

        public override void Deactivate()
        {
            objectivePoint.OnSideChanged -= OnSideChanged;
            base.Deactivate();
        }

        void OnSideChanged()
        {
            // Player took the point: start a fresh countdown from now and run Update once so a
            // zero holdTime completes immediately. Any other side resets the goal to Current, so a
            // later recapture restarts the full hold.
            if(objectivePoint.Side == RuntimeVars.playerSide)
            {
                currentState = ECaptureState.Delay;
                holdDelay = BattleLogic.instance.missionManager.TimeSinceMissionStart + holdTime;
                Update();
            }
            else
            {
                currentState = ECaptureState.False;
                State = EState.Current;
            }

            if(goalText != null)
            {
                UpdateGoalText();
            }
        }

        void UpdateGoalText()
        {
            switch(currentState)
            {
                case ECaptureState.Delay:
                    // Seconds left are rounded up to whole minutes, then split: 3661 s left gives
                    // 62 minutes, shown as hours "1" and minutes "02".
                    printedTime = Mathf.CeilToInt((holdDelay - BattleLogic.instance.missionManager.TimeSinceMissionStart) / 60f);
                    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/CaptureObjectivePoint/MessageContested").Replace("{[VALUE]}", objectivePoint.Name).Replace("{[HOURS]}", (printedTime / 60).ToString()).Replace("{[MINUTES]}", (printedTime % 60).ToString("d2"));
                    break;
                case ECaptureState.True:
                case ECaptureState.False:
                    goalText.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/CaptureObjectivePoint/MessageCapture").Replace("{[VALUE]}", objectivePoint.Name);
                    break;
                default:
                    throw new Exception("Unknown state " + currentState);
            }
        }
        void Update()
        {
            if(currentState == ECaptureState.Delay)
            {
                var leftTime = holdDelay - BattleLogic.instance.missionManager.TimeSinceMissionStart;
                // Reaching the deadline completes the goal; only a later side change takes it back
                // to Current.
                if(leftTime <= 0f && currentState != ECaptureState.True)
                {
                    currentState = ECaptureState.True;
                    State = EState.Complete;
                    if(goalText != null)
                    {
                        UpdateGoalText();
                    }
                }
                else
                {
                    // Redraw only when the rounded minute value differs from printedTime, not
                    // every frame.
                    if(goalText != null && Mathf.CeilToInt(leftTime / 60f) != printedTime)
                    {
                        UpdateGoalText();
                    }
                }
            }
        }

        public override Vector2? Position { get { return objectivePoint.Position.ConvertPos(); } }

        /// <summary>
        /// True only during the countdown; TimerMandatory reads this to hold off its own
        /// completion.
        /// </summary>
        public bool IsContested { get { return currentState == ECaptureState.Delay; } }

        enum ECaptureState
        {
            Delay,
            True,
            False,
        }

        /// <summary>
        /// Restores holdDelay and the capture state from the save instead of calling OnSideChanged,
        /// so an interrupted countdown keeps its original deadline. Any version other than VERSION
        /// throws.
        /// </summary>
        public override void Activate(BinaryReader r)
        {
            base.Activate(r);

            var version = r.ReadUInt16();
            switch(version)
            {
                case VERSION:
                    LoadCurrent(r);
                    break;
                default:
                    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }

            objectivePoint = MapPoint.ObjectivesManager.instance.GetActivePoint(objectivePointName);
            InitUI(goalUI);
            if(hud != null)
            {
                goalText = hud as TextMessage;
            }

            objectivePoint.OnSideChanged += OnSideChanged;

            if(goalText != null)
            {
                UpdateGoalText();
            }
        }

        void LoadCurrent(BinaryReader r)
        {
            holdDelay = r.ReadSingle();
            // Read order mirrors Write: the float deadline first, then the state as an int.
            currentState = (ECaptureState)r.ReadInt32();
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.Write(VERSION);

            w.Write(holdDelay);
            w.Write((int)currentState);
        }
    }
}
