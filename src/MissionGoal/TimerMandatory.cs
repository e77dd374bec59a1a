/*
 * Completes when its time in mission seconds has run out and none of the listed goals that
 * implement IContestedGoal is contested. The remaining time is exposed for a top panel timer. The
 * panel is created only through InitUI and destroyed on Deactivate. A save records only whether
 * the panel existed, and loading recreates it.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
	public sealed class TimerMandatory : MissionGoal.Base, ITopPanelTimer 
    {
        const ushort VERSION = 1;

        [SerializeField]
        bool disableUI;
        [SerializeField]
        float time;
        [NonSerialized]
        UI.Battle.General.MissionGoal.TimerMandatory panel;

        [SerializeField]
        Base[] contestedGoals = new Base[0];

        public override void Deactivate()
        {
            if(panel != null)
            {
                panel.Destroy();
                panel = null;
            }

            base.Deactivate();
        }

        void Update()
        {
            // Nothing to do before time runs out or after completion; Complete is never cleared
            // here.
            if(LeftSeconds > 0f || State == EState.Complete)
            {
                return;
            }

            int index = contestedGoals.Length - 1;
            for(; index >= 0; --index)
            {
                // Entries that do not implement IContestedGoal, or are null, are skipped.
                var goal = contestedGoals[index] as IContestedGoal;
                if(goal != null && goal.IsContested) //Something contested. Time is end but mission not complete.
                {
                    return;
                }
            }

            State = EState.Complete;
        }

        public float LeftSeconds
        {
            get
            {
                var leftTime = time - BattleLogic.instance.missionManager.TimeSinceMissionStart;
                // Clamped at zero: with time 600 and 650 s elapsed, this returns 0 rather than
                // -50.
                return leftTime > 0f ? leftTime : 0f;
            }
        }

        public bool IsUIActive
        {
            get { return panel != null; }
        }

        public bool DisableUI
        {
            get { return disableUI; }
        }

        public void InitUI()
        {
            panel = UI.Battle.General.MissionGoal.TimerMandatory.Create(this);
        }

        public override void Activate(BinaryReader r)
        {
            base.Activate(r);

            var version = r.ReadUInt16();
            switch(version)
            {
                case 1:
                    // Only format 1 is read; it holds the panel flag written by Write.
                    LoadCurrent(r);
                    break;
                default:
                    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        void LoadCurrent(BinaryReader r)
        {
            if(r.ReadBoolean())
            {
                InitUI();
            }
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            w.Write(VERSION);
            w.Write(IsUIActive);
        }
	}
}
