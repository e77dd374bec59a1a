/*
 * Saved state of a supply point, holding its remaining supply pool and current owner, with cloning
 * and binary save and load.
 */
using System;
using System.IO;

namespace MapPoint
{
    public sealed class SupplyData : Data<SupplyData>
    {
        private const ushort VERSION = 3;

        public float currentSupplyCost;

        public ESide currentSide;

        /// <summary>
        /// A fresh point starts with a full pool and its start side; the parameterless constructor
        /// is used for loading.
        /// </summary>
        public SupplyData(SupplyPoint point)
        {
            this.currentSupplyCost = point.MaxSupplyCost;
            this.currentSide = point.StartSide;
        }

        public SupplyData()
        {
        }

        public override SupplyData Clone()
        {
            SupplyData supplyData = base.Clone();
            supplyData.currentSupplyCost = this.currentSupplyCost;
            supplyData.currentSide = this.currentSide;
            return supplyData;
        }

        public override void Load(BinaryReader r)
        {
            base.Load(r);
            // After the base data the format is a ushort version, then the pool as a float and the
            // side as an int; any version other than 3 throws, and 3 is what Write emits.
            ushort num = r.ReadUInt16();
            ushort num2 = num;
            if (num2 != 3)
            {
                throw new Exception("Not supported save version " + num);
            }
            this.LoadCurrent(r);
        }

        private void LoadCurrent(BinaryReader r)
        {
            this.currentSupplyCost = r.ReadSingle();
            this.currentSide = (ESide)r.ReadInt32();
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            w.Write(VERSION);
            w.Write(this.currentSupplyCost);
            w.Write((int)this.currentSide);
        }
    }
}
