/*
 * Saves and restores campaign-wide progress: the player's side, the start mode and data blocks
 * from the ID manager and four controllers. The parameterless constructor takes a snapshot of live
 * state from RuntimeVars and the controller singletons. Write puts a version tag ahead of the
 * fields. The reading constructor picks a loader from that tag.
 */
namespace Save {
    using System.IO;

    /// <summary>
    /// Campaign-wide progress, versioned separately from the game file that contains it.
    /// </summary>
    public class Campaign {
        /// <summary>
        /// Write puts this value first. The reading constructor accepts it and 5, and throws
        /// NotSupportedVersion for any other tag.
        /// </summary>
        private const ushort VERSION = 6;
        public ESide playerSide;
        public EStartMode startMode;
        public IDManager.Data idManagerData;
        public EnemyArmyController.Data enemyArmyControllerData;
        public CampaignController.Data campaignControllerData;
        public PlayerController.Data playerControllerData;
        public ArmyOrderController.Data armyOrderControllerData;

        /// <summary>
        /// Used when saving. Each controller's instance must exist at this point, because every one
        /// is dereferenced.
        /// </summary>
        public Campaign() {
            playerSide = RuntimeVars.playerSide;
            startMode = RuntimeVars.startMode;
            idManagerData = IDManager.instance.GetData();
            enemyArmyControllerData = EnemyArmyController.instance.GetData();
            campaignControllerData = CampaignController.instance.GetData();
            playerControllerData = PlayerController.instance.GetData();
            armyOrderControllerData = ArmyOrderController.instance.GetData();
        }

        public Campaign(BinaryReader r) {
            // The tag comes before every field, matching Write, which writes VERSION before
            // anything else.
            var version = r.ReadUInt16();
            switch (version) {
            case 6:
                LoadCurrent(r);
                break;
            // Version 5 streams have no enemy army block.
            case 5:
                LoadV5(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// Leaves enemyArmyControllerData null. Game.LoadV4 rebuilds it from the summary and this
        /// campaign.
        /// </summary>
        private void LoadV5(BinaryReader r) {
            // Enums are stored as their Int32 values, so renumbering ESide or EStartMode would
            // change how older saves are read.
            playerSide = (ESide)r.ReadInt32();
            startMode = (EStartMode)r.ReadInt32();
            idManagerData = new IDManager.Data(r);
            campaignControllerData = new CampaignController.Data(r);
            playerControllerData = new PlayerController.Data(r);
            armyOrderControllerData = new ArmyOrderController.Data(r);
        }

        /// <summary>
        /// Reads the blocks in the same order Write writes them, with the enemy army block second.
        /// </summary>
        private void LoadCurrent(BinaryReader r) {
            playerSide = (ESide)r.ReadInt32();
            startMode = (EStartMode)r.ReadInt32();
            idManagerData = new IDManager.Data(r);
            enemyArmyControllerData = new EnemyArmyController.Data(r);
            campaignControllerData = new CampaignController.Data(r);
            playerControllerData = new PlayerController.Data(r);
            armyOrderControllerData = new ArmyOrderController.Data(r);
        }

        /// <summary>
        /// Order must mirror LoadCurrent: side, start mode, then the five data blocks.
        /// </summary>
        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write((int)playerSide);
            w.Write((int)startMode);
            idManagerData.Write(w);
            enemyArmyControllerData.Write(w);
            campaignControllerData.Write(w);
            playerControllerData.Write(w);
            armyOrderControllerData.Write(w);
        }
    }
}
