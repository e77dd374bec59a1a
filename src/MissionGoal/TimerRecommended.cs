/*
 * Exposes the seconds left until its time for a top panel timer and never changes its own State.
 * The panel is created through InitUI and destroyed on Deactivate. A save stores only whether the
 * panel existed, so loading can recreate it.
 */
using System;
using System.IO;
using UI.Battle.General.MissionGoal;
using UnityEngine;

namespace MissionGoal
{
	public sealed class TimerRecommended : MissionGoal.Base, ITopPanelTimer 
    {
        const ushort VERSION = 1;

        [SerializeField]
        bool disableUI;
        [SerializeField]
        float time;
        [NonSerialized]
        UI.Battle.General.MissionGoal.TimerRecommended panel;

        /// <summary>
        /// Destroys the panel before base deactivation and nulls the reference so IsUIActive
        /// reports false.
        /// </summary>
        public override void Deactivate()
        {
            if(panel != null)
            {
                panel.Destroy();
                panel = null;
            }

            base.Deactivate();
        }

        public float LeftSeconds
        {
            get
            {
                var leftTime = time - BattleLogic.instance.missionManager.TimeSinceMissionStart;
                // Never negative: once mission time passes time, this stays 0.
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
            panel = UI.Battle.General.MissionGoal.TimerRecommended.Create(this);
        }

        public override void Activate(BinaryReader r)
        {
            base.Activate(r);

            var version = r.ReadUInt16();
            switch(version)
            {
                case 1:
                    LoadCurrent(r);
                    break;
                default:
                    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        void LoadCurrent(BinaryReader r)
        {
            // Rebuilds the panel only if it existed when saved; this bool follows the version, in
            // the order Write writes them.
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
