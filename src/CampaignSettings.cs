/*
 * Defines a campaign as an asset: its stages, camp settings, recruit stat curves, and
 * cost-weighted game and medal rewards. The nested reward, weapon and recruit classes save and
 * load themselves in a versioned binary layout. Write puts a ushort version first and then the
 * fields. The BinaryReader constructor reads that version and loads the fields only when it equals
 * the class's current VERSION; any other version throws Save.NotSupportedVersion. Asset references
 * are saved as assetPath strings and restored with Resources.Load.
 */
using System;
using System.IO;


using UnityEngine;

[CreateAssetMenu(fileName = "Campaign", menuName = "Asset/Campaign/Campaign Settings")]
public class CampaignSettings : ScriptableObject {
    [Serializable]
    public class GameRewardElement {
        /// <summary>
        /// Written first by Write and checked by the reader constructor. Changing the field layout
        /// needs a new value, or old data would be read with the wrong layout.
        /// </summary>
        const ushort VERSION = 0;

        public float cost;
        public GameRewardTemplate template;

        /// <summary>
        /// Copies the template reference, so the clone and its source share one template asset.
        /// </summary>
        public GameRewardElement(GameRewardElement cloneObject) {
            cost = cloneObject.cost;
            template = cloneObject.template;
        }

        public GameRewardElement(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        /// <summary>
        /// Reads in the same order Write produced: cost, then template path. If no asset exists at
        /// the path, Resources.Load returns null.
        /// </summary>
        void LoadCurrent(BinaryReader r) {
            cost = r.ReadSingle();
            template = Resources.Load<GameRewardTemplate>(r.ReadString());
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(cost);
            // LoadCurrent passes this string to Resources.Load, so it must be a path relative to a
            // Resources folder.
            w.Write(template.assetPath);
        }
    }

    [Serializable]
    public class MedalRewardElement {
        const ushort VERSION = 0;
        public float cost;
        public MedalTemplate medal;

        public MedalRewardElement(MedalRewardElement cloneObject) {
            cost = cloneObject.cost;
            medal = cloneObject.medal;
        }

        public MedalRewardElement(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        void LoadCurrent(BinaryReader r) {
            cost = r.ReadSingle();
            medal = Resources.Load<MedalTemplate>(r.ReadString());
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(cost);
            w.Write(medal.assetPath);
        }
    }

    [Serializable]
    public class WeaponRec {
        const ushort VERSION = 0;

        public WeaponTemplate template;
        public int shopCount;

        public WeaponRec(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        void LoadCurrent(BinaryReader r) {
            template = Resources.Load<WeaponTemplate>(r.ReadString());
            shopCount = r.ReadInt32();
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(template.assetPath);
            w.Write(shopCount);
        }
    }

    [Serializable]
    public class Stage {
        public Campaign.BattleSettings mainBattle;
        public Campaign.BattleSettings[] secondaryBattles;
        public InputDateTime date;
        public I2.Loc.LocalizedString textDescription;
        public bool skipCamp;
        public bool overrideShopWeapons;
        public WeaponRec[] shopWeapons;
        public OfficerTemplate[] academyOfficers;
        public Campaign.StageReward reward;
        public Campaign.ReputationShopItem[] reputationShopItems;
    }

    [Serializable]
    public class Recruits {
        /// <summary>
        /// Only data tagged 2 loads. Data tagged with any other version, including 0 or 1, throws.
        /// </summary>
        const ushort VERSION = 2;

        public AnimationCurve stamina;
        public AnimationCurve efficiency;
        public AnimationCurve melee;
        public AnimationCurve firearms;
        public AnimationCurve morale;

        /// <summary>
        /// Private, so outside code gets instances only from Default, the copy constructor or the
        /// reader.
        /// </summary>
        Recruits() { }

        /// <summary>
        /// Builds new curves from the source's keyframes, so editing the copy's curves leaves the
        /// source unchanged.
        /// </summary>
        public Recruits(Recruits cloneObject) {
            stamina = new AnimationCurve(cloneObject.stamina.keys);
            efficiency = new AnimationCurve(cloneObject.efficiency.keys);
            melee = new AnimationCurve(cloneObject.melee.keys);
            firearms = new AnimationCurve(cloneObject.firearms.keys);
            morale = new AnimationCurve(cloneObject.morale.keys);
        }

        public Recruits(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        /// <summary>
        /// Each access builds a new instance. Every curve has the same configured stat at time 0
        /// and time 1, so the curve is flat across that span.
        /// </summary>
        public static Recruits Default {
            get {
                var rec = new Recruits();

                rec.stamina = new AnimationCurve();
                rec.stamina.AddKey(0.0f, Config.gameSettings.recruitsSettings.stats.stamina);
                rec.stamina.AddKey(1.0f, Config.gameSettings.recruitsSettings.stats.stamina);

                rec.efficiency = new AnimationCurve();
                rec.efficiency.AddKey(0.0f, Config.gameSettings.recruitsSettings.stats.efficiency);
                rec.efficiency.AddKey(1.0f, Config.gameSettings.recruitsSettings.stats.efficiency);

                rec.melee = new AnimationCurve();
                rec.melee.AddKey(0.0f, Config.gameSettings.recruitsSettings.stats.melee);
                rec.melee.AddKey(1.0f, Config.gameSettings.recruitsSettings.stats.melee);

                rec.firearms = new AnimationCurve();
                rec.firearms.AddKey(0.0f, Config.gameSettings.recruitsSettings.stats.firearms);
                rec.firearms.AddKey(1.0f, Config.gameSettings.recruitsSettings.stats.firearms);

                rec.morale = new AnimationCurve();
                rec.morale.AddKey(0.0f, Config.gameSettings.recruitsSettings.stats.morale);
                rec.morale.AddKey(1.0f, Config.gameSettings.recruitsSettings.stats.morale);

                return rec;
            }
        }

        /// <summary>
        /// Samples each stat curve at timeLine. With the flat curves from Default, any timeLine
        /// from 0 to 1 returns the configured stats.
        /// </summary>
        public BaseUnitData GetData(float timeLine) {
            var data = new BaseUnitData();

            data.stamina = stamina.Evaluate(timeLine);
            data.efficiency = efficiency.Evaluate(timeLine);
            data.melee = melee.Evaluate(timeLine);
            data.firearms = firearms.Evaluate(timeLine);
            data.morale = morale.Evaluate(timeLine);

            return data;
        }

        void LoadCurrent(BinaryReader r) {
            // The curves are read in the order Write writes them: stamina, efficiency, melee,
            // firearms, morale.
            stamina = r.ReadAnimationCurve();
            efficiency = r.ReadAnimationCurve();
            melee = r.ReadAnimationCurve();
            firearms = r.ReadAnimationCurve();
            morale = r.ReadAnimationCurve();
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(stamina);
            w.Write(efficiency);
            w.Write(melee);
            w.Write(firearms);
            w.Write(morale);
        }
    }

    public Stage[] stages;
    public CampSettings campSettings;
    public Recruits recruitsSettings;
    public GameRewardElement[] gameRewardSettings;
    public MedalRewardElement[] medalRewardSettings;

    /// <summary>
    /// Loads from the Resources "Campaign" folder and throws instead of returning null when the
    /// template is missing.
    /// </summary>
    public static CampaignSettings LoadTemplate(string templateName) {
        CampaignSettings template = Resources.Load<CampaignSettings>("Campaign/" + templateName);
        if (template == null) {
            throw new Exception("Template " + templateName + " not found");
        }
        return template;
    }
}
