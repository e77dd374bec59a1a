/*
 * Fills the casualties panel from the battle stats, with one text per side for infantry,
 * artillery, cavalry and captured units. Infantry figures add skirmishers to line infantry.
 * Artillery shows lost guns and lost crew together, written in mirrored order for the two sides so
 * the numbers read outward from the centre. The units row shows HP captured across all unit kinds.
 */
using UnityEngine;
using UI.Battle.Window.BattleEnd.Stats;
using UnityEngine.UI;
using Campaign;

namespace UI.Battle.Window.BattleEnd.Stats {
    public class CasualtiesAndLosses : MonoBehaviour {

        [SerializeField] private Text northInfantry;
        [SerializeField] private Text southInfantry;
        [SerializeField] private Text northArtillery;
        [SerializeField] private Text southArtillery;
        [SerializeField] private Text northCavalry;
        [SerializeField] private Text southCavalry;
        [SerializeField] private Text northUnits;
        [SerializeField] private Text southUnits;

        public void Init(BattleStats stats) {
            // Skirmish losses are counted with infantry, so there is no separate skirmisher line.
            northInfantry.text = (stats.HpLosses(ESide.North, EUnitKind.Infantry) + stats.HpLosses(ESide.North, EUnitKind.Skirmish)).ToString();
            southInfantry.text = (stats.HpLosses(ESide.South, EUnitKind.Infantry) + stats.HpLosses(ESide.South, EUnitKind.Skirmish)).ToString();
            // North reads "guns (crew)", as in "3 (45)", while South at 447 reads "(crew) guns",
            // so each side's gun count sits on its outer edge.
            northArtillery.text = stats.WeaponLosses(ESide.North, EUnitKind.Artillery).ToString() + " (" + stats.HpLosses(ESide.North, EUnitKind.Artillery).ToString() + ")";
            southArtillery.text = "(" + stats.HpLosses(ESide.South, EUnitKind.Artillery).ToString() + ") " + stats.WeaponLosses(ESide.South, EUnitKind.Artillery).ToString();
            northCavalry.text = stats.HpLosses(ESide.North, EUnitKind.Cavalry).ToString();
            southCavalry.text = stats.HpLosses(ESide.South, EUnitKind.Cavalry).ToString();
            // EUnitKind.Any is passed so captures are totalled over every kind.
            northUnits.text = stats.HpCaptured(ESide.North, EUnitKind.Any).ToString();
            southUnits.text = stats.HpCaptured(ESide.South, EUnitKind.Any).ToString();
        }
    }
}
