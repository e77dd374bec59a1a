/*
 * Abstract base for per-unit save records, holding the reload, shooting, charge and speed state
 * that every unit type shares. The capturing constructor copies these values from a live model.
 * Write emits them after a ushort version, and each subclass then appends its own version and
 * fields. On load, the base block is read before the subclass block, and CreateModel spawns a unit
 * from initData and then restores these values onto it.
 */
namespace Save.Unit {
    using System.IO;
    using GOAP;

    public abstract class SavedUnit {
        /// <summary>
        /// Write always emits 1; version 0 is still readable through LoadV0.
        /// </summary>
        private const ushort VERSION = 1;
        public UnitModelInitData initData;
        public bool reloaded;
        public bool reloading;
        public float reloadTime;
        public float reloadDuration;
        public EShootType shootType;
        public float chargeTime;
        public float maxSpeed;

        protected SavedUnit(UnitModel model) {
            initData = model.CreateInitData();
            reloaded = model.State(EUnitState.Reloaded);
            reloading = model.State(EUnitState.Reloading);
            reloadTime = model.reloadTime;
            reloadDuration = model.reloadDuration;
            shootType = model.shootType;
            chargeTime = model.chargeTime;
            maxSpeed = model.maxSpeed;
        }

        /// <summary>
        /// Runs before any subclass constructor body, so the base block must come first in the
        /// stream.
        /// </summary>
        protected SavedUnit(BinaryReader r) {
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
        /// Delegates to initData, so it is valid only once initData has been set.
        /// </summary>
        public EUnitType Type => initData.Type;

        /// <summary>
        /// By default, creates a free unit from initData; ships and trains override this to bind to
        /// scene views instead.
        /// </summary>
        protected virtual UnitModel SpawnModel() {
            return UnitManager.instance.CreateUnit(initData);
        }

        /// <summary>
        /// Returns null when SpawnModel finds nothing to spawn; otherwise the reload state, shoot
        /// type, charge time and maxSpeed are copied onto the new model.
        /// </summary>
        public virtual UnitModel CreateModel() {
            var model = SpawnModel();
            if (model == null) {
                return null;
            }

            model.SetState(EUnitState.Reloaded, reloaded);
            model.SetState(EUnitState.Reloading, reloading);
            model.reloadTime = reloadTime;
            model.reloadDuration = reloadDuration;
            model.shootType = shootType;
            model.chargeTime = chargeTime;
            model.maxSpeed = maxSpeed;
            return model;
        }

        private void LoadV0(BinaryReader r) {
            initData = r.ReadUnitModelInitData();
            reloaded = r.ReadBoolean();
            reloading = r.ReadBoolean();
            reloadTime = r.ReadSingle();
            reloadDuration = r.ReadSingle();
            shootType = (EShootType)r.ReadInt32();
            // Version 0 has no stored maxSpeed, so it is taken from the entity's base speed; this
            // means chargeTime follows shootType directly in the stream.
            maxSpeed = initData.entity.properties.speed;
            chargeTime = r.ReadSingle();
        }

        private void LoadCurrent(BinaryReader r) {
            initData = r.ReadUnitModelInitData();
            reloaded = r.ReadBoolean();
            reloading = r.ReadBoolean();
            reloadTime = r.ReadSingle();
            reloadDuration = r.ReadSingle();
            shootType = (EShootType)r.ReadInt32();
            chargeTime = r.ReadSingle();
            // Version 1 appends maxSpeed after chargeTime; this is the only layout difference from
            // version 0.
            maxSpeed = r.ReadSingle();
        }

        /// <summary>
        /// Subclass overrides call this first and then append their own version and fields.
        /// </summary>
        public virtual void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(initData);
            w.Write(reloaded);
            w.Write(reloading);
            w.Write(reloadTime);
            w.Write(reloadDuration);
            w.Write((int)shootType);
            w.Write(chargeTime);
            w.Write(maxSpeed);
        }
    }
}
