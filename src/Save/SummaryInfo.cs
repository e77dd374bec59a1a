/*
 * Slot summary stored at the front of a save file, so it can be listed without reading the rest.
 * The capturing constructor reads runtime settings and the campaign's current date, and the reader
 * accepts only version 2.
 */
namespace Save {
    using System;
    using System.IO;
    using UnityEngine;

    public class SummaryInfo {
        private const ushort VERSION = 2;
        public string slotName;
        public EDifficulty difficulty;
        public ESide side;
        public DateTime inGameTime;

        public SummaryInfo() {
            slotName = "Unnamed";
            difficulty = RuntimeVars.difficultyLevel;
            side = RuntimeVars.playerSide;
            // The current battle's date is used when there is a battle; otherwise the current
            // stage's date is used.
            var battle = CampaignController.instance.CurrentBattle;
            if (battle != null) {
                inGameTime = battle.battleSettings.BattleDate.GetDateTime;
            } else {
                inGameTime = CampaignController.instance.CurrentStage.date.GetDateTime;
            }
        }

        public SummaryInfo(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 2:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        private void LoadCurrent(BinaryReader r) {
            slotName = r.ReadString();
            // Both enums are stored as Int32 values, so reordering either enum changes the meaning
            // of saved values.
            difficulty = (EDifficulty)r.ReadInt32();
            side = (ESide)r.ReadInt32();
            // The date is stored as an Int64 tick count.
            inGameTime = new DateTime(r.ReadInt64());
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(slotName);
            w.Write((int)difficulty);
            w.Write((int)side);
            w.Write(inGameTime.Ticks);
        }
    }
}
