/*
 * Ship unit record that also stores a progress value and rebuilds the ship by binding it to a
 * matching ShipView in the current mission rather than creating a free unit.
 */
namespace Save.Unit {
    using System.IO;
    using GOAP;

    public class SavedShip : SavedUnit {
        private const ushort VERSION = 1;
        public float progress;

        public SavedShip(ShipModel model) : base(model) {
            progress = model.progress;
        }

        public SavedShip(BinaryReader r) : base(r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 1:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// Scans the mission's ShipView children from last to first, so if two views share a name,
        /// the last one in the array wins. The cast requires initData to be ShipModelInitData. If
        /// no view is named initData.strID, this returns null and CreateModel returns null as well.
        /// </summary>
        protected override UnitModel SpawnModel() {
            var shipViews = BattleLogic.instance.missionManager.CurrentMission.
                GetComponentsInChildren<ShipView>();
            for (var i = shipViews.Length - 1; i >= 0; i--) {
                var ship = shipViews[i];
                if (ship.gameObject.name == initData.strID) {
                    return UnitManager.instance.CreateShip(
                        ship, (ShipModelInitData)initData, this);
                }
            }

            return null;
        }

        private void LoadCurrent(BinaryReader r) {
            progress = r.ReadSingle();
        }

        /// <summary>
        /// progress follows the version, matching LoadCurrent.
        /// </summary>
        public override void Write(BinaryWriter w) {
            base.Write(w);
            w.Write(VERSION);
            w.Write(progress);
        }
    }
}
