/*
 * Snapshot of the multi-day controller's data, written after a ushort version and read back only
 * when that version is 0.
 */
namespace Save {
    using System.IO;

    public class MultiDay {
        private const ushort VERSION = 0;
        public MultiDayController.Data multiDayControllerData;

        public MultiDay() {
            // Requires MultiDayController.instance to exist; Game checks this before it calls.
            multiDayControllerData = MultiDayController.instance.GetData();
        }

        public MultiDay(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 0:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// The whole block after the version belongs to MultiDayController.Data, which reads its
        /// own bytes.
        /// </summary>
        private void LoadCurrent(BinaryReader r) {
            multiDayControllerData = new MultiDayController.Data(r);
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            multiDayControllerData.Write(w);
        }
    }
}
