/*
 * Supply unit record that also stores whether the unit supplies artillery and whether it supplies
 * infantry. It reads versions 0 and 1 and writes version 1.
 */
namespace Save.Unit {
    using System.IO;
    using GOAP;

    public class SavedSupply : SavedUnit {
        private const ushort VERSION = 1;
        public bool isSupplyArtillery;
        public bool isSupplyInfantry;

        public SavedSupply(SupplyModel model) : base(model) {
            // Both flags are taken from the model's SupplyArtillery and SupplyInfantry states.
            isSupplyArtillery = model.State(EUnitState.SupplyArtillery);
            isSupplyInfantry = model.State(EUnitState.SupplyInfantry);
        }

        public SavedSupply(BinaryReader r) : base(r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 0:
                LoadV0(r);
                break;
            case 1:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// Version 0 stored no flags, so both keep the bool default of false.
        /// </summary>
        private void LoadV0(BinaryReader r) {
        }

        private void LoadCurrent(BinaryReader r) {
            isSupplyArtillery = r.ReadBoolean();
            isSupplyInfantry = r.ReadBoolean();
        }

        public override void Write(BinaryWriter w) {
            base.Write(w);
            w.Write(VERSION);
            w.Write(isSupplyArtillery);
            w.Write(isSupplyInfantry);
        }

        /// <summary>
        /// The base method spawns the model and restores the shared fields; the two flags are then
        /// applied through the model's setters.
        /// </summary>
        public override UnitModel CreateModel() {
            var model = base.CreateModel() as SupplyModel;
            model.SupplyArtillery = isSupplyArtillery;
            model.SupplyInfantry = isSupplyInfantry;
            return model;
        }
    }
}
