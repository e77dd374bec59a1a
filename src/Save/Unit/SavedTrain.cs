/*
 * Train unit record that also stores the train's state, a target position and a starting squared
 * distance. Like ships, a train is rebuilt by binding it to a TrainView in the current mission
 * that has the matching name.
 */
namespace Save.Unit {
    using System.IO;
    using UnityEngine;
    using GOAP;

    public class SavedTrain : SavedUnit {
        /// <summary>
        /// Only version 3 is readable; other values throw NotSupportedVersion.
        /// </summary>
        private const ushort VERSION = 3;
        public ETrainState state;
        public Vector2 targetPos;
        public float startDistanceSqr;

        public SavedTrain(TrainModel model) : base(model) {
            state = model.CurrentState;
            targetPos = model.targetPos;
            startDistanceSqr = model.startDistanceSqr;
        }

        public SavedTrain(BinaryReader r) : base(r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 3:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// Searches the mission's TrainView children from last to first for a view named
        /// initData.strID. If none matches, it returns null, and CreateModel returns null too. The
        /// cast requires initData to be TrainModelInitData.
        /// </summary>
        protected override UnitModel SpawnModel() {
            var trainViews = BattleLogic.instance.missionManager.CurrentMission.
                GetComponentsInChildren<TrainView>();
            for (var i = trainViews.Length - 1; i >= 0; i--) {
                var train = trainViews[i];
                if (train.gameObject.name == initData.strID) {
                    return UnitManager.instance.CreateTrain(
                        train, (TrainModelInitData)initData, this);
                }
            }

            return null;
        }

        private void LoadCurrent(BinaryReader r) {
            // The state is stored as an Int32, so the values of ETrainState must stay stable.
            state = (ETrainState)r.ReadInt32();
            targetPos = r.ReadVector2();
            startDistanceSqr = r.ReadSingle();
        }

        /// <summary>
        /// The write order is state, targetPos, then startDistanceSqr, the same order LoadCurrent
        /// reads.
        /// </summary>
        public override void Write(BinaryWriter w) {
            base.Write(w);
            w.Write(VERSION);
            w.Write((int)state);
            w.Write(targetPos);
            w.Write(startDistanceSqr);
        }
    }
}
