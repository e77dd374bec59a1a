/*
 * Infantry unit record that keeps only the shared SavedUnit fields and appends its own version 0
 * marker when written.
 */
namespace Save.Unit {
    using System.IO;
    using GOAP;

    public class SavedInfantry : SavedUnit {
        private const ushort VERSION = 0;

        public SavedInfantry(InfantryModel model) : base(model) {
        }

        public SavedInfantry(BinaryReader r) : base(r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 0:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        private void LoadCurrent(BinaryReader r) {
        }

        /// <summary>
        /// Calling base.Write first keeps the layout readable by the constructor, which also reads
        /// the base block first.
        /// </summary>
        public override void Write(BinaryWriter w) {
            base.Write(w);
            w.Write(VERSION);
        }
    }
}
