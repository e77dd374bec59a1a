/*
 * Describes an officer as an asset: name, a portrait sprite or generated appearance, and
 * experience, with the rank derived from experience. It also loads rank and flag sprites from
 * Resources by side. A static helper turns stat growth between two unit snapshots into experience.
 */
using System.Collections.Generic;

using GOAP;

using I2.Loc;

using UnityEngine;

[CreateAssetMenu(fileName = "Officer", menuName = "Asset/Officer")]
public class OfficerTemplate : PathAsset, IUnitOfficerDataProvider {
    public const float MAX_EXPERIENCE = 100f;

    public bool usePlayerName;
    public string firstname;
    public string lastname;
    public Sprite portret;
    [Range(0f, 100f)]
    public float experience;
    [HideInInspector]
    public OfficerAppearanceSettings.OfficerAppearance portrait;

    /// <summary>
    /// Recomputed from experience on every read, so changing experience changes the rank right
    /// away.
    /// </summary>
    public EOfficerRank Rank { get { return Config.gameSettings.officer.GetRank(experience); } }

    public static Sprite GetRankImage(EOfficerRank rank, ESide side) {
        // Tries the side-specific folder, such as OfficerRank/<side>/<rank>, first and falls back
        // to the Default folder.
        var sprite = Resources.Load<Sprite>("GUI/Textures/OfficerRank/" + side + '/' + rank);
        return sprite != null ? sprite : Resources.Load<Sprite>("GUI/Textures/OfficerRank/Default/" + rank);
    }

    public static Sprite GetBackFlag(ESide side) { return Resources.Load<Sprite>("GUI/Textures/officer_back_" + side); }

    public string OfficerName { get { return firstname + " " + lastname; } }

    /// <summary>
    /// An assigned portret replaces the list's contents with that one sprite. Otherwise the
    /// generated appearance fills the list for the side and rank.
    /// </summary>
    public void FillSprites(List<Sprite> sprites, ESide side) {
        if (portret != null) {
            sprites.Clear();
            sprites.Add(portret);
        }
        else {
            portrait.FillSprites(sprites, side, Rank);
        }
    }

    /// <summary>
    /// Returns the mean gain over the five stats, counting only gains: each rise is divided by 100,
    /// summed, divided by 5, then multiplied by 100. Example: stamina +10 and melee +5 give 0.15 /
    /// 5 × 100 = 3. Drops in other stats do not reduce the result.
    /// </summary>
    public static float CalcOfficerExperienceDelta(BaseUnitData start, BaseUnitData current) {
        float dx = 0f;

        if (current.stamina > start.stamina) {
            dx += (current.stamina - start.stamina) / MAX_EXPERIENCE;
        }

        if (current.efficiency > start.efficiency) {
            dx += (current.efficiency - start.efficiency) / MAX_EXPERIENCE;
        }

        if (current.melee > start.melee) {
            dx += (current.melee - start.melee) / MAX_EXPERIENCE;
        }

        if (current.firearms > start.firearms) {
            dx += (current.firearms - start.firearms) / MAX_EXPERIENCE;
        }

        if (current.morale > start.morale) {
            dx += (current.morale - start.morale) / MAX_EXPERIENCE;
        }

        // Returns 0 when no stat rose.
        if (dx <= 0f) { return 0f; }

        dx /= 5f;

        return dx * MAX_EXPERIENCE;
    }
}
