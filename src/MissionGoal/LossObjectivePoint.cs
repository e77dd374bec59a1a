/*
 * Watches a named objective point and completes when another side has held it for holdTime
 * seconds. The panel then shows Failed. Side changes start or cancel a countdown stored as a
 * mission-time deadline, and Update turns an expired countdown into capture. The panel's state is
 * kept apart from the goal's: Failed while the point is contested or captured, and Current or
 * Complete while it is held, depending on whether delayToSuccesful seconds of mission time have
 * passed. Hidden points get no panel, and all text updates are then skipped.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
    public sealed class LossObjectivePoint : MissionGoal.Base, IContestedGoal
    {
        const ushort VERSION = 0;

        [ObjectivePoint]
        [SerializeField]
        public string objectivePointName;
        [Tooltip("In seconds")]
        [SerializeField]
        float holdTime;
        [Tooltip("In seconds")]
        [SerializeField]
        float delayToSuccesful = 9999999f;

        MapPoint.ObjectivePoint objectivePoint;
        UI.Battle.General.MissionGoal.LossObjectivePoint panel;
        /// <summary>
        /// Last shown remaining minutes, compared in Update to redraw only on change.
        /// </summary>
        int printedTime;
        float holdDelay;
        ECaptureState currentState;

        public override void Activate()
        {
            base.Activate();

            objectivePoint = MapPoint.ObjectivesManager.instance.GetActivePoint(objectivePointName);
            InitUI();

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
            // Any side other than the player's starts a fresh countdown; Update runs once so a
            // zero holdTime captures at once. Retaking the point resets the goal to Current and
            // ends the countdown.
            if(objectivePoint.Side != RuntimeVars.playerSide)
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

            UpdateGoalText();
        }

        bool IsSuccesful
        {
            get { return BattleLogic.instance.missionManager.TimeSinceMissionStart >= delayToSuccesful; }
        }

        void InitUI()
        {
            // Hidden points leave panel null, so UpdateGoalText returns early.
            if(objectivePoint.isHidden)
                return;

            panel = UI.Battle.General.MissionGoal.LossObjectivePoint.Create(this);
        }

        public void UpdateGoalText()
        {
            if(panel == null)
                return;

            switch(currentState)
            {
                case ECaptureState.Delay:
                    // 125 s left rounds up to 3 minutes, shown as hours "0" and minutes "03".
                    printedTime = Mathf.CeilToInt((holdDelay - BattleLogic.instance.missionManager.TimeSinceMissionStart) / 60f);
                    panel.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/LossObjectivePoint/MessageContested").Replace("{[VALUE]}", objectivePoint.Name).Replace("{[HOURS]}", (printedTime / 60).ToString()).Replace("{[MINUTES]}", (printedTime % 60).ToString("d2"));
                    panel.State = EState.Failed;
                    break;
                case ECaptureState.False:
                    panel.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/LossObjectivePoint/MessageHold").Replace("{[VALUE]}", objectivePoint.Name);
                    // Held: the panel shows Complete once delayToSuccesful mission seconds have
                    // passed, otherwise Current.
                    panel.State = (IsSuccesful) ? EState.Complete : EState.Current;
                    break;
                case ECaptureState.True:
                    panel.Message = I2.Loc.ScriptLocalization.Get("Battle/MissionGoal/LossObjectivePoint/MessageCapture").Replace("{[VALUE]}", objectivePoint.Name);
                    panel.State = EState.Failed;
                    break;
                default:
                    throw new Exception("Unknown state " + currentState);
            }
        }
        void Update()
        {
            switch(currentState)
            {
                case ECaptureState.Delay:
                    var leftTime = holdDelay - BattleLogic.instance.missionManager.TimeSinceMissionStart;
                    // Deadline passed: the point counts as captured, the goal completes and the
                    // panel switches to Failed.
                    if(leftTime <= 0f && currentState != ECaptureState.True)
                    {
                        currentState = ECaptureState.True;
                        State = EState.Complete;
                        UpdateGoalText();
                    }
                    else
                    {
                        if(Mathf.CeilToInt(leftTime / 60f) != printedTime)
                        {
                            UpdateGoalText();
                        }
                    }
                    break;
                case ECaptureState.False:
                    if(panel != null)
                    {
                        // Re-renders once when delayToSuccesful is crossed; after that panel.State
                        // is Complete and this check stays false.
                        if(panel.State == EState.Current && IsSuccesful)
                        {
                            UpdateGoalText();
                        }
                    }
                    break;
            }
        }

        public override Vector2? Position { get { return objectivePoint.Position.ConvertPos(); } }

        public bool IsContested { get { return currentState == ECaptureState.Delay; } }

        enum ECaptureState
        {
            Delay,
            True,
            False,
        }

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

            // Unlike Activate, this does not call OnSideChanged. The saved state and deadline are
            // kept, and only the panel text is rebuilt, after the subscription and the panel it
            // needs.
            objectivePoint = MapPoint.ObjectivesManager.instance.GetActivePoint(objectivePointName);
            objectivePoint.OnSideChanged += OnSideChanged;
            InitUI();
            UpdateGoalText();
        }

        void LoadCurrent(BinaryReader r)
        {
            holdDelay = r.ReadSingle();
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
