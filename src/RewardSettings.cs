/*
 * Lists battle rewards as an asset. Each reward ties a result and a difficulty bitmask to a reward
 * item and a raw count. Count applies the item's modifiers on every read, and Transfer grants that
 * modified amount. Rewards also save in a versioned binary layout: version, result, difficulty
 * mask, item name, raw count.
 */
using System;
using System.IO;

using I2.Loc;

using UnityEngine;

[CreateAssetMenu(fileName = "RewardSettings", menuName = "Reward/Settings")]
public class RewardSettings : PathAsset {
    [Serializable]
    public class BattleReward {
        const ushort VERSION = 0;   
                                
        public EBattleResult result;
        
        [RewardItemAttribute]
        public RewardItem.Base item;

        [BitMask(typeof(EDifficulty))]
        public EDifficulty difficultyOptions = EDifficulty.Easy | EDifficulty.Normal | EDifficulty.Hard | EDifficulty.Ultimate | EDifficulty.NoAdaptation;

        [SerializeField]
        int count = 1;

        /// <summary>
        /// Reevaluated on each read from current game state. For example, a Gold item with count
        /// 250 may read as 300.
        /// </summary>
        public int Count { get { return item.ApplyCountModifiers(count); } }

        public BattleReward() { }

        public BattleReward(BattleReward cloneObject) {
            result = cloneObject.result;
            difficultyOptions = cloneObject.difficultyOptions;
            item = cloneObject.item;
            count = cloneObject.count;
        }

        public BattleReward(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }
        
        public void Transfer() { item.Transfer(Count); }

        void LoadCurrent(BinaryReader r) {
            // The enum values are read as Int32 in the same order Write uses. The item is looked
            // up by asset name.
            result = (EBattleResult)r.ReadInt32();
            difficultyOptions = (EDifficulty)r.ReadInt32();
            item = RewardItem.Base.Load(r.ReadString());
            count = r.ReadInt32();
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);

            w.Write((int)result);
            w.Write((int)difficultyOptions);
            // Saves the asset name, which Base.Load resolves under "RewardItem/". The item must
            // therefore keep that name and folder for the save to load.
            w.Write(item.name);
            // The unmodified count is saved, so modifiers are applied afresh when the loaded
            // reward is transferred.
            w.Write(count);
        }
    }

    public BattleReward[] rewards;
}
