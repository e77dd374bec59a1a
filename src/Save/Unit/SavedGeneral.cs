/*
 * General unit record with no extra state. It writes its ushort version after the base block and
 * rejects any version other than 0.
 */
namespace Save.Unit {
    using System.IO;
    using GOAP;

    public class SavedGeneral : SavedUnit {
        private const ushort VERSION = 0;

        public SavedGeneral(GeneralModel model) : base(model) {
        }

        /// <summary>
        /// The shared fields come from base(r); the only remaining bytes are this version.
        /// </summary>
        public SavedGeneral(BinaryReader r) : base(r) {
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

        public override void Write(BinaryWriter w) {
            base.Write(w);
            w.Write(VERSION);
        }
    }
}
