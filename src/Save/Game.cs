/*
 * Saves and loads a whole game as one binary file. The file holds a header string and a ushort
 * format version, then a SummaryInfo and a Campaign, then optional Battle and MultiDay sections,
 * each preceded by a bool saying whether it is present. Save writes that layout, and the private
 * file constructor reads it back through a per-version loader. Load wraps that constructor so that
 * any failure yields null and a logged warning. LoadSummary reads only the header, version and
 * SummaryInfo, and CheckForDevelopment may rewrite the stage list of a loaded campaign.
 */
namespace Save {
    using System;
    using System.IO;
    using UnityEngine;

    public class Game {
        /// <summary>
        /// BinaryWriter writes this as a length-prefixed string; both loaders reject a file whose
        /// first string differs.
        /// </summary>
        private const string HEADER = "CIV_CAMPAIGN";
        /// <summary>
        /// Save always writes 6; the loader also accepts 4, which goes through LoadV4.
        /// </summary>
        private const ushort VERSION = 6;
        public SummaryInfo summaryInfo;
        public Campaign campaign;
        public Battle battle;
        public MultiDay multiDay;
        /// <summary>
        /// Set only by CheckForDevelopment, when it replaces stages from the template.
        /// </summary>
        public bool developmentUpgrade;

        /// <summary>
        /// The summary and campaign are always captured. The battle and multi-day sections are
        /// captured only when skipBattle is false and their controllers exist; otherwise the fields
        /// stay null and Save writes false flags for them.
        /// </summary>
        public Game(bool skipBattle = false) {
            summaryInfo = new SummaryInfo();
            campaign = new Campaign();
            if (!skipBattle) {
                if (BattleLogic.instance != null) {
                    battle = new Battle();
                }

                if (MultiDayController.instance != null) {
                    multiDay = new MultiDay();
                }
            }
        }

        /// <summary>
        /// Throws on a wrong header or an unknown version; the finally block closes the stream on
        /// both success and failure.
        /// </summary>
        private Game(string filename) {
            Debug.Log($"Loading game from file {filename}");
            FileStream fs = null;
            try {
                fs = File.Open(filename, FileMode.Open);
                var r = new BinaryReader(fs);
                var header = r.ReadString();
                if (header != HEADER) {
                    throw new MissingFileHeader("Wrong file header");
                }

                var version = r.ReadUInt16();
                switch (version) {
                case 6:
                    LoadCurrent(r);
                    break;
                case 4:
                    LoadV4(r);
                    break;
                default:
                    throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
                }
            }
            finally {
                fs?.Close();
            }
        }

        public static SummaryInfo LoadSummary(string fileName) {
            FileStream fs = null;
            try {
                fs = File.Open(fileName, FileMode.Open);
                var r = new BinaryReader(fs);
                string header;
                // Any failure to read the first string, such as on an empty or too-short file,
                // becomes MissingFileHeader; the outer catch then logs it and returns null.
                try {
                    header = r.ReadString();
                }
                catch {
                    throw new MissingFileHeader("Wrong file header");
                }

                if (header != HEADER) {
                    throw new MissingFileHeader("Wrong file header");
                }

                var version = r.ReadUInt16();
                switch (version) {
                // Versions 4 and 6 are read the same way here: a SummaryInfo directly after the
                // version.
                case 4:
                case 6:
                    return LoadCurrentSummary(r);
                default:
                    throw new NotSupportedVersion($"Not supported save version {version}");
                }
            }
            catch (Exception e) {
                Debug.LogWarning(fileName + ": " + e.Message);
                return null;
            }
            finally {
                fs?.Close();
            }
        }

        private static SummaryInfo LoadCurrentSummary(BinaryReader r) {
            return new SummaryInfo(r);
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing, has a wrong header or an
        /// unsupported version, or fails while being read.
        /// </summary>
        public static Game Load(string fileName) {
            Game game;
            try {
                game = new Game(fileName);
            }
            catch (Exception e) {
                Debug.LogWarning(fileName + ": " + e.Message);
                return null;
            }

            return game;
        }


        private void LoadV4(BinaryReader r) {
            //SummaryInfo
            summaryInfo = new SummaryInfo(r);

            //Campaign
            campaign = new Campaign(r);
            // Only the version 4 path builds enemyArmyControllerData at this point, from the
            // summary and campaign just read.
            campaign.enemyArmyControllerData = new EnemyArmyController.Data(summaryInfo, campaign);

            //Battle
            var battleExists = r.ReadBoolean();
            if (battleExists) {
                battle = new Battle(r);
            }

            // MultiaDay
            var multiDayExists = r.ReadBoolean();
            if (multiDayExists) {
                multiDay = new MultiDay(r);
            }
        }

        private void LoadCurrent(BinaryReader r) {
            //SummaryInfo
            summaryInfo = new SummaryInfo(r);

            //Campaign
            campaign = new Campaign(r);

            //Battle
            var battleExists = r.ReadBoolean();
            if (battleExists) {
                battle = new Battle(r);
            }

            // MultiaDay
            var multiDayExists = r.ReadBoolean();
            if (multiDayExists) {
                multiDay = new MultiDay(r);
            }
        }

        /// <summary>
        /// File.Create replaces any existing file. Any exception is only logged, so the caller gets
        /// no sign of failure.
        /// </summary>
        public void Save(string filename) {
            Debug.Log($"Saving game in file {filename}");
            FileStream fs = null;
            try {
                IOUtil.CheckPathAndCreate(filename);

                fs = File.Create(filename);
                var w = new BinaryWriter(fs);
                w.Write(HEADER);
                w.Write(VERSION);

                //SummaryInfo
                summaryInfo.Write(w);

                //Campaign
                campaign.Write(w);

                //Battle
                var battleExists = battle != null;
                // The reader relies on this flag to know whether a section follows, so it is
                // written even when the section is null.
                w.Write(battleExists);
                if (battleExists) {
                    battle.Write(w);
                }

                //MultiDay
                var multiDayExists = multiDay != null;
                w.Write(multiDayExists);
                if (multiDayExists) {
                    multiDay.Write(w);
                }
            }
            catch (Exception e) {
                Debug.LogWarning(e.Message);
            }
            finally {
                fs?.Close();
            }
        }

        /// <summary>
        /// Returns true only when both the saved stage and the side's template stage at the current
        /// index use the Development scene. When only the saved stage does, the stage list is
        /// upgraded and the method returns false.
        /// </summary>
        public bool CheckForDevelopment() {
            if (campaign.startMode != EStartMode.CampaignBattle || battle != null || multiDay != null) {
                return false; // No need to check or need to save
            }

            var data = campaign.campaignControllerData;
            var index = data.currentBattle.stageIndex;
            var currentStage = data.stages[index];
            var sideSettingName = summaryInfo.side.ToString();
            if (currentStage.mainBattle.battleSettings.sceneName != "Development") {
                return false; // Not development, no need to upgrade
            }

            // The template is chosen by the name of the player's side.
            var stages = CampaignSettings.LoadTemplate(sideSettingName).stages;
            if (stages[index].mainBattle.sceneName == "Development") {
                return true; // Development at template, no need to check or save
            }

            //Upgrade
            var stageCount = stages.Length;
            // Example: with index 2 and a 5-stage template over a saved 3-stage list, the array
            // grows to 5 and stages 2 to 4 are rebuilt from the template, while 0 and 1 keep their
            // saved data; a shorter template truncates the array instead.
            System.Array.Resize(ref data.stages, stageCount);
            for (int i = index; i < stageCount; i++) {
                data.stages[i] = new global::Campaign.Stage(stages[i]);
            }

            developmentUpgrade = true;
            return false;
        }
    }
}
