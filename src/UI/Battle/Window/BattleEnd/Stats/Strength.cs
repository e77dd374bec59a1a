/*
 * Fills the strength panel with each side's starting size per arm from the battle stats. Infantry
 * adds skirmishers to line infantry, cavalry stands alone, and artillery pairs the gun count with
 * crew HP. The artillery texts are mirrored between the sides, as in the casualties panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleEnd.Stats {
    public class Strength : MonoBehaviour {
        [SerializeField] private Text northInfantry;
        [SerializeField] private Text southInfantry;
        [SerializeField] private Text northArtillery;
        [SerializeField] private Text southArtillery;
        [SerializeField] private Text northCavalry;
        [SerializeField] private Text southCavalry;

        public void Init(Campaign.BattleStats stats) {
            // Starting strength is MaxHp, so these figures pair with the HP losses shown in the
            // casualties panel.
            northInfantry.text = (stats.MaxHp(ESide.North, EUnitKind.Infantry) + stats.MaxHp(ESide.North, EUnitKind.Skirmish)).ToString();
            southInfantry.text = (stats.MaxHp(ESide.South, EUnitKind.Infantry) + stats.MaxHp(ESide.South, EUnitKind.Skirmish)).ToString();
            northArtillery.text = stats.MaxWeapon(ESide.North, EUnitKind.Artillery).ToString() + " (" + stats.MaxHp(ESide.North, EUnitKind.Artillery).ToString() + ")";
            // South shows "(crew) guns" and North at 534 shows "guns (crew)", for a mirrored
            // layout.
            southArtillery.text = "(" + stats.MaxHp(ESide.South, EUnitKind.Artillery).ToString() + ") " + stats.MaxWeapon(ESide.South, EUnitKind.Artillery).ToString();
            northCavalry.text = stats.MaxHp(ESide.North, EUnitKind.Cavalry).ToString();
            southCavalry.text = stats.MaxHp(ESide.South, EUnitKind.Cavalry).ToString();
        }
    }
}
